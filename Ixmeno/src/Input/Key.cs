namespace Ixmeno.Input
{
	/// <summary>
	/// A key on the keyboard. Every name has its own value, also where two names denote the same
	/// physical key (Back and BackSpace, Prior and PageUp), since settings files store keys by name.
	/// </summary>
	public enum Key
	{
		/// <summary>No key; the default value.</summary>
		None = 0,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
		AbntC1, AbntC2, Add, Apostrophe, Apps, At, AX, Back, Backslash, BackSpace, Calculator, Capital,
		CapsLock, Circumflex, Colon, Comma, Convert, Decimal, Delete, Divide, Down, DownArrow, End, Equals,
		Escape, Grave, Home, Insert, Kana, Kanji, Left, LeftAlt, LeftArrow, LeftBracket, LeftControl,
		LeftMenu, LeftShift, LeftWindows, Mail, MediaSelect, MediaStop, Minus, Multiply, Mute, MyComputer,
		Next, NextTrack, NoConvert, NumLock, NumPadComma, NumPadEnter, NumPadEquals, NumPadMinus,
		NumPadPeriod, NumPadPlus, NumPadSlash, NumPadStar, OEM102, PageDown, PageUp, Pause, Period,
		PlayPause, Power, PrevTrack, Prior, Return, Right, RightAlt, RightArrow, RightBracket, RightControl,
		RightMenu, RightShift, RightWindows, ScrollLock, Semicolon, Slash, Sleep, Space, Stop, Subtract,
		SysRq, Tab, Underline, Unlabeled, Up, UpArrow, VolumeDown, VolumeUp, Wake, WebBack, WebFavorites,
		WebForward, WebHome, WebRefresh, WebSearch, WebStop, Yen,
		/// <summary>Either shift, control or alt key.</summary>
		LR_Shift, LR_Control, LR_Alt,
		/// <summary>Aliases.</summary>
		Unknown = None, ForwardSlash = Slash,
	}
}
