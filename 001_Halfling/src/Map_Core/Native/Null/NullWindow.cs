/*
 * NullWindow is a window with no real display behind it. It keeps every setting passed to its
 * constructor in memory and reports fixed system, monitor and resolution information. It is always
 * focused and counts as closed only after Close. The size it reports depends on the window mode,
 * coming either from the windowed size or from the fullscreen resolution. Its nested cursor
 * manager makes cursors that do nothing beyond recording their size and creation parameters.
 */
using System;
using Halfling.Geometry;
using IOPath = Halfling.IO.Path;

namespace Halfling.Windows.Null
{
    public partial class NullWindow : Window
    {
        #region Properties

        public override IntVector2D Size
        {
            get
            {
                // For example, in FullScreen mode with a 1920x1080 resolution the size is
                // 1920x1080, whatever the windowed size is.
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
                // A borderless window can report its windowed size but refuses to have it set.
                case WindowMode.BorderlessWindow:
                    throw new InvalidOperationException("Cannot set the size of the window while running in " +
                        "borderless window mode.");
                default:
                    throw new Exception("Invalid WindowMode.");
                }
            }
        }

        public override bool IsFocused
        {
            get { return true; }
        }

        public override bool IsClosed
        {
            get { return _closed; }
        }

        #endregion
        #region Construction

        public NullWindow(WindowMode windowMode, IntVector2D windowedLocation, IntVector2D windowedSize,
            IntVector2D fullscreenResolution, bool maximized, VSyncMode vSync,
            AntialiasMode antialiasMode, int adapterIndex, int monitorIndex, string caption)
        {
            // The cursor manager is created first, before any other property is assigned.
            Cursors = new NullCursorManager();
            WindowMode = windowMode;
            WindowedLocation = windowedLocation;
            WindowedSize = windowedSize;
            FullscreenResolution = fullscreenResolution;
            IsMaximized = maximized;
            VSync = vSync;
            AntialiasMode = antialiasMode;
            AdapterIndex = adapterIndex;
            MonitorIndex = monitorIndex;
            Caption = caption;
        }

        #endregion
        #region Methods

        public override void Close()
        {
            _closed = true;
        }

        public override string GetClipboardText()
        {
            // Setting an empty string reads back as null, just like never setting the clipboard.
            if (!String.IsNullOrEmpty(_clipboardText))
                return _clipboardText;
            return null;
        }

        public override void SetClipboardText(string text)
        {
            _clipboardText = text;
        }

        public override SystemInfo GetSystemInfo()
        {
            return new SystemInfo("Null", "Null", "Null", "Null", 0, 0, "Null", 0, "Null");
        }

        public override MonitorInfo[] GetAvailableMonitors()
        {
            // There is always exactly one monitor, at index 0.
            return new MonitorInfo[] {
                new MonitorInfo(0, "Null Monitor")
            };
        }

        public override IntVector2D[] GetMonitorResolutions(int monitorIndex)
        {
            // The same single 1024x768 resolution is returned for every monitorIndex, valid or
            // not.
            return new IntVector2D[] {
                new IntVector2D(1024, 768)
            };
        }

        public override string GetDebugText()
        {
            // Only the runtime type name is reported, so a subclass shows its own name.
            return GetType().Name;
        }

        #endregion
        #region Nested Types

        public class NullCursorManager : CursorManager
        {
            protected override Cursor CreateCursor(System.Drawing.Bitmap bmp, IO.AbsolutePath filepath, IntVector2D hotSpot, float scale)
            {
                // The size scales 32 pixels and truncates: a scale of 1.5 gives 48x48 and 0.7
                // gives 22x22. The file path is recorded with no OS cursor, so CursorManager
                // writes these cursors in the file form.
                return new NullCursor(new IntVector2D((int)(32 * scale), (int)(32 * scale)),
                    new Cursor.CreationParameters(filepath, null, hotSpot, scale));
            }

            protected override Cursor CreateOSCursor(OSCursor osCursor)
            {
                // System cursors are 32x32 with no path and a scale of 1, so CursorManager writes
                // them as their OSCursor value.
                return new NullCursor(new IntVector2D(32, 32), new Cursor.CreationParameters(null, osCursor, IntVector2D.Zero, 1));
            }

            class NullCursor : Cursor
            {
                public NullCursor(IntVector2D size, CreationParameters createParams)
                    : base(size, createParams)
                {
                }
            }
        }

        #endregion
    }
}
