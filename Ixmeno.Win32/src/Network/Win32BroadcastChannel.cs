/*
 * Represents one broadcast channel. Outgoing messages go to the owning broadcaster tagged with the
 * channel's ID, current port and priority. Incoming messages are offered to the received event
 * before being queued for ReceiveBroadcastMessage.
 */
using System.Net.Sockets;
using System.Collections.Generic;

using Ixmeno.Collections;

namespace Ixmeno.Network
{
	public class Win32BroadcastChannel : BroadcastChannel
	{
		private Win32Broadcaster broadcaster;
		private Queue<ReceivedBroadcastMessage> messages = new Queue<ReceivedBroadcastMessage>();

		private int id;
		private int port;
		private int priority;

		internal Win32BroadcastChannel(Win32Broadcaster broadcaster, int id, int port, int priority)
		{
			this.broadcaster = broadcaster;
			this.id = id;
			this.port = port;
			this.priority = priority;
		}

		public override ReceivedBroadcastMessage ReceiveBroadcastMessage()
		{
			// Queue.Dequeue throws InvalidOperationException when nothing is queued, so
			// QueuedMessageCount must be above zero first.
			ReceivedBroadcastMessage message = messages.Dequeue();
			invokeMessageDequeued();
			return message;
		}

		public override int QueuedMessageCount { get { return messages.Count; } }
		public override int UniqueID { get { return id; } }
		public override int Port { get { return port; } set { port = value; } }
		public override int Priority { get { return priority; } set { priority = value; } }

		public override Broadcaster Broadcaster { get { return broadcaster; } }

		protected override void sendMessage(byte[] message)
		{
			broadcaster.enqueueBroadcastMessage(id, message, port, priority);
		}

		internal void processMessage(ReceivedBroadcastMessage message)
		{
			// Passed by reference, so the received-event call can set it to false and keep the
			// message out of the queue.
			bool enqueue = true;
			invokeMessageReceived(message.Data, message.SourceID, message.SourceEP, ref enqueue);
			if(enqueue)
				messages.Enqueue(message);
		}
	}
}
