using System;
using IO = System.IO;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Graphics;
using Halfling.IO;

namespace Halfling.Windows
{
	/// <summary>
	/// An abstract representation of a mouse cursor.
	/// </summary>
	[TrackMultipleReferences]
	public abstract partial class Cursor : IDisposable
	{
		#region Constructor

		protected Cursor(IntVector2D size, CreationParameters createParams)
		{
			this.Size = size;
			this.CreateParams = createParams;
		}

		#endregion

		#region IDisposable Implementation

		/// <summary>
		/// Disposes of any unmanaged resources allocated by this <see cref="Cursor"/>.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Disposes of any unmanaged resources allocated by this <see cref="Cursor"/>
		/// </summary>
		/// <param name="disposing">
		/// If true, the call is from one of the Dispose() functions. If false, the call is from the finalizer.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
		}

		#endregion

		#region Nested Types

		public partial class CreationParameters
		{
			/// <summary>
			/// Creates a new <see cref="CreationParameters"/> instance.
			/// </summary>
			/// <param name="filePath">
			/// The (possibly relative to the base directory) filepath of the image that the texture data was loaded from.
			/// </param>
			/// <param name="osCursor">The operating system cursor that was used to create this cursor.</param>
			/// <param name="hotSpot">The hotspot of the cursor.</param>
			/// <param name="scale">The scale of the cursor.</param>
			public CreationParameters(AbsolutePath filePath, OSCursor? osCursor, IntVector2D hotSpot, float scale)
			{
				FilePath = filePath;
				OSCursor = osCursor;
				HotSpot = hotSpot;
				Scale = scale;
			}
		}

		#endregion
	}
}
