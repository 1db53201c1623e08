using System;
using System.Collections.Generic;

namespace Ixmeno.Network
{
	/// <summary>
	/// Provides a means of sending broadcast channels.
	/// </summary>
    public abstract class Broadcaster : IChannelManager, IEnumerable<Channel>, IEnumerable<BroadcastChannel>
	{
		/// <summary>
		/// Opens a new broadcast channel with the given id and port.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="port"></param>
		/// <param name="priority"></param>
		/// <returns></returns>
        public abstract BroadcastChannel OpenChannel(int id, int port, int priority);

		/// <summary>
		/// Closes the broadcast channel with the given ID.
		/// </summary>
		/// <param name="id"></param>
        public abstract void CloseChannel(int id);

		/// <summary>
		/// True if there is an open BroadcastChannel with the given id.  
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
        public abstract bool ChannelIsOpen(int id);

		/// <summary>
		/// Gets the broadcast channel with the given id.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
        public abstract BroadcastChannel GetChannelByID(int id);

		/// <summary>
		/// Gets all of the open broadcast channels.
		/// </summary>
		/// <returns></returns>
        public abstract BroadcastChannel[] GetChannels();

		/// <summary>
		/// Gets an enumerator for the open broadcast channels.
		/// </summary>
		/// <returns></returns>
        public abstract IEnumerator<BroadcastChannel> GetEnumerator();

		/// <summary>
		/// Gets the messenger associated with this broadcaster.
		/// </summary>
        public abstract NetworkMessenger Messenger { get; }

        #region IChannelManager Members

		/// <summary>
		/// Broadcast channels take the untracked mode only; any other mode throws ArgumentException
		/// rather than opening a channel.
		/// </summary>
		Channel IChannelManager.OpenChannel(int id, TransmitMode mode, int priority)
        {
            if (mode == TransmitMode.Untracked)
                return OpenChannel(id, priority);
            else throw new ArgumentException("Broadcast channels must use the untracked transmit mode.");
        }
		/// <summary>
		/// Opens a new broadcast channel with the given id on the messenger's port.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="priority"></param>
		/// <returns></returns>
        public BroadcastChannel OpenChannel(int id, int priority)
        {
            // With no port given, the messenger's port is used, so Messenger must be set before
            // this is called.
            return OpenChannel(id, this.Messenger.Port, priority);
        }

        Channel IChannelManager.OpenChannel(TransmitMode mode, int priority)
        {
            if (mode == TransmitMode.Untracked)
                return OpenChannel(priority);
            else throw new ArgumentException("Broadcast channels must use the untracked transmit mode.");
        }

		/// <summary>
		/// Opens a new broadcast channel with a unique ID.
		/// </summary>
		/// <param name="priority"></param>
		/// <returns></returns>
        public BroadcastChannel OpenChannel(int priority)
        {
            // The ID is found first, then opened; between the two steps another caller could take
            // the same ID.
            return OpenChannel(GetUniqueChannelID(), priority);
        }

        Channel IChannelManager.GetChannelByID(int id)
        {
            return GetChannelByID(id);
        }

        Channel[] IChannelManager.GetChannels()
        {
            return GetChannels();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        IEnumerator<Channel> IEnumerable<Channel>.GetEnumerator()
        {
            // Each BroadcastChannel is handed out as a plain Channel through the typed enumerator.
            foreach (BroadcastChannel channel in this)
                yield return channel;
        }

        #endregion

		/// <summary>
		/// True if there is no open BroadcastChannel with the given id.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
        public bool IDIsFree(int id)
        {
            return !this.ChannelIsOpen(id);
        }

		/// <summary>
		/// Gets a free id.
		/// </summary>
		/// <returns></returns>
        public int GetUniqueChannelID()
        {
            // The search starts at Int32.MinValue, so the first free ID handed out is usually
            // negative. When i reaches Int32.MaxValue, i++ wraps to MinValue, so the loop never
            // ends on its own, and the throw below is only reached if the loop is left some other
            // way.
            for (int i = Int32.MinValue; i <= Int32.MaxValue; i++)
                if (IDIsFree(i))
                    return i;
            throw new InvalidOperationException(
                "The maximum number of broadcast channels (" + UInt32.MaxValue
                + ") are already open.");
        }
    }
}
