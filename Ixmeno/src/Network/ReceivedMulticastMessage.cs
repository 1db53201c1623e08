namespace Ixmeno.Network {
	/// <summary>Encapsulates a message and the client it was received from.</summary>
	public class ReceivedMulticastMessage {
		/// <summary>The source client that sent this message.</summary>
		public readonly Client SourceClient;
		
		/// <summary>The received message.</summary>
		public readonly byte[] Data;
		
		/// <summary>Constructs a received multicast message.</summary>
		/// <param name="sourceClient">The source client that sent this message.</param>
		/// <param name="data">The received message.</param>
		public ReceivedMulticastMessage(Client sourceClient, byte[] data) {
			// Both references are stored as given; the data array is not copied, so changing it
			// later changes this message.
			SourceClient = sourceClient;
			Data = data;
		}
	}
}
