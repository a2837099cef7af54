/*
 * Gives NullWindow a cursor manager whose cursors hold only their size and creation parameters, so
 * loading and OS-cursor lookup work without any native cursor behind them.
 */
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Windows;

namespace Halfling.Windows.Null
{
	public partial class NullWindow
		: Window
	{
		/// <summary>
		/// A cursor manager that does nothing. Useful for running integration tests.
		/// </summary>
		public class NullCursorManager
			: CursorManager
		{
			/// <summary>
			/// The bitmap is ignored and every cursor reports 32x32, but the file path and hot spot
			/// are kept so Load can find it again and the serializers can write it back.
			/// </summary>
			protected override Cursor CreateCursor(System.Drawing.Bitmap bmp, AbsolutePath filepath, IntVector2D hotSpot)
			{
				return new NullCursor(
					new IntVector2D(32, 32),
					new Cursor.CreationParameters(
						filepath,
						osCursor: null,
						hotSpot: hotSpot));
			}
			protected override Cursor CreateOSCursor(OSCursor osCursor)
			{
				return new NullCursor(
					new IntVector2D(32, 32),
					new Cursor.CreationParameters(
						filePath: null,
						osCursor: osCursor,
						hotSpot: new IntVector2D()));
			}
			private class NullCursor
				: Cursor
			{
				public NullCursor(IntVector2D size, CreationParameters createParams)
					: base(size, createParams)
				{
				}
			}
		}
	} // class
} // namespace
