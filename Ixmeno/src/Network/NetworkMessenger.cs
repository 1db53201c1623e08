using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;

namespace Ixmeno.Network
{
	/// <summary>Implements a TCP/IP network connection.</summary>
	public abstract class NetworkMessenger : Messenger, IEnumerable<RemoteClient>
	{
		/// <summary>The port number to open if none is specified.</summary>
		protected const int defaultPort = 10000;
		/// <summary>The event for an unconnected client being timed out while waiting for a connection.</summary>
		public event EventHandler<UnconnectedClientEventArgs> ConnectionRequestTimedOut;
		/// <summary>The event for a remote client accepting a connection.</summary>
		public event EventHandler<RemoteClientMessageEventArgs> ConnectionAccepted;
		/// <summary>The event for a remote client denying a connection.</summary>
		public event EventHandler<UnconnectedClientMessageEventArgs> ConnectionDenied;
		/// <summary>The event for a connection request from a new unconnected client.</summary>
		public event EventHandler<ConnectionRequestEventArgs> ConnectionRequested;
		/// <summary>The event for the remote client being disconnected.</summary>
		public event EventHandler<RemoteClientDisconnectedEventArgs> RemoteClientDisconnected;
		/// <summary>The event for when the remote client is not responding.</summary>
		public event EventHandler<RemoteClientNotRespondingEventArgs> RemoteClientNotResponding;

		/// <summary>Attempts to connect to a client.</summary>
		/// <param name="targetClient">The client to try to connect to.</param>
		/// <param name="message">The message to include in the connection request.</param>
		/// <param name="priority">The priority for the connection request message.</param>
		public abstract void ConnectTo(IPEndPoint targetClient, byte[] message, int priority);
		/// <summary>Attempts to connect to a client.</summary>
		/// <param name="targetClient">The client to try to connect to.</param>
		/// <param name="message">The message to include in the connection request.</param>
		/// <param name="priority">The priority for the connection request message.</param>
		public void ConnectTo(IPAddress targetClient, byte[] message, int priority)
		{
			// An address with no port is given this messenger's own port, on the assumption that
			// the remote side listens on the same one.
			ConnectTo(new IPEndPoint(targetClient, Port), message, priority);
		}
		/// <summary>Attempts to connect to a client.</summary>
		/// <param name="targetClient">The client to try to connect to.</param>
		/// <param name="message">The message to include in the connection request.</param>
		/// <param name="priority">The priority for the connection request message.</param>
		public abstract void ConnectTo(string targetClient, byte[] message, int priority);

		/// <summary>Tells whether or not a client is currently in the process of connecting to this local client.</summary>
		/// <param name="targetClient">The target client to check for a connection request to.</param>
		public abstract bool IsConnectingTo(IPEndPoint targetClient);
		/// <summary>Tells whether or not a client is currently in the process of connecting to this local client.</summary>
		/// <param name="targetClient">The target client to check for a connection request to.</param>
		public bool IsConnectingTo(IPAddress targetClient)
		{
			// Uses this messenger's port, as the IPAddress overload of ConnectTo does.
			return IsConnectingTo(new IPEndPoint(targetClient, Port));
		}
		/// <summary>Tells whether or not a client is currently in the process of connecting to this local client.</summary>
		/// <param name="targetClient">The target client to check for a connection request to.</param>
		/// <param name="port">The port to use, the the connection request is sent on.</param>
		public abstract bool IsConnectingTo(string targetClient, int port);
		/// <summary>Tells whether or not a client is currently in the process of connecting to this local client.</summary>
		/// <param name="targetClient">The target client to check for a connection request to.</param>
		public bool IsConnectingTo(string targetClient)
		{
			// The hostname form also falls back to the local port.
			return IsConnectingTo(targetClient, Port);
		}

