/*
 * Implements a window with no real display behind it. Settings passed to the constructor are
 * stored as they are, the window always reports being focused, and it counts as closed only after
 * Close. There is one monitor with one 1024x768 60 Hz screen mode. The nested cursor manager makes
 * placeholder cursors that hold only a size and their creation parameters, which is enough for the
 * base manager's caching and serialization.
 */
using System;
using Halfling.Geometry;
using Halfling.IO;

namespace Halfling.Windows.Null
{
    public partial class NullWindow : Window
    {
        public override IntVector2D Size
        {
            get
            {
                // The reported size depends on the mode; borderless full screen reports the
                // windowed size.
                switch (WindowMode)
                {
                    case WindowMode.FixedWindow:
                    case WindowMode.ResizableWindow:
                    case WindowMode.BorderlessFullScreen: return WindowedSize;
                    case WindowMode.ExclusiveFullScreen: return FullScreenMode.Resolution;
                    default: throw new Exception("Invalid WindowMode.");
                }
            }
            set
            {
                switch (WindowMode)
                {
                    case WindowMode.FixedWindow: WindowedSize = value; break;
                    case WindowMode.ResizableWindow: WindowedSize = value; break;
                    // Only the resolution changes here; the current refresh rate is kept.
                    case WindowMode.ExclusiveFullScreen: FullScreenMode = new ScreenMode(value, FullScreenMode.RefreshRate); break;
                    // Setting the size is refused in borderless mode, even though reading it
                    // returns the windowed size.
                    case WindowMode.BorderlessFullScreen: throw new InvalidOperationException("Cannot set the size of the window while running in borderless window mode.");
                    default: throw new Exception("Invalid WindowMode.");
                }
            }
        }

        public override bool IsFocused => true;

        public override bool IsClosed => _closed;

        public NullWindow(WindowMode windowMode, IntVector2D windowedLocation, IntVector2D windowedSize, ScreenMode fullScreenMode, bool maximized, VSyncMode vSync, AntialiasMode antialiasMode, int adapterIndex, int monitorIndex, string caption)
        {
            // A null cursor manager is set up so that cursor calls work without a display.
            Cursors = new NullCursorManager();
            WindowMode = windowMode;
            WindowedLocation = windowedLocation;
            WindowedSize = windowedSize;
            FullScreenMode = fullScreenMode;
            IsMaximized = maximized;
            VSync = vSync;
            AntialiasMode = antialiasMode;
            AdapterIndex = adapterIndex;
            MonitorIndex = monitorIndex;
            Caption = caption;
        }

        public override void Close()
        {
            _closed = true;
        }

        public override MonitorInfo[] GetAvailableMonitors()
        {
            return new[] { new MonitorInfo(0, "Null Monitor") };
        }

        public override ScreenMode[] GetMonitorScreenModes(int monitorIndex)
        {
            // The monitorIndex argument is ignored; every index gets the same single mode.
            return new[] { new ScreenMode(1024, 768, 60) };
        }

        public override string GetDebugText()
        {
            return GetType().Name;
        }

        public class NullCursorManager : CursorManager
        {
            protected override Cursor CreateCursor(System.Drawing.Bitmap bmp, AbsolutePath filepath, IntVector2D hotSpot, float scale)
            {
                // The bitmap is ignored; the size is 32 pixels times the scale, truncated.
                // Example: a scale of 1.3 gives 41.6, stored as 41x41.
                return new NullCursor(
                    new IntVector2D((int)(32 * scale), (int)(32 * scale)),
                    new Cursor.CreationParameters(filepath, null, hotSpot, scale)
                );
            }
            protected override Cursor CreateOSCursor(OSCursor osCursor)
            {
                // No file path, so the serializer writes this cursor as an OSCursor entry.
                return new NullCursor(
                    new IntVector2D(32, 32),
                    new Cursor.CreationParameters(null, osCursor, IntVector2D.Zero, 1)
                );
            }

            private class NullCursor : Cursor
            {
                public NullCursor(IntVector2D size, CreationParameters createParams) : base(size, createParams) { }
            }
        }

    }
}
