namespace Ixmeno.Network
{
	using System;
	using System.Net;

	/// <summary>
	/// The event arguments for a received non-overwriteable message.
	/// </summary>
	public class MessageReceivedEventArgs : EventArgs
	{
		private byte[] data;
		private int sourceID;
		/// <summary>
		/// Handlers may change enqueue after construction through the Enqueue property.
		/// </summary>
		private bool enqueue;

		/// <summary>
		/// Creates a new event argument for a received non-overwriteable message.
		/// </summary>
		/// <param name="data">The data that was received.</param>
		/// <param name="sourceID">The network ID that this message came from.</param>
		/// <param name="enqueue">Whether to enqueue this message.</param>
		public MessageReceivedEventArgs(byte[] data, int sourceID, bool enqueue)
		{
			this.data = data;
			this.sourceID = sourceID;
			this.enqueue = enqueue;
		}

		/// <summary>
		/// Gets the data of this message.
		/// </summary>
		public byte[] Data
		{
			get { return data; }
		}

		/// <summary>
		/// Gets the network ID of the sender of this message.
		/// </summary>
		public int SourceID
		{
			get { return sourceID; }
		}

		/// <summary>
		/// Gets or sets whether to enqueue this message.
		/// If this event handler is able to process the message immediately,
		/// set Enqueue to false to accept the message right away.
		/// </summary>
		public bool Enqueue
		{
			get { return enqueue; }
			set { enqueue = value; }
		}
	}

	/// <summary>
	/// The event arguments for a received overwriteable message.
	/// </summary>
	public class BroadcastMessageReceivedEventArgs : MessageReceivedEventArgs
	{
		/// <summary>
		/// The endpoint is stored next to the sender ID so handlers can answer the raw address.
		/// </summary>
		private IPEndPoint sourceEP;

		/// <summary>
		/// Creates a new event argument for a received overwriteable message.
		/// </summary>
		/// <param name="data">The data that was received.</param>
		/// <param name="sourceID">The network ID that this message came from.</param>
		/// <param name="sourceEP">The source endpoint of this message.</param>
		/// <param name="enqueue">Whether to enqueue this message.</param>
		public BroadcastMessageReceivedEventArgs(byte[] message, int sourceID, IPEndPoint sourceEP, bool enqueue) : base(message, sourceID, enqueue)
		{
			this.sourceEP = sourceEP;
		}

		/// <summary>
		/// Gets the source endpoint of this message.
		/// </summary>
		public IPEndPoint SourceEP
		{
			get { return sourceEP; }
		}
	}
}
