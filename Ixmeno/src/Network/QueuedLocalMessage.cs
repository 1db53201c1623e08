namespace Ixmeno.Network
{
	/// <summary>
	/// A message waiting to pass between two paired local clients.
	/// </summary>
	internal struct QueuedLocalMessage
	{
		public int Channel;
		public TransmitMode Mode;
		public byte[] Data;
	}
}
