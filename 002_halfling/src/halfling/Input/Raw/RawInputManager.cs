/*
 * Turns the WM_INPUT messages of one window's form into button, axis and typed-character state
 * that is read once per update. A message filter catches WM_INPUT for the form and writes keys,
 * buttons, mouse deltas and wheel steps into live arrays and counters. UpdateState then keeps the
 * old current state as the previous one, copies the live values into the current state and resets
 * the per-update counters. The RawInputButton and axis objects read that state through GetButton,
 * GetAxis and GetIntAxis. An override registered for an id takes the place of the device for that
 * id. The cursor location, lock toggles and typed characters come from Windows Forms rather than
 * from raw input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Halfling.Geometry;
using Halfling.Logging;
using Halfling.Windows.Win32;
using SWFCursor = System.Windows.Forms.Cursor;

namespace Halfling.Input.Raw
{
	/// <summary>
	/// Reads the keyboard and mouse of a <see cref="Win32BaseWindow"/> through Windows raw input (WM_INPUT): hardware keys
	/// (HwKey*) by scan code, virtual keys (ViKey*) by virtual-key code, mouse buttons, mouse motion and the wheel.
	/// The cursor location and typed characters come from the window's form.
	/// </summary>
	public class RawInputManager : InputManager
	{
		#region Native Members

		/// <summary>
		/// Win32 raw-input message, command and flag values that HandleRawInput and
		/// GetScanCodeIndex test against the fields of the structures below.
		/// </summary>
		private const int WM_INPUT = 0x00FF;
		private const uint RID_INPUT = 0x10000003;
		private const int RIM_TYPEMOUSE = 0;
		private const int RIM_TYPEKEYBOARD = 1;
		private const ushort RI_KEY_BREAK = 0x01;
		private const ushort RI_KEY_E0 = 0x02;
		private const ushort RI_KEY_E1 = 0x04;
		private const ushort MOUSE_MOVE_ABSOLUTE = 0x01;
		private const ushort RI_MOUSE_LEFT_BUTTON_DOWN = 0x0001;
		private const ushort RI_MOUSE_LEFT_BUTTON_UP = 0x0002;
		private const ushort RI_MOUSE_RIGHT_BUTTON_DOWN = 0x0004;
		private const ushort RI_MOUSE_RIGHT_BUTTON_UP = 0x0008;
		private const ushort RI_MOUSE_MIDDLE_BUTTON_DOWN = 0x0010;
		private const ushort RI_MOUSE_MIDDLE_BUTTON_UP = 0x0020;
		private const ushort RI_MOUSE_WHEEL = 0x0400;
		private const int WHEEL_DELTA = 120;
		private const ushort VK_PAUSE = 0x13;
		private const ushort VK_NUMLOCK = 0x90;
		private const ushort VK_FAKE = 0xFF;

		/// <summary>
		/// Passed as an array to RegisterRawInputDevices; sequential layout keeps the fields in the
		/// order the native struct has, which the marshaller relies on.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RAWINPUTDEVICE
		{
			public ushort UsagePage;
			public ushort Usage;
			public uint Flags;
			public IntPtr Target;
		}

		/// <summary>
		/// Read from the start of the buffer that GetRawInputData fills; Type picks whether a
		/// RAWKEYBOARD or a RAWMOUSE follows it, at the offset of the header's marshalled size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RAWINPUTHEADER
		{
			public int Type;
			public int Size;
			public IntPtr Device;
			public IntPtr WParam;
		}

		/// <summary>
		/// The mouse payload after the header: ButtonFlags carries the down, up and wheel bits,
		/// ButtonData the wheel amount, and LastX and LastY the motion.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RAWMOUSE
		{
			public ushort Flags;
			public ushort UnionAlignment; // the native button union is 4-byte aligned
			public ushort ButtonFlags;
			public ushort ButtonData;
			public uint RawButtons;
			public int LastX;
			public int LastY;
			public uint ExtraInformation;
		}

		/// <summary>
		/// The keyboard payload; MakeCode, Flags and VKey feed GetScanCodeIndex and the virtual-key
		/// arrays.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RAWKEYBOARD
		{
			public ushort MakeCode;
			public ushort Flags;
			public ushort Reserved;
			public ushort VKey;
			public uint Message;
			public uint ExtraInformation;
		}

		/// <summary>
		/// SetLastError lets the constructor read the failure code through
		/// Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] devices, uint numDevices, uint size);

		/// <summary>
		/// With a zero data pointer it only writes the needed size into size; with a buffer it
		/// returns the number of bytes copied.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern uint GetRawInputData(IntPtr rawInput, uint command, IntPtr data, ref uint size, uint sizeHeader);

		#endregion

		#region Key Tables

		/// <summary>Scan codes (set 1; 0x100 marks the E0 prefix) of the HwKey* buttons, by name without the prefix.</summary>
		internal static readonly Dictionary<string, int> HwKeyScanCodes = new Dictionary<string, int>
		{
			{ "Escape", 0x01 }, { "D1", 0x02 }, { "D2", 0x03 }, { "D3", 0x04 }, { "D4", 0x05 }, { "D5", 0x06 }, { "D6", 0x07 },
			{ "D7", 0x08 }, { "D8", 0x09 }, { "D9", 0x0A }, { "D0", 0x0B }, { "MinusUnderscore", 0x0C }, { "PlusEquals", 0x0D },
			{ "Backspace", 0x0E }, { "Tab", 0x0F }, { "Q", 0x10 }, { "W", 0x11 }, { "E", 0x12 }, { "R", 0x13 }, { "T", 0x14 },
			{ "Y", 0x15 }, { "U", 0x16 }, { "I", 0x17 }, { "O", 0x18 }, { "P", 0x19 }, { "LeftBracket", 0x1A },
			{ "RightBracket", 0x1B }, { "Enter", 0x1C }, { "LeftControl", 0x1D }, { "A", 0x1E }, { "S", 0x1F }, { "D", 0x20 },
			{ "F", 0x21 }, { "G", 0x22 }, { "H", 0x23 }, { "J", 0x24 }, { "K", 0x25 }, { "L", 0x26 }, { "Colon", 0x27 },
			{ "Quote", 0x28 }, { "TildeBacktick", 0x29 }, { "LeftShift", 0x2A }, { "BackslashPipe", 0x2B }, { "Z", 0x2C },
			{ "X", 0x2D }, { "C", 0x2E }, { "V", 0x2F }, { "B", 0x30 }, { "N", 0x31 }, { "M", 0x32 }, { "CommaLesser", 0x33 },
			{ "PeriodGreater", 0x34 }, { "SlashQuestion", 0x35 }, { "RightShift", 0x36 }, { "NumPadStar", 0x37 },
			{ "LeftAlt", 0x38 }, { "Space", 0x39 }, { "CapsLock", 0x3A }, { "F1", 0x3B }, { "F2", 0x3C }, { "F3", 0x3D },
			{ "F4", 0x3E }, { "F5", 0x3F }, { "F6", 0x40 }, { "F7", 0x41 }, { "F8", 0x42 }, { "F9", 0x43 }, { "F10", 0x44 },
			{ "Pause", 0x45 }, { "ScrollLock", 0x46 }, { "NumPad7", 0x47 }, { "NumPad8", 0x48 }, { "NumPad9", 0x49 },
			{ "NumPadMinus", 0x4A }, { "NumPad4", 0x4B }, { "NumPad5", 0x4C }, { "NumPad6", 0x4D }, { "NumPadPlus", 0x4E },
			{ "NumPad1", 0x4F }, { "NumPad2", 0x50 }, { "NumPad3", 0x51 }, { "NumPad0", 0x52 }, { "NumPadPeriod", 0x53 },
			{ "F11", 0x57 }, { "F12", 0x58 }, { "F13", 0x64 }, { "F14", 0x65 }, { "F15", 0x66 },
			{ "NumPadEnter", 0x11C }, { "RightControl", 0x11D }, { "NumPadSlash", 0x135 }, { "PrintScreen", 0x137 },
			{ "RightAlt", 0x138 }, { "NumLock", 0x145 }, { "Home", 0x147 }, { "UpArrow", 0x148 }, { "PageUp", 0x149 },
			{ "LeftArrow", 0x14B }, { "RightArrow", 0x14D }, { "End", 0x14F }, { "DownArrow", 0x150 }, { "PageDown", 0x151 },
			{ "Insert", 0x152 }, { "Delete", 0x153 }, { "LeftCommand", 0x15B }, { "RightCommand", 0x15C }, { "Apps", 0x15D },
		};

		/// <summary>Virtual-key codes of the ViKey* buttons, by name without the prefix. On Windows the platform command key is Control.</summary>
		internal static readonly Dictionary<string, int> ViKeyCodes = CreateViKeyCodes();

		/// <summary>
		/// Builds the virtual-key table from the listed names plus generated letters, digits,
		/// numpad digits and F1 to F15; a name added twice makes Add throw while the static field
		/// is initialised, so every name must be unique.
		/// </summary>
		private static Dictionary<string, int> CreateViKeyCodes()
		{
			var codes = new Dictionary<string, int>
			{
				{ "Backspace", 0x08 }, { "Tab", 0x09 }, { "Enter", 0x0D }, { "Shift", 0x10 }, { "Control", 0x11 }, { "Alt", 0x12 },
				{ "Pause", 0x13 }, { "CapsLock", 0x14 }, { "Escape", 0x1B }, { "Space", 0x20 }, { "PageUp", 0x21 },
				{ "PageDown", 0x22 }, { "End", 0x23 }, { "Home", 0x24 }, { "LeftArrow", 0x25 }, { "UpArrow", 0x26 },
				{ "RightArrow", 0x27 }, { "DownArrow", 0x28 }, { "PrintScreen", 0x2C }, { "Insert", 0x2D }, { "Delete", 0x2E },
				{ "Command", 0x5B }, { "ViCommand", 0x5B }, { "Apps", 0x5D }, { "NumPadStar", 0x6A }, { "NumPadPlus", 0x6B },
				{ "NumPadMinus", 0x6D }, { "NumPadPeriod", 0x6E }, { "NumPadSlash", 0x6F }, { "NumLock", 0x90 },
				{ "ScrollLock", 0x91 }, { "Colon", 0xBA }, { "PlusEquals", 0xBB }, { "CommaLesser", 0xBC },
				{ "MinusUnderscore", 0xBD }, { "PeriodGreater", 0xBE }, { "SlashQuestion", 0xBF }, { "TildeBacktick", 0xC0 },
				{ "Tilde", 0xC0 }, { "LeftBracket", 0xDB }, { "BackslashPipe", 0xDC }, { "RightBracket", 0xDD }, { "Quote", 0xDE },
				{ "PlatformCmd", 0x11 }, { "PlatformCmdCtrl", 0x11 }, { "ViPlatformCmdCtrl", 0x11 },
			};
			// Letter keys use their own uppercase character code, so "Q" maps to 0x51.
			for (char c = 'A'; c <= 'Z'; c++)
				codes.Add(c.ToString(), c);
			for (int d = 0; d <= 9; d++)
			{
				// Top-row digits start at 0x30 and numpad digits at 0x60: "D3" maps to 0x33 and
				// "NumPad3" to 0x63.
				codes.Add("D" + d, 0x30 + d);
				codes.Add("NumPad" + d, 0x60 + d);
			}
			// F-keys start at 0x70: "F1" is 0x6F + 1 = 0x70 and "F15" is 0x7E.
			for (int f = 1; f <= 15; f++)
				codes.Add("F" + f, 0x6F + f);
			return codes;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Sized so that any index GetScanCodeIndex can produce fits: the low byte plus the 0x100
		/// bit is at most 0x1FF. Virtual keys are bytes, so 0x100 slots cover them; the mouse uses
		/// index 0 for left, 1 for right and 2 for middle.
		/// </summary>
		private const int HW_KEY_COUNT = 0x200;
		private const int VI_KEY_COUNT = 0x100;
		private const int MOUSE_BUTTON_COUNT = 3;

		private readonly Win32BaseWindow _window;
		private readonly Form _form;
		private readonly RawMessageFilter _messageFilter;

		// Live state, written while messages are handled.
		private readonly bool[] _hwLive = new bool[HW_KEY_COUNT];
		private readonly bool[] _viLive = new bool[VI_KEY_COUNT];
		private readonly bool[] _mouseLive = new bool[MOUSE_BUTTON_COUNT];
		// Set when a key or button went down since the last update, so that a press and release within one frame still counts.
		private readonly bool[] _hwTapped = new bool[HW_KEY_COUNT];
		private readonly bool[] _viTapped = new bool[VI_KEY_COUNT];
		private readonly bool[] _mouseTapped = new bool[MOUSE_BUTTON_COUNT];
		/// <summary>
		/// Summed over every raw mouse event between updates, then moved into _mouseVelocity and
		/// _wheelVelocity and reset to zero by UpdateState.
		/// </summary>
		private int _liveDeltaX, _liveDeltaY, _liveWheel;
		/// <summary>
		/// Filled by OnFormKeyPress and emptied into the keyboard's queue on each update.
		/// </summary>
		private readonly Queue<char> _liveChars = new Queue<char>();

		// The state of the current and the previous update.
		private readonly bool[] _hwDown = new bool[HW_KEY_COUNT], _hwWasDown = new bool[HW_KEY_COUNT];
		private readonly bool[] _viDown = new bool[VI_KEY_COUNT], _viWasDown = new bool[VI_KEY_COUNT];
		private readonly bool[] _mouseDown = new bool[MOUSE_BUTTON_COUNT], _mouseWasDown = new bool[MOUSE_BUTTON_COUNT];
		/// <summary>
		/// Each pair holds this update's value and the one before it; UpdateState shifts the first
		/// into the second before computing the new one.
		/// </summary>
		private IntVector2D _mouseVelocity, _prevMouseVelocity;
		private float _wheelVelocity, _prevWheelVelocity;
		private IntVector2D _cursor, _prevCursor;
		private bool _capsLock, _prevCapsLock, _numLock, _prevNumLock, _scrollLock, _prevScrollLock;

		/// <summary>
		/// An override replaces the device for its id in GetButton, GetAxis and GetIntAxis; the
		/// matching Prev dictionary keeps the override's value from the last update, or from when
		/// it was set, to serve as the previous value.
		/// </summary>
		private readonly Dictionary<InputButtonID, IInputButton> _buttonOverrides = new Dictionary<InputButtonID, IInputButton>();
		private readonly Dictionary<InputButtonID, bool> _buttonOverridePrev = new Dictionary<InputButtonID, bool>();
		private readonly Dictionary<InputAxisID, IInputAxis<float>> _axisOverrides = new Dictionary<InputAxisID, IInputAxis<float>>();
		private readonly Dictionary<InputAxisID, float> _axisOverridePrev = new Dictionary<InputAxisID, float>();
		private readonly Dictionary<InputIntAxisID, IInputAxis<int>> _intAxisOverrides = new Dictionary<InputIntAxisID, IInputAxis<int>>();
		private readonly Dictionary<InputIntAxisID, int> _intAxisOverridePrev = new Dictionary<InputIntAxisID, int>();

		private bool _disposed;

		#endregion

		public RawInputManager(Win32BaseWindow window)
		{
			_window = window ?? throw new ArgumentNullException(nameof(window));
			_form = window.Form;

			// With no flags set, input from both devices is sent to the form's window while it is
			// in the foreground.
			var devices = new[]
			{
				new RAWINPUTDEVICE { UsagePage = 0x01, Usage = 0x02, Flags = 0, Target = _form.Handle }, // mouse
				new RAWINPUTDEVICE { UsagePage = 0x01, Usage = 0x06, Flags = 0, Target = _form.Handle }, // keyboard
			};
			// Registration comes before any filter or handler is attached, so a failure throws
			// without leaving hooks on the form.
			if (!RegisterRawInputDevices(devices, (uint)devices.Length, (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICE))))
			{
				throw new InvalidOperationException("Could not register raw input devices (error " + Marshal.GetLastWin32Error() + ").");
			}
			Logger.Log("Registered raw input for the mouse and keyboard.");

			// The filter sees queued messages before they are dispatched and forwards WM_INPUT to
			// HandleRawInput; KeyPress supplies typed characters and Deactivate drops held keys.
			_messageFilter = new RawMessageFilter(this);
			System.Windows.Forms.Application.AddMessageFilter(_messageFilter);
			_form.KeyPress += OnFormKeyPress;
			_form.Deactivate += OnFormDeactivate;

			Mouse = new RawMouse(this);
			Keyboard = new RawKeyboard(this);
		}

		#region InputManager Members

		/// <summary>
		/// Passing null removes the override so the device answers again; otherwise the new source
		/// replaces any old one and its current IsDown is stored as the previous value, so WasDown
		/// has a value before the next update.
		/// </summary>
		public override void OverrideButton(InputButtonID id, IInputButton overrideWith)
		{
			if (overrideWith == null)
			{
				_buttonOverrides.Remove(id);
				_buttonOverridePrev.Remove(id);
			}
			else
			{
				_buttonOverrides[id] = overrideWith;
				_buttonOverridePrev[id] = overrideWith.IsDown;
			}
		}

		/// <summary>
		/// Same rule as OverrideButton, for float axes, with Value stored as the previous value.
		/// </summary>
		public override void OverrideAxis(InputAxisID id, IInputAxis<float> overrideWith)
		{
			if (overrideWith == null)
			{
				_axisOverrides.Remove(id);
				_axisOverridePrev.Remove(id);
			}
			else
			{
				_axisOverrides[id] = overrideWith;
				_axisOverridePrev[id] = overrideWith.Value;
			}
		}

		public override void OverrideIntAxis(InputIntAxisID id, IInputAxis<int> overrideWith)
		{
			if (overrideWith == null)
			{
				_intAxisOverrides.Remove(id);
				_intAxisOverridePrev.Remove(id);
			}
			else
			{
				_intAxisOverrides[id] = overrideWith;
				_intAxisOverridePrev[id] = overrideWith.Value;
			}
		}

		public override string GetDebugText()
		{
			return $"{GetType().Name}\n  cursor: {_cursor}\n  mouse velocity: {_mouseVelocity}\n";
		}

		/// <summary>
		/// Runs once per update: override values are sampled first, then the key and button arrays,
		/// mouse deltas, wheel, cursor and lock toggles are shifted into current and previous
		/// state, and typed characters are handed to the keyboard last.
		/// </summary>
		protected override void UpdateState()
		{
			// Records each override's state now, so until the next update GetButton with previous
			// set returns this value while the current one is read live from the override.
			foreach (var id in new List<InputButtonID>(_buttonOverrides.Keys))
				_buttonOverridePrev[id] = _buttonOverrides[id].IsDown;
			foreach (var id in new List<InputAxisID>(_axisOverrides.Keys))
				_axisOverridePrev[id] = _axisOverrides[id].Value;
			foreach (var id in new List<InputIntAxisID>(_intAxisOverrides.Keys))
				_intAxisOverridePrev[id] = _intAxisOverrides[id].Value;

			Advance(_hwLive, _hwTapped, _hwDown, _hwWasDown);
			Advance(_viLive, _viTapped, _viDown, _viWasDown);
			Advance(_mouseLive, _mouseTapped, _mouseDown, _mouseWasDown);

			_prevMouseVelocity = _mouseVelocity;
			// The deltas are the relative motion summed since the last update: moves of 3 and -1
			// give an X velocity of 2.
			_mouseVelocity = new IntVector2D(_liveDeltaX, _liveDeltaY);
			_liveDeltaX = _liveDeltaY = 0;

			_prevWheelVelocity = _wheelVelocity;
			// One notch is WHEEL_DELTA, so 240 summed since the last update gives 2.0 and -120
			// gives -1.0.
			_wheelVelocity = (float)_liveWheel / WHEEL_DELTA;
			_liveWheel = 0;

			_prevCursor = _cursor;
			// Skipped once the form is disposed, leaving _cursor at its last value; the screen
			// position is converted into the form's client coordinates.
			if (!_form.IsDisposed)
			{
				var p = _form.PointToClient(SWFCursor.Position);
				_cursor = new IntVector2D(p.X, p.Y);
			}

			_prevCapsLock = _capsLock;
			_prevNumLock = _numLock;
			_prevScrollLock = _scrollLock;
			// Lock toggles are read from Windows Forms rather than tracked from raw key events.
			_capsLock = Control.IsKeyLocked(Keys.CapsLock);
			_numLock = Control.IsKeyLocked(Keys.NumLock);
			_scrollLock = Control.IsKeyLocked(Keys.Scroll);

			((RawKeyboard)Keyboard).TakeTypedChars(_liveChars);
		}

		/// <summary>
		/// The check passes for any id that has an override at that moment, and for any HwKey or
		/// ViKey name, even one missing from the tables, because GetButton returns false rather
		/// than throwing for those.
		/// </summary>
		protected override InputButton CreateButton(InputButtonID btn)
		{
			GetButton(btn, false); // throws for a button no device has
			return new RawInputButton(this, btn);
		}

		/// <summary>
		/// Validates the axis the same way before wrapping it; float and int axes each accept only
		/// the names their query method lists.
		/// </summary>
		protected override InputAxis CreateFloatAxis(InputAxisID axis)
		{
			GetAxis(axis, false);
			return new RawInputAxis(this, axis);
		}

		protected override InputIntAxis CreateIntAxis(InputIntAxisID axis)
		{
			GetIntAxis(axis, false);
			return new RawInputIntAxis(this, axis);
		}

		/// <summary>
		/// The _disposed flag makes repeated calls unhook only once, while base.Dispose is still
		/// called every time; Untrap releases any cursor clip set through the mouse.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					System.Windows.Forms.Application.RemoveMessageFilter(_messageFilter);
					_form.KeyPress -= OnFormKeyPress;
					_form.Deactivate -= OnFormDeactivate;
					Mouse?.Untrap();
				}
				_disposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region State Queries

		/// <summary>
		/// Gets whether a button is down (now, or in the previous update when <paramref name="previous"/> is true).
		/// </summary>
		internal bool GetButton(InputButtonID id, bool previous)
		{
			// An override answers first for any id; otherwise the name that ToString gives the id
			// picks the device table.
			if (_buttonOverrides.TryGetValue(id, out var over))
				return previous ? _buttonOverridePrev[id] : over.IsDown;

			string name = id.ToString();
			// The "HwKey" and "ViKey" prefixes are five characters, so "HwKeyEscape" looks up
			// "Escape", gets 0x01 and reads index 1 of the current or previous hardware array; a
			// name missing from the table returns false instead of throwing.
			if (name.StartsWith("HwKey", StringComparison.Ordinal))
				return HwKeyScanCodes.TryGetValue(name.Substring(5), out int code) && (previous ? _hwWasDown : _hwDown)[code];
			if (name.StartsWith("ViKey", StringComparison.Ordinal))
				return ViKeyCodes.TryGetValue(name.Substring(5), out int vk) && (previous ? _viWasDown : _viDown)[vk];

			switch (name)
			{
				case "MouseLeft": return (previous ? _mouseWasDown : _mouseDown)[0];
				case "MouseRight": return (previous ? _mouseWasDown : _mouseDown)[1];
				case "MouseMiddle": return (previous ? _mouseWasDown : _mouseDown)[2];
				// Lock toggles report the on or off state sampled at the update, not whether the
				// key is held.
				case "CapsLockToggle": return previous ? _prevCapsLock : _capsLock;
				case "NumLockToggle": return previous ? _prevNumLock : _numLock;
				case "ScrollLockToggle": return previous ? _prevScrollLock : _scrollLock;
				default: throw new NotSupportedException($"No device of {nameof(RawInputManager)} has the button '{name}'.");
			}
		}

		/// <summary>
		/// Mouse velocities are the summed relative deltas of one update; the wheel value is in
		/// notches.
		/// </summary>
		internal float GetAxis(InputAxisID id, bool previous)
		{
			if (_axisOverrides.TryGetValue(id, out var over))
				return previous ? _axisOverridePrev[id] : over.Value;

			var velocity = previous ? _prevMouseVelocity : _mouseVelocity;
			string name = id.ToString();
			switch (name)
			{
				case "MouseXVelocity": return velocity.X;
				case "MouseYVelocity": return velocity.Y;
				case "MouseWheelVelocity": return previous ? _prevWheelVelocity : _wheelVelocity;
				default: throw new NotSupportedException($"No device of {nameof(RawInputManager)} has the axis '{name}'.");
			}
		}

		/// <summary>
		/// Cursor axes are in the form's client coordinates, as sampled at the update.
		/// </summary>
		internal int GetIntAxis(InputIntAxisID id, bool previous)
		{
			if (_intAxisOverrides.TryGetValue(id, out var over))
				return previous ? _intAxisOverridePrev[id] : over.Value;

			var cursor = previous ? _prevCursor : _cursor;
			string name = id.ToString();
			switch (name)
			{
				case "CursorXLocation": return cursor.X;
				case "CursorYLocation": return cursor.Y;
				default: throw new NotSupportedException($"No device of {nameof(RawInputManager)} has the axis '{name}'.");
			}
		}

		#endregion

		#region Raw Input

		/// <summary>
		/// Gets the scan-code index (0x100 added for E0-prefixed keys) of a raw keyboard event, or -1 for the fake
		/// key events Windows sends around some extended keys.
		/// </summary>
		internal static int GetScanCodeIndex(ushort makeCode, ushort flags, ushort vKey)
		{
			// Checks run in order: fake events, then Pause and NumLock by virtual key, then any
			// other E1 event is dropped, and only then is the E0 bit folded in.
			if (vKey == VK_FAKE)
				return -1;
			if (vKey == VK_PAUSE)
				return 0x45; // Pause arrives as E1 1D; it owns the 0x45 slot
			if (vKey == VK_NUMLOCK)
				return 0x145; // NumLock arrives as plain 0x45, but is an extended key
			if ((flags & RI_KEY_E1) != 0)
				return -1;
			// Only the low byte of the make code is kept, so with E0 the index is 0x100 plus that
			// byte: make code 0x1D with E0 gives 0x11D, the "RightControl" entry of
			// HwKeyScanCodes.
			int code = makeCode & 0xFF;
			if ((flags & RI_KEY_E0) != 0)
				code |= 0x100;
			return code;
		}

		/// <summary>
		/// Writes one WM_INPUT payload into the live arrays and counters only; current state
		/// changes on the next UpdateState.
		/// </summary>
		private void HandleRawInput(IntPtr hRawInput)
		{
			uint headerSize = (uint)Marshal.SizeOf(typeof(RAWINPUTHEADER));
			uint size = 0;
			// The first call only asks for the size; a zero size means there is nothing to read.
			GetRawInputData(hRawInput, RID_INPUT, IntPtr.Zero, ref size, headerSize);
			if (size == 0)
				return;

			IntPtr buffer = Marshal.AllocHGlobal((int)size);
			try
			{
				// A read that copies a different byte count than asked for is dropped; the finally
				// block frees the buffer on every path after allocation.
				if (GetRawInputData(hRawInput, RID_INPUT, buffer, ref size, headerSize) != size)
					return;

				var header = (RAWINPUTHEADER)Marshal.PtrToStructure(buffer, typeof(RAWINPUTHEADER));
				// The payload starts right after the marshalled header, whose size was also passed
				// to GetRawInputData.
				var data = buffer + (int)headerSize;
				if (header.Type == RIM_TYPEKEYBOARD)
				{
					var kb = (RAWKEYBOARD)Marshal.PtrToStructure(data, typeof(RAWKEYBOARD));
					// RI_KEY_BREAK marks a release; without it the event is a press or an
					// auto-repeat, which only sets the key down again.
					bool down = (kb.Flags & RI_KEY_BREAK) == 0;
					int code = GetScanCodeIndex(kb.MakeCode, kb.Flags, kb.VKey);
					// Drops the -1 that GetScanCodeIndex returns for fake and E1 events; every
					// other index it yields is below HW_KEY_COUNT.
					if (code >= 0 && code < HW_KEY_COUNT)
						SetLive(_hwLive, _hwTapped, code, down);
					// The virtual-key array is updated on its own, so one keypress sets both a
					// hardware and a virtual entry, while a fake event reaches neither.
					if (kb.VKey < VI_KEY_COUNT && kb.VKey != VK_FAKE)
						SetLive(_viLive, _viTapped, kb.VKey, down);
				}
				else if (header.Type == RIM_TYPEMOUSE)
				{
					var mouse = (RAWMOUSE)Marshal.PtrToStructure(data, typeof(RAWMOUSE));
					// Only relative motion is summed; events flagged MOUSE_MOVE_ABSOLUTE add
					// nothing to the velocity, but their button bits are still handled.
					if ((mouse.Flags & MOUSE_MOVE_ABSOLUTE) == 0)
					{
						_liveDeltaX += mouse.LastX;
						_liveDeltaY += mouse.LastY;
					}
					HandleMouseButton(mouse.ButtonFlags, RI_MOUSE_LEFT_BUTTON_DOWN, RI_MOUSE_LEFT_BUTTON_UP, 0);
					HandleMouseButton(mouse.ButtonFlags, RI_MOUSE_RIGHT_BUTTON_DOWN, RI_MOUSE_RIGHT_BUTTON_UP, 1);
					HandleMouseButton(mouse.ButtonFlags, RI_MOUSE_MIDDLE_BUTTON_DOWN, RI_MOUSE_MIDDLE_BUTTON_UP, 2);
					// ButtonData is unsigned, so it is read as a short to keep the sign: 0xFF88
					// becomes -120, one notch backward.
					if ((mouse.ButtonFlags & RI_MOUSE_WHEEL) != 0)
						_liveWheel += (short)mouse.ButtonData;
				}
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		/// <summary>
		/// Down is applied before up, so an event carrying both leaves the button released but
		/// tapped, and it still reads as down for one update.
		/// </summary>
		private void HandleMouseButton(ushort buttonFlags, ushort downFlag, ushort upFlag, int button)
		{
			if ((buttonFlags & downFlag) != 0)
				SetLive(_mouseLive, _mouseTapped, button, true);
			if ((buttonFlags & upFlag) != 0)
				SetLive(_mouseLive, _mouseTapped, button, false);
		}

		/// <summary>
		/// A release clears only the live value; tapped stays set until Advance, so a press is not
		/// lost when its release arrives before the next update.
		/// </summary>
		private static void SetLive(bool[] live, bool[] tapped, int index, bool down)
		{
			live[index] = down;
			if (down)
				tapped[index] = true;
		}

		/// <summary>
		/// Shifts current into previous, then makes a slot down if it is held now or was pressed at
		/// any point since the last update, and clears the tapped marks. A key pressed and released
		/// between two updates reads down for exactly one update; a held key reads down until its
		/// release is handled.
		/// </summary>
		private static void Advance(bool[] live, bool[] tapped, bool[] down, bool[] wasDown)
		{
			Array.Copy(down, wasDown, down.Length);
			for (int i = 0; i < down.Length; i++)
			{
				down[i] = live[i] || tapped[i];
				tapped[i] = false;
			}
		}

		/// <summary>
		/// Printable characters pass, and of the control characters only backspace, carriage return
		/// and tab are kept, so Enter arrives as '\r'.
		/// </summary>
		private void OnFormKeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar) || e.KeyChar == '\b' || e.KeyChar == '\r' || e.KeyChar == '\t')
				_liveChars.Enqueue(e.KeyChar);
		}

		/// <summary>
		/// Only live state is cleared: a press made just before focus was lost still shows once
		/// through its tapped mark, and the next update turns every held key and button up.
		/// </summary>
		private void OnFormDeactivate(object sender, EventArgs e)
		{
			// Key-up messages are not delivered to a window that has lost focus.
			Array.Clear(_hwLive, 0, _hwLive.Length);
			Array.Clear(_viLive, 0, _viLive.Length);
			Array.Clear(_mouseLive, 0, _mouseLive.Length);
		}

		/// <summary>
		/// Application message filter that routes raw input of this manager's form; it is added in
		/// the constructor and removed in Dispose.
		/// </summary>
		private class RawMessageFilter : IMessageFilter
		{
			private readonly RawInputManager _im;

			public RawMessageFilter(RawInputManager im)
			{
				_im = im;
			}

			public bool PreFilterMessage(ref Message m)
			{
				// IsDisposed is tested before Handle is read, and WM_INPUT for other windows is
				// ignored.
				if (m.Msg == WM_INPUT && !_im._form.IsDisposed && m.HWnd == _im._form.Handle)
					_im.HandleRawInput(m.LParam);
				// Returning false lets every message, WM_INPUT included, continue to normal
				// dispatch.
				return false;
			}
		}

		#endregion

		#region Devices

		/// <summary>
		/// Each read queries the manager's state for its id, then passes the value by reference to
		/// InputFilter, if one is set, which may change it; the axis classes below follow the same
		/// pattern.
		/// </summary>
		private class RawInputButton : InputButton
		{
			private readonly RawInputManager _im;
			private readonly InputButtonID _id;

			public override bool IsDown
			{
				get
				{
					bool isDown = _im.GetButton(_id, false);
					_im.InputFilter?.FilterIsDown(_id, this, ref isDown);
					return isDown;
				}
			}

			public override bool WasDown
			{
				get
				{
					bool wasDown = _im.GetButton(_id, true);
					_im.InputFilter?.FilterWasDown(_id, this, ref wasDown);
					return wasDown;
				}
			}

			public RawInputButton(RawInputManager im, InputButtonID id)
			{
				_im = im;
				_id = id;
			}

			protected override InputManager GetInputManager()
			{
				return _im;
			}
		}

		private class RawInputAxis : InputAxis
		{
			private readonly RawInputManager _im;
			private readonly InputAxisID _id;

			public override float Value
			{
				get
				{
					float value = _im.GetAxis(_id, false);
					_im.InputFilter?.FilterValue(_id, this, ref value);
					return value;
				}
			}

			public override float PrevValue
			{
				get
				{
					float value = _im.GetAxis(_id, true);
					_im.InputFilter?.FilterPrevValue(_id, this, ref value);
					return value;
				}
			}

			public RawInputAxis(RawInputManager im, InputAxisID id)
			{
				_im = im;
				_id = id;
			}

			protected override InputManager GetInputManager()
			{
				return _im;
			}
		}

		private class RawInputIntAxis : InputIntAxis
		{
			private readonly RawInputManager _im;
			private readonly InputIntAxisID _id;

			public override int Value
			{
				get
				{
					int value = _im.GetIntAxis(_id, false);
					_im.InputFilter?.FilterValue(_id, this, ref value);
					return value;
				}
			}

			public override int PrevValue
			{
				get
				{
					int value = _im.GetIntAxis(_id, true);
					_im.InputFilter?.FilterPrevValue(_id, this, ref value);
					return value;
				}
			}

			public RawInputIntAxis(RawInputManager im, InputIntAxisID id)
			{
				_im = im;
				_id = id;
			}

			protected override InputManager GetInputManager()
			{
				return _im;
			}
		}

		private class RawMouse : Mouse
		{
			private readonly RawInputManager _rim;

			public RawMouse(RawInputManager im)
				: base(im)
			{
				_rim = im;
			}

			/// <summary>
			/// The location is in the form's client coordinates and is converted to screen
			/// coordinates before the cursor is moved.
			/// </summary>
			public override void SetLocation(IntVector2D loc)
			{
				SWFCursor.Position = _rim._form.PointToScreen(new Point(loc.X, loc.Y));
			}

			public override void Trap()
			{
				// Confines the cursor to the form's client area, converted to screen coordinates
				// as Cursor.Clip takes them.
				SWFCursor.Clip = _rim._form.RectangleToScreen(_rim._form.ClientRectangle);
			}

			public override void Trap(IntRect area)
			{
				// The given area is in client coordinates, like SetLocation.
				SWFCursor.Clip = _rim._form.RectangleToScreen(new Rectangle(area.X, area.Y, area.Width, area.Height));
			}

			public override void Untrap()
			{
				// An empty rectangle removes the clip, letting the cursor move anywhere again;
				// Dispose calls this.
				SWFCursor.Clip = Rectangle.Empty;
			}
		}

		/// <summary>
		/// Holds the characters typed so far until callers dequeue them; only TakeTypedChars adds
		/// to the queue, once per update.
		/// </summary>
		private class RawKeyboard : Keyboard
		{
			private readonly Queue<char> _typed = new Queue<char>();

			public override event EventHandler<CharTypedEventArgs> CharTyped;

			public override int TypedCharacterCount => _typed.Count;

			public RawKeyboard(RawInputManager im)
				: base(im)
			{
			}

			public override char DequeueTypedChar()
			{
				// Callers should check TypedCharacterCount first, since an empty queue throws
				// rather than returning a default.
				if (_typed.Count == 0)
					throw new InvalidOperationException("Type character queue is empty.");
				return _typed.Dequeue();
			}

			public override char PeekTypedChar()
			{
				if (_typed.Count == 0)
					throw new InvalidOperationException("Type character queue is empty.");
				return _typed.Peek();
			}

			/// <summary>
			/// Control matches the virtual key that ViKeyCodes gives for the PlatformCmd names.
			/// </summary>
			public override ViKey GetPlatformCmdCtrlKey()
			{
				return ViKey.Control;
			}

			/// <summary>
			/// Moves the characters typed since the last update into the queue, raising <see cref="CharTyped"/> for each.
			/// </summary>
			internal void TakeTypedChars(Queue<char> live)
			{
				// Characters keep their typing order, and CharTyped fires once per character after
				// it is queued, so a handler already sees it counted in TypedCharacterCount.
				while (live.Count > 0)
				{
					char c = live.Dequeue();
					_typed.Enqueue(c);
					CharTyped?.Invoke(this, new CharTypedEventArgs(c));
				}
			}
		}

		#endregion
	}
}