		/// <summary>Cancels a connection request that has been sent to some other client.</summary>
		/// <param name="targetClient">The target client to cancel a connection request to.</param>
		public abstract void CancelConnectionRequest(IPEndPoint targetClient);
		/// <summary>Cancels a connection request that has been sent to some other client.</summary>
		/// <param name="targetClient">The target client to cancel a connection request to.</param>
		public void CancelConnectionRequest(IPAddress targetClient)
		{
			// Must build the same end-point as ConnectTo did, or the pending request will not be
			// found.
			CancelConnectionRequest(new IPEndPoint(targetClient, Port));
		}
		/// <summary>Cancels a connection request that has been sent to some other client.</summary>
		/// <param name="targetClient">The target client to cancel a connection request to.</param>
		/// <param name="port">The port to use, the the connection request is being sent on.</param>
		public abstract void CancelConnectionRequest(string targetClient, int port);
		/// <summary>Cancels a connection request that has been sent to some other client.</summary>
		/// <param name="targetClient">The target client to cancel a connection request to.</param>
		public void CancelConnectionRequest(string targetClient)
		{
			CancelConnectionRequest(targetClient, Port);
		}
		/// <summary>Cancels all connection requests that this client is currently sending to other clients.</summary>
		public void CancelAllConnectionRequests()
		{
			// Works on the array from GetPendingConnections, so cancelling inside the loop does
			// not change what is being iterated.
			foreach (IPEndPoint endpoint in GetPendingConnections())
				CancelConnectionRequest(endpoint);
		}
		/// <summary>Returns the end-points for all of the pending connection requests.</summary>
		public abstract IPEndPoint[] GetPendingConnections();

		/// <summary>Disconnects a client.</summary>
		/// <param name="clientID">The client to disconnect.</param>
		/// <param name="message">The message to send to the client when it is disconnected.</param>
		/// <param name="priority">The priority for the final disconnect message.</param>
		public void DisconnectClient(int clientID, byte[] message, int priority)
		{
			// Clients the base messenger knows are disconnected through the base, and the message
			// and priority are not used; only other clients go to disconnectClient with the
			// message.
			if (base.ClientIsConnected(clientID))
				base.DisconnectClient(clientID);
			else
				disconnectClient(clientID, message, priority, DisconnectionCause.DeliberateLocal);
		}
		/// <summary>Disconnects a client.</summary>
		/// <param name="clientID">The client to disconnect.</param>
		public override void DisconnectClient(int clientID)
		{
			// With no message, a null message and priority 0 are passed on.
			DisconnectClient(clientID, null, 0);
		}
		/// <summary>Disconnects a client.</summary>
		/// <param name="clientID">The client to disconnect.</param>
		/// <param name="message">The message to send to the client when it is disconnected.</param>
		/// <param name="priority">The priority for the final disconnect message.</param>
		/// <param name="cause">The reason the client is being disconnected.</param>
		protected abstract void disconnectClient(int clientID, byte[] message, int priority, DisconnectionCause cause);

		/// <summary>Disconnects all clients, including the local one.</summary>
		/// <param name="message">The message to send to each client when it is disconnected.</param>
		/// <param name="priority">The priority for the final disconnect message.</param>
		public void DisconnectAll(byte[] message, int priority)
		{
			// Works on the array from GetClients, so clients dropped during the loop do not
			// disturb it; local clients are included.
			foreach (Client client in GetClients())
				DisconnectClient(client.UniqueID, message, priority);
		}
		/// <summary>Disconnects all clients, including the local one.</summary>
		public override void DisconnectAll()
		{
			DisconnectAll(null, 0);
		}

		/// <summary>Returns an enumerator of all the remote clients currently connected to this local client.</summary>
		public abstract IEnumerable<RemoteClient> RemoteClients
		{
			get;
		}
		
		/// <summary>Returns the broadcaster for this local client.</summary>
		/// <exception cref="InvalidOperationException">Thrown if the local client is not hosting.</exception>
		public abstract Broadcaster Broadcaster
		{
			get;
		}

		/// <summary>Tells if a client is still connected to this local client.</summary>
		/// <param name="clientID">The client to check if is still connected.</param>
		public override bool ClientIsConnected(int clientID)
		{
			// A client counts as connected if either the base messenger or the network side knows
			// it.
			return base.ClientIsConnected(clientID) || clientIsConnected(clientID);
		}
		/// <summary>Tells if a client is still connected to this local client.</summary>
		/// <param name="clientID">The client to check if is still connected.</param>
		protected abstract bool clientIsConnected(int clientID);

		/// <summary>Returns a list of the clients that are still connected.</summary>
		/// <returns>An array of clients that are still connected.</returns>
		public override Client[] GetClients()
		{
			// Fills the list through this class's GetEnumerator, so local clients come before
			// remote ones.
			List<Client> clients = new List<Client>(this);
			return clients.ToArray();
		}

		/// <summary>Gives the IP address of this network connection.</summary>
		public abstract IPAddress IPAddress
		{
			get;
		}

