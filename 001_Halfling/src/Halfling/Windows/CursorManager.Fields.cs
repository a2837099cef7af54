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

		#endregion
	}
}
