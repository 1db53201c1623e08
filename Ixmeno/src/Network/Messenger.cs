using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using DorsaTor;

namespace Ixmeno.Network
{
	/// <remarks>
	/// A messaging class that can communicate with other instances over a network, or just
	/// interexchange information in memory. Supports multithreading to avoid holding
	/// up the main program
	/// </remarks>
	public class Messenger : IClientManager, IEnumerable<Client>, IEnumerable<LocalClient>, IEnumerable, IDisposable
	{
		/// <summary>
		/// Pause in milliseconds between passes of the background handler.
		/// </summary>
		private const int handleInterval=100;//ms

	#region Members

		/// <remarks />
		public event EventHandler<ClientEventArgs> ClientConnected;
		/// <remarks />
		public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

		/// <remarks />
		private Queue<LocalClient> pendingConnections=new Queue<LocalClient>();
		/// <remarks />
		private Queue<int> pendingDisconnections=new Queue<int>();
		/// <remarks />
		private Dictionary<int, LocalClient> connectedClients=new Dictionary<int, LocalClient>();

		private int id;

		private Thread handlerThread;

	#endregion
	#region Constructors / Destructor

		/// <remarks />
		public Messenger()
		{
			id=createUniqueID();
			multicaster=new Multicaster(this);
		}

		/// <summary>
		/// Calls <see cref="Dispose()" />
		/// </summary>
		~Messenger()
		{
			Dispose();
		}
		
	#endregion
	#region Methods

	#region Management Methods

