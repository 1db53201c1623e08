/*
 * Keeps a set of multicast channels, each mirrored by a channel with the same ID on every client
 * of one Messenger. Opening a channel opens it on all current clients. Handlers on the messenger's
 * connect and disconnect events add or remove the per-client channel for every open multicast
 * channel, so clients that join later still receive the existing channels. Dispose only
 * unsubscribes those handlers and leaves channels open.
 */
using System;
using System.Collections.Generic;

namespace Ixmeno.Network
{
	public class Multicaster : IChannelManager, IEnumerable<MulticastChannel>, IEnumerable<Channel>, IDisposable
	{
		private Messenger messenger;
		/// <summary>
		/// Multicast channels keyed by their channel ID.
		/// </summary>
		private Dictionary<int, MulticastChannel> channels = new Dictionary<int, MulticastChannel>();

		internal Multicaster(Messenger messenger)
		{
			this.messenger = messenger;
			// These subscriptions keep each multicast channel's client membership in step with the
			// messenger; Dispose removes them.
			messenger.ClientConnected += this.onClientConnected;
			messenger.ClientDisconnected += this.onClientDisconnected;
		}
		~Multicaster()
		{
			this.Dispose();
		}
		public void Dispose()
		{
			this.messenger.ClientConnected -= this.onClientConnected;
			this.messenger.ClientDisconnected -= this.onClientDisconnected;
		}

		#region Channel Manager
		Channel IChannelManager.OpenChannel(int id, TransmitMode mode, int priority)
		{
			return this.OpenChannel(id, mode, priority);
		}
		public MulticastChannel OpenChannel(int id, TransmitMode mode, int priority)
		{
			// The ID must be free both here and on every client, because each client opens a
			// channel with this same ID.
			if (!this.IDIsFree(id))
			{
				throw new InvalidOperationException("At least one multicast client has already opened channel '" + id + "'.");
			}
			MulticastChannel mcc = new MulticastChannel(this, id, mode, priority);
			foreach (Client c in this.messenger)
			{
				mcc.addChannel(c.OpenChannel(id, mode, priority));
			}
			this.channels.Add(id, mcc);
			return mcc;
		}

		Channel IChannelManager.OpenChannel(TransmitMode mode, int priority)
		{
			return this.OpenChannel(mode, priority);
		}
		public MulticastChannel OpenChannel(TransmitMode mode, int priority)
		{
			return this.OpenChannel(this.GetUniqueChannelID(), mode, priority);
		}

		public void CloseChannel(int id)
		{
			if (!this.ChannelIsOpen(id))
			{
				throw new InvalidOperationException("Multicast channel '" + id + "' already closed.");
			}

			MulticastChannel mcc = this.channels[id];
			// Snapshots the client channels first so that removeChannel does not alter the
			// sequence being enumerated.
			List<ClientChannel> l = new List<ClientChannel>();
			foreach (ClientChannel cc in mcc)
			{
				l.Add(cc);
			}
			foreach (ClientChannel cc in l)
			{
				mcc.removeChannel(cc);
				cc.Close();
			}
			this.channels.Remove(id);
		}
		public void CloseAll()
		{
			// Iterates a copied array rather than the dictionary, so entries may leave the
			// dictionary during the loop.
			foreach (MulticastChannel mcc in this.GetChannels())
			{
				mcc.Close();
			}
		}

		public bool ChannelIsOpen(int id)
		{
			return this.channels.ContainsKey(id);
		}

		Channel IChannelManager.GetChannelByID(int id)
		{
			return this.GetChannelByID(id);
		}
		public MulticastChannel GetChannelByID(int id)
		{
			// The Dictionary indexer throws KeyNotFoundException for an ID that is not open.
			return this.channels[id];
		}

		Channel[] IChannelManager.GetChannels()
		{
			return this.GetChannels();
		}
		public MulticastChannel[] GetChannels()
		{
			List<MulticastChannel> l = new List<MulticastChannel>(this.channels.Values);
			return l.ToArray();
		}
		#endregion

		IEnumerator<Channel> IEnumerable<Channel>.GetEnumerator()
		{
			foreach (MulticastChannel mcc in this)
			{
				yield return mcc;
			}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		public IEnumerator<MulticastChannel> GetEnumerator()
		{
			return this.channels.Values.GetEnumerator();
		}

		#region Convenience Methods
		public bool IDIsFree(int id)
		{
			if (this.ChannelIsOpen(id))
			{
				return false;
			}
			foreach (Client c in this.messenger)
			{
				if (c.ChannelIsOpen(id))
				{
					return false;
				}
			}
			return true;
		}
		public int GetUniqueChannelID()
		{
			// Scans upward from int.MinValue, so the lowest free ID wins; with no channels open
			// anywhere it returns int.MinValue.
			for (int i = int.MinValue; i <= int.MaxValue; i++)
			{
				if (this.IDIsFree(i))
				{
					return i;
				}
			}
			throw new InvalidOperationException("There exist no channels that are closed on all multicast clients.");
		}

		public Messenger Messenger
		{
			get { return this.messenger; }
		}
		#endregion

		private void onClientConnected(object sender, ClientEventArgs e)
		{
			foreach (MulticastChannel mcc in this.channels.Values)
			{
				// The joining client opens a channel with the multicast channel's ID, mode and
				// priority.
				mcc.addChannel(e.Client.OpenChannel(mcc.UniqueID, mcc.TransmitMode, mcc.Priority));
			}
		}
		private void onClientDisconnected(object sender, ClientEventArgs e)
		{
			foreach (MulticastChannel mcc in this.channels.Values)
			{
				// Finds this client's channel by the client's UniqueID and removes it from every
				// multicast channel.
				mcc.removeChannel(mcc[e.Client.UniqueID]);
			}
		}
	}
}
