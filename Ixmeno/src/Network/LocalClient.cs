using System;
using System.Collections.Generic;

namespace Ixmeno.Network
{
    /// <summary>
    /// Provides a mechanism for sending messages to a remote client via a local client channel.
    /// </summary>
    public class LocalClient : Client, IEnumerable<LocalChannel>
    {
        /// <summary>
        /// Creates a local client owned by the specified messenger.
        /// </summary>
        /// <param name="messenger">The messenger that owns this client.</param>
        internal LocalClient(Messenger messenger)
        {
            this.messenger = messenger;
        }
        /// <summary>
        /// Pairs two in-process clients with each other. The link is set on both sides, so messages
        /// queued on either one reach the other through sendMessages.
        /// </summary>
        internal LocalClient(Messenger messenger, LocalClient target)
            : this(messenger)
        {
            // A client that already has a partner is refused, so an existing pair cannot be taken
            // over by a third client.
            if (target.target == null)
            {
                target.target = this;
                this.target = target;
            }
            else
            {
                throw new Exception("Internal error: the specified target already has a target.");
            }
        }

        #region Public Methods
        public override void Disconnect()
        {
            this.messenger.DisconnectClient(this.UniqueID);
        }
        /// <summary>
        /// Opens a channel with the specified characteristics.
        /// </summary>
        /// <param name="id">The id of the channel to open.</param>
        /// <param name="mode">The TransmitMode for the channel to use.</param>
        /// <param name="priority">The priority that the channel should use.</param>
        /// <returns>The open channel.</returns>
        /// <remarks>
        /// Messages are only sent over a particular channel when both the local and
        /// remote ends of the channel are open.<br/>
        /// Keep in mind that once a LocalChannel is opened and data transfer on the
        /// channel is finished, the LocalChannel must be closed via CloseChannel().
        /// </remarks>
        public LocalChannel OpenChannel(int id, TransmitMode mode, int priority)
        {
            // The id check runs before the connection check, so a duplicate id is reported even on
            // a disconnected client.
            if (!IDIsFree(id))
                throw new System.InvalidOperationException("Cannot open channel '" + id + "' because that channel is already open.");
            if (!this.IsConnected)
                throw new InvalidOperationException("Cannot open a channel on an unconnected client.");
            LocalChannel lc = new LocalChannel(this, id, mode, priority);
            this.channels.Add(id, lc);
            return lc;
        }
        /// <summary>
        /// Opens a channel with the specified characteristics.
        /// </summary>
        /// <param name="mode">The TransmitMode for the channel to use.</param>
        /// <param name="priority">The priority that the channel should use.</param>
        /// <returns>The open channel.</returns>
        /// <remarks>
        /// Messages are only sent over a particular channel when both the local and
        /// remote ends of the channel are open.<br/>
        /// Keep in mind that once a LocalChannel is opened and data transfer on the
        /// channel is finished, the LocalChannel must be closed via CloseChannel().
        /// </remarks>
        public LocalChannel LocalChannel(TransmitMode mode, int priority)
        {
            // Behaves like OpenChannel with an id, except that the id is taken from
            // GetUniqueChannelID.
            return this.OpenChannel(this.GetUniqueChannelID(), mode, priority);
        }
        /// <summary>
        /// Closes the specified open LocalChannel on this client.
        /// </summary>
        /// <param name="id">The id of the LocalChannel to close.</param>
        public override void CloseChannel(int id)
        {
            // ChannelIsOpen also requires a connection. After a disconnect this throws, even for a
            // channel still registered here.
            if (!this.ChannelIsOpen(id))
                throw new InvalidOperationException("Cannot close channel '" + id + "' because it is not open.");
            this.channels.Remove(id);
        }
        public override bool ChannelIsOpen(int id)
        {
            // A channel stays in the dictionary after the client disconnects. It only counts as
            // open while the connection holds.
            return this.channels.ContainsKey(id) && this.IsConnected;
        }
        public LocalChannel GetChannelByID(int id)
        {
            if (!this.ChannelIsOpen(id))
                throw new InvalidOperationException("Specified channel '" + id + "' is not open.");
            return this.channels[id];
        }
        public LocalChannel[] GetChannels()
        {
            // Returns a copy, so changing the array does not open or close channels.
            List<LocalChannel> ret = new List<LocalChannel>(this.channels.Values);
            return ret.ToArray();
        }
        public IEnumerator<LocalChannel> GetEnumerator()
        {
            // This is a live view of the dictionary: opening or closing a channel during
            // enumeration makes the enumerator throw.
            return this.channels.Values.GetEnumerator();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Accessor function for a client's unique integer identification number.
        /// </summary>
        public override int UniqueID { get { return this.target.messenger.UniqueID; } }
        /// <summary>
        /// Returns the messenger for the target client.
        /// </summary>
        public Messenger TargetClient { get { return this.target.messenger; } }
        /// <summary>
        /// UniqueID is the partner's messenger id, so this asks this client's messenger about the
        /// partner. A client built without a partner has no id to ask with.
        /// </summary>
        public override bool IsConnected { get { return this.messenger.ClientIsConnected(this.UniqueID); } }
        /// <summary>
        /// Delivery is an in-memory queue hand-off, so no latency or loss is reported.
        /// </summary>
        public override int Latency { get { return 0; } }
        public override float PacketLoss { get { return 0.0F; } }
        #endregion

        #region Internal Stuff
        /// <summary>
        /// Moves every outgoing message to the partner's incoming queue in order. Nothing reaches a
        /// channel until the partner calls receiveMessages.
        /// </summary>
        internal void sendMessages()
        {
            while (true)
            {
                QueuedLocalMessage qm;
                lock (this)
                {
                    if (this.queuedOutgoingMessages.Count == 0)
                        break;
                    qm = this.queuedOutgoingMessages.Dequeue();
                }
                lock (this.target)
                {
                    this.target.queuedIncomingMessages.Enqueue(qm);
                }
            }
        }
        /// <summary>
        /// Messages for a channel that is not open are dropped rather than kept for later. This
        /// includes every message that arrives while disconnected.
        /// </summary>
        internal void receiveMessages()
        {
            while (true)
            {
                QueuedLocalMessage qm;
                lock (this)
                {
                    if (this.queuedIncomingMessages.Count == 0)
                        break;
                    qm = this.queuedIncomingMessages.Dequeue();
                }
                if (this.ChannelIsOpen(qm.Channel))
                    this.GetChannelByID(qm.Channel).receiveMessage(qm.Data, qm.Mode);
            }
        }
        internal void enqueueMessage(LocalChannel channel, byte[] data)
        {
            lock (this)
            {
                // The channel id and mode are captured now. The data array is stored as given, so
                // the caller must not change it before delivery.
                QueuedLocalMessage qm = new QueuedLocalMessage();
                qm.Channel = channel.UniqueID;
                qm.Mode = channel.TransmitMode;
                qm.Data = data;
                this.queuedOutgoingMessages.Enqueue(qm);
            }
        }
        private LocalClient target;
        private Dictionary<int, LocalChannel> channels = new Dictionary<int, LocalChannel>();
        private Messenger messenger;
        private Queue<QueuedLocalMessage> queuedOutgoingMessages = new Queue<QueuedLocalMessage>();
        private Queue<QueuedLocalMessage> queuedIncomingMessages = new Queue<QueuedLocalMessage>();
        #endregion

        #region implementation of Client
        protected override ClientChannel openClientChannel(int id, TransmitMode mode, int priority)
        {
            return this.OpenChannel(id, mode, priority);
        }
        protected override ClientChannel getClientChannelByID(int id)
        {
            // Reads the dictionary directly: an unknown id throws KeyNotFoundException, and the
            // connection is not checked.
            return this.channels[id];
        }
        protected override ClientChannel[] getClientChannels()
        {
            return this.GetChannels();
        }
        protected override IEnumerator<ClientChannel> getClientChannelEnumerator()
        {
            foreach (LocalChannel lc in this)
                yield return lc;
        }
        protected override Messenger getMessenger()
        {
            return this.messenger;
        }
        #endregion
    }
}