		/// <summary>
		/// Terminates all connections and stops message handling.
		/// </summary>
		public virtual void Dispose()
		{
			DisconnectAll();
			SendMessages();
			// The thread is aborted and then joined, so it has ended before the reference is
			// cleared.
			if (handlerThread!=null)
				handlerThread.Abort();
			if (handlerThread!=null)
			{
				handlerThread.Join();
				handlerThread=null;
			}
			// Dispose has run, so the finaliser must not run it again.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Sends all messages on message queues to their destination clients.
		/// </summary>
		public virtual void SendMessages()
		{
			foreach (LocalClient localClient in GetLocalClients())
			{
				localClient.sendMessages();
			}
		}

		/// <summary>
		/// Receives all messages that have been sent to this client.
		/// </summary>
		public virtual void ReceiveMessages()
		{
			// Queued connections are applied before queued disconnections, so a peer that connects
			// and disconnects between two passes ends disconnected.
			handlePendingConnections();
			handlePendingDisconnections();
			foreach (LocalClient localClient in GetLocalClients())
			{
				localClient.receiveMessages();
			}
		}

		/// <summary>
		/// Calls <see cref="SendMessages" /> and, then, <see cref="ReceiveMessages" />
		/// </summary>
		public void SendReceiveMessages()
		{
			SendMessages();
			ReceiveMessages();
		}

		/// <summary>
		/// Immediately spawns a thread to call <see cref="SendReceiveMessages" /> repeatedly.
		/// This allows message handling not to bog down the rest of a game, and for
		/// you not to have to manually call this method periodically.
		/// </summary>
		public void StartAsyncMessageHandling()
		{
			// Only one handler thread may run at a time.
			if (handlerThread!=null)
				throw new InvalidOperationException("Asynchronus message handling already started.");
			handlerThread=new Thread(new ThreadStart(handler));
			handlerThread.Start();
		}

		/// <summary>
		/// Stops the asynchronous message handling that was started by
		/// <see cref="StartAsyncMessageHandling"/>.
		/// </summary>
		public void StopAsyncMessageHandling()
		{
			if (handlerThread==null)
				throw new InvalidOperationException(
					"Asynchronus message handling either not started or already stopped.");
			// Unlike Dispose, this does not wait for the thread to end before clearing the
			// reference.
			handlerThread.Abort();
			handlerThread=null;
		}

		/// <remarks />
		public bool HandlingMessagesAsync
		{
			get
			{
				return handlerThread!=null;
			}
		}

	#endregion
	#region Communication Methods

		/// <remarks />
		public virtual LocalClient ConnectTo(Messenger targetClient)
		{
			if (ClientIsConnected(targetClient) || targetClient.ClientIsConnected(this))
				throw new InvalidOperationException("Local client '"+targetClient.UniqueID+
					"' is already connected.");

			LocalClient localClient=new LocalClient(this);
			// The peer gets its own client paired with ours; it only appears there on the peer's
			// next ReceiveMessages.
			LocalClient otherLocalClient=new LocalClient(targetClient, localClient);
			// Connected clients are keyed by the peer's UniqueID, which is what
			// ClientIsConnected(Messenger) looks up.
			lock (connectedClients)
				connectedClients.Add(localClient.UniqueID, localClient);
			invokeClientConnected(localClient);
			lock (targetClient.pendingConnections)
				targetClient.pendingConnections.Enqueue(otherLocalClient);
			return localClient;
		}

		/// <remarks />
		public virtual void DisconnectClient(int clientID)
		{
			if (!ClientIsConnected(clientID))
				throw new InvalidOperationException("Local client '"+clientID+
					"' is not connected.");

			LocalClient localClient;
			// Removed before the events fire, so handlers already see the client as disconnected.
			lock (connectedClients)
			{
				localClient=connectedClients[clientID];
				connectedClients.Remove(clientID);
			}
			invokeClientDisconnected(localClient, DisconnectionCause.DeliberateLocal, null);

			// The peer is told by this messenger's UniqueID and drops the matching client on its
			// next receive pass.
			lock (localClient.TargetClient.pendingDisconnections)
				localClient.TargetClient.pendingDisconnections.Enqueue(UniqueID);
		}

		/// <remarks />
		public virtual void DisconnectAll()
		{
			// GetClients returns a copy, so DisconnectClient can remove entries while this loop
			// runs.
			foreach (Client c in GetClients())
			{
				DisconnectClient(c.UniqueID);
			}
		}

	#endregion
	#region Accessor/Mutator Methods

		/// <remarks />
		public virtual bool ClientIsConnected(int clientID)
		{
			lock (connectedClients)
				return connectedClients.ContainsKey(clientID);
		}

		/// <remarks />
		public bool ClientIsConnected(Messenger client)
		{
			return ClientIsConnected(client.UniqueID);
		}

		/// <remarks />
		public virtual Client[] GetClients()
		{
			return GetLocalClients();
		}

		/// <remarks />
		public LocalClient[] GetLocalClients()
		{
			// Snapshot copy that later connects and disconnects do not change.
			lock (connectedClients)
			{
				List<LocalClient> list=new List<LocalClient>(connectedClients.Values);
				return list.ToArray();
			}
		}

		#region IEnumerable Implementations

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator<LocalClient> IEnumerable<LocalClient>.GetEnumerator()
		{
			return LocalClients.GetEnumerator();
		}

		/// <remarks />
		public virtual IEnumerator<Client> GetEnumerator()
		{
			foreach (LocalClient lc in LocalClients)
			{
				yield return lc;
			}
		}

		#endregion

		/// <remarks />
		public IEnumerable<LocalClient> LocalClients
		{
			get
			{
				return GetLocalClients();
			}
		}

		/// <remarks />
		public int UniqueID
		{
			get
			{
				return id;
			}
		}

		/// <remarks />
		public virtual string GetDebugText()
		{
			StringBuilder debugText=new StringBuilder();
			debugText.Append(this.GetType().Name+"\n");
			foreach (Client c in this)
			{
				debugText.Append("\tClient: "+c.GetDebugText()+"\n");
			}
			return debugText.ToString();
		}

		private Multicaster multicaster;

		/// <remarks />
		public Multicaster Multicaster
		{
			get
			{
				return multicaster;
			}
		}

	#endregion

	#region Protected Utility Methods

		/// <remarks />
		protected void invokeClientConnected(Client client)
		{
			if (ClientConnected!=null)
				ClientConnected.Invoke(this, new ClientEventArgs(client));
		}

		/// <remarks />
		protected void invokeClientDisconnected(Client client, DisconnectionCause cause,
			byte[] data)
		{
			if (ClientDisconnected!=null)
				ClientDisconnected.Invoke(this, new ClientDisconnectedEventArgs(client, cause, data));
			// The messenger's event fires first, then the client's own.
			client.invokeDisconnected(cause, data);
		}

	#endregion

	#region Private Utility Methods

		private static int createUniqueID()
		{
			return Rand.Default.PickInt32();
		}

		private void handlePendingConnections()
		{
			while (true)
			{
				LocalClient c;
				lock (pendingConnections)
				{
					if (pendingConnections.Count==0)
						break;
					c=pendingConnections.Dequeue();
				}
				lock (connectedClients)
				{
					connectedClients.Add(c.UniqueID, c);
				}
				invokeClientConnected(c);
			}
		}

		private void handlePendingDisconnections()
		{
			while (true)
			{
				int clientID;
				lock (pendingDisconnections)
				{
					if (pendingDisconnections.Count==0)
						break;
					clientID=pendingDisconnections.Dequeue();
				}
				// Ids that are already gone are skipped, for example when both sides disconnected
				// each other. The peer disconnected, so it is neither told again nor reported as a
				// local disconnection.
				LocalClient c;
				lock (connectedClients)
				{
					if (!connectedClients.TryGetValue(clientID, out c))
						continue;
					connectedClients.Remove(clientID);
				}
				invokeClientDisconnected(c, DisconnectionCause.DeliberateRemote, null);
			}
		}

	#region Thread Methods

		private void handler()
		{
			// Runs until the thread is aborted.
			while (true)
			{
				SendReceiveMessages();
				Thread.Sleep(handleInterval);
			}
		}

	#endregion

	#endregion

	#endregion
	}
}
