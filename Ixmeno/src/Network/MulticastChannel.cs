using System;
using Ixmeno;

namespace Ixmeno.Network {
	/// <summary>A channel class that allows commincation between a host and the clients in its multicast group.</summary>
	/// <remarks>
	/// <para>A multicast group contains only those clients that the multicast group owner (the host) chooses to contain, and
	/// each multicast group can have it's own set of client channels, which are independent of other multicast groups.</para>
	/// <para>The purpose of a multicast channel is to easily allow the host to send the same message to each of the clients in
	/// the group, and have a convenient way of receiving any messages that were sent by those clients back to the host.  The
	/// host can use a multicast channel the same way he can use a client channel for a specific client.  The only difference
	/// is that sending a message using a multicast channel will send the same message to every client in the group instead of
	/// to one specific client.
	/// </para>
	/// </remarks>
	public class MulticastChannel : Channel, System.Collections.Generic.IEnumerable<IChannel> {
		/// <summary>The event invoked when a remote client sends a message on this multicast channel, but before that message is
		/// enqueued into the receive queue.</summary>
		/// <seealso cref="Channel.MessageDequeued"/>
		public event EventHandler<MulticastMessageReceivedEventArgs> MessageReceived;

		private Multicaster multicaster;
		private ChannelHub hub;
		
		private int id;
		private TransmitMode mode;

		private int priority;
		
		/// <summary>Creates a new MulticastChannel only to be instantiated by the Multicaster class.</summary>
		/// <param name="multicaster">The Multicaster that owns this channel.</param>
		/// <param name="id">The unique ID number assigned to this multicast channel by the Multicaster that owns it.</param>
		/// <param name="mode">The transmit mode by which messages enqueued in this channel are sent.</param>
		/// <param name="priority">The priority by which messages enqueued in this channel are sent.</param>
		internal MulticastChannel(Multicaster multicaster, int id, TransmitMode mode, int priority) {
			this.multicaster = multicaster;
			
			this.id = id;
			this.mode = mode;

			this.priority = priority;
			
			// The hub is created here and never replaced, so every member below can rely on it
			// being non-null for the channel's lifetime.
			hub = new ChannelHub();
			// Reflection starts off so that a client's message is only queued for the host and is
			// not relayed to the other members until ReflectMessages is turned on.
			hub.ReflectMessages = false;
			// Both handlers are wired once here; they translate the hub's group events into this
			// channel's multicast events and dequeue notifications.
			hub.MessageReceived += new EventHandler<GroupMessageReceivedEventArgs>(onMessageReceived);
			hub.MessageDequeued += new EventHandler<EventArgs>(onMessageDequeued);
		}
		
		/// <summary>Close the channel.</summary>
		/// <remarks>
		/// Closing a channel cancels all pending actions, clears the enqueued send and receive queues, and
		/// sets <see cref="IsOpen"/> to false.  Attempting to use methods in a closed channel will cause an exception.
		/// </remarks>
		/// <seealso cref="IDisposable.Dispose"/>
		public override void Close() {
			// Closing is delegated to the owning Multicaster by ID, so IsOpen becomes false only
			// through the Multicaster's own bookkeeping.
			multicaster.CloseChannel(id);
		}
		
		/// <summary>Gets all of the client channels that are registered with this multicast channel.</summary>
		/// <returns>An array containing all client channels registered to this multicast channel.</returns>
		public ClientChannel[] GetClientChannels() {
			// The cast requires every member of the hub to be a ClientChannel; addChannel is the
			// only shown way to add members and it takes only ClientChannel.
			return Array.ConvertAll(hub.ToArray(), c => (ClientChannel)c);
		}
		
		/// <summary>Determines whether or not a client is connected to the Messenger of this multicast channel.</summary>
		/// <param name="clientID">The client ID number of the client to search for.</param>
		/// <returns>True if the specified client is connected; false otherwise.</returns>
		public bool ChannelIsOpen(int clientID) {
			// This asks the Messenger about the client's connection, not whether the client
			// belongs to this multicast channel; a connected client outside the group still
			// returns true.
			return multicaster.Messenger.ClientIsConnected(clientID);
		}
		
		/// <summary>Gets a client channel that is registered with this multicast channel by its client ID number.</summary>
		/// <param name="clientID">The client ID number of the client channel to get.</param>
		/// <returns>The <seealso cref="ClientChannel"/> object with the specified client ID.</returns>
		public ClientChannel GetChannelByClient(int clientID) {
			// This is a linear search over the members; with no matching member it falls through
			// to the exception instead of returning null.
			foreach(ClientChannel channel in this) {
				if(channel.Client.UniqueID == clientID) {
					return channel;
				}
			}
			
			// A client that is connected but not in this group also ends up here, so callers must
			// not treat this exception as proof of a disconnect.
			throw new InvalidOperationException("Client channel '" + clientID + "' is not open.");
		}

