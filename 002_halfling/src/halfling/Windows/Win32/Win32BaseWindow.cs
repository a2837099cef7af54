using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.Logging;
using SWFCursor = System.Windows.Forms.Cursor;

namespace Halfling.Windows.Win32
{
	using DragEventArgs = System.Windows.Forms.DragEventArgs;

	/// <summary>
	/// The base of windows that live in a Windows Forms <see cref="System.Windows.Forms.Form"/>: DPI awareness, cursors,
	/// drag-and-drop text and placement on the desktop. Input managers (<see cref="Input.Raw.RawInputManager"/>) hook its form.
	/// </summary>
	public abstract class Win32BaseWindow : Window
	{
		#region Native Members

		[DllImport("user32.dll")]
		private static extern bool SetProcessDPIAware();

		#endregion

		private SWFCursor _appliedCursor;
		private int _appliedModeChangeCount = -1;

		/// <summary>
		/// Gets the form that the window is shown in.
		/// </summary>
		internal abstract Form Form { get; }

		/// <summary>
		/// Gets the scale of the display the form is on (1 at 96 DPI), used to pick the cursor size.
		/// </summary>
		public float DisplayScale => Form != null && Form.DeviceDpi > 0 ? Form.DeviceDpi / 96f : 1f;

		protected Win32BaseWindow(bool ignoreDisplayDpi)
		{
			if (!ignoreDisplayDpi)
			{
				try
				{
					SetProcessDPIAware();
				}
				catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
				{
					Logger.Log("Could not make the process DPI-aware: " + ex.Message);
				}
			}

			Cursors = new WFCursorManager();
		}

		#region Window Members

		public override IntRect GetMonitorDesktopBounds(int monitorIndex)
		{
			var screens = Screen.AllScreens;
			if (monitorIndex < 0 || monitorIndex >= screens.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(monitorIndex), monitorIndex, $"There are {screens.Length} monitors.");
			}
			return (IntRect)screens[monitorIndex].Bounds;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Shows the current cursor of <see cref="Window.Cursors"/> on the form, at the display's scale.
		/// Called once a frame; the form's cursor is set again after a display mode change, which resets it.
		/// </summary>
		/// <param name="modeChangeCount">How many display mode changes the window has made.</param>
		protected void UpdateCursor(int modeChangeCount)
		{
			var current = Cursors?.CurrentCursor as WFBaseCursor;
			var sysCursor = current?.GetSystemCursorForScale(DisplayScale) ?? System.Windows.Forms.Cursors.Default;
			if (sysCursor != _appliedCursor || modeChangeCount != _appliedModeChangeCount)
			{
				Form.Cursor = sysCursor;
				_appliedCursor = sysCursor;
				_appliedModeChangeCount = modeChangeCount;
			}
		}

		/// <summary>
		/// Gets what is being dragged onto the form as text: the path of the first dropped file, or dropped text.
		/// </summary>
		/// <returns>The text, or null if the data is neither files nor text.</returns>
		protected static string GetDragText(DragEventArgs e)
		{
			if (e?.Data == null)
			{
				return null;
			}

			if (e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0)
			{
				return files[0];
			}

			if (e.Data.GetDataPresent(DataFormats.UnicodeText))
			{
				return e.Data.GetData(DataFormats.UnicodeText) as string;
			}

			if (e.Data.GetDataPresent(DataFormats.Text))
			{
				return e.Data.GetData(DataFormats.Text) as string;
			}

			return null;
		}

		/// <summary>
		/// Tells whether every corner of the form lies in the working area of some screen.
		/// </summary>
		protected static bool IsFormFullyOnScreen(Form form)
		{
			var bounds = form.Bounds;
			var corners = new[]
			{
				new Point(bounds.Left, bounds.Top),
				new Point(bounds.Right - 1, bounds.Top),
				new Point(bounds.Left, bounds.Bottom - 1),
				new Point(bounds.Right - 1, bounds.Bottom - 1),
			};

			foreach (var corner in corners)
			{
				bool onScreen = false;
				foreach (var screen in Screen.AllScreens)
				{
					if (screen.WorkingArea.Contains(corner))
					{
						onScreen = true;
						break;
					}
				}

				if (!onScreen)
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		#region WFCursorManager

		/// <summary>
		/// Creates Windows Forms cursors: bitmap cursors scaled per display, and the system's own cursors.
		/// </summary>
		private class WFCursorManager : CursorManager
		{
			protected override Cursor CreateCursor(TextureData data, bool ownsData, AbsolutePath filepath, IntVector2D hotspot, float scale)
			{
				try
				{
					using (var bmp = ToBitmap(data))
					{
						if (scale == 1f || scale <= 0f)
						{
							return new WFBitmapCursor(bmp, hotspot, filepath);
						}

						var scaledSize = new Size(Math.Max(1, (int)Math.Round(bmp.Width * scale)), Math.Max(1, (int)Math.Round(bmp.Height * scale)));
						using (var scaled = new Bitmap(bmp, scaledSize))
						{
							var scaledHotspot = new IntVector2D((int)Math.Round(hotspot.X * scale), (int)Math.Round(hotspot.Y * scale));
							return new WFBitmapCursor(scaled, scaledHotspot, filepath);
						}
					}
				}
				finally
				{
					if (ownsData)
					{
						data.Dispose();
					}
				}
			}

			protected override Cursor CreateOSCursor(OSCursor osCursor)
			{
				return new WFSystemCursor(GetSystemCursor(osCursor), osCursor);
			}

			private static Bitmap ToBitmap(TextureData data)
			{
				var size = data.PixelSize;
				var bmp = new Bitmap(size.X, size.Y, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				for (int y = 0; y < size.Y; y++)
				{
					for (int x = 0; x < size.X; x++)
					{
						var c = data[x, y];
						bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B));
					}
				}
				return bmp;
			}

			internal static SWFCursor GetSystemCursor(OSCursor osCursor)
			{
				switch (osCursor)
				{
					case OSCursor.Arrow: return System.Windows.Forms.Cursors.Arrow;
					case OSCursor.IBeam: return System.Windows.Forms.Cursors.IBeam;
					case OSCursor.SizeWE: return System.Windows.Forms.Cursors.SizeWE;
					case OSCursor.SizeNS: return System.Windows.Forms.Cursors.SizeNS;
					case OSCursor.SizeNWSE: return System.Windows.Forms.Cursors.SizeNWSE;
					case OSCursor.SizeNESW: return System.Windows.Forms.Cursors.SizeNESW;
					default: throw new ArgumentOutOfRangeException(nameof(osCursor), osCursor, null);
				}
			}
		}

		#endregion
	}
}
