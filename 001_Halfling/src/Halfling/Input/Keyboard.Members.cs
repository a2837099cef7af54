using System;

namespace Halfling.Input
{
	public abstract partial class Keyboard
	{
		/// <summary>Raised for each character typed, in the order typed.</summary>
		public abstract event EventHandler<CharTypedEventArgs> CharTyped;

		/// <summary>Gets the number of typed characters waiting in the queue.</summary>
		public abstract int TypedCharacterCount { get; }

		/// <summary>Removes and returns the oldest typed character.</summary>
		public abstract char DequeueTypedChar();

		/// <summary>Returns the oldest typed character without removing it.</summary>
		public abstract char PeekTypedChar();

		/// <summary>Gets the key that commands use on this platform (Control, or Command on a Mac).</summary>
		public abstract ViKey GetPlatformCmdCtrlKey();
	}
}

namespace Halfling.Input
{
	public abstract partial class Keyboard
	{
		/// <summary>Gets whether the key is down.</summary>
		public bool KeyIsDown(Key key) => this[key].IsDown;

		/// <summary>Gets whether the key was down at the poll before.</summary>
		public bool KeyWasDown(Key key) => this[key].WasDown;

		/// <summary>Gets whether the key went down at the last poll.</summary>
		public bool KeyWasPressed(Key key) => this[key].WasPressed;

		/// <summary>Gets whether the key went up at the last poll.</summary>
		public bool KeyWasReleased(Key key) => this[key].WasReleased;

		/// <summary>Gets whether the keys are all down and were not all down at the poll before; other keys do not matter.</summary>
		public bool KeysWerePressed(params Key[] keys) => HotkeyPressed(keys, false);
	}
}
