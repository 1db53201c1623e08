/*
 * Plain data records for the network layer. ClientInfo holds the mutable per-client send and
 * receive bookkeeping, and the other classes carry a message's bytes together with the
 * identifiers, times or priorities attached to it. Most record fields are readonly and set once in
 * a constructor; QueuedMessage.Priority and PendingConfirmation's last and next send times can
 * change afterwards.
 */
using System;
using System.Net;
using System.Collections.Generic;

using Ixmeno.Collections;

namespace Ixmeno.Network
{
	/// <summary>
	/// Per-client state: the next outgoing packet ID, which packets have arrived, confirmations
	/// still awaited, queued outgoing messages, fragment bookkeeping, sent and lost packet IDs, and
	/// send-rate fields. Every collection is created empty with the object, so none is null on a
	/// new client.
	/// </summary>
	internal class ClientInfo
	{
		public int NextPacketSendID = Int32.MinValue;
		public BoolTable ReceivedPackets = new BoolTable();

		public Dictionary<long, PendingConfirmation> PendingConfirmations = new Dictionary<long, PendingConfirmation>();
		public List<QueuedMessage> QueuedMessages = new List<QueuedMessage>();
		public List<FragmentHeader> FragmentHeaders = new List<FragmentHeader>();
		public Dictionary<int, MessageFragment> MessageFragments = new Dictionary<int, MessageFragment>();
		public Queue<int> SentPackets = new Queue<int>();
		public Queue<int> LostPackets = new Queue<int>();

		public int SendTracker;
		public int SendRate = 10000;
		public bool DontSend;
	}

	// Describes a queued message for a particular client.
	internal class QueuedMessage
	{
		public readonly byte[] Data;
		public readonly PacketType PacketType;
		public int Priority;

		public QueuedMessage(byte[] data, PacketType packetType, int priority)
		{
			Data = data;
			PacketType = packetType;
			Priority = priority;
		}
	}

	// When not fragmenting, describes a confirmable packet which has been sent, but not yet confirmed by a particular client.
	// When fragmenting, describes a particular confirmable fragment.
	internal class PendingConfirmation
	{
		/// <summary>
		/// TimeFirstSent is fixed at creation, while TimeLastSent and NextSendTime stay writable.
		/// </summary>
		public readonly int TimeFirstSent;
		public int TimeLastSent;
		public int NextSendTime;
		public readonly byte[] Data;

		public PendingConfirmation(int timeFirstSent, int nextSendTime, byte[] data)
		{
			TimeFirstSent = timeFirstSent;
			// A new confirmation has been sent exactly once, so its last send time starts equal to
			// its first.
			TimeLastSent = timeFirstSent;
			NextSendTime = nextSendTime;
			Data = data;
		}
	}

	internal class FragmentHeader
	{
		public readonly int IDLow;
		public readonly int IDHigh;
		public readonly int CreationTime;

		public FragmentHeader(int idLow, int idHigh, int creationTime)
		{
			IDLow = idLow;
			IDHigh = idHigh;
			CreationTime = creationTime;
		}
	}

	internal class MessageFragment
	{
		public readonly byte[] Data;
		public readonly int CreationTime;

		public MessageFragment(byte[] data, int creationTime)
		{
			Data = data;
			CreationTime = creationTime;
		}
	}

	internal class ConnectionRequest
	{
		public readonly byte[] Data;
		public readonly IPEndPoint TargetEP;

		public ConnectionRequest(byte[] data, IPEndPoint targetEP)
		{
			Data = data;
			TargetEP = targetEP;
		}
	}

	internal class ConnectionResponse
	{
		public readonly byte[] Data;
		public readonly int TargetID;

		public ConnectionResponse(byte[] data, int targetID)
		{
			Data = data;
			TargetID = targetID;
		}
	}

	internal class ReceivedMessage
	{
		public readonly byte[] Data;
		public readonly int SourceID;

		public ReceivedMessage(byte[] data, int sourceID)
		{
			Data = data;
			SourceID = sourceID;
		}
	}

	/// <summary>
	/// Adds a creation time to a received message while keeping the base record's data and source
	/// ID.
	/// </summary>
	internal class ReceivedMessageEx : ReceivedMessage
	{
		public readonly int CreationTime;

		public ReceivedMessageEx(byte[] data, int sourceID, int creationTime)
			: base(data, sourceID)
		{
			CreationTime = creationTime;
		}
	}

	internal class ReturnMessage
	{
		public readonly byte[] Data;
		public readonly int Priority;

		public ReturnMessage(byte[] data, int priority)
		{
			Data = data;
			Priority = priority;
		}
	}
}
