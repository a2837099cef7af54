using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Windows
{
	public abstract partial class CursorManager
	{
		#region Fields

		private readonly Dictionary<OSCursor, Cursor> _osCursors;
		private readonly WeakCollection<Cursor> _cursors;

		#endregion

		#region Properties

		/// <summary>Gets or sets the cursor shown over the window.</summary>
		public Cursor CurrentCursor { get; set; }

		/// <summary>
		/// Gets or sets the scale applied to every cursor created from an image after this is set
		/// (on top of the scale given to Load or Create), e.g. 2 for high-DPI screens.
		/// </summary>
		public float CursorScale
		{
			get { return _cursorScale; }
			set
			{
				if (!(value > 0f))
					throw new ArgumentOutOfRangeException(nameof(value), "CursorScale must be positive.");
				_cursorScale = value;
			}
		}

		private float _cursorScale = 1f;

		#endregion
	}
}
