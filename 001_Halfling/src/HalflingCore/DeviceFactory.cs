using System;
using System.Reflection;
using Halfling.Audio;
using Halfling.Errors;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Windows;
using Halfling.Geometry;

namespace Halfling {
    public class DeviceFactory {
        /// <summary>
        /// A factory for the current (detected) OS platform.
        /// </summary>
        public static readonly DeviceFactory CurrentPlatform = new DeviceFactory(OSDetector.CurrentOS);

        /// <summary>
        /// The platform to use when building devices.
        /// </summary>
        public DevicePlatform DevicePlatform { get; set; }

        public DeviceFactory(DevicePlatform devicePlatform) {
            DevicePlatform = devicePlatform;
        }

        public DeviceFactory(OSPlatform platform) {
            switch (platform) {
                case OSPlatform.Windows:
                    DevicePlatform = DevicePlatform.WindowsDX;
                    return;
                default:
                    throw new NotSupportedException($"The platform '{platform}' is not supported.");
            }
        }

        /// <summary>
        /// A window to create.
        /// </summary>
        /// <param name="fullscreen">If true, the program will run in fullscreen.</param>
        /// <param name="windowedLocation">The location of the window when windowed.</param>
        /// <param name="windowedSize">The size of the window when windowed.</param>
        /// <param name="fullscreenMode">The display mode of the window used in fullscreen
        /// mode.</param>
        /// <param name="maximized">If true, the window is maximized (only applies to windowed
        /// mode).</param>
        /// <param name="verticalSync">If true, vertical sync is turned on (otherwise, off).
        /// </param>
        /// <param name="antialiasMode">The antialiasing mode to use.</param>
        /// <param name="adapter">The index of the graphics adapter to use.</param>
        /// <param name="resizable">If true, the window is resizable.</param>
        /// <param name="caption">The caption used in windowed mode.</param>
        /// <param name="iconFile">The icon used in windowed mode.</param>
        /// <param name="ignoreDisplayDpi">If true, window coordinates are in terms of physical
        /// pixels instead of device-independent pixels. See the Window documentation for more
        /// information about DPI.</param>
        /// <returns>The window.</returns>
        public Window CreateWindow(
            bool fullscreen = false,
            IntVector2D windowedLocation = default(IntVector2D),
            IntVector2D windowedSize = default(IntVector2D),
            DisplayMode fullscreenMode = default(DisplayMode),
            bool maximized = false,
            bool verticalSync = false,
            AntialiasMode antialiasMode = AntialiasMode.None,
            int adapter = 0,
            bool resizable = true,
            string caption = "Halfling Application",
            string iconFile = null,
            bool ignoreDisplayDpi = false) {

            switch (DevicePlatform) {
                case DevicePlatform.WindowsDX:
                    IArg[] args = {
                        new Arg<bool>(fullscreen),
                        new Arg<IntVector2D>(windowedLocation),
                        new Arg<IntVector2D>(windowedSize),
                        new Arg<DisplayMode>(fullscreenMode),
                        new Arg<bool>(maximized),
                        new Arg<bool>(verticalSync),
                        new Arg<AntialiasMode>(antialiasMode),
                        new Arg<int>(adapter),
                        new Arg<bool>(resizable),
                        new Arg<string>(caption),
                        new Arg<string>(iconFile),
                        new Arg<bool>(ignoreDisplayDpi)
                    };
                    return (Window) CreateDevice("HalflingPlatformWDX.dll", "Halfling.Windows.D3DWindow", args);
                default:
                    throw new NotSupportedException($"Unable to create Window for platform '{DevicePlatform}'.");
            }
        }

        /// <summary>
        /// Creates a Renderer.
        /// </summary>
        /// <returns>The Renderer.</returns>
        public Renderer CreateRenderer(Window window) {
            switch (DevicePlatform) {
                case DevicePlatform.WindowsDX:
                    IArg[] args = {
                        new Arg("Halfling.Windows.D3DWindow,HalflingPlatformWDX", window)
                    };
                    return (Renderer) CreateDevice("HalflingPlatformWDX.dll", "Halfling.Graphics.D3DRenderer", args);
                default:
                    throw new NotSupportedException($"Unable to create Renderer for platform '{DevicePlatform}'.");
            }
        }

