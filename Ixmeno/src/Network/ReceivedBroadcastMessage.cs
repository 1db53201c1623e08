using System.Net;

namespace Ixmeno.Network {
	/// <summary>Encapsulates a message and the endpoint and unique ID it was sent from.</summary>
	public class ReceivedBroadcastMessage {
		/// <summary>The source endpoint of the message.</summary>
		public readonly IPEndPoint SourceEP;

		/// <summary>The unique ID of the remote messenger that sent the message.</summary>
		public readonly int SourceID;

		/// <summary>The received message.</summary>
		public readonly byte[] Data;

		/// <summary>Constructs a received broadcast message.</summary>
		/// <param name="sourceEP">The source endpoint of the message.</param>
		/// <param name="sourceID">The unique ID of the remote messenger that sent the message.</param>
		/// <param name="data">The received message.</param>
		public ReceivedBroadcastMessage(IPEndPoint sourceEP, int sourceID, byte[] data) {
			// Stored as given; the array and endpoint references are shared with the caller.
			SourceEP = sourceEP;
			SourceID = sourceID;
			Data = data;
		}
	}
}
