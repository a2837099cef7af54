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
