using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Ixmeno.Network
{
	/// <summary>
	/// The Win32 <see cref="NetworkMessenger"/>: one UDP socket carries the messages of every remote
	/// client and broadcast channel.
	/// </summary>
	/// <remarks>
	/// A datagram is [PacketType][int32 sender's UniqueID][int32 packet ID] and a body. The packet ID
	/// counts per destination for tracked and guaranteed packets and for fragments; other untracked
	/// packets carry 0. The body is one message, starting with its <see cref="MessageType"/>: several
	/// small messages are packed as [MultipleMessages]{[int32 length][message]}, and a message too big
	/// for one datagram is sent as a [FragmentHeader][int32 low ID][int32 high ID] packet followed by
	/// [Fragment][part] packets with the IDs low to high. Tracked and guaranteed packets are confirmed
	/// with [PacketConfirm][int32 packet ID]; guaranteed ones are resent until then.
	/// </remarks>
	public class Win32NetworkMessenger : NetworkMessenger
	{
		private const int headerSize = 9;
		/// <summary>Largest body of one datagram; bigger messages are fragmented.</summary>
		private const int maxBody = 1024;
		private const int resendDelay = 200;
		/// <summary>A tracked packet not confirmed within this time counts as lost.</summary>
		private const int trackedTimeout = 1000;
		/// <summary>A guaranteed packet still not confirmed after this time is given up.</summary>
		private const int giveUpTime = 10000;
		private const int pingInterval = 1000;
		private const int notRespondingTime = 5000;
		private const int requestInterval = 500;
		private const int requestTimeout = 3000;
		/// <summary>Fragments, and the losses counted for packet loss, are kept this long.</summary>
		private const int keepTime = 10000;

		private class PendingRequest
		{
			public ConnectionRequest Request;
			public int Priority;
			public int FirstSent;
			public int NextSend;
		}

		private int appID;
		private Socket socket;
		private Win32Broadcaster broadcaster;
		private Dictionary<int, Win32RemoteClient> remoteClients = new Dictionary<int, Win32RemoteClient>();
		private Dictionary<int, IPEndPoint> endPoints = new Dictionary<int, IPEndPoint>();
		private Dictionary<IPEndPoint, ClientInfo> infos = new Dictionary<IPEndPoint, ClientInfo>();
		private Dictionary<IPEndPoint, PendingRequest> requests = new Dictionary<IPEndPoint, PendingRequest>();
		private int lastRateReset = Environment.TickCount;
		private int lastPing = Environment.TickCount;
		private byte[] receiveBuffer = new byte[65536];

		/// <summary>Creates a messenger on the default port, 10000.</summary>
		public Win32NetworkMessenger(int appID)
			: this(appID, defaultPort)
		{
		}

		/// <summary>Creates a messenger listening on the given UDP port (0 lets the system choose one).</summary>
		public Win32NetworkMessenger(int appID, int port)
		{
			this.appID = appID;
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			socket.EnableBroadcast = true;
			socket.Bind(new IPEndPoint(IPAddress.Any, port));
			broadcaster = new Win32Broadcaster(this);
		}

		/// <summary>Disconnects every client, sends what is queued, then closes the socket.</summary>
		public override void Dispose()
		{
			if (socket == null)
				return;
			// The last messages go out whatever was already sent this second.
			lastRateReset = Environment.TickCount - 1000;
			base.Dispose();
			socket.Close();
			socket = null;
		}

		#region Connecting
		public override void ConnectTo(IPEndPoint targetClient, byte[] message, int priority)
		{
			lock (this)
			{
				if (requests.ContainsKey(targetClient))
					throw new InvalidOperationException("A connection request to '" + targetClient + "' is already pending.");
				// A new session starts with fresh packet numbering.
				infos[targetClient] = new ClientInfo();
				PendingRequest pr = new PendingRequest();
				pr.Request = new ConnectionRequest(message, targetClient);
				pr.Priority = priority;
				pr.FirstSent = pr.NextSend = Environment.TickCount;
				requests.Add(targetClient, pr);
			}
		}
		public override void ConnectTo(string targetClient, byte[] message, int priority)
		{
			ConnectTo(resolve(targetClient, Port), message, priority);
		}
		public override bool IsConnectingTo(IPEndPoint targetClient)
		{
			return requests.ContainsKey(targetClient);
		}
		public override bool IsConnectingTo(string targetClient, int port)
		{
			return IsConnectingTo(resolve(targetClient, port));
		}
		public override void CancelConnectionRequest(IPEndPoint targetClient)
		{
			lock (this)
			{
				if (!requests.Remove(targetClient))
					throw new InvalidOperationException("No connection request to '" + targetClient + "' is pending.");
			}
		}
		public override void CancelConnectionRequest(string targetClient, int port)
		{
			CancelConnectionRequest(resolve(targetClient, port));
		}
		public override IPEndPoint[] GetPendingConnections()
		{
			lock (this)
				return new List<IPEndPoint>(requests.Keys).ToArray();
		}
		protected override void disconnectClient(int clientID, byte[] message, int priority, DisconnectionCause cause)
		{
			lock (this)
			{
				if (!clientIsConnected(clientID))
					throw new InvalidOperationException("Remote client '" + clientID + "' is not connected.");
				Win32RemoteClient rc = remoteClients[clientID];
				enqueueMessage(PacketType.Garaunteed, makeMessage(MessageType.Disconnect, message), endPoints[clientID], priority);
				dropClient(rc, cause, message);
			}
		}
		#endregion

		#region Lookups
		public override IEnumerable<RemoteClient> RemoteClients
		{
			get { return GetRemoteClients(); }
		}
		public override RemoteClient[] GetRemoteClients()
		{
			lock (this)
				return new List<RemoteClient>(remoteClients.Values).ToArray();
		}
		public override Broadcaster Broadcaster
		{
			get { return broadcaster; }
		}
		protected override bool clientIsConnected(int clientID)
		{
			return remoteClients.ContainsKey(clientID);
		}
		/// <summary>The address the socket is bound to.</summary>
		public override IPAddress IPAddress
		{
			get { return ((IPEndPoint)socket.LocalEndPoint).Address; }
		}
		public override int Port
		{
			get { return ((IPEndPoint)socket.LocalEndPoint).Port; }
		}
		public override int ApplicationID
		{
			get { return appID; }
		}
		public override IPEndPoint LookupEndPoint(int clientID)
		{
			if (!endPoints.ContainsKey(clientID))
				throw new InvalidOperationException("Client '" + clientID + "' has no known end-point.");
			return endPoints[clientID];
		}
		public override void SendEmptyMessage(IPEndPoint targetClient)
		{
			enqueueMessage(PacketType.Untracked, new byte[] { (byte)MessageType.NoOp }, targetClient, 0);
		}
		#endregion

		#region Used by the Win32 network classes
		/// <summary>
		/// Queues a message for the end-point, after the queued messages of the same or higher priority.
		/// </summary>
		internal void enqueueMessage(PacketType type, byte[] message, IPEndPoint target, int priority)
		{
			lock (this)
			{
				List<QueuedMessage> queue = getInfo(target).QueuedMessages;
				int i = queue.Count;
				while (i > 0 && queue[i - 1].Priority < priority)
					i--;
				queue.Insert(i, new QueuedMessage(message, type, priority));
			}
		}
		internal IPEndPoint getClientEP(int clientID)
		{
			return LookupEndPoint(clientID);
		}
		/// <summary>
		/// The fraction of the tracked and guaranteed packets sent to the client in the last ten seconds that were lost.
		/// </summary>
		internal float getPacketLoss(int clientID)
		{
			lock (this)
			{
				ClientInfo ci = getInfo(getClientEP(clientID));
				int now = Environment.TickCount;
				while (ci.SentPackets.Count > 0 && now - ci.SentPackets.Peek() > keepTime)
					ci.SentPackets.Dequeue();
				while (ci.LostPackets.Count > 0 && now - ci.LostPackets.Peek() > keepTime)
					ci.LostPackets.Dequeue();
				return ci.SentPackets.Count == 0 ? 0 : Math.Min(1f, (float)ci.LostPackets.Count / ci.SentPackets.Count);
			}
		}
		/// <summary>Bytes sent to the client in the current second.</summary>
		internal int getSendRate(int clientID)
		{
			return getInfo(getClientEP(clientID)).SendTracker;
		}
		#endregion

		#region Sending
		/// <summary>
		/// Sends local messages, then pings, connection requests, resends and the queued messages of
		/// every end-point, each within its send rate per second.
		/// </summary>
		public override void SendMessages()
		{
			base.SendMessages();
			lock (this)
			{
				int now = Environment.TickCount;
				if (now - lastRateReset >= 1000)
				{
					lastRateReset = now;
					foreach (ClientInfo ci in infos.Values)
					{
						ci.SendTracker = 0;
						ci.DontSend = false;
					}
				}
				if (now - lastPing >= pingInterval)
				{
					lastPing = now;
					foreach (IPEndPoint ep in endPoints.Values)
						enqueueMessage(PacketType.Untracked, makeMessage(MessageType.PingRequest, null, now), ep, 255);
				}
				foreach (PendingRequest pr in requests.Values)
				{
					if (now - pr.NextSend >= 0)
					{
						pr.NextSend = now + requestInterval;
						enqueueMessage(PacketType.Untracked, makeMessage(MessageType.ConnectionRequest, pr.Request.Data, appID), pr.Request.TargetEP, pr.Priority);
					}
				}
				foreach (KeyValuePair<IPEndPoint, ClientInfo> kv in infos)
					sendQueued(kv.Key, kv.Value, now);
			}
		}

		private void sendQueued(IPEndPoint ep, ClientInfo ci, int now)
		{
			foreach (long id in new List<long>(ci.PendingConfirmations.Keys))
			{
				PendingConfirmation pc = ci.PendingConfirmations[id];
				if (now - pc.NextSendTime < 0)
					continue;
				ci.LostPackets.Enqueue(now);
				if ((PacketType)pc.Data[0] == PacketType.Tracked || now - pc.TimeFirstSent > giveUpTime)
				{
					ci.PendingConfirmations.Remove(id);
					continue;
				}
				pc.TimeLastSent = now;
				pc.NextSendTime = now + resendDelay;
				ci.SentPackets.Enqueue(now);
				send(ep, ci, pc.Data);
			}

			List<QueuedMessage> queue = ci.QueuedMessages;
			while (queue.Count > 0 && !ci.DontSend)
			{
				PacketType type = queue[0].PacketType;
				byte[] data = queue[0].Data;
				if (data.Length > maxBody)
				{
					queue.RemoveAt(0);
					int count = (data.Length + maxBody - 2) / (maxBody - 1);
					int low = ci.NextPacketSendID + 1;
					sendPacket(ep, ci, type, ci.NextPacketSendID++, makeMessage(MessageType.FragmentHeader, null, low, low + count - 1), now);
					for (int i = 0; i < count; i++)
					{
						byte[] part = new byte[Math.Min(maxBody - 1, data.Length - i * (maxBody - 1))];
						Array.Copy(data, i * (maxBody - 1), part, 0, part.Length);
						sendPacket(ep, ci, type, ci.NextPacketSendID++, makeMessage(MessageType.Fragment, part), now);
					}
					continue;
				}
				// Packs the following messages of the same packet type while they fit.
				int n = 1, size = 1 + 4 + data.Length;
				while (n < queue.Count && queue[n].PacketType == type && queue[n].Data.Length <= maxBody
					&& size + 4 + queue[n].Data.Length <= maxBody)
					size += 4 + queue[n++].Data.Length;
				if (n > 1)
				{
					MemoryStream ms = new MemoryStream();
					BinaryWriter bw = new BinaryWriter(ms);
					bw.Write((byte)MessageType.MultipleMessages);
					for (int i = 0; i < n; i++)
					{
						bw.Write(queue[i].Data.Length);
						bw.Write(queue[i].Data);
					}
					data = ms.ToArray();
				}
				queue.RemoveRange(0, n);
				sendPacket(ep, ci, type, type == PacketType.Untracked ? 0 : ci.NextPacketSendID++, data, now);
			}
		}

		private void sendPacket(IPEndPoint ep, ClientInfo ci, PacketType type, int packetID, byte[] body, int now)
		{
			byte[] packet = new byte[headerSize + body.Length];
			packet[0] = (byte)type;
			BitConverter.GetBytes(UniqueID).CopyTo(packet, 1);
			BitConverter.GetBytes(packetID).CopyTo(packet, 5);
			body.CopyTo(packet, headerSize);
			if (type != PacketType.Untracked)
			{
				ci.PendingConfirmations[packetID] = new PendingConfirmation(now, now + (type == PacketType.Tracked ? trackedTimeout : resendDelay), packet);
				ci.SentPackets.Enqueue(now);
			}
			send(ep, ci, packet);
		}

		private void send(IPEndPoint ep, ClientInfo ci, byte[] packet)
		{
			try
			{
				socket.SendTo(packet, ep);
			}
			catch (SocketException)
			{
				// Counted as sent: an unreachable end-point shows as lost packets and timeouts.
			}
			ci.SendTracker += packet.Length;
			if (ci.SendTracker >= ci.SendRate)
				ci.DontSend = true;
		}
		#endregion

		#region Receiving
		/// <summary>
		/// Reads and handles every waiting datagram, drops clients that stopped responding, times
		/// out connection requests, then receives local messages.
		/// </summary>
		public override void ReceiveMessages()
		{
			lock (this)
			{
				int now = Environment.TickCount;
				while (socket.Available > 0)
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int length;
					try
					{
						length = socket.ReceiveFrom(receiveBuffer, ref from);
					}
					catch (SocketException)
					{
						// An earlier datagram was refused (reported by Windows); nothing to read.
						continue;
					}
					if (length >= headerSize)
						receivePacket((IPEndPoint)from, length, now);
				}

				foreach (Win32RemoteClient rc in new List<Win32RemoteClient>(remoteClients.Values))
				{
					if (now - rc.getLatestPingTimestamp() > notRespondingTime)
					{
						bool drop = true;
						invokeRemoteClientNotResponding(rc, ref drop);
						if (drop && clientIsConnected(rc.UniqueID))
							disconnectClient(rc.UniqueID, null, 0, DisconnectionCause.TimedOut);
					}
				}

				foreach (PendingRequest pr in new List<PendingRequest>(requests.Values))
				{
					if (now - pr.FirstSent > requestTimeout)
					{
						requests.Remove(pr.Request.TargetEP);
						invokeConnectionRequestTimedOut(pr.Request.TargetEP);
					}
				}

				foreach (ClientInfo ci in infos.Values)
				{
					ci.FragmentHeaders.RemoveAll(h => now - h.CreationTime > keepTime);
					foreach (int id in new List<int>(ci.MessageFragments.Keys))
						if (now - ci.MessageFragments[id].CreationTime > keepTime)
							ci.MessageFragments.Remove(id);
				}
			}
			base.ReceiveMessages();
		}

		private void receivePacket(IPEndPoint ep, int length, int now)
		{
			PacketType type = (PacketType)receiveBuffer[0];
			int sourceID = BitConverter.ToInt32(receiveBuffer, 1);
			int packetID = BitConverter.ToInt32(receiveBuffer, 5);
			ClientInfo ci = getInfo(ep);
			if (type != PacketType.Untracked)
			{
				// Confirmed even when it is a resent duplicate, since the first confirmation may have been lost.
				enqueueMessage(PacketType.Untracked, makeMessage(MessageType.PacketConfirm, null, packetID), ep, 255);
				if (ci.ReceivedPackets[packetID])
					return;
				ci.ReceivedPackets[packetID] = true;
			}
			byte[] body = new byte[length - headerSize];
			Array.Copy(receiveBuffer, headerSize, body, 0, body.Length);
			processMessage(ep, sourceID, packetID, ci, body, now);
		}

		private void processMessage(IPEndPoint ep, int sourceID, int packetID, ClientInfo ci, byte[] message, int now)
		{
			if (message.Length == 0)
				return;
			byte[] rest = tail(message, 1);
			Win32RemoteClient rc;
			remoteClients.TryGetValue(sourceID, out rc);
			switch ((MessageType)message[0])
			{
				case MessageType.PacketConfirm:
					ci.PendingConfirmations.Remove(BitConverter.ToInt32(message, 1));
					break;
				case MessageType.MultipleMessages:
					for (int pos = 1; pos + 4 <= message.Length; )
					{
						int length = BitConverter.ToInt32(message, pos);
						byte[] part = new byte[length];
						Array.Copy(message, pos + 4, part, 0, length);
						pos += 4 + length;
						processMessage(ep, sourceID, packetID, ci, part, now);
					}
					break;
				case MessageType.FragmentHeader:
					ci.FragmentHeaders.Add(new FragmentHeader(BitConverter.ToInt32(message, 1), BitConverter.ToInt32(message, 5), now));
					assembleFragments(ep, sourceID, ci, now);
					break;
				case MessageType.Fragment:
					ci.MessageFragments[packetID] = new MessageFragment(rest, now);
					assembleFragments(ep, sourceID, ci, now);
					break;
				case MessageType.ConnectionRequest:
					if (BitConverter.ToInt32(message, 1) == appID && rc == null)
						answerConnectionRequest(ep, sourceID, tail(message, 5), now);
					break;
				case MessageType.ConnectionAccept:
					if (requests.Remove(ep) && rc == null)
					{
						rc = new Win32RemoteClient(this, sourceID, now);
						remoteClients.Add(sourceID, rc);
						endPoints.Add(sourceID, ep);
						invokeConnectionAccepted(rc, rest);
						invokeClientConnected(rc);
					}
					break;
				case MessageType.ConnectionDeny:
					if (requests.Remove(ep))
						invokeConnectionDenied(ep, rest);
					break;
				case MessageType.Disconnect:
					if (rc != null)
						dropClient(rc, DisconnectionCause.DeliberateRemote, rest);
					break;
				case MessageType.PingRequest:
					enqueueMessage(PacketType.Untracked, makeMessage(MessageType.PingResponse, rest), ep, 255);
					break;
				case MessageType.PingResponse:
					if (rc != null)
						rc.addPingTime(now - BitConverter.ToInt32(message, 1), now);
					break;
				case MessageType.BroadcastMessage:
					broadcaster.processBroadcastMessage(new ReceivedBroadcastMessage(ep, sourceID, rest));
					break;
				case MessageType.UntrackedMessage:
					if (rc != null)
						rc.processUntrackedMessage(new ReceivedMessage(rest, sourceID));
					break;
				case MessageType.TrackedMessage:
					if (rc != null)
						rc.processTrackedMessage(new ReceivedMessage(rest, sourceID));
					break;
				case MessageType.LatestMessage:
					if (rc != null)
						rc.processLatestMessage(new ReceivedMessage(rest, sourceID));
					break;
				case MessageType.GaraunteedMessage:
					if (rc != null)
						rc.processGaraunteedMessage(new ReceivedMessage(rest, sourceID));
					break;
				case MessageType.OrderedMessage:
					if (rc != null)
						rc.processOrderedMessage(new ReceivedMessage(rest, sourceID));
					break;
			}
		}

		/// <summary>Handles every fragmented message whose fragments have all arrived.</summary>
		private void assembleFragments(IPEndPoint ep, int sourceID, ClientInfo ci, int now)
		{
			foreach (FragmentHeader h in ci.FragmentHeaders.ToArray())
			{
				MemoryStream ms = new MemoryStream();
				int id = h.IDLow;
				for (; id != h.IDHigh + 1 && ci.MessageFragments.ContainsKey(id); id++)
					ms.Write(ci.MessageFragments[id].Data, 0, ci.MessageFragments[id].Data.Length);
				if (id != h.IDHigh + 1)
					continue;
				for (id = h.IDLow; id != h.IDHigh + 1; id++)
					ci.MessageFragments.Remove(id);
				ci.FragmentHeaders.Remove(h);
				processMessage(ep, sourceID, 0, ci, ms.ToArray(), now);
			}
		}

		private void answerConnectionRequest(IPEndPoint ep, int sourceID, byte[] message, int now)
		{
			Win32RemoteClient rc = new Win32RemoteClient(this, sourceID, now);
			bool accept = true;
			byte[] reply = null;
			int priority = 128;
			endPoints.Add(sourceID, ep);
			invokeConnectionRequested(rc, message, ref accept, ref reply, ref priority);
			// A new session starts with fresh packet numbering.
			infos[ep] = new ClientInfo();
			if (accept)
			{
				remoteClients.Add(sourceID, rc);
				enqueueMessage(PacketType.Garaunteed, makeMessage(MessageType.ConnectionAccept, reply), ep, priority);
				invokeClientConnected(rc);
			}
			else
			{
				endPoints.Remove(sourceID);
				enqueueMessage(PacketType.Garaunteed, makeMessage(MessageType.ConnectionDeny, reply), ep, priority);
			}
		}
		#endregion

		#region Helpers
		private void dropClient(Win32RemoteClient rc, DisconnectionCause cause, byte[] data)
		{
			// Removed before the events fire, so handlers already see the client as disconnected.
			remoteClients.Remove(rc.UniqueID);
			endPoints.Remove(rc.UniqueID);
			invokeRemoteClientDisconnected(rc, cause, data);
			invokeClientDisconnected(rc, cause, data);
		}

		private ClientInfo getInfo(IPEndPoint ep)
		{
			ClientInfo ci;
			if (!infos.TryGetValue(ep, out ci))
				infos.Add(ep, ci = new ClientInfo());
			return ci;
		}

		/// <summary>Builds a message: its kind, the integers, then the data.</summary>
		private static byte[] makeMessage(MessageType type, byte[] data, params int[] values)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			bw.Write((byte)type);
			foreach (int value in values)
				bw.Write(value);
			if (data != null)
				bw.Write(data);
			return ms.ToArray();
		}

		private static byte[] tail(byte[] data, int start)
		{
			byte[] ret = new byte[Math.Max(0, data.Length - start)];
			Array.Copy(data, start, ret, 0, ret.Length);
			return ret;
		}

		private static IPEndPoint resolve(string host, int port)
		{
			IPAddress address;
			if (!IPAddress.TryParse(host, out address))
				address = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
			return new IPEndPoint(address, port);
		}
		#endregion
	}
}
