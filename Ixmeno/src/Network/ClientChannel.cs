using System;

namespace Ixmeno.Network
{
    /// <summary>
    /// Represents a channel that is embodied in a Client.
    /// </summary>
    /// <remarks>
    /// <para>A ClientChannel is assciated with a specific Client object, that may
    /// exist locally or remotely.</para>
    /// </remarks>
    public abstract class ClientChannel : Channel
    {
        #region public members
        /// <summary>
        /// The unique identifier for the channel.
        /// </summary>
        /// <remarks>
        /// Unique IDs are used to refer to a channel so that many objects do not need
        /// to retain references to the channel object, itself.  Having a unique ID
        /// of<c> -1</c> means the channel is global to the entire network.  In other
        /// words, every system has a channel with that specific ID.
        /// </remarks>
        public abstract int UniqueID { get; }

        /// <summary>
        /// Closes the channel.
        /// </summary>
        /// <remarks>
        /// Closing is channel is essentially a call to
        /// <c>myClient.CloseChannel(myChannel.UniqueID)</c>.
        /// This is important to note for local pseudo-channels.
        /// </remarks>
        public override void Close()
        {
            // Closing goes through the client, so the client's table of channels stays the single
            // record of which channels are open.
            this.Client.CloseChannel(this.UniqueID);
        }

        /// <summary>
        /// Whether the channel is open.
        /// </summary>
        /// <remarks>
        /// <para>This test returns true only if the channel is currently open and its client
        /// has a channel with its unique ID that is this object.  Some operations on older
        /// instances of a channel may still function if
        /// <c>this.Client.ChannelIsOpen(this.UniqueID)<c> because a
        /// pseudo-instance may exist in place of the client's actual instance.</para>
        /// </remarks>
        public override bool IsOpen
        {
            //note:  this test is _intentionally_ different from the test used in the
            //get_IsOpen of MessageClientChannel -- in order to ensure dynamicity of
            //local pseudo-channels.
            get { return this.Client.ChannelIsOpen(this.UniqueID) && this.Client.GetChannelByID(this.UniqueID) == this; }
        }

        /// <summary>
        /// The Client object to which the channel is connected.
        /// </summary>
        public Client Client
        {
            // Goes through the virtual getClient so subclasses such as RemoteChannel can supply a
            // more specific client type.
            get { return this.getClient(); }
        }
        #endregion

        #region abstract Client getClient()
        /// <summary>
        /// Implemented by inheritors to retrieve the Client object for this channel.
        /// </summary>
        /// <returns>The appropriate client object.</returns>
        protected abstract Client getClient();
        #endregion

        #region protected void invokeMessageReceived(byte[] msg, refbool enqueue)
        /// <summary>
        /// Invokes the Channel class's invokeMessageReceived with sender
        /// automatically taken from the channel's client.
        /// </summary>
        /// <param name="message">Byte array containing the message.</param>
        /// <param name="enqueue">Whether the message should be queued or not.</param>
        protected void invokeMessageReceived(byte[] message, ref bool enqueue)
        {
            // The sender ID is the ID of this channel's client.
            base.invokeMessageReceived(message, this.Client.UniqueID, ref enqueue);
        }
        #endregion
    }
}
