using System.Collections.Generic;

namespace Ixmeno.Network
{
	/// <summary>
	/// Something that opens and keeps channels: a client, a broadcaster or a multicaster.
	/// </summary>
	public interface IChannelManager : IEnumerable<Channel>
	{
		/// <summary>Opens a channel with the specified id.</summary>
		Channel OpenChannel(int id, TransmitMode mode, int priority);
		/// <summary>Opens a channel with a free id.</summary>
		Channel OpenChannel(TransmitMode mode, int priority);
		/// <summary>Closes the channel with the specified id.</summary>
		void CloseChannel(int id);
		/// <summary>Whether the channel with the specified id is open.</summary>
		bool ChannelIsOpen(int id);
		/// <summary>Returns the open channel with the specified id.</summary>
		Channel GetChannelByID(int id);
		/// <summary>Returns all open channels.</summary>
		Channel[] GetChannels();
	}
}
