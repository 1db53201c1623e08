/*
 * A LocalClient channel that keeps received messages in a locked queue until the caller takes them
 * out. Incoming data arrives through receiveMessage, which drops messages whose transmit mode
 * differs from the channel's and lets invokeMessageReceived clear queueMessage to keep a message
 * off the queue. ReceiveMessage takes the oldest queued message. Sending, closing and the open
 * check are all passed to the owning client, keyed by this channel's id.
 */
using System;
using System.Collections.Generic;

namespace Ixmeno.Network
{    
    public class LocalChannel : ClientChannel
    {
        private LocalClient client;
        private int id;
        private TransmitMode mode;
        private int priority;
        private Queue<byte[]> messages = new Queue<byte[]>();

        internal LocalChannel(LocalClient client, int id, TransmitMode mode, int priority)
        {
            this.client = client;
            this.id = id;
            this.mode = mode;
            this.priority = priority;
        }

        public override void Close()
        {
            client.CloseChannel(id);
        }
        /// <summary>
        /// Throws when the queue is empty, so callers should check QueuedMessageCount first.
        /// invokeMessageDequeued runs after the lock is released.
        /// </summary>
        public override byte[] ReceiveMessage()
        {
            byte[] result;
            lock (messages)
            {
                if (messages.Count == 0)
                    throw new InvalidOperationException("There are no queued messages to receive.");
                result = messages.Dequeue();
            }
            invokeMessageDequeued();
            return result;
        }

        public override int QueuedMessageCount { get { return messages.Count; } }
        public override Messenger Messenger { get { return client.Messenger; } }
        public override bool IsOpen { get { return client.ChannelIsOpen(id); } }
        public override TransmitMode TransmitMode { get { return mode; } }
        public override int Priority { get { return priority; } set { priority = value; } }
        public override int UniqueID { get { return id; } }

        internal void receiveMessage(byte[] data, TransmitMode mode)
        {
            // A message sent with any other mode is discarded silently and never reaches the
            // handlers or the queue.
            if (mode == this.mode)
            {
                bool queueMessage = true;
                invokeMessageReceived(data, ref queueMessage);
                if (queueMessage)
                    lock (messages)
                        messages.Enqueue(data);
            }
        }
        protected override void sendMessage(byte[] message)
        {
            client.enqueueMessage(this, message);
        }
        protected override Client getClient()
        {
            return client;
        }

    }
}
