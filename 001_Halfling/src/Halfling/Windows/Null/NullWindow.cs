/*
 * A window with no platform behind it: it keeps whatever state it is given, reports one fixed
 * monitor and makes cursors that carry only a size. The constructor creates the cursor manager
 * first and then copies each argument into the matching base property, so the Cursor property,
 * which reads Cursors.CurrentCursor, always has a manager to read. Size is worked out from
 * WindowMode, and Close only sets the flag that IsClosed returns.
 */
using System;
using Halfling.Application;
using Halfling.Developer.Profiling;
using Halfling.Gui.Components.Rects;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;

namespace Halfling.Windows.Null
{
	public partial class NullWindow : Window
	{
		#region Properties

		/// <summary>
		/// Windowed and borderless modes report WindowedSize, and exclusive full screen reports the
		/// resolution of FullScreenMode. The case labels are enum aliases, so they cover all four
		/// WindowMode values and only an out-of-range value reaches default.
		/// </summary>
		public override IntVector2D Size
		{
			get
			{
				switch (this.WindowMode)
				{
					case WindowMode.FixedWindow:
					case WindowMode.ResizableWindow:
					case WindowMode.BorderlessFullScreen:
						return this.WindowedSize;
					case WindowMode.ExclusiveFullScreen:
						return this.FullScreenMode.Resolution;
					default:
						throw new Exception("Invalid WindowMode.");
				}
			}
			set
			{
				switch (this.WindowMode)
				{
					case WindowMode.FixedWindow:
					case WindowMode.ResizableWindow:
						this.WindowedSize = value;
						break;
					case WindowMode.ExclusiveFullScreen:
						// The refresh rate is kept: setting 1280x720 while FullScreenMode is
						// 1024x768 at 60 Hz gives 1280x720 at 60 Hz.
						this.FullScreenMode = new ScreenMode(value, FullScreenMode.RefreshRate);
						break;
					case WindowMode.BorderlessFullScreen:
						throw new InvalidOperationException("Cannot set the size of the window while running in borderless window mode.");
					default:
						throw new Exception("Invalid WindowMode.");
				}
			}
		}
		public override bool IsFocused
		{
			// Always true, since there is no real focus to track.
			get{return true;}
		}
		public override bool IsClosed
		{
			get{return _closed;}
		}

		#endregion

		#region Constructor

		public NullWindow(WindowMode windowMode, IntVector2D windowedLocation, IntVector2D windowedSize, ScreenMode fullScreenMode, bool maximized, VSyncMode vSync, AntialiasMode antialiasMode, int adapterIndex, int monitorIndex, string caption)
		{
			this.Cursors = new NullCursorManager();

			this.WindowMode = windowMode;
			this.WindowedLocation = windowedLocation;
			this.WindowedSize = windowedSize;
			this.FullScreenMode = fullScreenMode;
			this.IsMaximized = maximized;
			this.VSync = vSync;
			this.AntialiasMode = antialiasMode;
			this.AdapterIndex = adapterIndex;
			this.MonitorIndex = monitorIndex;
			this.Caption = caption;
		}

		#endregion

		#region Methods

		public override void Close()
		{
			_closed = true;
		}

		public override MonitorInfo[] GetAvailableMonitors()
		{
			// The monitor index here and in the two methods below is ignored, so every index gets
			// the same single 1024x768 60 Hz mode and the same desktop bounds.
			return new[]{new MonitorInfo(0, "Null Monitor")};
		}

		public override ScreenMode[] GetMonitorScreenModes(int monitorIndex)
		{
			return new[]{new ScreenMode(1024, 768, 60)};
		}

		public override IntRect GetMonitorDesktopBounds(int monitorIndex)
		{
			return new IntRect(0, 0, 1024, 768);
		}

		public override string GetDebugText()
		{
			return GetType().Name;
		}

		#endregion

		#region Nested Types

		public class NullCursorManager : CursorManager
		{
			#region Overrides of CursorManager

			protected override Cursor CreateCursor(TextureData data, bool ownsData, AbsolutePath filepath, IntVector2D hotSpot, float scale)
			{
				// The size is the pixel size times the scale, truncated: a 15x15 image at scale
				// 1.5 gives 22x22. The OS cursor is null because this cursor comes from an image.
				return new NullCursor(
					new IntVector2D((int) (data.PixelSize.X * scale), (int) (data.PixelSize.Y * scale)), 
					new Cursor.CreationParameters(filepath, null, hotSpot, scale)
				);
			}

			protected override Cursor CreateOSCursor(OSCursor osCursor)
			{
				// Every OS cursor gets a fixed 32x32 size, a zero hot spot and scale 1.
				return new NullCursor(new IntVector2D(32, 32), new Cursor.CreationParameters(null, osCursor, IntVector2D.Zero, 1f));
			}

			#endregion

			private class NullCursor : Cursor
			{
				public NullCursor(IntVector2D size, CreationParameters createParams) : base(size, createParams)
				{
				}
			}
		}

		#endregion
	}
}
