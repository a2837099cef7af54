using Halfling.Geometry;
using Halfling.IO;

namespace Halfling.Windows
{
	public abstract partial class Cursor
	{
		#region Properties

		/// <summary>Gets the size of the cursor, in pixels.</summary>
		public IntVector2D Size { get; private set; }

		/// <summary>Gets what the cursor was created from.</summary>
		public CreationParameters CreateParams { get; private set; }

		/// <summary>Gets the hotspot of the cursor.</summary>
		public IntVector2D HotSpot => CreateParams.HotSpot;

		/// <summary>Gets the file the cursor was loaded from, or null.</summary>
		public AbsolutePath FilePath => CreateParams.FilePath;

		/// <summary>Gets the operating system cursor this cursor is, or null.</summary>
		public OSCursor? OSCursor => CreateParams.OSCursor;

		#endregion

		#region Constructor

		/// <summary>Creates a cursor of the given size from a file or an operating system cursor, at scale 1.</summary>
		protected Cursor(IntVector2D size, IntVector2D hotspot, AbsolutePath filepath, OSCursor? osCursor)
			: this(size, new CreationParameters(filepath, osCursor, hotspot, 1f))
		{
		}

		#endregion

		#region Nested Types

		public partial class CreationParameters
		{
			/// <summary>Gets the file the cursor was loaded from, or null.</summary>
			public AbsolutePath FilePath { get; private set; }

			/// <summary>Gets the operating system cursor, or null.</summary>
			public OSCursor? OSCursor { get; private set; }

			/// <summary>Gets the hotspot of the cursor.</summary>
			public IntVector2D HotSpot { get; private set; }

			/// <summary>Gets the scale of the cursor.</summary>
			public float Scale { get; private set; }
		}

		#endregion
	}
}
