/*
 * Supplies a platform with no real window, graphics, input or audio: each factory method returns a
 * null implementation. System information and special folders come from a wrapped platform given
 * at construction. Clipboard text is kept only in a field of this instance, so it never reaches
 * the operating system. Errors are written to standard error rather than shown in a box.
 */
using System;
using Halfling.Audio;
using Halfling.Audio.Null;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Null;
using Halfling.Input;
using Halfling.Input.Null;
using Halfling.IO;
using Halfling.Windows;
using Halfling.Windows.Null;

namespace Halfling.Platforms
{
    public partial class HeadlessPlatform : Platform
    {
        public HeadlessPlatform(Platform underlyingPlatform)
        {
            if (underlyingPlatform == null)
                throw new ArgumentNullException(nameof(underlyingPlatform));
            // The wrapped platform is required because GetSystemInfo and GetSpecialFolder forward
            // to it.
            _underlying = underlyingPlatform;
        }

        public override Window CreateWindow(WindowMode windowMode = WindowMode.ResizableWindow,
            IntVector2D windowedLocation = default(IntVector2D), IntVector2D windowedSize = default(IntVector2D),
            ScreenMode fullScreenMode = default(ScreenMode), bool maximized = false, VSyncMode vSync = VSyncMode.Off,
            AntialiasMode antialiasMode = AntialiasMode.None, int adapterIndex = 0, int monitorIndex = 0,
            string caption = "Halfling Application", string iconFile = null, bool ignoreDisplayDpi = false)
        {
            // iconFile and ignoreDisplayDpi are not passed to the null window; every other setting
            // is.
            return new NullWindow(windowMode, windowedLocation, windowedSize, fullScreenMode, maximized, vSync,
                antialiasMode, adapterIndex, monitorIndex, caption);
        }

        public override GraphicsManager CreateGraphicsManager(Window window)
        {
            return new NullGraphicsManager(window);
        }

        public override InputManager CreateInputManager(Window window)
        {
            // The window argument is not used here.
            return new NullInputManager();
        }

        public override AudioManager CreateAudioManager()
        {
            return new NullAudioManager();
        }

        public override void ShowError(Exception e)
        {
            Console.Error.WriteLine(e);
        }

        public override SystemInfo GetSystemInfo()
        {
            return _underlying.GetSystemInfo();
        }

        public override string GetClipboardText()
        {
            // Both null and empty stored text come back as null, so after setting "" the clipboard
            // reads as null.
            if (!string.IsNullOrEmpty(_clipboardText))
                return _clipboardText;

            return null;
        }

        public override void SetClipboardText(string text)
        {
            _clipboardText = text;
        }

        public override AbsolutePath GetSpecialFolder(SpecialFolder specialFolder)
        {
            return _underlying.GetSpecialFolder(specialFolder);
        }

        public override string GetDebugText()
        {
            return GetType().Name;
        }
    }
}
