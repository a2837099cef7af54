/*
 * Turns DirectInput keyboard snapshots, Win32 toggle-key state and Windows Forms character events
 * into the engine's Keyboard API. Each Poll swaps the current and previous DirectInput snapshots,
 * reads the lock-key toggles, and publishes the characters gathered since the last poll. Queries
 * then compare the two snapshots. This gives "down now", "down last frame", "just pressed" and
 * "just released" answers, and NumKeysDown folds left/right modifier pairs into generic modifiers.
 * Typed characters come from the control's KeyPress and KeyDown events rather than from
 * DirectInput, and Poll makes them readable through the queue methods. Disposal frees the device
 * and releases the shared DirectInput instance, after which every public member throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Halfling.Collections;
using SharpDX.DirectInput;
using Halfling.Windows;
using Halfling.Logging;
using System.Windows.Forms;

namespace Halfling.Input
{
	public sealed class DIKeyboard : Keyboard
	{
		/// <summary>
		/// Poll tests bit 0 of this result, which Win32 sets while a toggle key such as Caps Lock
		/// is on, independent of whether it is held.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern short GetKeyState(int keyCode);

		/// <summary>
		/// Gives Poll the focus check and gives the constructor the control whose events feed the
		/// typed-character queue.
		/// </summary>
		private readonly D3DWindow _window;
		private readonly SharpDX.DirectInput.Keyboard _dev;

		/// <summary>
		/// Both snapshots start as empty objects so queries made before the first Poll see no keys.
		/// Poll swaps the two references instead of allocating, so each object is reused as
		/// previous and then current.
		/// </summary>
		private SharpDX.DirectInput.KeyboardState _lastKeyState = new SharpDX.DirectInput.KeyboardState();
		private SharpDX.DirectInput.KeyboardState _keyState = new SharpDX.DirectInput.KeyboardState();
		/// <summary>
		/// The delegates are built once here so each NumKeysDown call passes an existing delegate
		/// instead of converting the method group again on every query.
		/// </summary>
		private readonly KeyStateCallback _keyDownDelegate;
		private readonly KeyStateCallback _keyWasDownDelegate;

		/// <summary>
		/// Double buffer for characters: event handlers fill _newTypedChars while callers read
		/// _typedChars, and Poll swaps the two.
		/// </summary>
		private Queue<char> _newTypedChars = new Queue<char>();
		private Queue<char> _typedChars = new Queue<char>();
		/// <summary>
		/// Toggle (on/off) state of the lock keys from the latest Poll; the _was fields hold the
		/// values from the poll before it.
		/// </summary>
		private bool _capsLock;
		private bool _scrollLock;
		private bool _numLock;
		private bool _wasCapsLock;
		private bool _wasScrollLock;
		private bool _wasNumLock;
		/// <summary>
		/// Set once by Dispose so the device and the DirectInput instance are released only a
		/// single time.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Constructs a DIKeyboard.
		/// </summary>
		/// <param name="window">The window that the Keyboard will receive command messages from.</param>
		public DIKeyboard(D3DWindow window)
		{
			if (window == null)
			{
				throw new ArgumentNullException("window");
			}

			_window = window;
			_dev = new SharpDX.DirectInput.Keyboard(DirectInputManager.GetDirectInput());
			// NonExclusive shares the keyboard with other applications and Background lets the
			// device be read without the window in the foreground; Poll still reads only while the
			// control has focus.
			_dev.SetCooperativeLevel(window.Control, SharpDX.DirectInput.CooperativeLevel.NonExclusive | SharpDX.DirectInput.CooperativeLevel.Background);
			_dev.Acquire();
			Logger.Log("Created DirectInput keyboard.");

			// Cached callbacks that NumKeysDown uses to read either the current or the previous
			// snapshot.
			_keyDownDelegate = KeyDown;
			_keyWasDownDelegate = WasKeyDown;

			{
				// The variable starts as null so the wrapper lambda can capture it before it is
				// assigned. The wrapper is what gets attached to KeyPress and simply forwards to
				// the handler built by WeakEventHandler.Create.
				EventHandler<KeyPressEventArgs> weakEventHandler = null;
				KeyPressEventHandler weakEventHandlerWrapper = (sender, args) =>
				{
					weakEventHandler(sender, args);
				};
				// The second lambda detaches the wrapper from KeyPress, so whichever code invokes
				// it ends this subscription.
				weakEventHandler = WeakEventHandler.Create<KeyPressEventArgs>(OnCharTyped,
					eh =>
					{
						window.Control.KeyPress -= weakEventHandlerWrapper;
					});
				window.Control.KeyPress += weakEventHandlerWrapper;
			}

			{
				// Same pattern as above for KeyDown, which is needed because Delete produces no
				// KeyPress character.
				EventHandler<KeyEventArgs> weakEventHandler = null;
				KeyEventHandler weakEventHandlerWrapper = (sender, args) =>
				{
					weakEventHandler(sender, args);
				};
				weakEventHandler = WeakEventHandler.Create<KeyEventArgs>(OnKeyDown,
					eh =>
					{
						window.Control.KeyDown -= weakEventHandlerWrapper;
					});
				window.Control.KeyDown += weakEventHandlerWrapper;
			}
		}

		/// <summary>
		/// Frees all resources allocated by this DIKeyboard instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The guard makes repeated Dispose calls harmless: the device is disposed and
			// DirectInput released only on the first call, while base.Dispose still runs every
			// time.
			if (!_disposed)
			{
				_dev.Dispose();
				Logger.Log("Disposed DirectInput keyboard.");
				DirectInputManager.ReleaseDirectInput();
				_disposed = true;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Counts only characters published by the last Poll; characters typed since then stay in
		/// the other queue. Returns 0 while disabled instead of throwing.
		/// </summary>
		public override int TypedCharacterCount
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (IsDisabled)
				{
					return 0;
				}

				return _typedChars.Count;
			}
		}

		/// <summary>
		/// Lazily built iterator, so the disposed and disabled checks run only when enumeration
		/// starts, not when the property is read. A held LeftShift is reported twice, as LeftShift
		/// from the snapshot and again as the generic Shift below.
		/// </summary>
		public override IEnumerable<Key> KeysDown
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (IsDisabled)
				{
					yield break;
				}

				foreach (var key in _keyState.PressedKeys)
				{
					// Lock keys are reported through their toggle state below.
					if (key == SharpDX.DirectInput.Key.Capital || key == SharpDX.DirectInput.Key.NumberLock || key == SharpDX.DirectInput.Key.ScrollLock)
					{
						continue;
					}

					// DirectInput keys with no engine equivalent map to Unknown and are skipped,
					// so the sequence holds only named keys.
					var hiKey = diKeyToHiKey(key);
					if (hiKey == Key.Unknown)
					{
						continue;
					}

					yield return hiKey;
				}

				// Generic modifiers are appended after the physical keys, depending on what the
				// base class's KeyIsDown reports for each of them.
				if (KeyIsDown(Key.Shift))
				{
					yield return Key.Shift;
				}

				if (KeyIsDown(Key.Control))
				{
					yield return Key.Control;
				}

				if (KeyIsDown(Key.Alt))
				{
					yield return Key.Alt;
				}

				if (KeyIsDown(Key.Enter))
				{
					yield return Key.Enter;
				}

				if (KeyIsDown(Key.Windows))
				{
					yield return Key.Windows;
				}

				if (KeyIsDown(Key.Command))
				{
					yield return Key.Command;
				}

				// The lock keys are reported while toggled on, even if they are not being held.
				if (_capsLock)
				{
					yield return Key.CapsLock;
				}

				if (_numLock)
				{
					yield return Key.NumLock;
				}

				if (_scrollLock)
				{
					yield return Key.ScrollLock;
				}
			}
		}

		/// <summary>
		/// Mirror of KeysDown for the snapshot and lock states saved by the previous Poll.
		/// </summary>
		public override IEnumerable<Key> PrevKeysDown
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (IsDisabled)
				{
					yield break;
				}

				// Guards against a null previous snapshot; it starts non-null and Poll only ever
				// swaps in the other existing snapshot.
				if (_lastKeyState != null)
				{
					foreach (var key in _lastKeyState.PressedKeys)
					{
						// Lock keys are reported through their toggle state below.
						if (key == SharpDX.DirectInput.Key.Capital || key == SharpDX.DirectInput.Key.NumberLock || key == SharpDX.DirectInput.Key.ScrollLock)
						{
							continue;
						}

						var hiKey = diKeyToHiKey(key);
						if (hiKey == Key.Unknown)
						{
							continue;
						}

						yield return hiKey;
					}
				}

				if (KeyWasDown(Key.Shift))
				{
					yield return Key.Shift;
				}

				if (KeyWasDown(Key.Control))
				{
					yield return Key.Control;
				}

				if (KeyWasDown(Key.Alt))
				{
					yield return Key.Alt;
				}

				if (KeyWasDown(Key.Enter))
				{
					yield return Key.Enter;
				}

				if (KeyWasDown(Key.Windows))
				{
					yield return Key.Windows;
				}

				if (WasKeyDown(Key.Command))
				{
					yield return Key.Command;
				}

				// These flags were copied from the current toggles at the start of the last Poll.
				if (_wasCapsLock)
				{
					yield return Key.CapsLock;
				}

				if (_wasNumLock)
				{
					yield return Key.NumLock;
				}

				if (_wasScrollLock)
				{
					yield return Key.ScrollLock;
				}
			}
		}

		/// <summary>
		/// Updates the keyboard's state.
		/// </summary>
		public override void Poll()
		{
			// Poll should be called once per frame, because every "was" query and every
			// typed-character read depends on the state this call shifts.
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			// Without focus both snapshots are left as they were, so the previous and current key
			// states keep their values from the last focused poll.
			if (_window.Control.Focused)
			{
				// The swap moves the current snapshot into the previous slot, and GetCurrentState
				// then overwrites the older object in place through the ref parameter.
				var tmp = _lastKeyState;
				_lastKeyState = _keyState;
				_keyState = tmp;

				_dev.GetCurrentState(ref _keyState);
			}

			// Lock toggles are refreshed even without focus because GetKeyState reads the system's
			// toggle state rather than the device.
			_wasCapsLock = _capsLock;
			_wasScrollLock = _scrollLock;
			_wasNumLock = _numLock;
			_capsLock = (GetKeyState((int)System.Windows.Forms.Keys.CapsLock) & 1) == 1;
			_scrollLock = (GetKeyState((int)System.Windows.Forms.Keys.Scroll) & 1) == 1;
			_numLock = (GetKeyState((int)System.Windows.Forms.Keys.NumLock) & 1) == 1;

			// Characters gathered since the last poll become readable, and the old readable queue
			// is cleared to collect new ones. Any characters the caller did not dequeue are
			// discarded here.
			var t = _typedChars;
			_typedChars = _newTypedChars;
			_newTypedChars = t;
			_newTypedChars.Clear();
		}

		/// <summary>
		/// True only when every listed key counts as down in the current snapshot. With
		/// exclusiveModifiers, it is also false when a generic modifier flagged in
		/// ExclusiveModifiers is down but not named in keys.
		/// </summary>
		public override bool KeysAreDown(bool exclusiveModifiers, params Key[] keys)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (keys == null)
			{
				throw new ArgumentNullException("keys");
			}

			// An empty key list is false rather than vacuously true, so a query with no keys never
			// matches.
			if (IsDisabled || keys.Length == 0)
			{
				return false;
			}

			return NumKeysDown(_keyDownDelegate, keys, exclusiveModifiers) == keys.Length;
		}

		/// <summary>
		/// Same test as KeysAreDown but against the snapshot and lock states from the previous
		/// Poll.
		/// </summary>
		public override bool KeysWereDown(bool exclusiveModifiers, params Key[] keys)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (keys == null)
			{
				throw new ArgumentNullException("keys");
			}

			if (IsDisabled || keys.Length == 0)
			{
				return false;
			}

			return NumKeysDown(_keyWasDownDelegate, keys, exclusiveModifiers) == keys.Length;
		}

		/// <summary>
		/// Edge detection. For example, with keys {Control, S}, Control and S down now, and only
		/// Control down last frame, this frame counts 2 == 2 and last frame counts 1 &lt; 2, so the
		/// result is true. On the next frame both counts are 2, so the result is false.
		/// </summary>
		public override bool KeysWerePressed(bool exclusiveModifiers, params Key[] keys)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (keys == null)
			{
				throw new ArgumentNullException("keys");
			}

			if (IsDisabled || keys.Length == 0)
			{
				return false;
			}

			// All of the keys are currently down?
			return NumKeysDown(_keyDownDelegate, keys, exclusiveModifiers) == keys.Length
			       // At least one was not down last frame?
			       && NumKeysDown(_keyWasDownDelegate, keys, exclusiveModifiers) < keys.Length;
		}

		/// <summary>
		/// The inverse edge: the whole combination was held last frame and at least one of its keys
		/// is now up, so it is true on the first frame after any of the keys lets go.
		/// </summary>
		public override bool KeysWereReleased(bool exclusiveModifiers, params Key[] keys)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (keys == null)
			{
				throw new ArgumentNullException("keys");
			}

			if (IsDisabled || keys.Length == 0)
			{
				return false;
			}

			// At least one key isn't down now?
			return NumKeysDown(_keyDownDelegate, keys, exclusiveModifiers) < keys.Length
			       // And all of the keys were down last frame?
			       && NumKeysDown(_keyWasDownDelegate, keys, exclusiveModifiers) == keys.Length;
		}

		/// <summary>
		/// Callers should check TypedCharacterCount first, since Queue.Dequeue throws
		/// InvalidOperationException on an empty queue.
		/// </summary>
		public override char DequeueTypedChar()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (IsDisabled)
			{
				throw new InvalidOperationException("Cannot dequeue a typed char when the Keyboard is disabled.");
			}

			return _typedChars.Dequeue();
		}

		/// <summary>
		/// Like Dequeue, this throws on an empty queue, and it leaves the character in place.
		/// </summary>
		public override char PeekTypedChar()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (IsDisabled)
			{
				throw new InvalidOperationException("Cannot peek a typed char when the Keyboard is disabled.");
			}

			return _typedChars.Peek();
		}

		/// <summary>
		/// Builds the class name followed by a comma-separated list of held keys. When nothing is
		/// down, Key.Unknown is printed as the placeholder.
		/// </summary>
		public override string GetDebugText()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			var sb = new StringBuilder("");
			sb.Append(String.Format("{0}\n", GetType().Name));

			sb.Append("  keys down: ");
			// KeysDown is enumerated twice here, once for the emptiness test and again for the
			// list, so both passes run the disposed and disabled checks.
			if (KeysDown.IsEmpty())
			{
				sb.Append(Key.Unknown);
			}
			else
			{
				bool first = true;
				foreach (var key in KeysDown)
				{
					if (!first)
					{
						sb.Append(", ");
					}
					else
					{
						first = false;
					}
					sb.Append(key);
				}
			}
			sb.Append("\n");

			return sb.ToString();
		}
		/// <summary>
		/// Counts how many of the requested keys the callback reports as down, so callers compare
		/// the count with keys.Length. Each generic modifier (Shift, Control, Alt, Enter, Windows)
		/// is true when either physical key of its pair is down. Once counted or named explicitly,
		/// its flag is cleared, so any flag still set at the end marks a modifier that is down but
		/// was not asked for.
		/// </summary>
		int NumKeysDown(KeyStateCallback func, IEnumerable<Key> keys, bool exclusiveModifiers)
		{
			var ret = 0;

			// The same callback answers for both snapshots, so these flags describe whichever
			// frame the caller chose.
			bool shiftDown = func(Key.LeftShift) || func(Key.RightShift);
			bool controlDown = func(Key.LeftControl) || func(Key.RightControl);
			bool altDown = func(Key.LeftAlt) || func(Key.RightAlt);
			bool enterDown = func(Key.Return) || func(Key.NumpadEnter);
			bool windowsDown = func(Key.LeftWindows) || func(Key.RightWindows);
			bool graveDown = func(Key.Grave);

			// A duplicated generic modifier counts only once. For example, {Shift, Shift} with
			// Shift held gives 1, which is less than 2, so callers never match such a list.
			foreach (var key in keys)
			{
				switch (key)
				{
					// If multiple generic modifiers have been specified, only
					// count the first one found to prevent incrementing the
					// number of matching keys more than once per modifier.
					case Key.Shift:
						if (shiftDown)
						{
							shiftDown = false;
							++ret;
						}
						break;
					// Naming a specific side clears the generic flag even when that side is up.
					// For {LeftShift} with only RightShift held, the count is 0, and with
					// exclusiveModifiers set RightShift still does not block.
					case Key.LeftShift:
					case Key.RightShift:
						shiftDown = false;
						if (func(key))
						{
							++ret;
						}
						break;
					// Command is counted against the Control pair, so Command and Control share
					// the same flag.
					case Key.Control:
					case Key.Command:
						if (controlDown)
						{
							controlDown = false;
							++ret;
						}
						break;
					case Key.LeftControl:
					case Key.RightControl:
						controlDown = false;
						if (func(key))
						{
							++ret;
						}
						break;
					case Key.Alt:
						if (altDown)
						{
							altDown = false;
							++ret;
						}
						break;
					case Key.LeftAlt:
					case Key.RightAlt:
						altDown = false;
						if (func(key))
						{
							++ret;
						}
						break;
					case Key.Enter:
						if (enterDown)
						{
							enterDown = false;
							++ret;
						}
						break;
					case Key.NumpadEnter:
					case Key.Return:
						enterDown = false;
						if (func(key))
						{
							++ret;
						}
						break;
					case Key.Windows:
						if (windowsDown)
						{
							windowsDown = false;
							++ret;
						}
						break;
					case Key.LeftWindows:
					case Key.RightWindows:
						windowsDown = false;
						if (func(key))
						{
							++ret;
						}
						break;
					case Key.Grave:
						graveDown = false;
						if (func(key))
						{
							++ret;
						}
						break;
					// Unknown is never counted, so a list containing it can never reach
					// keys.Length.
					case Key.Unknown:
						break;
					// Remaining keys are counted directly through the callback; the lock keys end
					// up in KeyDown's toggle checks.
					default:
						if (func(key))
						{
							++ret;
						}
						break;
				}
			}

			// Multi-key modifiers are prone to being pressed accidentally, and we don't want that
			// to subvert capturing key combinations, so we need to offer a way to provide exact
			// modifier keys.
			if (exclusiveModifiers)
			{
				// A modifier that is still flagged here was down but not requested. If
				// ExclusiveModifiers includes it, the whole match returns 0. For example, {Shift,
				// A} with Shift, A and Control down gives 2, but it returns 0 when Control is
				// flagged.
				if ((shiftDown && (ExclusiveModifiers & ModifierKeys.Shift) != 0)
					|| (controlDown && (ExclusiveModifiers & ModifierKeys.Control) != 0)
					|| (altDown && (ExclusiveModifiers & ModifierKeys.Alt) != 0)
					|| (enterDown && (ExclusiveModifiers & ModifierKeys.Enter) != 0)
					|| (windowsDown && (ExclusiveModifiers & ModifierKeys.Windows) != 0)
					|| (graveDown && (ExclusiveModifiers & ModifierKeys.Grave) != 0))
				{
					return 0;
				}
			}

			return ret;
		}

		/// <summary>
		/// Lock keys answer from their toggle state, not from being held. Every other key is looked
		/// up in the DirectInput snapshot after translation.
		/// </summary>
		bool KeyDown(Key key)
		{
			switch (key)
			{
				case Key.CapsLock:
					return _capsLock;
				case Key.ScrollLock:
					return _scrollLock;
				case Key.NumLock:
					return _numLock;
				default:
					// Generic modifiers such as Shift have no case in hiKeyToDiKey and translate
					// to the DirectInput Unknown key, which is why NumKeysDown tests their left
					// and right keys instead.
					return _keyState != null && _keyState.IsPressed(hiKeyToDiKey(key));
			}
		}

		/// <summary>
		/// Previous-frame counterpart of KeyDown, using the flags and snapshot that Poll saved
		/// before refreshing.
		/// </summary>
		bool WasKeyDown(Key key)
		{
			switch (key)
			{
				case Key.CapsLock:
					return _wasCapsLock;
				case Key.ScrollLock:
					return _wasScrollLock;
				case Key.NumLock:
					return _wasNumLock;
				default:
					return _lastKeyState != null && _lastKeyState.IsPressed(hiKeyToDiKey(key));
			}
		}

		/// <summary>
		/// Runs on the control's KeyPress and only queues the character into the pending buffer; it
		/// becomes readable after the next Poll.
		/// </summary>
		void OnCharTyped(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				// Enter produces a '\r', but we want a linefeed.
				_newTypedChars.Enqueue('\n');
			}
			else
			{
				_newTypedChars.Enqueue(e.KeyChar);
			}

			// Marking the event handled stops the control's default processing of the character.
			e.Handled = true;
		}

		void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Delete doesn't produce a typed character in Windows Forms, so
			// queue a control character for it manually.
			if (e.KeyCode == System.Windows.Forms.Keys.Delete)
			{
				// Queued into the same pending buffer as typed characters, so it is published in
				// order with them by the next Poll.
				_newTypedChars.Enqueue((char)0x10);
			}
		}

		/// <summary>
		/// Translates a DirectInput key to the engine key for KeysDown and PrevKeysDown. Any
		/// DirectInput key not listed here returns Unknown and is left out of those sequences.
		/// </summary>
		static Key diKeyToHiKey(SharpDX.DirectInput.Key key)
		{
			switch (key)
			{
				// Num row
				case SharpDX.DirectInput.Key.D0:
					return Key.Row0;
				case SharpDX.DirectInput.Key.D1:
					return Key.Row1;
				case SharpDX.DirectInput.Key.D2:
					return Key.Row2;
				case SharpDX.DirectInput.Key.D3:
					return Key.Row3;
				case SharpDX.DirectInput.Key.D4:
					return Key.Row4;
				case SharpDX.DirectInput.Key.D5:
					return Key.Row5;
				case SharpDX.DirectInput.Key.D6:
					return Key.Row6;
				case SharpDX.DirectInput.Key.D7:
					return Key.Row7;
				case SharpDX.DirectInput.Key.D8:
					return Key.Row8;
				case SharpDX.DirectInput.Key.D9:
					return Key.Row9;
				// Alphabet
				case SharpDX.DirectInput.Key.A:
					return Key.A;
				case SharpDX.DirectInput.Key.B:
					return Key.B;
				case SharpDX.DirectInput.Key.C:
					return Key.C;
				case SharpDX.DirectInput.Key.D:
					return Key.D;
				case SharpDX.DirectInput.Key.E:
					return Key.E;
				case SharpDX.DirectInput.Key.F:
					return Key.F;
				case SharpDX.DirectInput.Key.G:
					return Key.G;
				case SharpDX.DirectInput.Key.H:
					return Key.H;
				case SharpDX.DirectInput.Key.I:
					return Key.I;
				case SharpDX.DirectInput.Key.J:
					return Key.J;
				case SharpDX.DirectInput.Key.K:
					return Key.K;
				case SharpDX.DirectInput.Key.L:
					return Key.L;
				case SharpDX.DirectInput.Key.M:
					return Key.M;
				case SharpDX.DirectInput.Key.N:
					return Key.N;
				case SharpDX.DirectInput.Key.O:
					return Key.O;
				case SharpDX.DirectInput.Key.P:
					return Key.P;
				case SharpDX.DirectInput.Key.Q:
					return Key.Q;
				case SharpDX.DirectInput.Key.R:
					return Key.R;
				case SharpDX.DirectInput.Key.S:
					return Key.S;
				case SharpDX.DirectInput.Key.T:
					return Key.T;
				case SharpDX.DirectInput.Key.U:
					return Key.U;
				case SharpDX.DirectInput.Key.V:
					return Key.V;
				case SharpDX.DirectInput.Key.W:
					return Key.W;
				case SharpDX.DirectInput.Key.X:
					return Key.X;
				case SharpDX.DirectInput.Key.Y:
					return Key.Y;
				case SharpDX.DirectInput.Key.Z:
					return Key.Z;
				// Other keys
				case SharpDX.DirectInput.Key.Apostrophe:
					return Key.Apostrophe;
				case SharpDX.DirectInput.Key.Back:
					return Key.Backspace;
				case SharpDX.DirectInput.Key.Backslash:
					return Key.BackSlash;
				case SharpDX.DirectInput.Key.Capital:
					return Key.CapsLock;
				case SharpDX.DirectInput.Key.Colon:
					return Key.Colon;
				case SharpDX.DirectInput.Key.Comma:
					return Key.Comma;
				case SharpDX.DirectInput.Key.Delete:
					return Key.Delete;
				case SharpDX.DirectInput.Key.Down:
					return Key.Down;
				case SharpDX.DirectInput.Key.End:
					return Key.End;
				case SharpDX.DirectInput.Key.Equals:
					return Key.Equals;
				case SharpDX.DirectInput.Key.Escape:
					return Key.Escape;
				case SharpDX.DirectInput.Key.F1:
					return Key.F1;
				case SharpDX.DirectInput.Key.F2:
					return Key.F2;
				case SharpDX.DirectInput.Key.F3:
					return Key.F3;
				case SharpDX.DirectInput.Key.F4:
					return Key.F4;
				case SharpDX.DirectInput.Key.F5:
					return Key.F5;
				case SharpDX.DirectInput.Key.F6:
					return Key.F6;
				case SharpDX.DirectInput.Key.F7:
					return Key.F7;
				case SharpDX.DirectInput.Key.F8:
					return Key.F8;
				case SharpDX.DirectInput.Key.F9:
					return Key.F9;
				case SharpDX.DirectInput.Key.F10:
					return Key.F10;
				case SharpDX.DirectInput.Key.F11:
					return Key.F11;
				case SharpDX.DirectInput.Key.F12:
					return Key.F12;
				case SharpDX.DirectInput.Key.F13:
					return Key.F13;
				case SharpDX.DirectInput.Key.F14:
					return Key.F14;
				case SharpDX.DirectInput.Key.F15:
					return Key.F15;
				case SharpDX.DirectInput.Key.Grave:
					return Key.Grave;
				case SharpDX.DirectInput.Key.Home:
					return Key.Home;
				case SharpDX.DirectInput.Key.Insert:
					return Key.Insert;
				case SharpDX.DirectInput.Key.LeftBracket:
					return Key.LeftBracket;
				case SharpDX.DirectInput.Key.LeftControl:
					return Key.LeftControl;
				case SharpDX.DirectInput.Key.Left:
					return Key.Left;
				case SharpDX.DirectInput.Key.LeftAlt:
					return Key.LeftAlt;
				case SharpDX.DirectInput.Key.LeftShift:
					return Key.LeftShift;
				case SharpDX.DirectInput.Key.Minus:
					return Key.Minus;
				// Numpad keys
				case SharpDX.DirectInput.Key.NumberLock:
					return Key.NumLock;
				case SharpDX.DirectInput.Key.NumberPad0:
					return Key.Numpad0;
				case SharpDX.DirectInput.Key.NumberPad1:
					return Key.Numpad1;
				case SharpDX.DirectInput.Key.NumberPad2:
					return Key.Numpad2;
				case SharpDX.DirectInput.Key.NumberPad3:
					return Key.Numpad3;
				case SharpDX.DirectInput.Key.NumberPad4:
					return Key.Numpad4;
				case SharpDX.DirectInput.Key.NumberPad5:
					return Key.Numpad5;
				case SharpDX.DirectInput.Key.NumberPad6:
					return Key.Numpad6;
				case SharpDX.DirectInput.Key.NumberPad7:
					return Key.Numpad7;
				case SharpDX.DirectInput.Key.NumberPad8:
					return Key.Numpad8;
				case SharpDX.DirectInput.Key.NumberPad9:
					return Key.Numpad9;
				case SharpDX.DirectInput.Key.NumberPadEnter:
					return Key.NumpadEnter;
				case SharpDX.DirectInput.Key.NumberPadEquals:
					return Key.NumpadEquals;
				case SharpDX.DirectInput.Key.Subtract:
					return Key.NumpadMinus;
				case SharpDX.DirectInput.Key.Decimal:
					return Key.NumpadPeriod;
				case SharpDX.DirectInput.Key.Add:
					return Key.NumpadPlus;
				case SharpDX.DirectInput.Key.Divide:
					return Key.NumpadSlash;
				case SharpDX.DirectInput.Key.Multiply:
					return Key.NumpadStar;
				// Other keys
				case SharpDX.DirectInput.Key.PageDown:
					return Key.PageDown;
				case SharpDX.DirectInput.Key.PageUp:
					return Key.PageUp;
				case SharpDX.DirectInput.Key.Pause:
					return Key.Pause;
				case SharpDX.DirectInput.Key.Period:
					return Key.Period;
				case SharpDX.DirectInput.Key.RightBracket:
					return Key.RightBracket;
				case SharpDX.DirectInput.Key.RightControl:
					return Key.RightControl;
				case SharpDX.DirectInput.Key.Return:
					return Key.Return;
				case SharpDX.DirectInput.Key.Right:
					return Key.Right;
				case SharpDX.DirectInput.Key.RightAlt:
					return Key.RightAlt;
				case SharpDX.DirectInput.Key.RightShift:
					return Key.RightShift;
				case SharpDX.DirectInput.Key.ScrollLock:
					return Key.ScrollLock;
				case SharpDX.DirectInput.Key.Semicolon:
					return Key.SemiColon;
				case SharpDX.DirectInput.Key.Slash:
					return Key.Slash;
				case SharpDX.DirectInput.Key.Space:
					return Key.Space;
				case SharpDX.DirectInput.Key.PrintScreen:
					return Key.PrintScreen;
				case SharpDX.DirectInput.Key.Tab:
					return Key.Tab;
				case SharpDX.DirectInput.Key.Up:
					return Key.Up;
				case SharpDX.DirectInput.Key.LeftWindowsKey:
					return Key.LeftWindows;
				case SharpDX.DirectInput.Key.RightWindowsKey:
					return Key.RightWindows;
				// Unlisted DirectInput keys fall through to Unknown.
				default:
					return Key.Unknown;
			}
		}

		/// <summary>
		/// Inverse of diKeyToHiKey for the physical keys; generic keys such as Shift, Control, Alt,
		/// Enter, Windows and Command have no case here.
		/// </summary>
		static SharpDX.DirectInput.Key hiKeyToDiKey(Key key)
		{
			switch (key)
			{
				case Key.Row0:
					return SharpDX.DirectInput.Key.D0;
				case Key.Row1:
					return SharpDX.DirectInput.Key.D1;
				case Key.Row2:
					return SharpDX.DirectInput.Key.D2;
				case Key.Row3:
					return SharpDX.DirectInput.Key.D3;
				case Key.Row4:
					return SharpDX.DirectInput.Key.D4;
				case Key.Row5:
					return SharpDX.DirectInput.Key.D5;
				case Key.Row6:
					return SharpDX.DirectInput.Key.D6;
				case Key.Row7:
					return SharpDX.DirectInput.Key.D7;
				case Key.Row8:
					return SharpDX.DirectInput.Key.D8;
				case Key.Row9:
					return SharpDX.DirectInput.Key.D9;
				case Key.A:
					return SharpDX.DirectInput.Key.A;
				case Key.B:
					return SharpDX.DirectInput.Key.B;
				case Key.C:
					return SharpDX.DirectInput.Key.C;
				case Key.D:
					return SharpDX.DirectInput.Key.D;
				case Key.E:
					return SharpDX.DirectInput.Key.E;
				case Key.F:
					return SharpDX.DirectInput.Key.F;
				case Key.G:
					return SharpDX.DirectInput.Key.G;
				case Key.H:
					return SharpDX.DirectInput.Key.H;
				case Key.I:
					return SharpDX.DirectInput.Key.I;
				case Key.J:
					return SharpDX.DirectInput.Key.J;
				case Key.K:
					return SharpDX.DirectInput.Key.K;
				case Key.L:
					return SharpDX.DirectInput.Key.L;
				case Key.M:
					return SharpDX.DirectInput.Key.M;
				case Key.N:
					return SharpDX.DirectInput.Key.N;
				case Key.O:
					return SharpDX.DirectInput.Key.O;
				case Key.P:
					return SharpDX.DirectInput.Key.P;
				case Key.Q:
					return SharpDX.DirectInput.Key.Q;
				case Key.R:
					return SharpDX.DirectInput.Key.R;
				case Key.S:
					return SharpDX.DirectInput.Key.S;
				case Key.T:
					return SharpDX.DirectInput.Key.T;
				case Key.U:
					return SharpDX.DirectInput.Key.U;
				case Key.V:
					return SharpDX.DirectInput.Key.V;
				case Key.W:
					return SharpDX.DirectInput.Key.W;
				case Key.X:
					return SharpDX.DirectInput.Key.X;
				case Key.Y:
					return SharpDX.DirectInput.Key.Y;
				case Key.Z:
					return SharpDX.DirectInput.Key.Z;
				case Key.Apostrophe:
					return SharpDX.DirectInput.Key.Apostrophe;
				case Key.Backspace:
					return SharpDX.DirectInput.Key.Back;
				case Key.BackSlash:
					return SharpDX.DirectInput.Key.Backslash;
				case Key.CapsLock:
					return SharpDX.DirectInput.Key.Capital;
				case Key.Colon:
					return SharpDX.DirectInput.Key.Colon;
				case Key.Comma:
					return SharpDX.DirectInput.Key.Comma;
				case Key.Delete:
					return SharpDX.DirectInput.Key.Delete;
				case Key.Down:
					return SharpDX.DirectInput.Key.Down;
				case Key.End:
					return SharpDX.DirectInput.Key.End;
				case Key.Equals:
					return SharpDX.DirectInput.Key.Equals;
				case Key.Escape:
					return SharpDX.DirectInput.Key.Escape;
				case Key.F1:
					return SharpDX.DirectInput.Key.F1;
				case Key.F2:
					return SharpDX.DirectInput.Key.F2;
				case Key.F3:
					return SharpDX.DirectInput.Key.F3;
				case Key.F4:
					return SharpDX.DirectInput.Key.F4;
				case Key.F5:
					return SharpDX.DirectInput.Key.F5;
				case Key.F6:
					return SharpDX.DirectInput.Key.F6;
				case Key.F7:
					return SharpDX.DirectInput.Key.F7;
				case Key.F8:
					return SharpDX.DirectInput.Key.F8;
				case Key.F9:
					return SharpDX.DirectInput.Key.F9;
				case Key.F10:
					return SharpDX.DirectInput.Key.F10;
				case Key.F11:
					return SharpDX.DirectInput.Key.F11;
				case Key.F12:
					return SharpDX.DirectInput.Key.F12;
				case Key.F13:
					return SharpDX.DirectInput.Key.F13;
				case Key.F14:
					return SharpDX.DirectInput.Key.F14;
				case Key.F15:
					return SharpDX.DirectInput.Key.F15;
				case Key.Grave:
					return SharpDX.DirectInput.Key.Grave;
				case Key.Home:
					return SharpDX.DirectInput.Key.Home;
				case Key.Insert:
					return SharpDX.DirectInput.Key.Insert;
				case Key.LeftBracket:
					return SharpDX.DirectInput.Key.LeftBracket;
				case Key.LeftControl:
					return SharpDX.DirectInput.Key.LeftControl;
				case Key.Left:
					return SharpDX.DirectInput.Key.Left;
				case Key.LeftAlt:
					return SharpDX.DirectInput.Key.LeftAlt;
				case Key.LeftShift:
					return SharpDX.DirectInput.Key.LeftShift;
				case Key.Minus:
					return SharpDX.DirectInput.Key.Minus;
				case Key.NumLock:
					return SharpDX.DirectInput.Key.NumberLock;
				case Key.Numpad0:
					return SharpDX.DirectInput.Key.NumberPad0;
				case Key.Numpad1:
					return SharpDX.DirectInput.Key.NumberPad1;
				case Key.Numpad2:
					return SharpDX.DirectInput.Key.NumberPad2;
				case Key.Numpad3:
					return SharpDX.DirectInput.Key.NumberPad3;
				case Key.Numpad4:
					return SharpDX.DirectInput.Key.NumberPad4;
				case Key.Numpad5:
					return SharpDX.DirectInput.Key.NumberPad5;
				case Key.Numpad6:
					return SharpDX.DirectInput.Key.NumberPad6;
				case Key.Numpad7:
					return SharpDX.DirectInput.Key.NumberPad7;
				case Key.Numpad8:
					return SharpDX.DirectInput.Key.NumberPad8;
				case Key.Numpad9:
					return SharpDX.DirectInput.Key.NumberPad9;
				case Key.NumpadEnter:
					return SharpDX.DirectInput.Key.NumberPadEnter;
				case Key.NumpadEquals:
					return SharpDX.DirectInput.Key.NumberPadEquals;
				case Key.NumpadMinus:
					return SharpDX.DirectInput.Key.Subtract;
				case Key.NumpadPeriod:
					return SharpDX.DirectInput.Key.Decimal;
				case Key.NumpadPlus:
					return SharpDX.DirectInput.Key.Add;
				case Key.NumpadSlash:
					return SharpDX.DirectInput.Key.Divide;
				case Key.NumpadStar:
					return SharpDX.DirectInput.Key.Multiply;
				case Key.PageDown:
					return SharpDX.DirectInput.Key.PageDown;
				case Key.PageUp:
					return SharpDX.DirectInput.Key.PageUp;
				case Key.Pause:
					return SharpDX.DirectInput.Key.Pause;
				case Key.Period:
					return SharpDX.DirectInput.Key.Period;
				case Key.RightBracket:
					return SharpDX.DirectInput.Key.RightBracket;
				case Key.RightControl:
					return SharpDX.DirectInput.Key.RightControl;
				case Key.Return:
					return SharpDX.DirectInput.Key.Return;
				case Key.Right:
					return SharpDX.DirectInput.Key.Right;
				case Key.RightAlt:
					return SharpDX.DirectInput.Key.RightAlt;
				case Key.RightShift:
					return SharpDX.DirectInput.Key.RightShift;
				case Key.ScrollLock:
					return SharpDX.DirectInput.Key.ScrollLock;
				case Key.SemiColon:
					return SharpDX.DirectInput.Key.Semicolon;
				case Key.Slash:
					return SharpDX.DirectInput.Key.Slash;
				case Key.Space:
					return SharpDX.DirectInput.Key.Space;
				case Key.PrintScreen:
					return SharpDX.DirectInput.Key.PrintScreen;
				case Key.Tab:
					return SharpDX.DirectInput.Key.Tab;
				case Key.Up:
					return SharpDX.DirectInput.Key.Up;
				case Key.LeftWindows:
					return SharpDX.DirectInput.Key.LeftWindowsKey;
				case Key.RightWindows:
					return SharpDX.DirectInput.Key.RightWindowsKey;
				// Engine keys without a DirectInput counterpart, including every generic modifier,
				// become the DirectInput Unknown key.
				default:
					return SharpDX.DirectInput.Key.Unknown;
			}
		}
	}
}
