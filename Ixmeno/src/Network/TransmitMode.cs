namespace Ixmeno.Network
{
	/// <summary>
	/// How the messages of a channel are delivered.
	/// </summary>
	public enum TransmitMode : byte
	{
		/// <summary>Sent once; may be lost.</summary>
		Untracked,
		/// <summary>Sent once and confirmed, so losses are counted; not resent.</summary>
		Tracked,
		/// <summary>Untracked; a message older than the newest one received is dropped.</summary>
		Latest,
		/// <summary>Resent until confirmed; order is not kept.</summary>
		Garaunteed,
		/// <summary>Resent until confirmed and delivered in the order sent.</summary>
		Ordered
	}
}