		/// <summary>Gives the port number that this network connection is using.</summary>
		public abstract int Port
		{
			get;
		}

		/// <summary>Returns the application ID number for this game.</summary>
		public abstract int ApplicationID
		{
			get;
		}

		/// <summary>Gives the IP end-point of a particular client, by its client ID.</summary>
		/// <param name="clientID">The client's client ID.</param>
		/// <returns>The client's IP end-point.</returns>
		/// <exception cref="InvalidOperationException">Thrown if the requested client ID does not map to an IP end-point.</exception>
		public abstract IPEndPoint LookupEndPoint(int clientID);

		/// <summary>Tells this client to send an empty packet to another client.</summary>
		/// <param name="targetClient">The client to send an empty packet to.</param>
		public abstract void SendEmptyMessage(IPEndPoint targetClient);

		/// <summary>Returns the remote clients connected to this local client as an array.</summary>
		public abstract RemoteClient[] GetRemoteClients();
		/// <summary>Returns an enumerator to iterate over all the clients connected to this one.</summary>
		IEnumerator<RemoteClient> IEnumerable<RemoteClient>.GetEnumerator()
		{
			// The generic RemoteClient enumeration yields remote clients only, unlike the public
			// GetEnumerator.
			return RemoteClients.GetEnumerator();
		}
		/// <summary>Returns an enumerator to iterate over all the clients connected to this client.</summary>
		public override IEnumerator<Client> GetEnumerator()
		{
			// Local clients are yielded first, then remote ones; both sequences are read lazily
			// while the caller iterates.
			foreach (LocalClient lc in LocalClients)
				yield return lc;
			foreach (RemoteClient rc in RemoteClients)
				yield return rc;
		}

		/// <summary>Invokes the connectionRequestTimedOut event handler.</summary>
		protected void invokeConnectionRequestTimedOut(IPEndPoint targetClient)
		{
			if (ConnectionRequestTimedOut != null)
				ConnectionRequestTimedOut(this, new UnconnectedClientEventArgs(targetClient));
		}

		/// <summary>Invokes the connectionAccepted event handler.</summary>
		protected void invokeConnectionAccepted(RemoteClient targetClient, byte[] message)
		{
			if (ConnectionAccepted != null)
				ConnectionAccepted(this, new RemoteClientMessageEventArgs(targetClient, message));
		}
		
		/// <summary>Invokes the connectionDenied event handler.</summary>
		protected void invokeConnectionDenied(IPEndPoint targetClient, byte[] message)
		{
			if (ConnectionDenied != null)
				ConnectionDenied(this, new UnconnectedClientMessageEventArgs(targetClient, message));
		}

		/// <summary>Invokes the connectionRequested event handler.</summary>
		protected void invokeConnectionRequested(RemoteClient sourceClient, byte[] message, ref bool accept, ref byte[] returnMessage, ref int priority)
		{
			// With no subscriber the caller's accept, reply and priority stay as they were passed
			// in.
			if (ConnectionRequested != null)
			{
				// Handlers get the current accept, reply and priority values and may change any of
				// them; the results are copied back through the ref parameters.
				ConnectionRequestEventArgs args = new ConnectionRequestEventArgs(sourceClient, message, accept, returnMessage, priority);
				ConnectionRequested(this, args);
				accept = args.Accept;
				returnMessage = args.ReturnMessage;
				priority = args.Priority;
			}
		}
		
		/// <summary>Invokes the remoteClientDisconnected event handler.</summary>
		protected void invokeRemoteClientDisconnected(RemoteClient disconnectedClient, DisconnectionCause cause, byte[] message)
		{
			if (RemoteClientDisconnected != null)
				RemoteClientDisconnected(this, new RemoteClientDisconnectedEventArgs(disconnectedClient, cause, message));
		}
		
		/// <summary>Invokes the remoteClientNotResponding event handler.</summary>
		protected void invokeRemoteClientNotResponding(RemoteClient unresponsiveClient, ref bool drop)
		{
			if (RemoteClientNotResponding != null)
			{
				// The drop decision goes in as ForceDisconnect and comes back out, so handlers can
				// override the default.
				RemoteClientNotRespondingEventArgs args = new RemoteClientNotRespondingEventArgs(unresponsiveClient, drop);
				RemoteClientNotResponding(this, args);
				drop = args.ForceDisconnect;
			}
		}
	}
}
