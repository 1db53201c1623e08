namespace Ixmeno.Network
{
	using System;

	/// <summary>
	/// The event arguments for an action involving a client.
	/// </summary>
	public class ClientEventArgs : EventArgs
	{
		private Client client;

		/// <summary>
		/// Creates event arguments for an action involving a client.
		/// </summary>
		/// <param name="client">The client that the action involves.</param>
		public ClientEventArgs(Client client)
		{
			this.client = client;
		}

		/// <summary>
		/// Gets the client that the action concerns.
		/// </summary>
		public Client Client
		{
			get { return client; }
		}
	}

	/// <summary>
	/// The event arguments for a disconnected client event.
	/// </summary>
	public class ClientDisconnectedEventArgs : ClientEventArgs
	{
		private DisconnectionCause cause;
		private byte[] data;

		/// <summary>
		/// Creates event arguments for a disconnected client event.
		/// </summary>
		/// <param name="client">The client that the action involves.</param>
		/// <param name="cause">The cause of disconnection.</param>
		/// <param name="data">The disconnection data received.</param>
		public ClientDisconnectedEventArgs(Client client, DisconnectionCause cause, byte[] data) : base(client)
		{
			this.cause = cause;
			this.data = data;
		}

		/// <summary>
		/// Gets the cause of disconnection.
		/// </summary>
		public DisconnectionCause Cause
		{
			get { return cause; }
		}

		/// <summary>
		/// Gets the data received at disconnection.
		/// </summary>
		public byte[] Data
		{
			get { return data; }
		}
	}

	/// <summary>
	/// The event arguments for an action involving a remote client.
	/// </summary>
	public class RemoteClientEventArgs : ClientEventArgs
	{
		/// <summary>
		/// This field holds the same object as the base class's client under its narrower type. The
		/// Client property below hides the base property, so the type used at the call site decides
		/// which property is read.
		/// </summary>
		private RemoteClient client;

		/// <summary>
		/// Creates event arguments for an action involving a remote client.
		/// </summary>
		/// <param name="client">The remote client that the action involves.</param>
		public RemoteClientEventArgs(RemoteClient client) : base(client)
		{
			this.client = client;
		}

		/// <summary>
		/// Gets the remote client that the action concerns.
		/// </summary>
		public RemoteClient Client
		{
			get { return client; }
		}
	}

	/// <summary>
	/// The event arguments for an action involving a message and a remote client.
	/// </summary>
	public class RemoteClientMessageEventArgs : RemoteClientEventArgs
	{
		private byte[] data;

		/// <summary>
		/// Creates event arguments for an action involving a message and a remote client.
		/// </summary>
		/// <param name="client">The remote client that the action involves.</param>
		/// <param name="data">The data of the message involved in the action.</param>
		public RemoteClientMessageEventArgs(RemoteClient client, byte[] data) : base(client)
		{
			this.data = data;
		}

		/// <summary>
		/// Gets the message data.
		/// </summary>
		public byte[] Data
		{
			get { return data; }
		}
	}

	/// <summary>
	/// The event arguments for a connection request.
	/// </summary>
	public class ConnectionRequestEventArgs : RemoteClientMessageEventArgs
	{
		/// <summary>
		/// Handlers set Accept, ReturnMessage and Priority; these fields carry the answer back to
		/// the code that raised the event.
		/// </summary>
		private bool accept;
		private byte[] returnMessage;
		private int priority;

		/// <summary>
		/// Creates event arguments for a connection request.
		/// </summary>
		/// <param name="client">The client that is connecting.</param>
		/// <param name="message">The message that the client sent.</param>
		/// <param name="accept">Whether to accept the client.</param>
		/// <param name="returnMessage">The message to return to the client.</param>
		/// <param name="priority">The priority in case of failure or timeout.</param>
		public ConnectionRequestEventArgs(RemoteClient client, byte[] message, bool accept, byte[] returnMessage, int priority) : base(client, message)
		{
			this.accept = accept;
			this.returnMessage = returnMessage;
			this.priority = priority;
		}

		/// <summary>
		/// Gets or sets whether to accept the client.
		/// </summary>
		public bool Accept
		{
			get { return accept; }
			set { accept = value; }
		}

		/// <summary>
		/// Gets or sets the message sent back to the client upon connection success or failure.
		/// </summary>
		public byte[] ReturnMessage
		{
			get { return returnMessage; }
			set { returnMessage = value; }
		}

		/// <summary>
		/// Gets and sets the connection priority.
		/// </summary>
		public int Priority
		{
			get { return priority; }
			set { priority = value; }
		}
	}

	/// <summary>
	/// The event arguments for a received overwriteable message.
	/// </summary>
	public class GroupMessageReceivedEventArgs : MessageReceivedEventArgs
	{
		private IChannel sourceChannel;

		/// <summary>
		/// Creates a new event argument for a received overwriteable message.
		/// </summary>
		/// <param name="data">The data that was received.</param>
		/// <param name="sourceID">The network ID that this message came from.</param>
		/// <param name="sourceChannel">The source channel of this message.</param>
		/// <param name="enqueue">Whether to enqueue this message.</param>
		public GroupMessageReceivedEventArgs(byte[] message, int sourceID, IChannel sourceChannel, bool enqueue) : base(message, sourceID, enqueue)
		{
			this.sourceChannel = sourceChannel;
		}

		/// <summary>
		/// Gets the source channel of this message.
		/// </summary>
		public IChannel SourceChannel
		{
			get { return sourceChannel; }
		}
	}

	/// <summary>
	/// The event arguments for a received overwriteable message.
	/// </summary>
	public class MulticastMessageReceivedEventArgs : MessageReceivedEventArgs
	{
		private Client sourceClient;

		/// <summary>
		/// Creates a new event argument for a received overwriteable message.
		/// </summary>
		/// <param name="data">The data that was received.</param>
		/// <param name="sourceClient">The client that sent this packet.</param>
		/// <param name="enqueue">Whether to enqueue this message.</param>
		public MulticastMessageReceivedEventArgs(byte[] message, Client sourceClient, bool enqueue) : base(message, sourceClient.UniqueID, enqueue)
		{
			this.sourceClient = sourceClient;
		}

		/// <summary>
		/// Gets the client that sent this packet.
		/// </summary>
		public Client SourceClient
		{
			get { return sourceClient; }
		}
	}

	/// <summary>
	/// The event arguments for a disconnected remote client event.
	/// </summary>
	public class RemoteClientDisconnectedEventArgs : RemoteClientMessageEventArgs
	{
		/// <summary>
		/// The disconnection data comes from the base Data property; this class adds only the
		/// cause.
		/// </summary>
		private DisconnectionCause cause;

		/// <summary>
		/// Creates event arguments for a disconnected remote client event.
		/// </summary>
		/// <param name="client">The client that the action involves.</param>
		/// <param name="cause">The cause of disconnection.</param>
		/// <param name="data">The disconnection data received.</param>
		public RemoteClientDisconnectedEventArgs(RemoteClient client, DisconnectionCause cause, byte[] data) : base(client, data)
		{
			this.cause = cause;
		}

		/// <summary>
		/// Gets the cause of disconnection.
		/// </summary>
		public DisconnectionCause Cause
		{
			get { return cause; }
		}
	}

	/// <summary>
	/// The event arguments for a 'remote client is not responding' event.
	/// </summary>
	public class RemoteClientNotRespondingEventArgs : ClientEventArgs
	{
		/// <summary>
		/// This stays writable so a handler can ask for the disconnect.
		/// </summary>
		private bool forceDisconnect;

		/// <summary>
		/// Creates event arguments for a 'remote client is not responding' event.
		/// </summary>
		/// <param name="client">The client that the action involves.</param>
		/// <param name="forceDisconnect">Whether to force a disconnect.</param>
		public RemoteClientNotRespondingEventArgs(RemoteClient client, bool forceDisconnect) : base(client)
		{
			this.forceDisconnect = forceDisconnect;
		}

		/// <summary>
		/// Gets or sets whether to force a disconnect.
		/// </summary>
		public bool ForceDisconnect
		{
			get { return forceDisconnect; }
			set { forceDisconnect = value; }
		}
	}
}
