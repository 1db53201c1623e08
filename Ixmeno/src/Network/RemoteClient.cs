using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Ixmeno.Network
{
    /// <summary>
    /// This class represents a remote client and allows a server to send messages to and
    /// from the client.
    /// </summary>
    /// <remarks>
    /// The class itself should never be instantiated.  Only the <see cref="NetworkMessenger"/>
    /// should create instances of this class.
    /// </remarks>
    public abstract class RemoteClient : Client, IEnumerable<RemoteChannel>
    {
        /// <summary>
        /// The parameterless form sends an empty final message at priority 0, so the overload below
        /// never gets a null message from here.
        /// </summary>
        public override void Disconnect()
        {
            this.Disconnect(new byte[0], 0);
        }

        /// <summary>
        /// Disconnects the client and optionally sends a final message to the client.
        /// </summary>
        /// <param name="message">A message to send.</param>
        /// <param name="priority">The priority of the message.</param>
        public void Disconnect(byte[] message, int priority)
        {
            // The connection is held by the messenger and looked up by UniqueID. This object keeps
            // no socket state of its own.
            this.Messenger.DisconnectClient(this.UniqueID, message, priority);
        }

        /// <summary>
        /// Opens an outgoing channel with the specified characteristics.
        /// </summary>
        /// <param name="mode">The <see cref="TransmitMode"/> to use for transmitting data on the channel.</param>
        /// <param name="priority">The priority of messages sent from the channel.</param>
        /// <returns>The Channel that was opened.</returns>
        /// <remarks>
        /// ChannelIDs of a local client and its remote clients must agree and therefore
        /// there must exist some method by which new ChannelIDs are distributed to remote
        /// clients.  That method is provided by this method.  By using this method new
        /// channels will automatically get the next available ChannelID.  This id can be
        /// obtained by accessing the ID property of the returned Channel object.
        /// </remarks>
        public RemoteChannel OpenChannel(TransmitMode mode, int priority)
        {
            // The id comes from GetUniqueChannelID, so callers of this overload do not choose one
            // themselves.
            return this.OpenChannel(this.GetUniqueChannelID(), mode, priority);
        }

        /// <summary>
        /// Opens an outgoing channel with the specified characteristics on the specified remote client.
        /// </summary>
        /// <param name="id">The ID of the channel</param>
        /// <param name="mode">The <see cref="TransmitMode"/> to use for transmitting data on the channel.</param>
        /// <param name="priority">The priority of messages sent from the channel.</param>
        /// <returns>The Channel that was opened.</returns>
        public abstract RemoteChannel OpenChannel(int id, TransmitMode mode, int priority);

        /// <summary>
        /// Returns the open outgoing channel with the specified id on the current remote client.
        /// </summary>
        /// <param name="id">The ID of the channel obtained.</param>
        /// <returns>The specified Channel for transferring data from this client to a client
        /// specified while creating the Channel via OpenChannels().</returns>
        /// <remarks>
        /// Note that both the local AND the remote client MUST have the channel open for messages
        /// to be actually sent to or from the client.  Once a channel has been opened for
        /// transferring messages to or from a client, it must be closed with CloseChannel() to
        /// free system resources.<br/>
        /// Before a Channel can be returned, it must first be opened via OpenChannel().
        /// </remarks>
        public abstract RemoteChannel GetChannelByID(int id);

        /// <summary>
        /// Returns an array of all the outgoing channels on the current remote client.
        /// </summary>
        /// <returns>An array of all the Channels on the remote client.</returns>
        public abstract RemoteChannel[] GetChannels();

        /// <summary>
        /// Allows iteration through all of the outgoing channels on the current remote client.
        /// </summary>
        /// <returns>An IEnumerator for all the Channels on the client.</returns>
        public abstract IEnumerator<RemoteChannel> GetEnumerator();

        /// <summary>
        /// Accessor that returns the IPAddress of a remote client.
        /// </summary>
        public abstract IPAddress IPAddress { get; }

        /// <summary>
        /// Accessor that returns the the IP port on which a remote client is connected
        /// and communicating with.
        /// </summary>
        public abstract int Port { get; }

        /// <summary>
        /// Returns the messenger that created this RemoteClient.
        /// </summary>
        public abstract NetworkMessenger Messenger { get; } // Required for protected method implementation.

        /// <summary>
        /// A boolean that gets true if the client is connected and false if the client is not.
        /// </summary>
        public override bool IsConnected { get { return this.Messenger.ClientIsConnected(this.UniqueID); } }

        /// <summary>
        /// Returns the current rate the data is being sent from the server to this remote client.
        /// </summary>
        public abstract int SendRate { get; }

        #region implementation of Client
        /// <summary>
        /// The Client hooks below forward to the typed public members, so the base class works with
        /// RemoteChannel instances as ClientChannel.
        /// </summary>
        protected override ClientChannel openClientChannel(int id, TransmitMode mode, int priority)
        {
            return this.OpenChannel(id, mode, priority);
        }
        protected override ClientChannel getClientChannelByID(int id)
        {
            return this.GetChannelByID(id);
        }
        protected override ClientChannel[] getClientChannels()
        {
            return this.GetChannels();
        }
        protected override IEnumerator<ClientChannel> getClientChannelEnumerator()
        {
            // Enumeration is lazy: channels are read when the caller iterates, not when this hook
            // is called.
            foreach (RemoteChannel cc in this)
                yield return cc;
        }
        protected override Messenger getMessenger()
        {
            return this.Messenger;
        }
        #endregion
    }
}
