using System;
using System.Collections.Generic;

namespace Ixmeno.Network
{
	/// <summary>
	/// Something that keeps connections to clients.
	/// </summary>
	public interface IClientManager : IEnumerable<Client>
	{
		/// <remarks />
		event EventHandler<ClientEventArgs> ClientConnected;
		/// <remarks />
		event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
		/// <remarks />
		void DisconnectClient(int clientID);
		/// <remarks />
		void DisconnectAll();
		/// <remarks />
		bool ClientIsConnected(int clientID);
		/// <remarks />
		Client[] GetClients();
		/// <remarks />
		int UniqueID { get; }
	}
}
