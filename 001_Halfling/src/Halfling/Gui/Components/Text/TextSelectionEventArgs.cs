using System;

namespace Halfling.Gui.Components.Text
{
	/// <summary>
	/// Raised by <see cref="TextSelectionProvider"/> when the selection (or the caret) moved.
	/// </summary>
	public class TextSelectionEventArgs : EventArgs
	{
		#region Constructor

		public TextSelectionEventArgs(int oldStart, int oldEnd, int newStart, int newEnd)
		{
			OldStart = oldStart;
			OldEnd = oldEnd;
			NewStart = newStart;
			NewEnd = newEnd;
		}

		#endregion

		#region Properties

		public int OldStart { get; }
		public int OldEnd { get; }
		public int NewStart { get; }
		public int NewEnd { get; }

		#endregion
	}
}
