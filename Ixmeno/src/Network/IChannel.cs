using System;

namespace Ixmeno.Network
{
	/// <summary>
	/// Something that messages can be sent through and received from: a single channel or a group of channels.
	/// </summary>
	public interface IChannel : IDisposable
	{
		/// <summary>Sends a byte array as a message.</summary>
		void SendMessage(byte[] message);
		/// <summary>Sends a portion of a byte array as a message.</summary>
		void SendMessage(byte[] message, int startIndex, int length);
		/// <summary>Retrieves the next incoming message from the queue.</summary>
		byte[] ReceiveMessage();
		/// <summary>The number of messages currently queued.</summary>
		int QueuedMessageCount { get; }
		/// <summary>Occurs whenever a message is received, before it is queued.</summary>
		event EventHandler<MessageReceivedEventArgs> MessageReceived;
		/// <summary>Occurs whenever a queued message is dequeued.</summary>
		event EventHandler<EventArgs> MessageDequeued;
	}
}
