/*
 * Implements a window without any real display. It stores the settings it is given and fills in
 * fixed answers for system, monitor and resolution queries. The clipboard is a string held in
 * memory, and closing the window only sets a flag. Its cursor manager builds 32x32 cursors that
 * hold only their creation parameters, which is still enough for the shared cursor serializer to
 * write them.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Windows.Null
{
    public partial class NullWindow : Window
    {
        public override IntVector2D Size
        {
            get
            {
                // Borderless mode reports the windowed size, while the setter below refuses to
                // change the size in that mode.
                switch (WindowMode)
                {
                    case WindowMode.FixedWindow:
                    case WindowMode.ResizableWindow:
                    case WindowMode.BorderlessWindow:
                        return base.WindowedSize;
                    case WindowMode.FullScreen:
                        return FullscreenResolution;
                    default:
                        // Reached only for WindowMode values outside the declared members.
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
                    case WindowMode.BorderlessWindow:
                        throw new InvalidOperationException("Cannot set the size of the window while running in borderless window mode.");
                    default:
                        throw new Exception("Invalid WindowMode.");
                }
            }
        }
        public override bool IsFocused => true;
        public override bool IsClosed => _closed;

        public NullWindow(WindowMode windowMode,
                          IntVector2D windowedLocation,
                          IntVector2D windowedSize,
                          IntVector2D fullscreenResolution,
                          bool maximized,
                          VSyncMode vSync,
                          AntialiasMode antialiasMode,
                          int adapterIndex,
                          int monitorIndex,
                          string caption)
        {
            // Each window gets its own manager, so cursor caches are never shared between windows.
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

        public override void Close()
        {
            // Only the flag changes, and IsClosed reports it from then on.
            _closed = true;
        }
        public override string GetClipboardText()
        {
            // An empty stored string comes back as null; for example, after SetClipboardText("")
            // this method returns null.
            if (!string.IsNullOrEmpty(_clipboardText))
            {
                return _clipboardText;
            }
            return null;
        }
        public override void SetClipboardText(string text)
        {
            _clipboardText = text;
        }
        public override SystemInfo GetSystemInfo()
        {
            // Every field is a fixed "Null" or 0, so no hardware is ever queried.
            return new SystemInfo("Null",
                                  "Null",
                                  "Null",
                                  "Null",
                                  0,
                                  0,
                                  "Null",
                                  0,
                                  "Null");
        }
        public override MonitorInfo[] GetAvailableMonitors()
        {
            return new MonitorInfo[]
            {
                new MonitorInfo(0, "Null Monitor")
            };
        }
        public override IntVector2D[] GetMonitorResolutions(int monitorIndex)
        {
            // monitorIndex is ignored, so any index, even one out of range, yields 1024x768.
            return new[] { new IntVector2D(1024, 768) };
        }

        public override string GetDebugText()
        {
            // Uses the runtime type name, so a subclass reports its own name.
            return GetType().Name;
        }

        public class NullCursorManager : CursorManager
        {
            /// <summary>
            /// The bitmap is never read, so every cursor is 32x32 whatever its image size. The path
            /// is kept so the serializer can still write a File key, and it is null for cursors
            /// made from a bitmap.
            /// </summary>
            protected override Cursor CreateCursor(System.Drawing.Bitmap bmp, IO.AbsolutePath filepath, IntVector2D hotSpot)
            {
                var createParams = new Cursor.CreationParameters(filepath, null, hotSpot);
                return new NullCursor(new IntVector2D(32, 32), createParams);
            }
            protected override Cursor CreateOSCursor(OSCursor osCursor)
            {
                // A null path and a zero hot spot make the serializer write this cursor under its
                // OSCursor key.
                var createParams = new Cursor.CreationParameters(null, osCursor, IntVector2D.Zero);
                return new NullCursor(new IntVector2D(32, 32), createParams);
            }

            /// <summary>
            /// Adds no state of its own and relies on the base Dispose, which does nothing.
            /// </summary>
            private class NullCursor : Cursor
            {
                public NullCursor(IntVector2D size, CreationParameters createParams) : base(size, createParams)
                {
                }
            }
        }
    }
}
