using System;

namespace Ixmeno.Network
{
    /// <summary>
    /// Provides a forwarding channel relay between multiple channels.
    /// </summary>
    public class ChannelHub : ChannelGroup
    {
        /// <summary>
        /// Forwarding is on by default.
        /// </summary>
        private Boolean reflect = true;

        /// <summary>
        /// Constructs a new, empty ChannelHub.
        /// </summary>
        public ChannelHub()
        {
        }

        /// <summary>
        /// Constructs a new ChannelHub populated with the specified channels.
        /// </summary>
        /// <param name="channels">Channels to be added to the hub.</param>
        public ChannelHub(params IChannel[] channels)
        {
            foreach (IChannel c in channels)
                this.Add(c);
        }

        /// <summary>
        /// Whether received messages should be forwarded to the other hub channels.
        /// </summary>
        public Boolean ReflectMessages
        {
            get { return this.reflect; }
            set { this.reflect = value; }
        }

        #region overrides
        /// <summary>
        /// Forwards the message to all other hub channels if forwarding is
        /// enabled, then invokes the base class code to deliver the event to listeners.
        /// </summary>
        /// <param name="sender">The channel that received the message.</param>
        /// <param name="e">Event arguments that describe the message.</param>
        protected override void onMessageReceived(Object sender, MessageReceivedEventArgs e)
        {
            // Forwards to every hub channel except the one the message came from, so a message
            // isn't sent straight back to its source.
            IChannel sendCh = sender as IChannel;
            if (this.reflect)
                foreach (IChannel ch in this)
                    if (ch != sendCh)
                        ch.SendMessage(e.Data);
            // Listeners are notified after forwarding, whether or not forwarding is on.
            base.onMessageReceived(sendCh, e);
        }
        #endregion
    }
}
