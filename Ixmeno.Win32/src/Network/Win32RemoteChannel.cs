/*
 * Represents one numbered channel to a remote client with a fixed transmit mode. Outgoing messages
 * go to the remote client's queue for that mode, together with the channel id and the current
 * priority. Incoming messages arrive through processMessage, where receive handlers may veto them,
 * and wait in a FIFO queue until ReceiveMessage takes them.
 */
using System;
using System.Net.Sockets;

using System.Collections.Generic;

namespace Ixmeno.Network
{
	public class Win32RemoteChannel : RemoteChannel
	{
		#region Constructors

		internal Win32RemoteChannel(Win32NetworkMessenger host, Win32RemoteClient remote, int id, TransmitMode mode, int priority)
		{
			this.host = host;
			this.remote = remote;
			this.id = id;
			this.mode = mode;
			this.priority = priority;
		}

		#endregion

		#region Message methods

		public override byte[] ReceiveMessage()
		{
			// Callers should check QueuedMessageCount first, because an empty queue throws.
			if(messages.Count == 0)
			{
				throw new InvalidOperationException("There are no queued messages to receive.");
			}

			byte[] message = messages.Dequeue();
			invokeMessageDequeued();

			return message;
		}

		#endregion

		#region Properties

		public override int QueuedMessageCount { get { return messages.Count; } }

		public override int UniqueID { get { return id; } }

		public override Messenger Messenger { get { return host; } }

		public override RemoteClient Client { get { return remote; } }

		public override TransmitMode TransmitMode { get { return mode; } }

		/// <summary>
		/// Priority is read on every send, so a change applies only to later messages.
		/// </summary>
		public override int Priority { get { return priority; } set { priority = value; } }

		#endregion

		#region Private members

		protected override void sendMessage(byte[] message)
		{
			switch(mode)
			{
				case TransmitMode.Untracked:
					remote.enqueueUntrackedMessage(id, message, priority);
					break;

				case TransmitMode.Tracked:
					remote.enqueueTrackedMessage(id, message, priority);
					break;

				case TransmitMode.Latest:
					remote.enqueueLatestMessage(id, message, priority);
					break;

				case TransmitMode.Garaunteed:
					remote.enqueueGaraunteedMessage(id, message, priority);
					break;

				case TransmitMode.Ordered:
					remote.enqueueOrderedMessage(id, message, priority);
					break;

				default:
					throw new NotImplementedException("Unknown transmit mode: " + mode);
			}
		}

		private Win32NetworkMessenger host;
		private Win32RemoteClient remote;
		private int id;
		private TransmitMode mode;
		private int priority;

		private Queue<byte[]> messages = new Queue<byte[]>();

		#endregion

		#region Internal methods

		internal void processMessage(byte[] message, TransmitMode mode)
		{
			// Messages whose mode differs from the channel's are dropped silently. A handler that
			// sets receive to false keeps a matching message out of the queue.
			if(mode == this.mode)
			{
				bool receive = true;
				invokeMessageReceived(message, ref receive);
				if(receive)
				{
					messages.Enqueue(message);
				}
			}
		}

		#endregion
	}
}
