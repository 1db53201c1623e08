using System;
using System.Net;
using Ixmeno;

namespace Ixmeno.Network {
	/// <summary>
	/// Base for broadcast channels; ID, port and owner come from subclasses, and open state,
	/// Messenger and closing are all resolved through the Broadcaster.
	/// </summary>
	public abstract class BroadcastChannel : Channel {
		/// <summary>The event invoked when a message is sent to this broadcast channel.</summary>
		public event EventHandler<BroadcastMessageReceivedEventArgs> MessageReceived;

		/// <summary>Close the channel.</summary>
		/// <remarks>
		/// Closing a channel cancels all pending actions, clears the enqueued send and receive queues, and
		/// sets <see cref="IsOpen"/> to false.  Attempting to use methods and properties in a closed channel will throw an exception.
		/// </remarks>
		/// <seealso cref="IDisposable.Dispose"/>
		public override void Close() {
			Broadcaster.CloseChannel(UniqueID);
		}

		/// <summary>Receives the first queued message in the message queue of this channel.</summary>
		/// <returns>
		/// A ReceivedBroadcastMessage containing the source IP endpoint, unique ID, and data of the next queued message.  Once the
		/// message is received, it is removed from the message queue.
		/// </returns>
		/// <remarks>The existence of queued messages can be found using <see cref="QueuedMessageCount"/>.</remarks>
		/// <exception cref="InvalidOperationException">Thrown if the message queue is empty.</exception>
		/// <seealso cref="QueuedMessageCount"/>
		public abstract ReceivedBroadcastMessage ReceiveBroadcastMessage();

		/// <summary>Receives the first queued message in the message queue of this channel.</summary>
		/// <returns>
		/// A byte array containing the data of the next queued message.  Once the
		/// message is received, it is removed from the message queue.
		/// </returns>
		/// <remarks>The existence of queued messages can be found using <see cref="QueuedMessageCount"/>.</remarks>
		/// <exception cref="InvalidOperationException">Thrown if the message queue is empty.</exception>
		/// <seealso cref="QueuedMessageCount"/>
		public override byte[] ReceiveMessage() {
			// The source endpoint and ID are dropped; use ReceiveBroadcastMessage to keep them.
			return ReceiveBroadcastMessage().Data;
		}

		/// <summary>Gets the TransmitMode used to send messages.</summary>
		/// <value>Always returns TransmitMode.Untracked.</value>
		/// <returns>The TransmitMode used to send messages.</returns>
		/// <remarks><para>Messages broadcast are always sent using TransmitMode.Untracked.</para></remarks>
		/// <seealso cref="Priority"/>
		public override TransmitMode TransmitMode {
			get {
				return TransmitMode.Untracked;
			}
		}

		/// <summary>Gets the unique ID of the broadcast channel.</summary>
		public abstract int UniqueID {
			get;
		}

		/// <summary>Gets a value determining if the channel is open.</summary>
		/// <value>A <see cref="System.Boolean"/> depending on whether or not the channel is open or not.</value>
		/// <returns>True if this channel is open.</returns>
		/// <remarks><para>
		/// Whether a channel is open is determined by its <see cref="Broadcaster"/>.</para><para>
		/// Closing a channel (using <see cref="Close"/>) immediately sets this value to false.</para><para>
		/// All methods throw exceptions (and discard the messages being operated on when applicable) if invoked on a closed channel.
		/// </para></remarks>
		/// <seealso cref="Close"/>
		public override bool IsOpen {
			get {
				return Broadcaster.ChannelIsOpen(UniqueID);
			}
		}

		/// <summary>Gets the Messenger of the Broadcaster that owns this channel.</summary>
		/// <value>A <see cref="Messenger"/> object representing the owner of this channel's Broadcaster.</value>
		/// <returns>The Messenger of the Broadcaster that owns this channel.</returns>
		/// <seealso cref="Broadcaster"/>
		public override Messenger Messenger {
			get {
				return Broadcaster.Messenger;
			}
		}

		/// <summary>Gets or sets the port this broadcast channel broadcasts on.</summary>
		public abstract int Port {
			get;
			set;
		}

		/// <summary>Gets the Broadcaster this channel belongs to.</summary>
		public abstract Broadcaster Broadcaster {
			get;
		}

		protected void invokeMessageReceived(byte[] message, int sourceID, IPEndPoint sourceEP, ref bool enqueue) {
			// Broadcasts that carry this Messenger's own unique ID are skipped without raising
			// either event, so a host never handles its own broadcast. The enqueue value is then
			// left as it came in.
			if(sourceID != Messenger.UniqueID) {
				invokeMessageReceived(message, sourceID, ref enqueue);

				if(MessageReceived != null) {
					BroadcastMessageReceivedEventArgs args = new BroadcastMessageReceivedEventArgs(message, sourceID, sourceEP, enqueue);

					MessageReceived(this, args);

					// A handler can veto or allow queuing by changing Enqueue on the event args.
					enqueue = args.Enqueue;
				}
			}
		}
	}
}
