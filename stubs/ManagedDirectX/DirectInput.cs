// Stand-in for Managed DirectX 1.1 DirectInput (Microsoft.DirectX.DirectInput): the system keyboard's
// state comes from the key events of the controls handed to SetCooperativeLevel (one shared state, a
// fresh snapshot per read); the system mouse reports cursor motion, buttons and wheel since its last
// read. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	/// <summary>
	/// Keyboard scan codes (DIK_*); several names share a code.
	/// </summary>
	public enum Key
	{
		Escape = 0x01, D1 = 0x02, D2, D3, D4, D5, D6, D7, D8, D9, D0, Minus, Equals, Back, Tab,
		Q = 0x10, W, E, R, T, Y, U, I, O, P, LeftBracket, RightBracket, Return, LeftControl,
		A = 0x1E, S, D, F, G, H, J, K, L, SemiColon, Apostrophe, Grave, LeftShift, BackSlash,
		Z = 0x2C, X, C, V, B, N, M, Comma, Period, Slash, RightShift, Multiply, LeftMenu, Space, Capital,
		F1 = 0x3B, F2, F3, F4, F5, F6, F7, F8, F9, F10, Numlock, Scroll,
		NumPad7 = 0x47, NumPad8, NumPad9, Subtract, NumPad4, NumPad5, NumPad6, Add, NumPad1, NumPad2, NumPad3, NumPad0, Decimal,
		OEM102 = 0x56, F11, F12, F13 = 0x64, F14, F15, Kana = 0x70, AbntC1 = 0x73, Convert = 0x79, NoConvert = 0x7B,
		Yen = 0x7D, AbntC2 = 0x7E, NumPadEquals = 0x8D, PrevTrack = 0x90, At, Colon, Underline, Kanji, Stop, AX, Unlabeled,
		NextTrack = 0x99, NumPadEnter = 0x9C, RightControl, Mute = 0xA0, Calculator, PlayPause, MediaStop = 0xA4,
		VolumeDown = 0xAE, VolumeUp = 0xB0, WebHome = 0xB2, NumPadComma, Divide = 0xB5, SysRq = 0xB7, RightMenu,
		Pause = 0xC5, Home = 0xC7, Up, Prior, Left = 0xCB, Right = 0xCD, End = 0xCF, Down, Next, Insert, Delete,
		LeftWindows = 0xDB, RightWindows, Apps, Power, Sleep, Wake = 0xE3, WebSearch = 0xE5, WebFavorites, WebRefresh,
		WebStop, WebForward, WebBack, MyComputer, Mail, MediaSelect,
		BackSpace = Back, NumPadStar = Multiply, LeftAlt = LeftMenu, CapsLock = Capital, NumPadMinus = Subtract,
		NumPadPlus = Add, NumPadPeriod = Decimal, Circumflex = PrevTrack, NumPadSlash = Divide, RightAlt = RightMenu,
		UpArrow = Up, PageUp = Prior, LeftArrow = Left, RightArrow = Right, DownArrow = Down, PageDown = Next
	}

	[Flags] public enum CooperativeLevelFlags { Exclusive = 1, NonExclusive = 2, Foreground = 4, Background = 8 }

	public static class SystemGuid
	{
		public static readonly Guid Keyboard = new Guid("6f1d2b61-d5a0-11cf-bfc7-444553540000");
		public static readonly Guid Mouse = new Guid("6f1d2b60-d5a0-11cf-bfc7-444553540000");
	}

	public class KeyboardState
	{
		private bool[] keys;

		internal KeyboardState(bool[] keys)
		{
			this.keys = keys;
		}

		public bool this[Key key] { get { return keys[(int)key]; } }
	}

	public struct MouseState
	{
		private int x, y, z;
		private byte[] buttons;

		internal MouseState(int x, int y, int z, byte[] buttons)
		{
			this.x = x; this.y = y; this.z = z; this.buttons = buttons;
		}

		public int X { get { return x; } }
		public int Y { get { return y; } }
		public int Z { get { return z; } }

		/// <summary>
		/// Left, right, middle; 0x80 while down.
		/// </summary>
		public byte[] GetMouseButtons() { return buttons ?? new byte[8]; }
	}

	public class Device : IDisposable
	{
		// The one keyboard: scan codes held down, fed by every hooked control.
		private static readonly bool[] keys = new bool[256];
		private static readonly Dictionary<Keys, Key> keyMap = createKeyMap();
		private static int wheel;
		private static bool wheelFiltered;

		private bool isMouse;
		private Point lastCursor;
		private int lastWheel;

		public Device(Guid deviceGuid)
		{
			isMouse = deviceGuid == SystemGuid.Mouse;
			if(isMouse)
			{
				lastCursor = Cursor.Position;
				lock(keys)
				{
					if(!wheelFiltered)
					{
						Application.AddMessageFilter(new WheelFilter());
						wheelFiltered = true;
					}
					lastWheel = wheel;
				}
			}
		}

		/// <summary>
		/// The flags are ignored: keys register only while a hooked control has focus, even with
		/// Background, which on the real device reads keys while the window is inactive.
		/// </summary>
		public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
		{
			if(!isMouse)
			{
				parent.KeyDown += (s, e) => setKey(e.KeyCode, true);
				parent.KeyUp += (s, e) => setKey(e.KeyCode, false);
				parent.LostFocus += (s, e) => { lock(keys) { Array.Clear(keys, 0, keys.Length); } };
			}
		}

		/// <summary>
		/// This does nothing, and reads work without it; the real device throws when it is read
		/// before being acquired or after it loses acquisition.
		/// </summary>
		public void Acquire() {}

		public void Dispose() {}

		public KeyboardState GetCurrentKeyboardState()
		{
			lock(keys)
			{
				return new KeyboardState((bool[])keys.Clone());
			}
		}

		public MouseState CurrentMouseState
		{
			get
			{
				// Motion here is the change in cursor position, so it stops at the screen edges,
				// unlike the real device, whose relative counts keep coming.
				Point p = Cursor.Position;
				MouseButtons mb = Control.MouseButtons;
				byte[] buttons = new byte[8];
				buttons[0] = (byte)((mb & MouseButtons.Left) != 0 ? 0x80 : 0);
				buttons[1] = (byte)((mb & MouseButtons.Right) != 0 ? 0x80 : 0);
				buttons[2] = (byte)((mb & MouseButtons.Middle) != 0 ? 0x80 : 0);
				int z;
				lock(keys)
				{
					z = wheel - lastWheel;
					lastWheel = wheel;
				}
				MouseState state = new MouseState(p.X - lastCursor.X, p.Y - lastCursor.Y, z, buttons);
				lastCursor = p;
				return state;
			}
		}

		private static void setKey(Keys code, bool down)
		{
			Key key;
			if(keyMap.TryGetValue(code, out key))
			{
				lock(keys)
				{
					keys[(int)key] = down;
				}
			}
		}

		/// <summary>
		/// Windows Forms key codes to scan codes; Shift, Control and Alt without a side count as left.
		/// </summary>
		private static Dictionary<Keys, Key> createKeyMap()
		{
			Dictionary<Keys, Key> map = new Dictionary<Keys, Key>();
			foreach(Key k in Enum.GetValues(typeof(Key)))
			{
				Keys code;
				if(Enum.TryParse(k.ToString(), out code) && !map.ContainsKey(code))
				{
					map[code] = k;
				}
			}
			for(int i = 0; i < 10; i++)
			{
				map[Keys.D0 + i] = (Key)Enum.Parse(typeof(Key), "D" + i);
				map[Keys.NumPad0 + i] = (Key)Enum.Parse(typeof(Key), "NumPad" + i);
			}
			Keys[] codes = { Keys.ShiftKey, Keys.LShiftKey, Keys.RShiftKey, Keys.ControlKey, Keys.LControlKey, Keys.RControlKey,
				Keys.Menu, Keys.LMenu, Keys.RMenu, Keys.Enter, Keys.Back, Keys.Capital, Keys.NumLock, Keys.Scroll, Keys.PageUp,
				Keys.PageDown, Keys.PrintScreen, Keys.LWin, Keys.RWin, Keys.OemMinus, Keys.Oemplus, Keys.OemOpenBrackets,
				Keys.OemCloseBrackets, Keys.OemSemicolon, Keys.OemQuotes, Keys.Oemtilde, Keys.OemPipe, Keys.Oemcomma,
				Keys.OemPeriod, Keys.OemQuestion, Keys.OemBackslash, Keys.Up, Keys.Left, Keys.Right };
			Key[] scans = { Key.LeftShift, Key.LeftShift, Key.RightShift, Key.LeftControl, Key.LeftControl, Key.RightControl,
				Key.LeftMenu, Key.LeftMenu, Key.RightMenu, Key.Return, Key.Back, Key.Capital, Key.Numlock, Key.Scroll, Key.Prior,
				Key.Next, Key.SysRq, Key.LeftWindows, Key.RightWindows, Key.Minus, Key.Equals, Key.LeftBracket,
				Key.RightBracket, Key.SemiColon, Key.Apostrophe, Key.Grave, Key.BackSlash, Key.Comma,
				Key.Period, Key.Slash, Key.OEM102, Key.Up, Key.Left, Key.Right };
			for(int i = 0; i < codes.Length; i++)
			{
				map[codes[i]] = scans[i];
			}
			return map;
		}

		/// <summary>
		/// Adds up the wheel turns (WM_MOUSEWHEEL) of every window of the application.
		/// </summary>
		private class WheelFilter : IMessageFilter
		{
			public bool PreFilterMessage(ref Message m)
			{
				if(m.Msg == 0x020A)
				{
					lock(keys)
					{
						wheel += (short)((long)m.WParam >> 16);
					}
				}
				return false;
			}
		}
	}
}
