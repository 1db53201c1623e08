/*
 * Reads keyboard state through DirectInput once per Poll and answers key queries against the
 * current and previous snapshots. Poll moves the current state into the previous one, reads a
 * fresh DirectInput state only while the window is focused, takes the Caps, Scroll and Num Lock
 * toggles from the Win32 GetKeyState call, clears the cached key sets and swaps the
 * typed-character queues. The query methods go through numKeysDown, which counts matches with the
 * keyDown or keyWasDown callback and applies the modifier rule, and those callbacks turn each Key
 * into a DirectInput key with hcKeyToDiKey. Typed characters arrive through the window's KeyPress
 * event and become readable only after the next Poll.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ixmeno;
using Ixmeno.Windows;
using Microsoft.DirectX.DirectInput;
using DXKeys = Microsoft.DirectX.DirectInput.Key;

namespace Ixmeno.Input
{
    /// <summary>
    /// A Win32-based keyboard, which uses DirectInput.
    /// </summary>
    public class Win32Keyboard : Keyboard
    {
        /// <summary>
        /// Every value of the Key enum, taken once per keyboard so getKeySet can scan them without
        /// calling Enum.GetValues on each call.
        /// </summary>
        private readonly Key[] keyValues = (Key[])Enum.GetValues(typeof(Key));

        private Win32BaseWindow win;
        /// <summary>
        /// Two keyboard devices set up the same way; Poll reads from one on alternate calls and
        /// from the other on the rest.
        /// </summary>
        private Device dev1, dev2;
        private bool usingOne = true;
        /// <summary>
        /// keyState is the snapshot from the latest Poll and lastKeyState the one before it; either
        /// is null when the window was unfocused at that Poll, and lastKeyState is also null until
        /// the second Poll.
        /// </summary>
        private KeyboardState lastKeyState, keyState;

        private Key[] keyDownSet, keyWasDownSet; //cached arrays from either getKeySet or GetKeyDownSet/GetKeyWasDownSet
        /// <summary>
        /// Built once so each query hands numKeysDown the same delegates instead of creating new
        /// ones from the method groups every time.
        /// </summary>
        private KeyStateCallback keyDownDelegate, keyWasDownDelegate;
        /// <summary>
        /// Lock toggles (on or off, not whether the key is physically held) for this Poll and for
        /// the previous one.
        /// </summary>
        private bool capsLock, scrollLock, numLock, wasCapsLock, wasScrollLock, wasNumLock;

        //add a char to the newTypedChars queue whenever the window proc that grabs it processes one
        private KeyPressEventHandler keyPressHandler;

        //these are queues where typedChars are enqueued outside Poll. When Poll is called, typedChars is set to
        //this while this becomes typedChar. The typedChar variable containing the current keybuffer is then cleared.
        private Queue<char> newTypedChars = new Queue<char>();
        private Queue<char> typedChars = new Queue<char>();

        public Win32Keyboard(Win32BaseWindow win)
        {
            this.win = win;


            //set up devices
            dev1 = new Device(SystemGuid.Keyboard);
            // Background and NonExclusive let the device be read while the window is inactive and
            // without taking the keyboard from other programs; Poll still reads it only when the
            // window is focused.
            dev1.SetCooperativeLevel(win.Control, CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive);
            dev1.Acquire();

            dev2 = new Device(SystemGuid.Keyboard);
            dev2.SetCooperativeLevel(win.Control, CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive);
            dev2.Acquire();

            //delegates
            keyDownDelegate = new KeyStateCallback(keyDown);
            keyWasDownDelegate = new KeyStateCallback(keyWasDown);

            //the weak delegate is so we can destroy the object without remembering to call -= on the handler
            keyPressHandler = new WeakKeyPressEventHandler(new EventHandler<KeyPressEventArgs>(onKeyPressed));
            win.Control.KeyPress += keyPressHandler;
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization; also
        /// for a keyboard whose constructor threw.
        /// </summary>
        ~Win32Keyboard()
        {
            Dispose();
        }

        /// <summary>
        /// The low bit of GetKeyState's result is set while that key's toggle is on.
        /// </summary>
        [DllImport("user32.dll")] //http://www.pinvoke.net/default.aspx/user32.getkeystate
        static extern short GetKeyState(int keyCode);

        public override void Dispose()
        {
            // A constructor that threw leaves the handler or the devices unset.
            if (keyPressHandler != null)
                win.Control.KeyPress -= keyPressHandler;

            if (dev1 != null)
                dev1.Dispose();
            if (dev2 != null)
                dev2.Dispose();
            GC.SuppressFinalize(this);
        }

        public override void Poll()
        {
            // Must come before the new read, so lastKeyState holds the snapshot the previous Poll
            // took; the KeysWere queries compare the two.
            lastKeyState = keyState;
            // Mono does not give the focus back to the active form when a modal dialog closes.
            if (!win.Control.Focused && System.Windows.Forms.Form.ActiveForm == win.Control) { win.Control.Focus(); }

            // While unfocused the state becomes null, so every key other than the lock keys reads
            // as up for this Poll and as not down in the next Poll's previous state.
            if (win.Control.Focused)
            {
                if (usingOne)
                {
                    keyState = dev1.GetCurrentKeyboardState();
                }
                else
                {
                    keyState = dev2.GetCurrentKeyboardState();
                }
            }
            else
            {
                keyState = null;
            }
            // Flips even when no read happened, so the devices alternate per call rather than per
            // read.
            usingOne = !usingOne;

            // Saved before the refresh so the previous-state queries see the last Poll's toggles.
            wasCapsLock = capsLock;
            wasScrollLock = scrollLock;
            wasNumLock = numLock;
            // 0x14, 0x91 and 0x90 are the Windows virtual-key codes for Caps Lock, Scroll Lock and
            // Num Lock.
            capsLock = ((GetKeyState(0x14) & 1) == 1);
            scrollLock = ((GetKeyState(0x91) & 1) == 1);
            numLock = ((GetKeyState(0x90) & 1) == 1);

            //reset the cache arrays
            keyDownSet = null;
            // Cleared so GetKeyDownSet and GetKeyWasDownSet rebuild from the new snapshots on
            // their first call after this Poll.
            keyWasDownSet = null;

            //swap typed chars with new typed chars, and clear the new one
            Queue<char> old = typedChars;
            // Characters collected since the last Poll become the readable queue; any the caller
            // did not dequeue from the old queue are discarded by the Clear, and the event handler
            // then fills an empty queue.
            typedChars = newTypedChars;
            newTypedChars = old;
            newTypedChars.Clear();
        }

        public override bool KeysAreDown(params Key[] keys)
        {
            // An empty query returns false; without this check numKeysDown would return 0, which
            // equals the length 0.
            if (keys.Length == 0)
            {
                return false;
            }
            // True only when every listed key passes keyDown and no unlisted modifier is held; for
            // example {LR_Shift, A} with left Shift and A held counts 2 of 2.
            return numKeysDown(keyDownDelegate, keys) == keys.Length;
        }

        public override bool KeysWereDown(params Key[] keys)
        {
            if (keys.Length == 0)
            {
                return false;
            }
            // Uses the previous snapshot, so this is false for any query until a Poll has run with
            // a snapshot before the latest one.
            return numKeysDown(keyWasDownDelegate, keys) == keys.Length;
        }

        public override bool KeysWerePressed(params Key[] keys)
        {
            if (keys.Length == 0)
            {
                return false;
            }
            // Pressed means all keys down now but not all down at the last Poll. Example: Ctrl
            // held across both Polls and S newly pressed, query {LR_Control, S}: now 2 of 2,
            // before 1 of 2, so true.
            return (numKeysDown(keyDownDelegate, keys) == keys.Length)
                && (numKeysDown(keyWasDownDelegate, keys) < keys.Length);
        }

        public override bool KeysWereReleased(params Key[] keys)
        {
            if (keys.Length == 0)
            {
                return false;
            }
            // Released is the reverse: all were down, not all are now. Because an unlisted
            // modifier zeroes the current count, pressing Shift while A stays held also reports
            // {A} as released.
            return (numKeysDown(keyDownDelegate, keys) < keys.Length)
                && (numKeysDown(keyWasDownDelegate, keys) == keys.Length);
        }

        public override char DequeueTypedChar()
        {
            // Throws InvalidOperationException when no characters are queued; check
            // TypedCharacterCount first.
            return typedChars.Dequeue();
        }

        public override char PeekTypedChar()
        {
            // Throws InvalidOperationException on an empty queue, like DequeueTypedChar, but
            // leaves the character in place.
            return typedChars.Peek();
        }

        public override int TypedCharacterCount
        {
            get { return typedChars.Count; }
        }

        public override Key[] GetKeyDownSet()
        {
            // The cached array is shared by every call until the next Poll, so a caller that
            // changes its contents changes what later calls in the same frame see.
            if (keyDownSet != null)
            {
                return keyDownSet;
            }
            // Assigned and returned in one step, so only the first call after a Poll scans the Key
            // values.
            return keyDownSet = getKeySet(KeyIsDown);
        }

        public override Key[] GetKeyWasDownSet()
        {
            if (keyWasDownSet != null)
            {
                return keyWasDownSet;
            }
            return keyWasDownSet = getKeySet(KeyWasDown);
        }

        public override string GetDebugText()
        {
            // Produces text such as "Win32Keyboard\n  keys down: A, S\n", with None in place of
            // the list when no key is down.
            StringBuilder builder = new StringBuilder("");
            builder.Append(GetType().Name + "\n");
            builder.Append("  keys down: ");
            if (GetKeyDownSet().Length == 0)
            {
                builder.Append(Key.None);
            }
            else
            {
                foreach (Key key in GetKeyDownSet())
                {
                    if (key != GetKeyDownSet()[0])
                    {
                        builder.Append(", ");
                    }
                    builder.Append(key);
                }
            }
            builder.Append("\n");
            return builder.ToString();
        }

        #region Utilities
        /// <summary>
        /// Counts how many of the keys satisfy func. If any Shift, Ctrl or Alt is held without its
        /// LR_ key or one of its sided keys being asked for, the count becomes 0. For example, with
        /// Ctrl and A held, querying {A} gives 0, while querying {LR_Control, A} gives 2.
        /// </summary>
        private static int numKeysDown(KeyStateCallback func, Key[] keys)
        {
            int result = 0;
            // These flags mark modifiers that are held but not yet accounted for by an entry
            // in keys.
            bool lshift = func(Key.LeftShift) || func(Key.RightShift);
            bool lctrl = func(Key.LeftControl) || func(Key.RightControl);
            bool lalt = func(Key.LeftAlt) || func(Key.RightAlt);

            foreach (Key key in keys)
            {
                switch (key)
                {
                    case Key.LR_Shift:
                        // LR_ entries accept either side, so holding only RightShift satisfies
                        // LR_Shift and clears the stray-Shift flag.
                        if (func(Key.LeftShift) || func(Key.RightShift)) { lshift = false; result += 1; }
                        break;
                    case Key.LR_Control:
                        if (func(Key.LeftControl) || func(Key.RightControl)) { lctrl = false; result += 1; }
                        break;
                    case Key.LR_Alt:
                        if (func(Key.LeftAlt) || func(Key.RightAlt)) { lalt = false; result += 1; }
                        break;
                    default:
                        // A sided modifier that is asked for but not held still clears its flag;
                        // the count stays short of the query length, so the query fails anyway.
                        if (func(key)) { result += 1; }
                        // A modifier asked for by its own side is accounted for too.
                        if (key == Key.LeftShift || key == Key.RightShift) { lshift = false; }
                        if (key == Key.LeftControl || key == Key.RightControl) { lctrl = false; }
                        if (key == Key.LeftAlt || key == Key.RightAlt) { lalt = false; }
                        break;
                }
            }

            if (lshift || lctrl || lalt)
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Current-state test for the queries: lock keys report their toggle rather than whether
        /// the key is held, so CapsLock counts as down for as long as Caps Lock is on.
        /// </summary>
        private bool keyDown(Key key)
        {
            switch (key)
            {
                case Key.CapsLock:
                    return capsLock;
                case Key.Capital:
                    return capsLock;
                case Key.ScrollLock:
                    return scrollLock;
                case Key.NumLock:
                    return numLock;
                default:
                    // With no snapshot (window unfocused, or before the first focused Poll) every
                    // other key reads as up.
                    return keyState != null && keyState[hcKeyToDiKey(key)];
            }
        }

        /// <summary>
        /// Previous-state test; it returns false for every key, lock keys included, when the
        /// previous Poll had no snapshot.
        /// </summary>
        private bool keyWasDown(Key key)
        {
            if (lastKeyState == null)
            {
                return false;
            }

            switch (key)
            {
                case Key.CapsLock:
                    return wasCapsLock;
                case Key.ScrollLock:
                    return wasScrollLock;
                case Key.NumLock:
                    return wasNumLock;
                default:
                    return lastKeyState != null && lastKeyState[hcKeyToDiKey(key)];
            }
        }

        /// <summary>
        /// Builds a new array, in the order Enum.GetValues gives, of every Key value except None
        /// that passes func.
        /// </summary>
        private Key[] getKeySet(KeyStateCallback func)
        {
            List<Key> set = new List<Key>();
            foreach (Key key in keyValues)
            {
                // Skipping None keeps it out of the set and out of hcKeyToDiKey, which has no case
                // for it.
                if (key != Key.None && func(key)) { set.Add(key); }
            }
            return set.ToArray();
        }

        private void onKeyPressed(object sender, KeyPressEventArgs e)
        {
            // Enqueued into the queue that the next Poll turns into the readable one.
            newTypedChars.Enqueue(e.KeyChar);
            // Marking the event handled keeps the control from processing the character itself.
            e.Handled = true;
        }
        #endregion

        #region Key Conversion Glue
        /// <summary>
        /// Maps each engine Key to the DirectInput key of the same meaning, mostly under the same
        /// name; a few DirectInput names are spelled differently, such as Scroll, Numlock,
        /// BackSlash and SemiColon. LR_ keys have no case here, and numKeysDown expands them into
        /// their sided keys, so they do not reach this method from it.
        /// </summary>
        private static DXKeys hcKeyToDiKey(Key key)
        {
            switch (key)
            {
                case Key.Sleep:
                    return DXKeys.Sleep;
                case Key.Next:
                    return DXKeys.Next;
                case Key.Stop:
                    return DXKeys.Stop;
                case Key.Convert:
                    return DXKeys.Convert;
                case Key.Decimal:
                    return DXKeys.Decimal;
                case Key.X:
                    return DXKeys.X;
                case Key.Y:
                    return DXKeys.Y;
                case Key.Escape:
                    return DXKeys.Escape;
                case Key.Circumflex:
                    return DXKeys.Circumflex;
                case Key.PageDown:
                    return DXKeys.PageDown;
                case Key.DownArrow:
                    return DXKeys.DownArrow;
                case Key.RightArrow:
                    return DXKeys.RightArrow;
                case Key.LeftArrow:
                    return DXKeys.LeftArrow;
                case Key.PageUp:
                    return DXKeys.PageUp;
                case Key.UpArrow:
                    return DXKeys.UpArrow;
                case Key.RightAlt:
                    return DXKeys.RightAlt;
                case Key.NumPadSlash:
                    return DXKeys.NumPadSlash;
                case Key.NumPadPeriod:
                    return DXKeys.NumPadPeriod;
                case Key.NumPadPlus:
                    return DXKeys.NumPadPlus;
                case Key.NumPadMinus:
                    return DXKeys.NumPadMinus;
                case Key.CapsLock:
                    return DXKeys.CapsLock;
                case Key.LeftAlt:
                    return DXKeys.LeftAlt;
                case Key.NumPadStar:
                    return DXKeys.NumPadStar;
                case Key.BackSpace:
                    return DXKeys.BackSpace;
                case Key.MediaSelect:
                    return DXKeys.MediaSelect;
                case Key.Mail:
                    return DXKeys.Mail;
                case Key.MyComputer:
                    return DXKeys.MyComputer;
                case Key.WebBack:
                    return DXKeys.WebBack;
                case Key.WebForward:
                    return DXKeys.WebForward;
                case Key.WebStop:
                    return DXKeys.WebStop;
                case Key.WebRefresh:
                    return DXKeys.WebRefresh;
                case Key.WebFavorites:
                    return DXKeys.WebFavorites;
                case Key.WebSearch:
                    return DXKeys.WebSearch;
                case Key.Wake:
                    return DXKeys.Wake;
                case Key.Power:
                    return DXKeys.Power;
                case Key.Apps:
                    return DXKeys.Apps;
                case Key.RightWindows:
                    return DXKeys.RightWindows;
                case Key.LeftWindows:
                    return DXKeys.LeftWindows;
                case Key.Down:
                    return DXKeys.Down;
                case Key.End:
                    return DXKeys.End;
                case Key.Prior:
                    return DXKeys.Prior;
                case Key.Up:
                    return DXKeys.Up;
                case Key.Home:
                    return DXKeys.Home;
                case Key.RightMenu:
                    return DXKeys.RightMenu;
                case Key.SysRq:
                    return DXKeys.SysRq;
                case Key.Divide:
                    return DXKeys.Divide;
                case Key.NumPadComma:
                    return DXKeys.NumPadComma;
                case Key.WebHome:
                    return DXKeys.WebHome;
                case Key.VolumeUp:
                    return DXKeys.VolumeUp;
                case Key.VolumeDown:
                    return DXKeys.VolumeDown;
                case Key.MediaStop:
                    return DXKeys.MediaStop;
                case Key.PlayPause:
                    return DXKeys.PlayPause;
                case Key.Calculator:
                    return DXKeys.Calculator;
                case Key.Mute:
                    return DXKeys.Mute;
                case Key.RightControl:
                    return DXKeys.RightControl;
                case Key.NumPadEnter:
                    return DXKeys.NumPadEnter;
                case Key.NextTrack:
                    return DXKeys.NextTrack;
                case Key.Unlabeled:
                    return DXKeys.Unlabeled;
                case Key.AX:
                    return DXKeys.AX;
                case Key.Kanji:
                    return DXKeys.Kanji;
                case Key.Underline:
                    return DXKeys.Underline;
                case Key.Colon:
                    return DXKeys.Colon;
                case Key.At:
                    return DXKeys.At;
                case Key.PrevTrack:
                    return DXKeys.PrevTrack;
                case Key.NumPadEquals:
                    return DXKeys.NumPadEquals;
                case Key.AbntC2:
                    return DXKeys.AbntC2;
                case Key.Yen:
                    return DXKeys.Yen;
                case Key.NoConvert:
                    return DXKeys.NoConvert;
                case Key.AbntC1:
                    return DXKeys.AbntC1;
                case Key.Kana:
                    return DXKeys.Kana;
                case Key.F15:
                    return DXKeys.F15;
                case Key.F14:
                    return DXKeys.F14;
                case Key.F13:
                    return DXKeys.F13;
                case Key.F12:
                    return DXKeys.F12;
                case Key.F11:
                    return DXKeys.F11;
                case Key.OEM102:
                    return DXKeys.OEM102;
                case Key.Numpad0:
                    return DXKeys.NumPad0;
                case Key.Numpad3:
                    return DXKeys.NumPad3;
                case Key.Numpad2:
                    return DXKeys.NumPad2;
                case Key.Numpad1:
                    return DXKeys.NumPad1;
                case Key.Numpad6:
                    return DXKeys.NumPad6;
                case Key.Numpad5:
                    return DXKeys.NumPad5;
                case Key.Numpad4:
                    return DXKeys.NumPad4;
                case Key.Subtract:
                    return DXKeys.Subtract;
                case Key.Numpad9:
                    return DXKeys.NumPad9;
                case Key.Numpad8:
                    return DXKeys.NumPad8;
                case Key.Numpad7:
                    return DXKeys.NumPad7;
                case Key.ScrollLock:
                    return DXKeys.Scroll;
                case Key.NumLock:
                    return DXKeys.Numlock;
                case Key.F10:
                    return DXKeys.F10;
                case Key.F9:
                    return DXKeys.F9;
                case Key.F8:
                    return DXKeys.F8;
                case Key.F7:
                    return DXKeys.F7;
                case Key.F6:
                    return DXKeys.F6;
                case Key.F5:
                    return DXKeys.F5;
                case Key.F4:
                    return DXKeys.F4;
                case Key.F3:
                    return DXKeys.F3;
                case Key.F2:
                    return DXKeys.F2;
                case Key.F1:
                    return DXKeys.F1;
                case Key.Capital:
                    return DXKeys.Capital;
                case Key.Space:
                    return DXKeys.Space;
                case Key.LeftMenu:
                    return DXKeys.LeftMenu;
                case Key.Multiply:
                    return DXKeys.Multiply;
                case Key.RightShift:
                    return DXKeys.RightShift;
                case Key.Slash:
                    return DXKeys.Slash;
                case Key.Period:
                    return DXKeys.Period;
                case Key.Comma:
                    return DXKeys.Comma;
                case Key.M:
                    return DXKeys.M;
                case Key.N:
                    return DXKeys.N;
                case Key.B:
                    return DXKeys.B;
                case Key.V:
                    return DXKeys.V;
                case Key.C:
                    return DXKeys.C;
                case Key.Z:
                    return DXKeys.Z;
                case Key.Backslash:
                    return DXKeys.BackSlash;
                case Key.LeftShift:
                    return DXKeys.LeftShift;
                case Key.Grave:
                    return DXKeys.Grave;
                case Key.Apostrophe:
                    return DXKeys.Apostrophe;
                case Key.Semicolon:
                    return DXKeys.SemiColon;
                case Key.L:
                    return DXKeys.L;
                case Key.K:
                    return DXKeys.K;
                case Key.J:
                    return DXKeys.J;
                case Key.H:
                    return DXKeys.H;
                case Key.G:
                    return DXKeys.G;
                case Key.F:
                    return DXKeys.F;
                case Key.D:
                    return DXKeys.D;
                case Key.S:
                    return DXKeys.S;
                case Key.A:
                    return DXKeys.A;
                case Key.LeftControl:
                    return DXKeys.LeftControl;
                case Key.Return:
                    return DXKeys.Return;
                case Key.RightBracket:
                    return DXKeys.RightBracket;
                case Key.LeftBracket:
                    return DXKeys.LeftBracket;
                case Key.P:
                    return DXKeys.P;
                case Key.O:
                    return DXKeys.O;
                case Key.I:
                    return DXKeys.I;
                case Key.U:
                    return DXKeys.U;
                case Key.T:
                    return DXKeys.T;
                case Key.R:
                    return DXKeys.R;
                case Key.E:
                    return DXKeys.E;
                case Key.W:
                    return DXKeys.W;
                case Key.Tab:
                    return DXKeys.Tab;
                case Key.Back:
                    return DXKeys.Back;
                case Key.Equals:
                    return DXKeys.Equals;
                case Key.Minus:
                    return DXKeys.Minus;
                case Key.D0:
                    return DXKeys.D0;
                case Key.D9:
                    return DXKeys.D9;
                case Key.D8:
                    return DXKeys.D8;
                case Key.D7:
                    return DXKeys.D7;
                case Key.D6:
                    return DXKeys.D6;
                case Key.D5:
                    return DXKeys.D5;
                case Key.D4:
                    return DXKeys.D4;
                case Key.D3:
                    return DXKeys.D3;
                case Key.D2:
                    return DXKeys.D2;
                case Key.D1:
                    return DXKeys.D1;
                case Key.Insert:
                    return DXKeys.Insert;
                case Key.Right:
                    return DXKeys.Right;
                case Key.Left:
                    return DXKeys.Left;
                case Key.Pause:
                    return DXKeys.Pause;
                case Key.Add:
                    return DXKeys.Add;
                case Key.Delete:
                    return DXKeys.Delete;
                case Key.Q:
                    return DXKeys.Q;
            }
            // Any Key without a case ends here, so a new Key value needs a mapping before keyDown
            // or keyWasDown can test it while a snapshot exists.
            throw new NotImplementedException("Unable to convert key '" + key + "' to its DirectInput equivilent.");
        }
        #endregion
    }
}
