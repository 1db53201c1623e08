namespace Ixmeno.Network
{
	/// <summary>
	/// Why a client was disconnected.
	/// </summary>
	public enum DisconnectionCause
	{
		/// <summary>This side disconnected the client.</summary>
		DeliberateLocal,
		/// <summary>The client disconnected itself.</summary>
		DeliberateRemote,
		/// <summary>The client stopped responding.</summary>
		TimedOut
	}
}
