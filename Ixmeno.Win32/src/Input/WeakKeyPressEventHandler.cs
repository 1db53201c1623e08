/*
 * Adapts a weak generic key-press handler to the Windows Forms KeyPressEventHandler type through
 * an implicit conversion that wraps its Invoke method.
 */
using System;
using System.Windows.Forms;

using Ixmeno.Weak;

namespace Ixmeno.Input
{
	internal class WeakKeyPressEventHandler : WeakEventHandler<KeyPressEventArgs>
	{
		public WeakKeyPressEventHandler(EventHandler<KeyPressEventArgs> eh) : base(eh) {}
		public static implicit operator KeyPressEventHandler(WeakKeyPressEventHandler wkpeh)
		{
			return new KeyPressEventHandler(wkpeh.Invoke);
		}
	}
}
