using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixmeno.Network
{
	/// <summary>The base class for all clients for a particular messenger connection system, such as a network connection.</summary>
	/// <remarks>A client to a IxmenoLite network connection. Represents another
	/// computer that is communicating with the local computer running this
	/// application.</remarks>
	public abstract class Client : IChannelManager, IEnumerable<Channel>, IEnumerable<ClientChannel>, IDisposable
	{
		/// <summary>The event for when the client has been disconnected.</summary>
		public event EventHandler<DisconnectedEventArgs> Disconnected;

		/// <summary>Disconnects the client from the host. This CANNOT be undone.</summary>
		void IDisposable.Dispose()
		{
			// Disposing disconnects for good, and a subclass without forced disconnects will throw
			// NotSupportedException here.
			Disconnect();
		}
		/// <summary>Disconnects the client from the host.</summary>
		/// <remarks>This CANNOT be undone.
		/// The changes made to the connection when it was made are
		/// undone. The absolute-most important of those is that the
		/// game will no longer recieve packets from this client.
		/// This should be done if the instance of ClientConnection
		/// is going to be thrown away, but the local game will
		/// continue to run.</remarks>
		/// <exception cref="NotSupportedException">If the sub-class does not support forced disconnects.</exception>
		public abstract void Disconnect();
		
		/// <summary>Invokes the disconnected event handler.</summary>
		/// <param name="cause">The reason the client was disconnected.</param>
		/// <param name="data">The data that came with the disconnection.</param>
		internal virtual void invokeDisconnected(DisconnectionCause cause, byte[] data)
		{
			// Skipped when nobody has subscribed.
			if (Disconnected != null)
				Disconnected(this, new DisconnectedEventArgs(cause, data));
		}
		
		/// <summary>Opens a channel to this client.</summary>
		Channel IChannelManager.OpenChannel(int id, TransmitMode mode, int priority)
		{
			// The explicit interface members pass through to the typed public versions, so both
			// paths give the same channel.
			return OpenChannel(id, mode, priority);
		}
		/// <summary>Opens a channel to this client.</summary>
		public ClientChannel OpenChannel(int id, TransmitMode mode, int priority)
		{
			return openClientChannel(id, mode, priority);
		}
		/// <summary>Opens a channel to this client.</summary>
		Channel IChannelManager.OpenChannel(TransmitMode mode, int priority)
		{
			return OpenChannel(mode, priority);
		}
		/// <summary>Opens a channel to this client.</summary>
		public ClientChannel OpenChannel(TransmitMode mode, int priority)
		{
			// The ID is taken by scanning before the channel is opened, so two threads could pick
			// the same free ID.
			return OpenChannel(GetUniqueChannelID(), mode, priority);
		}

		/// <summary>Closes a channel to this client.</summary>
		/// <param name="id">The channel ID that is going to be closed.</param>
		public abstract void CloseChannel(int id);

		/// <summary>Returns whether a channel exists.</summary>
		/// <param name="id">The channel ID to check for existance.</param>
		public abstract bool ChannelIsOpen(int id);
		/// <summary>Returns the channel that represents a particular channel ID.</summary>
		/// <param name="id">The channel ID to get the channel for.</param>
		/// <exception cref="InvalidOperationException">Thrown if the requested channel ID is not open.</exception>
		/// <returns>The channel object representing that ID.</returns>
		Channel IChannelManager.GetChannelByID(int id)
		{
			return GetChannelByID(id);
		}
		/// <summary>Returns the channel that represents a particular channel ID.</summary>
		/// <param name="id">The channel ID to get the channel for.</param>
		/// <exception cref="InvalidOperationException">Thrown if the requested channel ID is not open.</exception>
		/// <returns>The channel object representing that ID.</returns>
		public ClientChannel GetChannelByID(int id)
		{
			return getClientChannelByID(id);
		}
		/// <summary>Returns all the currently open channels as an array.</summary>
		/// <returns>An array of Channel objects representing all the channels to this client that are currently open.</returns>
		Channel[] IChannelManager.GetChannels()
		{
			return GetChannels();
		}
		/// <summary>Returns all the currently open channels as an array.</summary>
		/// <returns>An array of Channel objects representing all the channels to this client that are currently open.</returns>
		public ClientChannel[] GetChannels()
		{
			return getClientChannels();
		}

		/// <summary>Returns an enumerator to iterate over all the channels.</summary>
		/// <returns>The enumerator.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		/// <summary>Returns an enumerator to iterate over all the channels.</summary>
		/// <returns>The enumerator.</returns>
		IEnumerator<Channel> IEnumerable<Channel>.GetEnumerator()
		{
			foreach (ClientChannel c in this)
				yield return c;
		}
		/// <summary>Returns an enumerator to iterate over all the channels.</summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<ClientChannel> GetEnumerator()
		{
			return getClientChannelEnumerator();
		}
		
		/// <summary>Tells whether a channel ID is free.</summary>
		/// <param name="id">The ID to check.</param>
		/// <returns>True if the the channel ID is free, or false otherwise.</returns>
		public bool IDIsFree(int id)
		{
			return !ChannelIsOpen(id);
		}

		/// <summary>Returns a unique channel ID that can be used.</summary>
		/// <returns>A channel ID number.</returns>
		/// <exception cref="InvalidOperationException">Thrown if all the channel ID numbers are currently in use.</exception>
		public int GetUniqueChannelID()
		{
			// Scans from int.MinValue upward and returns the first free ID, so channel IDs are
			// handed out from the most negative value.
			for (int i = int.MinValue; i <= int.MaxValue; ++i)
				if (IDIsFree(i))
					return i;
			// The message reports uint.MaxValue as the channel limit.
			throw new InvalidOperationException("The maximum number of channels (" + uint.MaxValue + ") are already open.");
		}

		/// <summary>Gives the number of milliseconds that occur between the local computer sending a packet
		/// to this client and the client responding.</summary>
		public abstract int Latency
		{
			get;
		}

		/// <summary>Gives the fraction [0,1] of packets that are lost to this client (assuming the
		/// local computer is already connected.</summary>
		public abstract float PacketLoss
		{
			get;
		}

		/// <summary>Gives the number of millisconds of effective latency.</summary>
		public int EffectiveLatency
		{
			// Latency is scaled by the share of packets that arrive; with 100 ms and 0.5 loss the
			// result is 200 ms, and total loss gives int.MaxValue instead of dividing by zero.
			get { return PacketLoss == 1 ? int.MaxValue : (int)(Latency / (1 - PacketLoss)); }
		}

		/// <summary>Returns unique client ID number for this client.</summary>
		public abstract int UniqueID
		{
			get;
		}

		/// <summary>Returns whether or not the client is still considered to be connected.</summary>
		public abstract bool IsConnected
		{
			get;
		}
		
		/// <summary>The messenger that owns this client.</summary>
		/// <returns>The messenger that created this client object.</returns>
		public Messenger Messenger
		{
			get { return getMessenger(); }
		}

		/// <summary>Returns debugging information about the client.</summary>
		public virtual string GetDebugText()
		{
			// Packet loss is shown as a percentage, so 0.25 prints as 25.
			return UniqueID + " (" + Latency + " ms, " + (PacketLoss * 100) + "% = " + EffectiveLatency + " ms)";
		}

		/// <summary>Returns a new client channel that represents a channel to this client.</summary>
		protected abstract ClientChannel openClientChannel(int id, TransmitMode mode, int priority);

		/// <summary>Returns the client channel that represents a client channel to this client with a particular channel ID.</summary>
		protected abstract ClientChannel getClientChannelByID(int id);

		/// <summary>Returns an array of all the channels that are currently open to this client.</summary>
		protected abstract ClientChannel[] getClientChannels();

		/// <summary>Returns an enumerator to iterate over all the channels that are currently open to this client.</summary>
		protected abstract IEnumerator<ClientChannel> getClientChannelEnumerator();

		/// <summary>Returns the messenger object that owns this client object.</summary>
		protected abstract Messenger getMessenger();
	}
}