		/// <summary>Gets a client channel that is registered with this multicast channel by its client ID number.</summary>
		/// <remarks><para><see cref="GetChannelByClient"/> is equivalent to calling this indexer explicitly.</para></remarks>
		/// <param name="clientID">The client ID number of the client channel to get.</param>
		/// <returns>The <seealso cref="ClientChannel"/> object with the specified client ID.</returns>
		/// <seealso cref="GetChannelByClient"/>
		public ClientChannel this[int clientID] {
			get {
				return GetChannelByClient(clientID);
			}
		}
		
		public System.Collections.Generic.IEnumerator<IChannel> GetEnumerator() {
			return hub.GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		
		/// <summary>Receives the first queued message in the message queue of this multicast channel.</summary>
		/// <returns>
		/// A ReceivedMulticastMessage object containing the source client and the data of the next queued message.
		/// Once the message is received, it is removed from the message queue.
		/// </returns>
		/// <remarks>The existence of queued messages can be found using <see cref="QueuedMessageCount"/>.</remarks>
		/// <exception cref="InvalidOperationException">Thrown if the message queue is empty.</exception>
		/// <seealso cref="QueuedMessageCount"/>
		public ReceivedMulticastMessage ReceiveMulticastMessage() {
			// The count is checked before receiving so that an empty queue gives the documented
			// InvalidOperationException.
			if(hub.QueuedMessageCount == 0) {
				throw new InvalidOperationException("There are no queued messages to receive.");
			}
			
			ReceivedGroupMessage msg = hub.ReceiveMessage();
			
			// The source channel is cast to ClientChannel to recover the Client, which relies on
			// the hub holding only client channels.
			return new ReceivedMulticastMessage(((ClientChannel)msg.SourceChannel).Client, msg.Data);
		}

		/// <summary>Receives the first queued message in the message queue of this channel.</summary>
		/// <returns>
		/// A byte array containing the data from the next queued message.  Once the message is received, it is removed
		/// from the message queue.
		/// </returns>
		/// <remarks>The existence of queued messages can be found using <see cref="QueuedMessageCount"/>.</remarks>
		/// <exception cref="InvalidOperationException">Thrown if the message queue is empty.</exception>
		/// <seealso cref="QueuedMessageCount"/>
		public override byte[] ReceiveMessage() {
			// The source client is dropped here; callers that need the sender must use
			// ReceiveMulticastMessage.
			return ReceiveMulticastMessage().Data;
		}

		/// <summary>Gets the number of queued messages in the message queue of this channel.</summary>
		/// <value>An <c>int</c> determining the number of messages in the message queue.</value>
		/// <remarks><para><see cref="ReceiveMulticastMessage"/> will throw an exception if this property is 0.</para></remarks>
		/// <seealso cref="ReceiveMulticastMessage"/>
		public override int QueuedMessageCount {
			get {
				return hub.QueuedMessageCount;
			}
		}
		
		/// <summary>Gets the Messenger that owns this channel.</summary>
		/// <value>A <see cref="Messenger"/> object representing the owner of this channel.</value>
		/// <returns>The Messenger that owns this channel.</returns>
		/// <seealso cref="Messenger"/>
		public override Messenger Messenger {
			get {
				return multicaster.Messenger;
			}
		}
		
		/// <summary>Gets the unique ID number of this multicast channel.</summary>
		/// <value>An <c>int</c> representing the unique ID number of this multicast channel.</value>
		/// <returns>The unique ID number of this multicast channel.</returns>
		public int UniqueID {
			get {
				return id;
			}
		}
		
		/// <summary>Gets a value determining if the channel is open.</summary>
		/// <value>A <see cref="System.Boolean"/> depending on whether or not the channel is open or not.</value>
		/// <returns>True if this channel is open.</returns>
		/// <remarks><para>
		/// A channel can only be open if its <see cref="Messenger"/> is open and has not had <see cref="Messenger.Close">Close()</see>
		/// called on it.</para><para>
		/// Closing a channel (using <see cref="Close"/>) immediately sets this value to false.</para><para>
		/// All methods throw exceptions (and discard the messages being operated on when applicable) if invoked on a closed channel.
		/// </para></remarks>
		/// <seealso cref="Close"/>
		public override bool IsOpen {
			get {
				// Open state is kept by the Multicaster under this ID, so a channel can report
				// closed even while its hub still holds members.
				return multicaster.ChannelIsOpen(id);
			}
		}

		/// <summary>Gets the TransmitMode used to send messages in this channel.</summary>
		/// <value>The TransmitMode used to send messages in this channel.</value>
		/// <returns>The TransmitMode used to send messages in this channel.</returns>
		/// <seealso cref="Priority"/>
		public override TransmitMode TransmitMode {
			get {
				return mode;
			}
		}
		
		/// <summary>Gets or sets the delivery priority of the messages sent on this channel.</summary>
		/// <value>The priority to send messages enqueued in this channel.</value>
		/// <returns>The priority to send messages enqueued in this channel.</returns>
		/// <remarks><para>Valid priority values are in the range [0, 255], larger numbers denote higher priority.</para></remarks>
		/// <seealso cref="TransmitMode"/>
		public override int Priority {
			get {
				return priority;
			}
			set {
				// The value is stored without checking the documented range of 0 to 255.
				priority = value;
			}
		}
		
		/// <summary>Gets the Multicaster this channel belongs to.</summary>
		/// <value>A <see cref="Multicaster"/> object representing the owner of this channel.</value>
		/// <returns>The Multicaster that owns this channel.</returns>
		public Multicaster Multicaster {
			get {
				return multicaster;
			}
		}
		
		/// <summary>Gets or sets a value determining whether or not this channel reflects any received messages
		/// of its client channels to all other client channels in the hub (excluding the sender).</summary>
		/// <value>A bool determining if messages should be reflected or not.</value>
		/// <returns>A bool determining if messages should be reflected or not.</returns>
		/// <remarks><para>This value is initially false in new instances of the MulticastChannel class.</para>
		/// <para>When <c>ReflectMessages</c> is set to false, messages received are only enqueued in
		/// this channel's receive queue.  If <c>ReflectMessages</c> is set to true, messages received
		/// from a client are also enqueued and transmitted to all other clients, other than the source,
		/// that are registered with this channel.</para></remarks>
		public bool ReflectMessages {
			get {
				return hub.ReflectMessages;
			}
			set {
				hub.ReflectMessages = value;
			}
		}
		
		/// <summary>Adds a client channel to this multicast channel.</summary>
		/// <remarks><para>Calling this method when the client channel has already been added to this multicast channel causes no effect.</para></remarks>
		/// <param name="channel">The client channel to add.</param>
		internal void addChannel(ClientChannel channel) {
			// Adding a channel that is already present has no effect, as the remarks above state.
			hub.Add(channel);
		}
		
		/// <summary>Removes a client channel from this multicast channel.</summary>
		/// <param name="channel">The channel to remove.</param>
		/// <remarks>
		/// Removing a channel should only ever be performed by the Multicaster when the remote client disconnects
		/// unexpectedly, or when the Multicaster removes the channel (due to its owner prematurely closing the multicast
		/// channel, altering its membership, or closing the Messenger).<para>
		/// This method is only accessible by the Multicaster class.</para>
		/// </remarks>
		internal void removeChannel(ClientChannel channel) {
			hub.Remove(channel);
		}

		protected override void sendMessage(byte[] message) {
			// One send call hands the same byte array to the hub, which delivers it to every
			// member channel.
			hub.SendMessage(message);
		}
		
		private void onMessageReceived(object sender, GroupMessageReceivedEventArgs e) {
			// The hub's enqueue decision is copied out so that MessageReceived handlers can
			// override it, and the result is written back to decide whether the message is queued.
			bool enqueue = e.Enqueue;
			
			// The cast to ClientChannel rests on the same rule: every hub member is a client
			// channel.
			invokeMessageReceived(e.Data, ((ClientChannel)(e.SourceChannel)).Client, ref enqueue);
			
			e.Enqueue = enqueue;
		}
		
		private void onMessageDequeued(object sender, EventArgs e) {
			invokeMessageDequeued();
		}
		
		protected void invokeMessageReceived(byte[] message, Client sourceClient, ref bool enqueue) {
			// The base notification runs first with the client's ID, and its enqueue result
			// becomes the starting value shown to MessageReceived handlers.
			invokeMessageReceived(message, sourceClient.UniqueID, ref enqueue);
			
			if(MessageReceived != null) {
				MulticastMessageReceivedEventArgs args = new MulticastMessageReceivedEventArgs(message, sourceClient, enqueue);
				
				MessageReceived(this, args);
				
				// The last handler to set Enqueue decides whether the message is queued.
				enqueue = args.Enqueue;
			}
		}
	}
}
