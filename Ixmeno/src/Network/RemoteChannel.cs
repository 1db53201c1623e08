namespace Ixmeno.Network
{
    /// <summary>
    /// Represents a channel that is embodied in a RemoteClient.
    /// </summary>
    /// <remarks>
    /// <para>The channel is also associated with the RemoteClient's host, which
    /// may be a local or remote Client object.  Though this object cannot receive
    /// messages, it can send messages to provide a useful object oriented
    /// architecture for client-to-server communications.</para>
    /// </remarks>
    public abstract class RemoteChannel : ClientChannel
    {
        #region public members
        /// <summary>
        /// The RemoteClient object to which the channel is connected.
        /// </summary>
        public abstract RemoteClient Client { get; }
        #endregion

        #region override Client getClient()
        /// <summary>
        /// Implements ClientChannel.getClient by returning the remote channel's
        /// Client property.
        /// </summary>
        /// <returns>The remote channel's Client property.</returns>
        protected override Client getClient()
        {
            // Returns the RemoteClient property, which hides ClientChannel.Client, so the base
            // Client getter resolves to the remote client.
            return this.Client;
        }
        #endregion
    }
}
