using System;
using System.Collections.Generic;
using System.Net;
using Ixmeno.Network;
using Ixmeno.Windows;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Ixmeno.Network
{
	/// <summary>
	/// Win32RemoteClient is the Win32 (WinForms) implementation of the RemoteClient interface.
	/// </summary>
	public class Win32RemoteClient : RemoteClient
	{
		/// <summary>
		/// Per-peer state for one remote client: its open channels, sequence counters for latest
		/// and ordered delivery, and a rolling latency average.
		/// </summary>
		Win32NetworkMessenger nm;
		int id;
		Dictionary<int, Win32RemoteChannel> channels = new Dictionary<int, Win32RemoteChannel>();
		// the most recent ping times, used to average the latency
		Queue<int> pingTimes = new Queue<int>();
		int totalPingTime;
		int latestPingTimestamp;

		// message ordering & garautee helpers
		Dictionary<int, int> receivedLatestMessages = new Dictionary<int, int>();
		Dictionary<int, int> nextLatestSendIDs = new Dictionary<int, int>();
		/// <summary>
		/// Ordered messages held per channel until every lower ID has been delivered.
		/// </summary>
		Dictionary<int, Dictionary<int, BinaryReader>> receivedOrderedMessages = new Dictionary<int, Dictionary<int, BinaryReader>>();
		Dictionary<int, int> nextReadyOrderedMessages = new Dictionary<int, int>();
		Dictionary<int, int> nextOrderedSendIDs = new Dictionary<int, int>();

		#region Constructors
		/// <summary>
		/// Creates an instance of Win32RemoteClient, the Win32 version (WinForms) of RemoteClient.
		/// </summary>
		/// <param name="nm">The NetworkManager that owns this remote client.</param>
		/// <param name="id">The unique ID of this remote client.</param>
		/// <param name="initTime">The time this remote client was first created. Used for pingTimes.</param>
		internal Win32RemoteClient (Win32NetworkMessenger nm, int id, int initTime)
		{
			this.nm = nm;
			this.id = id;
			this.latestPingTimestamp = initTime;
		}
		#endregion
		#region Methods (implementing RemoteClient)
		/// <summary>
		/// Opens a channel on this client with the specified ID, and transmit mode.
		/// </summary>
		public override RemoteChannel OpenChannel (int id, TransmitMode mode, int priority)
		{
			// ID is checked before connection, so a duplicate ID reports "already open" even when
			// disconnected.
			if (!IDIsFree(id)) {
				throw new InvalidOperationException("Remote channel '" + id + "' is already open.");
			}
			if (!IsConnected) {
				throw new InvalidOperationException("Cannot open a channel on the specified client because it is not connected.");
			}

			Win32RemoteChannel rc = new Win32RemoteChannel(nm, this, id, mode, priority);
			channels.Add(id, rc);
			return rc;
		}
		/// <summary>
		/// Closes a channel on this client that has the specified channel ID.
		/// </summary>
		public override void CloseChannel (int id)
		{
			if (!ChannelIsOpen(id)) {
				throw new InvalidOperationException("Remote channel '" + id + "' is either not open or already closed.");
			}
			channels.Remove(id);
		}
		/// <summary>
		/// Returns whether a channel with the specified ID is open on this client.
		/// </summary>
		/// <remarks>
		/// If the client is not connected, this will return false.
		/// </remarks>
		public override bool ChannelIsOpen (int id)
		{
			// While disconnected, every channel reads as closed, so incoming messages for it are
			// dropped and lookups throw.
			return channels.ContainsKey(id) && IsConnected;
		}
		/// <summary>
		/// Returns the channel with the specified ID.
		/// </summary>
		public override RemoteChannel GetChannelByID (int id)
		{
			if (!ChannelIsOpen(id)) {
				throw new InvalidOperationException("Remote channel '" + id + "' is not open.");
			}
			
			return channels[id];
		}
		/// <summary>
		/// Returns an array containing of all the channels open on this client.
		/// </summary>
		public override RemoteChannel[] GetChannels ()
		{
			List<Win32RemoteChannel> Win32Channels = new List<Win32RemoteChannel>(channels.Values);

			return Win32Channels.ToArray();
		}
		/// <summary>
		/// Get an enumerator which can be used to access all channels that are open on this client.
		/// </summary>
		public override IEnumerator<RemoteChannel> GetEnumerator ()
		{
			foreach (Win32RemoteChannel key in channels.Values) {
				yield return key;
			}
		}
		/// <summary>
		/// Get a string containing debug information about this remote client.
		/// </summary>
		public override string GetDebugText ()
		{
			return UniqueID + " (" + Latency + " ms, " + (PacketLoss * 100) + "% = " + EffectiveLatency + " ms @ " + SendRate + " Bps)";
		}
		#endregion
		#region Properties (implementing RemoteClient)
		/// <summary>
		/// Returns a unique integer that identifies this client.
		/// </summary>
		public override int UniqueID
		{
			get { return id; }
		}
		/// <summary>
		/// Returns the network manager that owns this client.
		/// </summary>
		public override NetworkMessenger Messenger
		{
			get { return nm; }
		}
		/// <summary>
		/// Returns the remote client's IP address, in string form ("##.##.##.##")
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "IPAddress and IPEndPoint are structs")]
		[SuppressMessage("Microsoft.Usage", "CA2301:EmbeddableTypesInContainersRule", MessageId = "Ixmeno.Geometry.Dim3.IntVec3.#System.Collections.Generic.IEqualityComparer`1<Ixmeno.Geometry.Dim3.IntVec3>#Default", Justification = "IntVec3 is a struct")]
		public override IPAddress IPAddress
		{
			get { return nm.getClientEP(id).Address; }
		}
		/// <summary>
		/// Returns the port number this remote client is sending messages from.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "IPAddress and IPEndPoint are structs")]
		public override int Port
		{
			get { return nm.getClientEP(id).Port; }
		}
		/// <summary>
		/// Returns the latency between this client and the local one, in milliseconds.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Not actually true")]
		public override int Latency
		{
			get
			{
				if (pingTimes.Count == 0) {
					return 0;
				}
				// Integer average over the samples kept. Samples 30, 31 and 32 give 31, and 10 and
				// 11 give 10.
				return totalPingTime / pingTimes.Count;
			}
		}
		/// <summary>
		/// Returns the packet loss between this client and the local one.
		/// </summary>
		public override float PacketLoss
		{
			get { return nm.getPacketLoss(id); }
		}
		/// <summary>
		/// Returns the number of bytes sent to this client from the other within the last second.
		/// </summary>
		public override int SendRate
		{
			get { return nm.getSendRate(id); }
		}
		#endregion
		#region Methods (used internally)
		#region Sending Messages
		/// <summary>
		/// Sends an untracked message to this client from the specified channel.
		/// </summary>
		internal void enqueueUntrackedMessage (int channelID, byte[] message, int priority)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			// Wire layout: a type byte, a 32-bit channel ID, then the payload. Latest and ordered
			// messages add a 32-bit sequence ID after the channel ID.
			bw.Write((byte)MessageType.UntrackedMessage);
			bw.Write(channelID);
			bw.Write(message);

			nm.enqueueMessage(PacketType.Untracked, ms.ToArray(), nm.getClientEP(id), priority);
		}
		/// <summary>
		/// Sends a tracked message to this client from the specified channel.
		/// </summary>
		internal void enqueueTrackedMessage (int channelID, byte[] message, int priority)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write((byte)MessageType.TrackedMessage);
			bw.Write(channelID);
			bw.Write(message);

			nm.enqueueMessage(PacketType.Tracked, ms.ToArray(), nm.getClientEP(id), priority);
		}
		/// <summary>
		/// Sends a latest message to this client from the specified channel.
		/// </summary>
		internal void enqueueLatestMessage (int channelID, byte[] message, int priority)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write((byte)MessageType.LatestMessage);
			bw.Write(channelID);
			bw.Write(getNextLatestSendID(channelID));
			bw.Write(message);

			// Latest messages go as untracked packets. A lost one is not resent; the receiver just
			// keeps the newest ID it has seen.
			nm.enqueueMessage(PacketType.Untracked, ms.ToArray(), nm.getClientEP(id), priority);
		}
		/// <summary>
		/// Send a garaunteed message to this client from the specified channel.
		/// </summary>
		internal void enqueueGaraunteedMessage (int channelID, byte[] message, int priority)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write((byte)MessageType.GaraunteedMessage);
			bw.Write(channelID);
			bw.Write(message);

			nm.enqueueMessage(PacketType.Garaunteed, ms.ToArray(), nm.getClientEP(id), priority);
		}
		/// <summary>
		/// Send an ordered message to this client from the specified channel.
		/// </summary>
		internal void enqueueOrderedMessage (int channelID, byte[] message, int priority)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write((byte)MessageType.OrderedMessage);
			bw.Write(channelID);
			bw.Write(getNextOrderedSendID(channelID));
			bw.Write(message);

			// Ordered messages go as guaranteed packets, because the receiver stalls until each ID
			// in sequence arrives.
			nm.enqueueMessage(PacketType.Garaunteed, ms.ToArray(), nm.getClientEP(id), priority);
		}
		
		/// <summary>
		/// Get the next ID to send for latest messages for the specified channel.
		/// </summary>
		int getNextLatestSendID (int channelID)
		{
			if (nextLatestSendIDs.ContainsKey(channelID)) {
				// we have a key, so increment it and return it
				int nextSendID = nextLatestSendIDs[channelID];
				nextLatestSendIDs.Remove(channelID);
				nextLatestSendIDs.Add(channelID, nextSendID + 1);
				return nextSendID;
			}

			// our first key, so start with minint
			nextLatestSendIDs.Add(channelID, int.MinValue + 1);
			// Sequences start at int.MinValue, the same value the receiver starts from in
			// getNextReadyOrderedMessage, so both ends agree on the first ID.
			return int.MinValue;
		}

		#region Ordered
		/// <summary>
		/// Increments the send ID for the specified channel.
		/// </summary>
		int getNextOrderedSendID (int channelID)
		{
			if (nextOrderedSendIDs.ContainsKey(channelID)) {
				// we have a key, so increment it and return it
				int nextSendID = nextOrderedSendIDs[channelID];
				nextOrderedSendIDs.Remove(channelID);
				nextOrderedSendIDs.Add(channelID, nextSendID + 1);
				return nextSendID;
			}

			// our first key, so start with minint
			nextOrderedSendIDs.Add(channelID, int.MinValue + 1);
			// Returns int.MinValue, then int.MinValue + 1, and so on, one step per call for each
			// channel.
			return int.MinValue;
		}

		#endregion
		#endregion
		#region Receiving Messages
		/// <summary>
		/// Receive an untracked message intended for the specified channel.
		/// </summary>
		internal void processUntrackedMessage (ReceivedMessage rm)
		{
			BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
			int channelID = br.ReadInt32();
			if (ChannelIsOpen(channelID)) {
				Win32RemoteChannel wrc = channels[channelID];
				// The payload is everything left after the header, so a message may be empty.
				byte[] data = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
				wrc.processMessage(data, TransmitMode.Untracked);
			}
		}
		/// <summary>
		/// Receive a tracked message intended for the specified channel.
		/// </summary>
		internal void processTrackedMessage (ReceivedMessage rm)
		{
			BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
			int channelID = br.ReadInt32();
			if (ChannelIsOpen(channelID)) {
				Win32RemoteChannel wrc = channels[channelID];
				byte[] data = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
				wrc.processMessage(data, TransmitMode.Tracked);
			}
		}
		/// <summary>
		/// Receive a latest message intended for the specified channel.
		/// </summary>
		internal void processLatestMessage (ReceivedMessage rm)
		{
			BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
			int channelID = br.ReadInt32();
			int messageID = br.ReadInt32();
			// The ID is recorded even when the channel is closed, so a later older message on that
			// channel is still rejected.
			if (setReceivedLatestMessage(channelID, messageID) && ChannelIsOpen(channelID)) {
				Win32RemoteChannel wrc = channels[channelID];
				byte[] data = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
				wrc.processMessage(data, TransmitMode.Latest);
			}
		}
		/// <summary>
		/// Set a message as the last message received from the remote client on the specified channel and return true.
		/// </summary>
		/// <remarks>
		/// If the message with the specified lastest ID is already set as the latest message, or is an ID earlier than
		/// that ID, this will return false.
		/// </remarks>
		bool setReceivedLatestMessage (int channelID, int messageID)
		{
			if (receivedLatestMessages.ContainsKey(channelID)) {
				// we already have this key, so don't return true unless the new ID is higher than the stored one
				int lastMessageID = receivedLatestMessages[channelID];
				// Strictly greater, so a duplicate of the newest message is dropped as well.
				if (messageID > lastMessageID) {
					receivedLatestMessages.Remove(channelID);
					receivedLatestMessages.Add(channelID, messageID);
					return true;
				}
				return false;
			}
			receivedLatestMessages.Add(channelID, messageID);
			return true;
		}

		/// <summary>
		/// Receive a garaunteed message intended for the specified channel.
		/// </summary>
		internal void processGaraunteedMessage (ReceivedMessage rm)
		{
			BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
			int channelID = br.ReadInt32();
			if (ChannelIsOpen(channelID)) {
				Win32RemoteChannel wrc = channels[channelID];
				byte[] data = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
				wrc.processMessage(data, TransmitMode.Garaunteed);
			}
		}
		/// <summary>
		/// Receive an ordered message intended for the specified channel.
		/// </summary>
		internal void processOrderedMessage (ReceivedMessage rm)
		{
			BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
			int channelID = br.ReadInt32();
			int messageID = br.ReadInt32();
			addReceivedOrderedMessage(channelID, messageID, br);
			deliverOrderedMessages(channelID);
		}
		#region Ordered
		/// <summary>
		/// Adds a message to the list of received ordered messages.
		/// </summary>
		void addReceivedOrderedMessage (int channelID, int messageID, BinaryReader stream)
		{
			if (receivedOrderedMessages.ContainsKey(channelID)) {
				Dictionary<int, BinaryReader> channel = receivedOrderedMessages[channelID];

				// A duplicate ID keeps the reader that arrived first.
				if (!channel.ContainsKey(messageID)) {
					channel.Add(messageID, stream);
				}
			} else {
				Dictionary<int, BinaryReader> channel = new Dictionary<int, BinaryReader>();
				channel.Add(messageID, stream);
				
				receivedOrderedMessages.Add(channelID, channel);
			}
		}

		/// <summary>
		/// Returns the specified received ordered message.
		/// </summary>
		/// <remarks>
		/// If this throws a KeyNotFoundException, make sure to call checkOrderedMessageReceived like you should!
		/// </remarks>
		BinaryReader getReceivedOrderedMessage (int channelID, int messageID)
		{
			// Throws KeyNotFoundException unless checkOrderedMessageReceived returned true for the
			// same pair.
			return (receivedOrderedMessages[channelID])[messageID];
		}

		/// <summary>
		/// Returns true if the specified ordered message was received.
		/// </summary>
		bool checkOrderedMessageReceived (int channelID, int messageID)
		{
			return (receivedOrderedMessages.ContainsKey(channelID) && receivedOrderedMessages[channelID].ContainsKey(messageID));
		}
		/// <summary>
		/// Delivers all ready ordered messages to the specified channel.
		/// </summary>
		void deliverOrderedMessages (int channelID)
		{
			int messageID;
			// Delivers the run of consecutive IDs held from the expected one onward. With the next
			// expected ID at 5 and IDs 5, 6 and 8 held, 5 and 6 are delivered and 8 waits for 7.
			while (checkOrderedMessageReceived(channelID, messageID = getNextReadyOrderedMessage(channelID))) {
				// a message followed in line, de-queue it and send it off!
				BinaryReader stream = getReceivedOrderedMessage(channelID, messageID);

				// The expected ID still advances when the channel is closed, so the message is
				// skipped rather than holding up the sequence.
				if (ChannelIsOpen(channelID)) {
					Win32RemoteChannel wrc = channels[channelID];
					byte[] data = stream.ReadBytes((int)(stream.BaseStream.Length - stream.BaseStream.Position));
					wrc.processMessage(data, TransmitMode.Ordered);
				}

				// Delivered entries are removed from receivedOrderedMessages, and the next expected
				// ID moves forward.
				receivedOrderedMessages[channelID].Remove(messageID);
				advanceNextReadyOrderedMessage(channelID);
			}
		}

		/// <summary>
		/// Advances the next ready ordered message for the specified channel.
		/// </summary>
		void advanceNextReadyOrderedMessage (int channelID)
		{
			int nextMessageID = getNextReadyOrderedMessage(channelID) + 1;
			if (nextReadyOrderedMessages.ContainsKey(channelID)) {
				nextReadyOrderedMessages.Remove(channelID);
			}
			nextReadyOrderedMessages.Add(channelID, nextMessageID);
		}

		/// <summary>
		/// Returns the ID of the next ready ordered message for the specified channel.
		/// </summary>
		int getNextReadyOrderedMessage (int channelID)
		{
			if (nextReadyOrderedMessages.ContainsKey(channelID)) {
				return nextReadyOrderedMessages[channelID];
			} else {
				// A channel with nothing delivered yet expects int.MinValue, the sender's first
				// ID.
				return int.MinValue;
			}
		}
		#endregion
		#endregion
		#region Client info (used internally)
		/// <summary>
		/// Add a ping time to the ping time average.
		/// </summary>
		internal void addPingTime (int time, int timestamp)
		{
			pingTimes.Enqueue(time);
			totalPingTime += time;
			// we're going to keep this dirt CHEAP!
			while (pingTimes.Count > 20) {
				totalPingTime -= pingTimes.Dequeue();
			}
			latestPingTimestamp = timestamp;
		}
		/// <summary>
		/// Get the number of ping values that are actually used to calculate the average ping.
		/// </summary>
		internal int getPingTimeCount ()
		{
			return pingTimes.Count;
		}
		/// <summary>
		/// Get the timestamp on the most recent ping.
		/// </summary>
		internal int getLatestPingTimestamp ()
		{
			return latestPingTimestamp;
		}
		#endregion
		#endregion
	}
}