        /// <summary>
        /// Creates a Mouse.
        /// </summary>
        /// <param name="window">The window associated with the device.</param>
        /// <param name="hideCursor">If true, the window cursor is hidden, otherwise shown.</param>
        /// <returns>The Mouse.</returns>
        public Mouse CreateMouse(Window window, bool hideCursor = false) {
            switch (DevicePlatform) {
                case DevicePlatform.WindowsDX:
                    IArg[] args = {
                        new Arg("Halfling.Windows.D3DWindow,HalflingPlatformWDX", window),
                        new Arg<bool>(hideCursor)
                    };
                    return (Mouse) CreateDevice("HalflingPlatformWDX.dll", "Halfling.Input.DIMouse", args);
                default:
                    throw new NotSupportedException($"Unable to create Mouse for platform '{DevicePlatform}'.");
            }
        }

        /// <summary>
        /// Creates a (physical) Keyboard.
        /// </summary>
        /// <param name="window">The window to associate with the device.</param>
        /// <returns>The Keyboard.</returns>
        public Keyboard CreateKeyboard(Window window) {
            switch (DevicePlatform) {
                case DevicePlatform.WindowsDX:
                    IArg[] args = {
                        new Arg("Halfling.Windows.D3DWindow,HalflingPlatformWDX", window)
                    };
                    return (Keyboard) CreateDevice("HalflingPlatformWDX.dll", "Halfling.Input.DIKeyboard", args);
                default:
                    throw new NotSupportedException($"Unable to create Keyboard for platform '{DevicePlatform}'.");
            }
        }

        /// <summary>
        /// Creates a touch surface.
        /// </summary>
        /// <param name="window">The window associated with the surface.</param>
        /// <param name="clock">The game clock (for timing).</param>
        /// <returns>The TouchSurface.</returns>
        public TouchSurface CreateTouchSurface(Window window, Clock clock) {
            switch (DevicePlatform) {
                case DevicePlatform.WindowsDX:
                    return null;
                default:
                    throw new NotSupportedException($"Unable to create Keyboard for platform '{DevicePlatform}'.");
            }
        }

        /// <summary>
        /// Creates a squawker. Returns null if sound is not supported on the platform.
        /// </summary>
        /// <param name="window">The window associated with the device.</param>
        /// <returns>The squawker.</returns>
        public Squawker CreateSquawker(Window window) {
            switch (DevicePlatform) {
                case DevicePlatform.WindowsDX:
                    IArg[] args = {
                        new Arg("Halfling.Windows.D3DWindow,HalflingPlatformWDX", window)
                    };
                    try {
                        return (Squawker) CreateDevice("HalflingPlatformWDX.dll", "Halfling.Audio.DSSquawker", args);
                    } catch {
                        return null;
                    }
                default:
                    throw new NotSupportedException($"Unable to create Squawker for platform '{DevicePlatform}'.");
            }
        }

        public void ShowErrorBox(Exception e) {
            switch (DevicePlatform) {
                case DevicePlatform.WindowsDX:
                    ErrorBox.Show(e);
                    break;
                default:
                    throw new NotSupportedException($"Unable to show error box for platform '{DevicePlatform}'.");
            }
        }

        private interface IArg {
            object Value { get; }
            Type Type { get; }
        }

        private struct Arg<T> : IArg {
            private readonly T _value;

            object IArg.Value => _value;

            public Type Type => typeof(T);

            public Arg(T value) {
                _value = value;
            }
        }

        private struct Arg : IArg {
            public object Value { get; }
            public Type Type { get; }

            public Arg(string typeName, object value) {
                Value = value;
                Type = Type.GetType(typeName);
            }
        }

        private static object CreateDevice(string dll, string typeName, params IArg[] constructorArgs) {
            string directory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllPath = System.IO.Path.Combine(directory, dll);
            Assembly assembly = Assembly.LoadFile(dllPath);
            if (assembly == null)
                throw new Exception($"Could not load assembly at path '{dllPath}'.");
            Type type = assembly.GetType(typeName);
            if (type == null)
                throw new Exception($"Could not get type '{typeName}' from assembly '{assembly}'.");
            var types = new Type[constructorArgs.Length];
            var args = new object[constructorArgs.Length];
            for (var i = 0; i < constructorArgs.Length; i++) {
                types[i] = constructorArgs[i].Type;
                args[i] = constructorArgs[i].Value;
            }
            var constructor = type.GetConstructor(types);
            if (constructor == null)
                throw new Exception($"Could not get constructor for '{typeName}'.");
            return constructor.Invoke(args);
        }
    }
}
