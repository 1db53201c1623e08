/*
 * Tests for in-process networking between two Messenger objects. Pair connects a to b and then
 * lets b receive, so each side holds a LocalClient for the other. Pump then moves queued messages
 * both ways. The tests send through channels and a Lobby built on those clients, pump, and check
 * what arrived, which events fired and what was torn down.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Network;
using Xunit;

namespace Ixmeno.Tests
{
	public class NetworkTests
	{
		static void Pump(params Messenger[] ms)
		{
			// Four alternating rounds, so a message answered in one round has its reply delivered
			// in a later round.
			for (int i = 0; i < 4; i++)
				foreach (Messenger m in ms)
					m.SendReceiveMessages();
		}

		static LocalClient[] Pair(out Messenger a, out Messenger b)
		{
			a = new Messenger();
			b = new Messenger();
			LocalClient ab = a.ConnectTo(b);
			// b only has a client for a after receiving the connection; the refusal test shows
			// connecting back before this fails.
			b.ReceiveMessages();
			return new[] { ab, b.GetLocalClients()[0] };
		}

		[Fact]
		public void LocalChannelsDeliverInEveryModeAndDropOtherModes()
		{
			Messenger a, b;
			LocalClient[] c = Pair(out a, out b);
			Assert.Equal(a.UniqueID, c[1].UniqueID);
			foreach (TransmitMode mode in Enum.GetValues(typeof(TransmitMode)))
			{
				// Each mode gets its own channel id, its integer value, on both sides.
				ClientChannel sent = c[0].OpenChannel((int)mode, mode, 128), got = c[1].OpenChannel((int)mode, mode, 128);
				// Sends offset 1, count 1, so only the mode byte should arrive.
				sent.SendMessage(new byte[] { 9, (byte)mode }, 1, 1);
				Pump(a, b);
				Assert.Equal(new[] { (byte)mode }, got.ReceiveMessage());
			}
			// Same channel id with different modes on each side; the message must not be queued.
			ClientChannel odd = c[0].OpenChannel(7, TransmitMode.Tracked, 128), other = c[1].OpenChannel(7, TransmitMode.Ordered, 128);
			odd.SendMessage(new byte[] { 1 });
			Pump(a, b);
			Assert.Equal(0, other.QueuedMessageCount);
		}

		[Fact]
		public void LobbyRaisesChatJoinAndLeave()
		{
			Messenger a, b;
			LocalClient[] c = Pair(out a, out b);
			Lobby ann = new Lobby(c[0], TransmitMode.Ordered, 128, "Ann", 1);
			Lobby bob = new Lobby(c[1], TransmitMode.Ordered, 128, "Bob", 2);
			List<string> log = new List<string>();
			bob.PlayerJoined += (s, e) => log.Add("join " + e.Name);
			bob.PlayerLeft += (s, e) => log.Add("left " + e.Name);
			bob.ChatReceived += (s, e) => log.Add(e.Name + ": " + e.Text);
			Pump(a, b);
			Assert.Contains("join Ann", log);
			Assert.Equal(new[] { "Ann", "Bob" }, bob.GetPlayers());
			ann.SendChat("hi");
			// Chat and close are pumped together; bob must log the chat before the leave.
			ann.Close();
			Pump(a, b);
			Assert.Equal(new[] { "Ann: hi", "left Ann" }, log.GetRange(log.Count - 2, 2));
			Assert.Equal(new[] { "Bob" }, bob.GetPlayers());
			// Closing the lobby removes its channel from Ann's client.
			Assert.Empty(c[0].GetChannels());
		}

		[Fact]
		public void ConnectingBackBeforeThePeerReceivedIsRefused()
		{
			Messenger a = new Messenger(), b = new Messenger();
			a.ConnectTo(b);
			Assert.Throws<InvalidOperationException>(() => b.ConnectTo(a));
			Pump(a, b);
			Assert.Single(b.GetLocalClients());
		}

		[Fact]
		public void DisconnectReachesThePeer()
		{
			Messenger a, b;
			LocalClient[] c = Pair(out a, out b);
			int events = 0;
			// Starts at DeliberateLocal, so the assert shows the event replaced it.
			DisconnectionCause cause = DisconnectionCause.DeliberateLocal;
			b.ClientDisconnected += (s, e) => { events++; cause = e.Cause; };
			a.DisconnectClient(c[0].UniqueID);
			// The local side drops the client at once, before any pumping.
			Assert.False(a.ClientIsConnected(b));
			Pump(a, b);
			Assert.Equal(1, events);
			Assert.Equal(DisconnectionCause.DeliberateRemote, cause);
			Assert.Empty(b.GetClients());
		}
	}
}
