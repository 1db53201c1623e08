using System;
using Ixmeno.Serialization;

namespace Ixmeno.Network
{
    /// <summary>
    /// Provides a common base for all classes that represent a networking channel.
    /// </summary>
    /// <remarks>
    /// <para>Channels come in many shapes and colors, from simple to complex.
    /// In all cases, however, data may be sent and recieved through the
    /// Channel object, which is ultimately responsible for its delivery.</para>
    /// </remarks>
    public abstract class Channel : IChannel
    {
        //Why is this class abstract?
        //Because I want all the message controlling machinery (queued messages, 
        //MessageReceived and MessageDequeued events, listeners, etc.) to be implemented in 
        //this class, thereby freeing any implementing classes
        //from the tediousness of writing such mechanics -- they only need to implement the
        //code that sends and receives data.

        #region public members
        /// <summary>
        /// Sends a byte array as a message.
        /// </summary>
        /// <param name="message">Byte array to send.</param>
        public void SendMessage(byte[] message)
        {
            // Every SendMessage overload ends up here, so an unopened channel always throws before
            // any data reaches sendMessage.
            if (!this.IsOpen)
                throw new InvalidOperationException("Cannot send messages on an unopened channel.");
            this.sendMessage(message);
        }

        /// <summary>
        /// Compacts a portion of the specified message into a byte array and sends it.
        /// </summary>
        /// <param name="message">Byte array of which to send part.</param>
        /// <param name="startIndex">Beginning of the div to send.</param>
        /// <param name="length">Number of bytes to send.</param>
        public void SendMessage(byte[] message, int startIndex, int length)
        {
            // Copies the requested slice into a new array so implementations always receive a
            // whole array of exactly that length.
            byte[] msg = new byte[length];
            Array.Copy(message, startIndex, msg, 0, length);
            this.SendMessage(msg);
        }

        /// <summary>
        /// Serializes and sends an object as a message.
        /// </summary>
        /// <param name="s">Serializer to use for serialization of the object.</param>
        /// <param name="obj">Object to serialize and send.</param>
        public void SendMessage(Serializer s, Object obj)
        {
            this.SendMessage(s.BinarySerialize(obj));
        }

        /// <summary>
        /// Gets an incoming object message and deserializes it.
        /// </summary>
        /// <param name="s">Serializer to use for deserialization.</param>
        /// <param name="t">Type of object expected.</param>
        /// <returns>Deserialized message object.</returns>
        public object ReceiveMessage(Serializer s, Type t)
        {
            return s.BinaryDeserialize(this.ReceiveMessage(), t);
        }

        /// <summary>
        /// Retrieves the next incoming message from the queue.
        /// </summary>
        /// <returns>Byte array containing the message.</returns>
        public abstract byte[] ReceiveMessage();

        /// <summary>
        /// Occurs whenever the channel receives a message.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Occurs whenever the channel receives a queued message is dequeued.
        /// </summary>
        public event EventHandler<EventArgs> MessageDequeued;

        /// <summary>
        /// The number of messages currently queued for this channel.
        /// </summary>
        public abstract int QueuedMessageCount { get; }

        /// <summary>
        /// Closes the channel.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// The object that sends and receives messages.
        /// </summary>
        public abstract Messenger Messenger { get; }

        /// <summary>
        /// Whether the channel is open.
        /// </summary>
        public abstract bool IsOpen { get; }

        /// <summary>
        /// The transmission mode of the channel.
        /// </summary>
        /// <seealso cref="TransmitMode"/>
        public abstract TransmitMode TransmitMode { get; }

        /// <summary>
        /// Priority of the channel -- higher priority data should be sent before lower
        /// priority data.
        /// </summary>
        /// <remarks>
        /// Priority numbers should range from 0 to 255, with 128 as the baseline for
        /// normal priority messages.  All messages on a channel will have at least that
        /// priority.  For instance, if a channel has a priority of 78, all of its outgoing
        /// messages will have a priority of at least 78.
        /// </remarks>
        public abstract int Priority { get; set; }
        #endregion

        #region abstract void sendMessage(byte[] message)
        /// <summary>
        /// Implemented by inheritors to send a message across the channel.
        /// </summary>
        /// <param name="message">Byte array containing the message.</param>
        protected abstract void sendMessage(byte[] message);
        #endregion

        #region protected void invokeMessageReceived(byte[] message, int senderID, refbool enqueue)
        /// <summary>
        /// Call when a message is received, to invoke the MessageReceived event.
        /// </summary>
        /// <param name="message">Byte array containing the message.</param>
        /// <param name="senderID">The client who sent the message.</param>
        /// <param name="enqueue">Whether the message should be queued or not.</param>
        protected void invokeMessageReceived(byte[] message, Int32 senderID, ref Boolean enqueue)
        {
            // Handlers may change e.Enqueue; the final value is written back through the ref
            // parameter so the caller knows whether to queue the message. With no handlers it
            // stays unchanged.
            if (this.MessageReceived != null)
            {
                MessageReceivedEventArgs e = new MessageReceivedEventArgs(message, senderID, enqueue);
                this.MessageReceived(this, e);
                enqueue = e.Enqueue;
            }
        }
        #endregion

        #region protected void invokeMessageDequeued()
        /// <summary>
        /// Override to call when a message is dequeued to invoke the MessageDequeued event.
        /// </summary>
        protected virtual void invokeMessageDequeued()
        {
            if (this.MessageDequeued != null)
                this.MessageDequeued(this, EventArgs.Empty);
        }
        #endregion

        #region IChannel Members
        /// <summary>
        /// Disposing a channel simply closes it.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Close();
        }
        #endregion
    }
}
