namespace Ixmeno.Network
{
	using System;
	using System.Net;

	/// <summary>
	/// The event arguments for an action involving an unconnected client.
	/// </summary>
	public class UnconnectedClientEventArgs : EventArgs
	{
		/// <summary>
		/// No ID exists yet for an unconnected client, so the endpoint is its only identity.
		/// </summary>
		private IPEndPoint clientEP;

		/// <summary>
		/// Creates event arguments for an action involving an unconnected client.
		/// </summary>
		/// <param name="client">The client that the action involves.</param>
		public UnconnectedClientEventArgs(IPEndPoint clientEP)
		{
			this.clientEP = clientEP;
		}

		/// <summary>
		/// Gets the source IP end point of the unconnected client.
		/// </summary>
		public IPEndPoint ClientEP
		{
			get { return clientEP; }
		}
	}

	/// <summary>
	/// The event arguments for a message sent from an unconnected client.
	/// </summary>
	public class UnconnectedClientMessageEventArgs : UnconnectedClientEventArgs
	{
		private byte[] data;

		/// <summary>
		/// Creates event arguments for a message sent from an unconnected client.
		/// </summary>
		/// <param name="client">The client that the action involves.</param>
		/// <param name="data">The data of the message involved in the action.</param>
		public UnconnectedClientMessageEventArgs(IPEndPoint clientEP, byte[] data) : base(clientEP)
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
	/// The event arguments for a disconnected client event.
	/// </summary>
	public class DisconnectedEventArgs : EventArgs
	{
		/// <summary>
		/// Data may carry bytes sent along with the disconnection, next to the cause.
		/// </summary>
		private DisconnectionCause cause;
		private byte[] data;

		/// <summary>
		/// Creates event arguments for a disconnected client event.
		/// </summary>
		/// <param name="cause">The cause of disconnection.</param>
		/// <param name="data">The disconnection data received.</param>
		public DisconnectedEventArgs(DisconnectionCause cause, byte[] data)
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
}
