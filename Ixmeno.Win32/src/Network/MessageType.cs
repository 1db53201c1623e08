/*
 * One-byte codes that identify network message kinds. They cover control traffic such as
 * confirmations, fragments, connection setup and teardown, and pings, plus payload messages for
 * each delivery mode, numbered 0 to 16.
 */
using System.Net.Sockets;

namespace Ixmeno.Network
{
	enum MessageType : byte
	{
		NoOp					= (byte)0,
		
		PacketConfirm			= (byte)1,
		
		MultipleMessages		= (byte)2,
		
		Fragment				= (byte)3,
		FragmentHeader			= (byte)4,
		
		ConnectionRequest		= (byte)5,
		ConnectionAccept		= (byte)6,
		ConnectionDeny			= (byte)7,
		Disconnect				= (byte)8,
		
		PingRequest				= (byte)9,
		PingResponse			= (byte)10,
		
		BroadcastMessage		= (byte)11,

		UntrackedMessage		= (byte)12,
		TrackedMessage			= (byte)13,
		LatestMessage			= (byte)14,
		GaraunteedMessage		= (byte)15,
		OrderedMessage			= (byte)16,
	}
}
