using System;
using Halfling.ComponentModel;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Serialization;
using IP = IronPython.Runtime;
using Microsoft.Scripting.Runtime;

namespace Halfling.Windows
{
	/// <summary>
	/// Represents a "standard" mouse cursor.
	/// Do not attempt to change the cursor. Use CursorManager instead.
	/// </summary>
	[DeserializeOnceAndSave]
	public abstract partial class Cursor
		: IDisposable
	{
		// Constructors
		protected Cursor(IntVector2D size, CreationParameters createParams)
		{
			this.Size = size;
			this.CreateParams = createParams;
		}

		/// Methods
		/// <summary>
		/// Release all resources used by this cursor.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}
		/// <summary>
		/// Release all resources used by this cursor.
		/// </summary>
		/// <param name="disposing">True if Dispose() was called, false if the finalizer was called.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// Classes
		public partial class CreationParameters
		{
			/// <summary>
			/// Stores the parameters used to create the cursor.
			/// </summary>
			/// <param name="filePath">Using an existing cursor file.</param>
			/// <param name="osCursor">Using an API-native cursor.</param>
			public CreationParameters(AbsolutePath filePath, OSCursor? osCursor, IntVector2D hotSpot)
			{
				this.FilePath = filePath;
				this.OSCursor = osCursor;
				this.HotSpot = hotSpot;
			}
		}
	} // class
} // namespace
