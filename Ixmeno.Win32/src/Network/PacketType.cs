/*
 * One-byte codes for the three packet delivery kinds, numbered 0 to 2.
 */
using System.Net.Sockets;

namespace Ixmeno.Network
{
	internal enum PacketType : byte
	{
		Untracked				= (byte)0,
		Tracked					= (byte)1,
		Garaunteed				= (byte)2
	}
}
