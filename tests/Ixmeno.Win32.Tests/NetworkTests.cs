/*
 * Runs two NetworkMessengers on the loopback address to test connecting, exchanging messages on
 * channels, broadcasting, disconnecting, denial and timeout. Nothing moves unless
 * SendReceiveMessages is called, so every wait goes through Pump, which drives the given
 * messengers until a condition holds. Event handlers write to a log, and the tests compare its
 * entries to check what happened and in what order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixmeno.Factories;
using Ixmeno.Network;
using Xunit;

namespace Ixmeno.Win32.Tests
{
	public class NetworkTests
	{
		/// <summary>Pumps the messengers until the condition holds or five seconds pass.</summary>
		static void Pump(Func<bool> done, params NetworkMessenger[] ms)
		{
			// 500 rounds of 10 ms give about five seconds before the final check fails the test.
			for (int i = 0; i < 500 && !done(); i++)
			{
				foreach (NetworkMessenger m in ms)
					m.SendReceiveMessages();
				Thread.Sleep(10);
			}
			Assert.True(done());
		}

		static IPEndPoint At(NetworkMessenger m)
		{
			// Each messenger is reached on loopback at the port it reports.
			return new IPEndPoint(IPAddress.Loopback, m.Port);
		}

		[Fact]
		public void MessengersConnectExchangeBroadcastAndDisconnect()
		{
			DeviceFactory f = DeviceFactory.CurrentPlatform;
			NetworkMessenger a = f.CreateNetworkMessenger(7, 0), b = f.CreateNetworkMessenger(7, 0);
			List<string> log = new List<string>();
			// The reply byte 2 set here reaches a in ConnectionAccepted.
			b.ConnectionRequested += (s, e) => { log.Add("asked " + e.Data[0] + " from " + e.Client.IPAddress + ":" + e.Client.Port); e.ReturnMessage = new byte[] { 2 }; };
			a.ConnectionAccepted += (s, e) => log.Add("accepted " + e.Data[0]);
			b.ClientDisconnected += (s, e) => log.Add("left " + e.Cause);
			a.ConnectTo(At(b), new byte[] { 1 }, 128);
			Assert.True(a.IsConnectingTo(At(b)));
			Pump(() => a.GetRemoteClients().Length == 1 && b.GetRemoteClients().Length == 1, a, b);
			// The request is logged before the acceptance, and b sees a's own port as the source.
			Assert.Equal(new[] { "asked 1 from 127.0.0.1:" + a.Port, "accepted 2" }, log);
			Assert.Equal(b.UniqueID, a.GetRemoteClients()[0].UniqueID);
			Assert.Empty(a.GetPendingConnections());

			byte[] big = new byte[3000];
			new Random(1).NextBytes(big);
			// For each transmit mode, both ends open the channel whose number is the mode's value.
			// A 3000-byte message sent between two one-byte messages checks that order and content
			// survive.
			foreach (TransmitMode mode in Enum.GetValues(typeof(TransmitMode)))
			{
				ClientChannel sent = a.GetRemoteClients()[0].OpenChannel((int)mode, mode, 128);
				ClientChannel got = b.GetRemoteClients()[0].OpenChannel((int)mode, mode, 128);
				sent.SendMessage(new byte[] { (byte)mode });
				sent.SendMessage(big);
				sent.SendMessage(new byte[] { 200 });
				Pump(() => got.QueuedMessageCount == 3, a, b);
				Assert.Equal(new[] { (byte)mode }, got.ReceiveMessage());
				Assert.Equal(big, got.ReceiveMessage());
				Assert.Equal(new byte[] { 200 }, got.ReceiveMessage());
			}

			((Win32Broadcaster)a.Broadcaster).BroadcastAddress = IPAddress.Loopback;
			// The sender targets channel 9 at b's port, and b listens on channel 9.
			BroadcastChannel cast = a.Broadcaster.OpenChannel(9, b.Port, 128), heard = b.Broadcaster.OpenChannel(9, 128);
			cast.SendMessage(new byte[] { 42 });
			Pump(() => heard.QueuedMessageCount == 1, a, b);
			ReceivedBroadcastMessage rbm = heard.ReceiveBroadcastMessage();
			Assert.Equal(a.UniqueID, rbm.SourceID);
			Assert.Equal(new byte[] { 42 }, rbm.Data);

			a.Dispose();
			// Once a is gone, only b needs pumping to notice.
			Pump(() => b.GetRemoteClients().Length == 0, b);
			Assert.Equal("left " + DisconnectionCause.DeliberateRemote, log[log.Count - 1]);
			b.Dispose();
		}

		[Fact]
		public void DeniedAndUnansweredRequestsEndInTheirEvents()
		{
			DeviceFactory f = DeviceFactory.CurrentPlatform;
			NetworkMessenger a = f.CreateNetworkMessenger(7, 0), b = f.CreateNetworkMessenger(7, 0);
			// Binding and closing a socket yields a port with nobody listening, so that request
			// gets no answer.
			UdpClient silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			IPEndPoint nobody = (IPEndPoint)silent.Client.LocalEndPoint;
			silent.Close();
			List<string> log = new List<string>();
			// Setting Accept to false makes b deny every request.
			b.ConnectionRequested += (s, e) => e.Accept = false;
			a.ConnectionDenied += (s, e) => log.Add("denied " + e.ClientEP.Port);
			a.ConnectionRequestTimedOut += (s, e) => log.Add("timed out " + e.ClientEP.Port);
			a.ConnectTo(At(b), null, 128);
			a.ConnectTo(nobody, null, 128);
			Pump(() => log.Count == 2, a, b);
			// The denial arrives before the unanswered request times out.
			Assert.Equal(new[] { "denied " + b.Port, "timed out " + nobody.Port }, log);
			Assert.Empty(a.GetRemoteClients());
			Assert.Empty(b.GetRemoteClients());
			a.Dispose();
			b.Dispose();
		}
	}
}
