/*
 * Delegate that takes a key and returns a boolean answer about it.
 */
namespace Ixmeno.Input
{
	internal delegate bool KeyStateCallback(Key key);
}
