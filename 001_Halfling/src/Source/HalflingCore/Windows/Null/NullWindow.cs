/*
 * Implements Window with no display behind it: state lives in the base properties set by the
 * constructor, and queries return fixed values. Size forwards to WindowedSize or
 * FullscreenResolution depending on WindowMode. Clipboard text is kept in a field, and Close only
 * sets a flag that IsClosed reads back.
 */
using System;
using System.Drawing;
using Halfling.Geometry;
using Halfling.Windows;

namespace Halfling.Windows.Null
{
	/// <summary>
	/// A window that does nothing. Useful for running integration tests.
	/// </summary>
	public partial class NullWindow
		: Window
	{
		public override IntVector2D Size
		{
			get
			{
				// Borderless mode reads WindowedSize, like the other windowed modes, even though
				// the setter rejects it.
				switch (WindowMode)
				{
					case WindowMode.FixedWindow:
					case WindowMode.ResizableWindow:
					case WindowMode.BorderlessWindow:
						return WindowedSize;

					case WindowMode.FullScreen:
						return FullscreenResolution;

					default:
						throw new Exception("Invalid WindowMode.");
				}
			}
			set
			{
				switch (WindowMode)
				{
					case WindowMode.FixedWindow:
					case WindowMode.ResizableWindow:
						WindowedSize = value;
						break;

					case WindowMode.FullScreen:
						FullscreenResolution = value;
						break;

					// In borderless mode the size can be read but not set, so a caller must change
					// WindowMode before resizing.
					case WindowMode.BorderlessWindow:
						throw new InvalidOperationException("Cannot set the size of the window while running in borderless window mode.");

					default:
						throw new Exception("Invalid WindowMode.");
				}
			}
		}
		public override bool IsFocused
		{
			get { return true; }
		}
		public override bool IsMinimized
		{
			get { return false; }
		}
		public override bool IsClosed
		{
			get { return this._closed; }
		}

		public NullWindow(WindowMode windowMode, IntVector2D windowedLocation, IntVector2D windowedSize, IntVector2D fullscreenResolution, bool maximized, VSyncMode vSync, AntialiasMode antialiasMode, int adapterIndex, int monitorIndex, string caption)
		{
			// Each NullWindow gets its own NullCursorManager, whose cursors need no bitmap or
			// native handle.
			this.Cursors = new NullCursorManager();
			this.WindowMode = windowMode;
			this.WindowedLocation = windowedLocation;
			this.WindowedSize = windowedSize;
			this.FullscreenResolution = fullscreenResolution;
			this.Maximized = maximized;
			this.VSync = vSync;
			this.AntialiasMode = antialiasMode;
			this.AdapterIndex = adapterIndex;
			this.MonitorIndex = monitorIndex;
			this.Caption = caption;
		}

		/// <summary>
		/// Sets the window's IsClosed property to true.
		/// </summary>
		public override void Close()
		{
			this._closed = true;
		}
		public override string GetClipboardText()
		{
			// An empty string is stored as given but read back as null, so callers cannot tell
			// null from empty.
			if (!string.IsNullOrEmpty(this._clipboardText))
				return this._clipboardText;
			else
				return null;
		}
		public override void SetClipboardText(string text)
		{
			this._clipboardText = text;
		}
		/// <summary>
		/// Each call builds a new SystemInfo holding the same fixed placeholder values.
		/// </summary>
		public override SystemInfo GetSystemInfo()
		{
			return new SystemInfo(
				platformName: "Null",
				processorBrand: "Null",
				processorVendor: "Null",
				osName: "Null",
				cpuCount: 0,
				systemMemory: 0,
				gpuName: "Null",
				vramSize: 0,
				gpuDriverVersion: "Null");
		}
		public override MonitorInfo[] GetAvailableMonitors()
		{
			return new MonitorInfo[]
			{
				new MonitorInfo(0, "Null Monitor")
			};
		}
		/// <summary>
		/// The monitor index is ignored, and one 1024x768 resolution is always returned, matching
		/// the single monitor at index 0.
		/// </summary>
		public override IntVector2D[] GetMonitorResolutions(int monitorIndex)
		{
			return new[]
			{
				new IntVector2D(1024, 768)
			};
		}
		public override string GetDebugText()
		{
			return this.GetType().Name;
		}
	}
}
