/*
 * Creates a WinForms window with a Direct3D 11 device and DXGI swap chain on a chosen adapter and
 * monitor, and drives the per-frame game loop. Public setters for window mode, monitor,
 * full-screen mode, vsync and antialiasing only write "_new" fields. RunGameLoop compares those
 * with the applied fields at the start of each frame that is not occluded, then calls
 * AdjustDisplayMode or resizes the swap chain buffers, raises FrameBeginning, advances the
 * caller's iterator, raises FrameEnded and presents. The constructor sets up everything in
 * dependency order, and Close releases it in reverse, guarded by _closed. Form events are turned
 * into the base class's Invoke notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Halfling.Geometry;
using Halfling.Graphics.D3D11;
using Halfling.Logging;
using Halfling.Platforms.Win32;
using Halfling.Timing;
using Halfling.Windows.Win32;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using Device = SharpDX.Direct3D11.Device;
using Rational = SharpDX.DXGI.Rational;

namespace Halfling.Windows.D3D11
{
    using DragEventArgs = System.Windows.Forms.DragEventArgs;

    /// <summary>
    /// The base class gets state changes only through the Invoke* calls made here, and it reaches
    /// the window through the overridden Form property.
    /// </summary>
    internal sealed class D3D11Window : Win32BaseWindow
    {
        /// <summary>
        /// Used for swap chain creation and for every display-mode list read here, so
        /// GetMonitorScreenModes, IsScreenModeSupported and GetRefreshRateRational only consider
        /// modes reported in this format.
        /// </summary>
        internal const Format DISPLAY_MODE_FORMAT = Format.B8G8R8A8_UNorm;

        /// <summary>
        /// Raised before the iterator is advanced. It is skipped on a frame that follows a step
        /// whose result had DontPresent set.
        /// </summary>
        internal event Action FrameBeginning;

        internal event Action FrameEnded;

        /// <summary>
        /// Raised before BackBuffer is disposed, so listeners can release any views they hold onto
        /// it; SwapChainResized follows once the new BackBuffer has been fetched.
        /// </summary>
        internal event Action SwapChainResizing;

        internal event Action SwapChainResized;

        #region Native Members

        /// <summary>
        /// Used only to turn an output's device name into a readable DeviceString for logging and
        /// MonitorInfo; callers ignore the returned bool.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplayDevices(string lpDevice, int iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, int dwFlags);

        #endregion

        #region Constants

        /// <summary>
        /// Passed at creation and on every ResizeBuffers, so entering full screen may switch the
        /// display mode to the target size chosen through ResizeTarget.
        /// </summary>
        private const SwapChainFlags SWAP_CHAIN_FLAGS = SwapChainFlags.AllowModeSwitch;

        // DXGI_STATUS_OCCLUDED
        private const int PRESENT_OCCLUDED_CODE = 0x087A0001;

        /// <summary>
        /// Serves as the form's MinimumSize and as the smallest windowed size the constructor
        /// accepts.
        /// </summary>
        private static readonly IntVector2D MIN_WINDOW_SIZE = new IntVector2D(320, 240);

        #endregion

        private readonly Win32Platform _platform;
        private readonly Factory _dxgi;
        private readonly Adapter _adapter;
        private readonly Icon _icon;
        /// <summary>
        /// Real back buffer dimensions, read from the texture description after each creation or
        /// resize. The loop compares it with the client size every frame, and AdjustDisplayMode
        /// sets it to (-1,-1) so the next frame resizes no matter what the client size is.
        /// </summary>
        private IntVector2D _curBackBufferSize;
        private int _monitorIndex;
        /// <summary>
        /// Each unprefixed/_new pair holds the applied value and the requested value; setters touch
        /// only the _new side, and RunGameLoop copies _new into the applied field when
        /// NeedsAdjustDisplayMode sees a difference.
        /// </summary>
        private int _newMonitorIndex;
        private WindowMode _windowMode;
        private WindowMode _newWindowMode;
        private ScreenMode _fullScreenMode;
        private ScreenMode _newFullScreenMode;
        private VSyncMode _vsync;
        private VSyncMode _newVsync;
        private AntialiasMode _antialiasMode;
        private AntialiasMode _newAntialiasMode;
        /// <summary>
        /// Maximize state remembered while the form is borderless or full screen, so
        /// ConfigureWindow can maximize again on return to a windowed mode.
        /// </summary>
        private bool _windowMaximized;
        /// <summary>
        /// While windowed these track the form, kept current by OnClientSizeChanged and the loop;
        /// in borderless or full-screen mode they hold the geometry ConfigureWindow restores.
        /// </summary>
        private IntVector2D _windowSize;
        private IntVector2D _newWindowSize;
        private IntVector2D _windowLoc;
        /// <summary>
        /// Last minimized state reported to the base, so OnFormResized raises Minimized and
        /// Restored once per transition and activation notifications stay quiet while minimized.
        /// </summary>
        private bool _formMinimized;
        /// <summary>
        /// Bumped by every AdjustDisplayMode and passed to UpdateCursor each frame.
        /// </summary>
        private int _modeChangeCount;
        /// <summary>
        /// Set at the end of Close. It makes a second Close return after base.Close and stops the
        /// loop from presenting.
        /// </summary>
        private bool _closed;

        /// <summary>
        /// Windowed modes read and write the live form client area. Borderless and full-screen
        /// modes use the stored _windowSize instead, because the form then matches the monitor
        /// rather than the windowed size.
        /// </summary>
        public override IntVector2D WindowedSize
        {
            get
            {
                // Switches on the applied mode, so a pending WindowMode change does not alter
                // which branch runs until the loop applies it.
                switch (_windowMode)
                {
                    case WindowMode.Windowed:
                    case WindowMode.WindowedFixed:
                        return (IntVector2D)Form.ClientSize;

                    case WindowMode.BorderlessWindow:
                    case WindowMode.FullScreen:
                        return _windowSize;

                    default:
                        throw new ArgumentException("Invalid WindowMode.");
                }
            }
            set
            {
                switch (_windowMode)
                {
                    case WindowMode.Windowed:
                    case WindowMode.WindowedFixed:
                        if (value != (IntVector2D)Form.ClientSize)
                            Form.ClientSize = (System.Drawing.Size)value;
                        break;

                    case WindowMode.BorderlessWindow:
                    case WindowMode.FullScreen:
                        _windowSize = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Same split as WindowedSize: live form position while windowed, stored _windowLoc
        /// otherwise, which ConfigureWindow reapplies on returning to a windowed mode.
        /// </summary>
        public override IntVector2D WindowedLocation
        {
            get
            {
                switch (_windowMode)
                {
                    case WindowMode.Windowed:
                    case WindowMode.WindowedFixed:
                        return (IntVector2D)Form.Location;

                    case WindowMode.BorderlessWindow:
                    case WindowMode.FullScreen:
                        return _windowLoc;

                    default:
                        throw new ArgumentException("Invalid WindowMode.");
                }
            }
            set
            {
                switch (_windowMode)
                {
                    case WindowMode.Windowed:
                    case WindowMode.WindowedFixed:
                        if (value != (IntVector2D)Form.Location)
                            Form.Location = (System.Drawing.Point)value;
                        break;

                    case WindowMode.BorderlessWindow:
                    case WindowMode.FullScreen:
                        _windowLoc = value;
                        break;

                    default:
                        throw new ArgumentException("Invalid WindowMode.");
                }
            }
        }

        public override string Caption
        {
            get { return Form.Text; }
            set { Form.Text = value; }
        }

        /// <summary>
        /// The getter returns the pending value, so reading it right after a set gives the new mode
        /// even though the window changes only on the next loop frame.
        /// </summary>
        public override WindowMode WindowMode
        {
            get { return _newWindowMode; }
            set
            {
                // Undefined enum values are rejected here, so the loop and ConfigureWindow only
                // ever apply defined modes.
                if (!Enum.IsDefined(typeof(WindowMode), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(WindowMode));

                _newWindowMode = value;
            }
        }

        public override AntialiasMode AntialiasMode
        {
            get { return _newAntialiasMode; }
            set
            {
                if (!Enum.IsDefined(typeof(AntialiasMode), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(AntialiasMode));

                _newAntialiasMode = value;
            }
        }

        /// <summary>
        /// Not validated here; AdjustDisplayMode throws InvalidOperationException when full screen
        /// is applied with a mode the monitor does not list.
        /// </summary>
        public override ScreenMode FullScreenMode
        {
            get { return _newFullScreenMode; }
            set { _newFullScreenMode = value; }
        }

        /// <summary>
        /// A vsync change does not go through AdjustDisplayMode; the loop picks it up by resizing
        /// the buffers, because the full-screen buffer count depends on it.
        /// </summary>
        public override VSyncMode VSync
        {
            get { return _newVsync; }
            set
            {
                if (!Enum.IsDefined(typeof(VSyncMode), value))
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(VSyncMode));

                _newVsync = value;
            }
        }

        /// <summary>
        /// While minimized the client area is not a usable size, so the getter returns the last
        /// back buffer size. Full-screen mode reports the pending resolution.
        /// </summary>
        public override IntVector2D Size
        {
            get
            {
                switch (_windowMode)
                {
                    case WindowMode.Windowed:
                    case WindowMode.WindowedFixed:
                    case WindowMode.BorderlessWindow:
                        if (!IsMinimized)
                            return (IntVector2D)Form.ClientSize;

                        return _curBackBufferSize;

                    case WindowMode.FullScreen:
                        return _newFullScreenMode.Resolution;

                    default:
                        throw new Exception("Invalid WindowMode.");
                }
            }
            set
            {
                switch (_windowMode)
                {
                    case WindowMode.Windowed:
                    case WindowMode.WindowedFixed:
                        if (value != (IntVector2D)Form.ClientSize)
                            Form.ClientSize = (System.Drawing.Size)value;
                        break;

                    case WindowMode.BorderlessWindow:
                        // A borderless window always covers its monitor, so only a value equal to
                        // the current client size is accepted; any other value throws.
                        if (value != (IntVector2D)Form.ClientSize)
                            throw new InvalidOperationException("Cannot set the size of the window while running in borderless window mode.");
                        break;

                    case WindowMode.FullScreen:
                        // Writes the resolution of the pending full-screen mode, which
                        // NeedsAdjustDisplayMode compares with the applied one.
                        _newFullScreenMode.Resolution = value;
                        break;

                    default:
                        throw new Exception("Invalid WindowMode.");
                }
            }
        }

        /// <summary>
        /// Set once by the constructor after clamping, so it may differ from the index that was
        /// requested.
        /// </summary>
        public override int AdapterIndex { get; }

        /// <summary>
        /// Not range-checked here, unlike the constructor argument; the value is used by GetOutput
        /// once the loop applies it.
        /// </summary>
        public override int MonitorIndex
        {
            get { return _newMonitorIndex; }
            set { _newMonitorIndex = value; }
        }

        public override bool IsFocused { get { return Form.Focused; } }

        public override bool IsMinimized
        {
            get { return Form.WindowState == FormWindowState.Minimized; }
            // Setting false restores to Normal, which also ends a maximized state.
            set { Form.WindowState = value ? FormWindowState.Minimized : FormWindowState.Normal; }
        }

        public override bool IsMaximized
        {
            get
            {
                switch (_windowMode)
                {
                    case WindowMode.Windowed:
                    case WindowMode.WindowedFixed:
                        return Form.WindowState == FormWindowState.Maximized;

                    case WindowMode.BorderlessWindow:
                    case WindowMode.FullScreen:
                        return _windowMaximized;

                    default:
                        throw new ArgumentException("Invalid WindowMode.");
                }
            }
            set
            {
                switch (_windowMode)
                {
                    case WindowMode.Windowed:
                    case WindowMode.WindowedFixed:
                        // Clearing maximize keeps a minimized window minimized instead of
                        // restoring it.
                        Form.WindowState = value ? FormWindowState.Maximized : (IsMinimized ? FormWindowState.Minimized : FormWindowState.Normal);
                        break;

                    case WindowMode.BorderlessWindow:
                    case WindowMode.FullScreen:
                        _windowMaximized = value;
                        break;

                    default:
                        throw new ArgumentException("Invalid WindowMode.");
                }
            }
        }

        public override bool IsClosed => _closed;

        /// <summary>
        /// Created in the constructor; handlers are attached at the end of the constructor and
        /// removed in Close.
        /// </summary>
        internal override Form Form { get; }

        internal Device Device { get; }

        internal SwapChain SwapChain { get; private set; }

        /// <summary>
        /// Replaced on every buffer resize and swap chain rebuild, so holders must fetch it again
        /// after SwapChainResized.
        /// </summary>
        internal Texture2D BackBuffer { get; private set; }

        public D3D11Window(Win32Platform platform, WindowMode windowMode, IntVector2D windowedLocation, IntVector2D windowedSize,
            ScreenMode fullScreenMode, bool maximized, VSyncMode vSync, AntialiasMode antialiasMode, int adapterIndex, int monitorIndex,
            string caption, string iconFile, bool ignoreDisplayDpi)
            : base(ignoreDisplayDpi)
        {
            // Arguments are checked before any native object is created, so a bad enum throws
            // without leaving anything to dispose.
            if (!Enum.IsDefined(typeof(WindowMode), windowMode))
                throw new InvalidEnumArgumentException("windowMode", (int)windowMode, typeof(WindowMode));

            if (!Enum.IsDefined(typeof(VSyncMode), vSync))
                throw new InvalidEnumArgumentException("vSync", (int)vSync, typeof(VSyncMode));

            if (!Enum.IsDefined(typeof(AntialiasMode), antialiasMode))
                throw new InvalidEnumArgumentException("antialiasMode", (int)antialiasMode, typeof(AntialiasMode));

            // Lets SharpDX release COM objects from finalizers if they are never disposed, and
            // turns off its object tracking.
            SharpDX.Configuration.EnableReleaseOnFinalizer = true;
            SharpDX.Configuration.EnableObjectTracking = false;

            _platform = platform;
            // Lets device-removed exceptions logged by the platform be given a removal reason;
            // Close unsubscribes.
            _platform.LoggingPlatformSpecificExceptionInfo += OnLoggingPlatformSpecificExceptionInfo;

            _dxgi = new Factory1();

            // An out-of-range adapter falls back to the first one; for example, index 3 with two
            // adapters becomes 0.
            if (adapterIndex < 0 || adapterIndex >= _dxgi.GetAdapterCount())
                adapterIndex = 0;

            AdapterIndex = adapterIndex;
            _adapter = _dxgi.GetAdapter(adapterIndex);

            Logger.Log("Created DXGI factory.");

            // This loop only logs. Every adapter and output opened here is disposed at once, and
            // widths come from desktop bounds, so Left -1920 and Right 0 gives 1920.
            var adapterCount = _dxgi.GetAdapterCount();
            for (int i = 0; i < adapterCount; ++i)
            {
                using (var adapter = _dxgi.GetAdapter(i))
                {
                    Logger.Log(string.Format("Adapter #{0}: {1}", i, adapter.Description.Description.Trim(new[] { '\0' })));

                    var outputCount = adapter.GetOutputCount();
                    for (int j = 0; j < outputCount; ++j)
                    {
                        using (var output = adapter.GetOutput(j))
                        {
                            var od = output.Description;
                            var dd = new DISPLAY_DEVICE(0);
                            EnumDisplayDevices(output.Description.DeviceName, 0, ref dd, 0);

                            var outputWidth = od.DesktopBounds.Right - od.DesktopBounds.Left;
                            var outputHeight = od.DesktopBounds.Bottom - od.DesktopBounds.Top;

                            Logger.Log($"\tOutput #{j}: {dd.DeviceString}  ({outputWidth}x{outputHeight})");
                        }
                    }
                }
            }

            // Checked against the outputs of the chosen adapter only, not the total across all
            // adapters.
            if (monitorIndex < 0 || monitorIndex >= _adapter.GetOutputCount())
                monitorIndex = 0;

            _monitorIndex = monitorIndex;
            _newMonitorIndex = monitorIndex;

            // An unsupported full-screen mode is replaced by the output's closest listed mode at
            // its current desktop size, with the refresh rate left open through Rational.Empty.
            if (!IsScreenModeSupported(monitorIndex, fullScreenMode))
            {
                using (var output = _adapter.GetOutput(monitorIndex))
                {
                    var od = output.Description;
                    var outputWidth = od.DesktopBounds.Right - od.DesktopBounds.Left;
                    var outputHeight = od.DesktopBounds.Bottom - od.DesktopBounds.Top;
                    var displayModeDescription = new ModeDescription(outputWidth, outputHeight, Rational.Empty, DISPLAY_MODE_FORMAT);

                    output.GetClosestMatchingMode(null, displayModeDescription, out ModeDescription closestMatchMode);
                    fullScreenMode = closestMatchMode.ToScreenMode();
                }
            }

            // Either dimension below the minimum resets both; for example, 1024x200 becomes
            // 800x600.
            if (windowedSize.X < MIN_WINDOW_SIZE.X || windowedSize.Y < MIN_WINDOW_SIZE.Y)
                windowedSize = new IntVector2D(800, 600);

            _windowMaximized = maximized;
            _windowSize = windowedSize;
            _newWindowSize = windowedSize;
            _windowLoc = windowedLocation;

            // Applied and pending values start equal, so NeedsAdjustDisplayMode is false on the
            // first frame.
            _windowMode = windowMode;
            _newWindowMode = windowMode;
            _fullScreenMode = fullScreenMode;
            _newFullScreenMode = fullScreenMode;
            _vsync = vSync;
            _newVsync = vSync;
            _antialiasMode = antialiasMode;
            _newAntialiasMode = antialiasMode;

            // Manual start position lets ConfigureWindow place the form at _windowLoc. AllowDrop
            // enables the drag handlers attached below.
            var form = new Form
            {
                StartPosition = FormStartPosition.Manual,
                Text = caption,
                BackColor = Halfling.Graphics.Color.Black.ToSystemColor(),
                MinimumSize = (System.Drawing.Size)new IntVector2D(MIN_WINDOW_SIZE.X, MIN_WINDOW_SIZE.Y),
                AutoScaleMode = AutoScaleMode.None,
                AllowDrop = true,
            };
            Form = form;

            if (!string.IsNullOrEmpty(iconFile))
            {
                // Kept in _icon so AdjustDisplayMode can assign it again after each mode change.
                Form.Icon = _icon = new Icon(iconFile);
            }

            // Border, position and size are set before Show, so the form first appears in its
            // configured mode.
            ConfigureWindow();
            Form.Show();
            Logger.Log("Created Windows form.");

            if (_windowMode == WindowMode.Windowed || _windowMode == WindowMode.WindowedFixed)
            {
                // Only for a restored windowed form. For example, with working area 0..1920, a
                // 400-wide form at X 1800 moves to X 1520. A form wider than the area is placed at
                // the left edge, and its right edge is clamped to the area.
                if (!maximized && !IsFormFullyOnScreen(Form))
                {
                    // move form entirely on to (primary or containing) screen
                    var monitorBounds = (IntRect)(Screen.FromControl(Form) ?? Screen.PrimaryScreen).WorkingArea;
                    var formBounds = new IntRect((IntVector2D)Form.Location, (IntVector2D)Form.Size);
                    formBounds.X = Mathx.Min(formBounds.X, monitorBounds.Right - formBounds.Width);
                    formBounds.X = Mathx.Max(formBounds.X, monitorBounds.Left);
                    formBounds.Right = Mathx.Min(formBounds.Right, monitorBounds.Right);
                    formBounds.Y = Mathx.Min(formBounds.Y, monitorBounds.Bottom - formBounds.Height);
                    formBounds.Y = Mathx.Max(formBounds.Y, monitorBounds.Top);
                    formBounds.Bottom = Mathx.Min(formBounds.Bottom, monitorBounds.Bottom);
                    Form.Location = (System.Drawing.Point)formBounds.Location;
                    Form.Size = (System.Drawing.Size)formBounds.Size;
                }
            }

            // Created on the adapter picked above, after the form exists, because the swap chain
            // needs both the device and the form handle.
            Device = new Device(_adapter, DeviceCreationFlags.None);
            Logger.Log("Direct3D Feature Level: " + Device.FeatureLevel);

            // get handle to the adapter from the device
            _adapter.Dispose();
            // The enumerated adapter was disposed just above; from here _adapter is the one the
            // device reports, and all later GetOutput calls go through it.
            using (var dxgiDevice = Device.QueryInterface<SharpDX.DXGI.Device>())
                _adapter = dxgiDevice.Adapter;

            // Caps queued frames at two when the device exposes the DXGI Device1 interface;
            // otherwise the default latency stays.
            using (var dxgiDevice = Device.QueryInterface<SharpDX.DXGI.Device1>())
            {
                if (dxgiDevice != null)
                    dxgiDevice.MaximumFrameLatency = 2;
            }

            Logger.Log("Created Direct3D 11 Device.");

            CreateSwapChain();

            // Handlers are attached only after the swap chain exists, since several of them use
            // SwapChain.
            Form.ClientSizeChanged += OnClientSizeChanged;
            Form.Resize += OnFormResized;
            Form.Closing += OnFormClosing;
            Form.Closed += OnFormClosed;
            Form.Activated += OnFormActivated;
            Form.Deactivate += OnFormDeactivated;
            Form.DragEnter += OnDragEnter;
            Form.DragLeave += OnDragLeave;
            Form.DragOver += OnDragOver;
            Form.DragDrop += OnDragDrop;
        }

        /// <summary>
        /// base.Close runs even on a repeated call; everything after the _closed check runs once.
        /// </summary>
        public override void Close()
        {
            base.Close();

            if (_closed)
                return;

            BackBuffer.Dispose();
            // Full screen is left before the swap chain is released, since DXGI swap chains must
            // not be released while in full-screen state.
            SwapChain.SetFullscreenState(false, null);
            SwapChain.Dispose();
            Logger.Log("Disposed swap chain.");

            Device.Dispose();
            Logger.Log("Disposed Direct3D device.");

            _adapter.Dispose();
            _dxgi.Dispose();
            Logger.Log("Disposed DXGI factory.");

            // Handlers are detached before Form.Close, so the form's own Closing and Closed do not
            // call back into the base; InvokeClosed is then raised directly at the end.
            Form.ClientSizeChanged -= OnClientSizeChanged;
            Form.Resize -= OnFormResized;
            Form.Closing -= OnFormClosing;
            Form.Closed -= OnFormClosed;
            Form.Activated -= OnFormActivated;
            Form.Deactivate -= OnFormDeactivated;
            Form.DragEnter -= OnDragEnter;
            Form.DragOver -= OnDragOver;
            Form.DragDrop -= OnDragDrop;
            Form.DragLeave -= OnDragLeave;
            Form.Close();
            Logger.Log("Closed Windows form.");

            _platform.LoggingPlatformSpecificExceptionInfo -= OnLoggingPlatformSpecificExceptionInfo;

            _closed = true;
            base.InvokeClosed();
        }

        /// <summary>
        /// RenderLoop.NextFrame pumps window messages and returns false once the form is gone,
        /// which ends the loop.
        /// </summary>
        public override void RunGameLoop(string[] args, IEnumerable<ApplicationMainIterationResult> iterator)
        {
            if (iterator == null)
                throw new ArgumentNullException("iterator");

            var clock = new HighResClock();
            var accumulatedDelta = 0.0f;
            var stopFrame = false;
            var iteratorEnumerator = iterator.GetEnumerator();
            var sharpRenderLoop = new SharpDX.Windows.RenderLoop(Form);
            while (sharpRenderLoop.NextFrame())
            {
                // A Test present shows nothing and only reports status. When the window is
                // occluded, all swap chain work and the real present are skipped, but the iterator
                // still advances.
                var backBufferOccluded = SwapChain.Present(_vsync == VSyncMode.Off ? 0 : 1, PresentFlags.Test).Code == PRESENT_OCCLUDED_CODE;
                if (!backBufferOccluded)
                {
                    // In borderless and full-screen modes the form is pinned to the output's
                    // desktop bounds every frame, so a moved or resized form snaps back.
                    if (_windowMode == WindowMode.FullScreen || _windowMode == WindowMode.BorderlessWindow)
                    {
                        RawRectangle screenBounds;
                        using (var output = _adapter.GetOutput(_monitorIndex))
                            screenBounds = output.Description.DesktopBounds;

                        if (screenBounds.ToIntRect().Location != (IntVector2D)Form.Location)
                            Form.Location = (System.Drawing.Point)screenBounds.ToIntRect().Location;

                        var formSize = _windowMode == WindowMode.FullScreen ? _fullScreenMode.Resolution : screenBounds.ToIntRect().Size;

                        // when setting borderless window, the dxgi output can report 0's for its resolution. bug in d3d11?
                        if (_windowMode == WindowMode.BorderlessWindow)
                        {
                            if (formSize.X == 0)
                                formSize.X = 640;
                            if (formSize.Y == 0)
                                formSize.Y = 480;
                        }

                        if (formSize != (IntVector2D)Form.ClientSize)
                            Form.ClientSize = (System.Drawing.Size)formSize;
                    }

                    // Before pending values are copied over, the current windowed geometry and
                    // maximize state are saved so a later return to windowed mode can restore
                    // them.
                    if (NeedsAdjustDisplayMode())
                    {
                        if (_windowMode == WindowMode.Windowed || _windowMode == WindowMode.WindowedFixed)
                        {
                            _windowSize = (IntVector2D)Form.ClientSize;
                            _windowLoc = (IntVector2D)Form.Location;
                            _windowMaximized = Form.WindowState == FormWindowState.Maximized;
                        }

                        // Captured before _antialiasMode is overwritten; true means the swap chain
                        // must be rebuilt, since its sample count is fixed at creation.
                        var mRateFlag = _antialiasMode != _newAntialiasMode;
                        _monitorIndex = _newMonitorIndex;
                        _windowMode = _newWindowMode;
                        _antialiasMode = _newAntialiasMode;
                        _fullScreenMode = _newFullScreenMode;
                        _windowSize = _newWindowSize;

                        AdjustDisplayMode(mRateFlag);
                    }

                    // A vsync change also forces a resize, because GetSwapChainBufferCount gives 2
                    // or 3 buffers in full screen depending on it.
                    if (_curBackBufferSize != (IntVector2D)Form.ClientSize ||
                        _vsync != _newVsync)
                    {
                        SwapChainResizing?.Invoke();

                        // DXGI requires all back buffer references to be released before
                        // ResizeBuffers. Width and height 0 take the client area size, and
                        // Format.Unknown keeps the existing format.
                        BackBuffer.Dispose();
                        SwapChain.ResizeBuffers(GetSwapChainBufferCount(), 0, 0, Format.Unknown, SwapChainFlags.AllowModeSwitch);
                        BackBuffer = SwapChain.GetBackBuffer<Texture2D>(0);
                        var backBufferDesc = BackBuffer.Description;
                        _curBackBufferSize.X = backBufferDesc.Width;
                        _curBackBufferSize.Y = backBufferDesc.Height;
                        _vsync = _newVsync;

                        SwapChainResized?.Invoke();
                        Logger.Log(string.Format("Resized swap chain: {0}x{1}", Form.ClientSize.Width, Form.ClientSize.Height));
                    }

                    using (var backBuffer = SwapChain.GetBackBuffer<Texture2D>(0)) { }
                }

                // Runs every frame, including occluded and DontPresent frames.
                UpdateCursor(_modeChangeCount);

                // begin new frame event
                if (!stopFrame)
                    FrameBeginning?.Invoke();

                // The caller's iterator advances once per frame. A DontPresent result skips
                // FrameEnded and the present for this frame and also FrameBeginning for the next.
                var b = iteratorEnumerator.MoveNext();
                stopFrame = b && iteratorEnumerator.Current.DontPresent;

                // end frame event
                if (!stopFrame)
                {
                    FrameEnded?.Invoke();
                }

                if (!backBufferOccluded && !_closed && !stopFrame)
                    SwapChain.Present(_vsync == VSyncMode.Off ? 0 : 1, 0);

                // When the iterator is exhausted, that frame's events and present still run before
                // the loop exits.
                if (!b)
                    break;

                clock.Poll();

                // FPS cap: with FpsLimit 60 the budget is about 0.0167 s. A 0.010 s frame adds
                // about 0.0067 s, which is slept off in 1 ms steps, each Poll's delta being
                // subtracted until the total is zero or below. Any overshoot stays as a negative
                // balance that shortens the next wait. FpsLimit 0 adds nothing.
                var maxDelta = FpsLimit > 0 ? 1.0f / FpsLimit : 0;
                accumulatedDelta += Mathx.Max((float)((Time)maxDelta - clock.DeltaTime), 0f);
                while (accumulatedDelta > 0)
                {
                    System.Threading.Thread.Sleep(1);
                    clock.Poll();
                    accumulatedDelta = (float)((Time)accumulatedDelta - clock.DeltaTime);
                }
            }
            iteratorEnumerator.Dispose();

            clock.Dispose();
        }

        /// <summary>
        /// Array positions match GetOutput indices on the active adapter, which are the values
        /// MonitorIndex uses.
        /// </summary>
        public override MonitorInfo[] GetAvailableMonitors()
        {
            var outpts = _adapter.GetOutputCount();
            var monitorInfos = new MonitorInfo[outpts];
            for (int i = 0; i < outpts; ++i)
            {
                using (var output = _adapter.GetOutput(i))
                {
                    var dd = new DISPLAY_DEVICE(0);
                    EnumDisplayDevices(output.Description.DeviceName, 0, ref dd, 0);
                    monitorInfos[i] = new MonitorInfo(i, dd.DeviceString);
                }
            }
            return monitorInfos;
        }

        /// <summary>
        /// Bounds are in desktop coordinates, so a monitor left of the primary has a negative X.
        /// </summary>
        public override IntRect GetMonitorDesktopBounds(int monitorIndex)
        {
            using (var output = _adapter.GetOutput(monitorIndex))
                return output.Description.DesktopBounds.ToIntRect();
        }

        /// <summary>
        /// Modes listed in DISPLAY_MODE_FORMAT are converted to ScreenMode, entries that convert to
        /// an equal value are kept once, and the list is sorted by ScreenMode's own ordering.
        /// </summary>
        public override ScreenMode[] GetMonitorScreenModes(int monitorIndex)
        {
            using (var output = _adapter.GetOutput(monitorIndex))
            {
                var modeDescList = output.GetDisplayModeList(DISPLAY_MODE_FORMAT, (DisplayModeEnumerationFlags)0);

                var screenModes = new List<ScreenMode>();
                foreach (var item in modeDescList)
                {
                    var screenMode = item.ToScreenMode();
                    if (!screenModes.Contains(screenMode))
                        screenModes.Add(screenMode);
                }
                screenModes.Sort();

                return screenModes.ToArray();
            }
        }

        /// <summary>
        /// Shows the applied window mode but the pending antialias mode, because it reads the
        /// AntialiasMode property.
        /// </summary>
        public override string GetDebugText()
        {
            var info = new StringBuilder("");
            info.Append(string.Format("{0}\n", GetType().Name));
            info.Append(string.Format("  window mode: {0}\n", _windowMode));
            info.Append(string.Format("  client size: {0}\n", Form.ClientSize));
            info.Append(string.Format("  antialias mode: {0}\n", AntialiasMode));
            return info.ToString();
        }

        private void CreateSwapChain()
        {
            // Always created windowed, sized to the current client area. Full screen is entered
            // afterwards with SetFullscreenState, and the refresh rate is fixed only for full
            // screen.
            var desc = new SwapChainDescription
            {
                BufferCount = GetSwapChainBufferCount(),
                Flags = SWAP_CHAIN_FLAGS,
                IsWindowed = true,
                ModeDescription = new ModeDescription
                {
                    Format = DISPLAY_MODE_FORMAT,
                    Width = Form.ClientSize.Width,
                    Height = Form.ClientSize.Height,
                    RefreshRate = _windowMode == WindowMode.FullScreen ? GetRefreshRateRational(_monitorIndex, _fullScreenMode) : Rational.Empty,
                },
                OutputHandle = Form.Handle,
                SampleDescription = new SampleDescription
                {
                    Count = (int)AntialiasMode,
                    Quality = Device.CheckMultisampleQualityLevels(DISPLAY_MODE_FORMAT, (int)AntialiasMode) - 1
                },
                SwapEffect = SwapEffect.Discard,
                Usage = Usage.RenderTargetOutput,
            };

            // Sample count is the numeric value of AntialiasMode. Quality is one less than the
            // number of levels CheckMultisampleQualityLevels reports, which is the highest valid
            // level; for example, 4 levels gives quality 3.
            SwapChain = new SwapChain(_dxgi, Device, desc);
            Logger.Log($"Created swap chain: {desc.ModeDescription.Width}x{desc.ModeDescription.Height}.");

            // ignore all windows events
            using (var factory = SwapChain.GetParent<Factory>())
                factory.MakeWindowAssociation(Form.Handle, WindowAssociationFlags.IgnoreAll);

            // handle application entering full screen mode
            if (_windowMode == WindowMode.FullScreen)
            {
                // Full screen is entered on the selected output of the adapter the device reports.
                using (var output = _adapter.GetOutput(_monitorIndex))
                    SwapChain.SetFullscreenState(true, output);

                // The resulting mode is stored as both applied and pending, so
                // NeedsAdjustDisplayMode sees no change.
                SwapChain.ResizeTarget(ref desc.ModeDescription);
                _fullScreenMode = desc.ModeDescription.ToScreenMode();
                _newFullScreenMode = _fullScreenMode;
            }

            // create the render target view
            BackBuffer = SwapChain.GetBackBuffer<Texture2D>(0);
            // The size is read from the texture rather than the form, so _curBackBufferSize
            // reflects what DXGI created.
            var backBufferDesc = BackBuffer.Description;
            _curBackBufferSize.X = backBufferDesc.Width;
            _curBackBufferSize.Y = backBufferDesc.Height;
        }

        /// <summary>
        /// A requested refresh rate of 0 matches any mode with the same width and height; a nonzero
        /// rate needs an equal ScreenMode. Among matches the highest rate wins: 60/1 against
        /// 144000/1001 (about 143.86) picks the second. If nothing matches, Rational.Empty leaves
        /// the rate unspecified.
        /// </summary>
        private Rational GetRefreshRateRational(int output, ScreenMode screenMode)
        {
            Rational? rational = null;

            using (var adapterOutput = _adapter.GetOutput(output))
            {
                var modeDescList = adapterOutput.GetDisplayModeList(DISPLAY_MODE_FORMAT, (DisplayModeEnumerationFlags)0);
                foreach (var item in modeDescList)
                {
                    var desc = item;
                    if (screenMode.RefreshRate != 0)
                    {
                        if (desc.ToScreenMode() != screenMode)
                            continue;
                    }
                    else
                    {
                        if (desc.Width != screenMode.Width || desc.Height != screenMode.Height)
                            continue;
                    }

                    if (!rational.HasValue)
                    {
                        rational = desc.RefreshRate;
                    }
                    else if ((float)desc.RefreshRate.Numerator / desc.RefreshRate.Denominator > (float)rational.Value.Numerator / rational.Value.Denominator)
                    {
                        rational = desc.RefreshRate;
                    }
                }
            }

            return rational != null ? rational.Value : Rational.Empty;
        }

        /// <summary>
        /// Windowed and borderless swap chains use one buffer; full screen uses two, or three for
        /// Adaptive vsync.
        /// </summary>
        private int GetSwapChainBufferCount()
        {
            if (_windowMode != WindowMode.FullScreen)
                return 1;

            return _vsync == VSyncMode.Adaptive ? 3 : 2;
        }

        /// <summary>
        /// Applies _windowMode and the stored geometry to the form. It reads only applied fields,
        /// so callers must copy pending values first.
        /// </summary>
        private void ConfigureWindow()
        {
            switch (_windowMode)
            {
                case WindowMode.Windowed:
                case WindowMode.WindowedFixed:
                    Form.FormBorderStyle = _windowMode == WindowMode.Windowed ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;

                    // When maximized, location and size go in first so they become the restore
                    // bounds; otherwise the state is reset to Normal first so the geometry applies
                    // to a restored window.
                    if (_windowMaximized)
                    {
                        Form.Location = (System.Drawing.Point)_windowLoc;
                        Form.ClientSize = (System.Drawing.Size)_windowSize;
                        Form.WindowState = FormWindowState.Maximized;
                    }
                    else
                    {
                        Form.WindowState = FormWindowState.Normal;
                        Form.Location = (System.Drawing.Point)_windowLoc;
                        Form.ClientSize = (System.Drawing.Size)_windowSize;
                    }

                    Form.MaximizeBox = _windowMode == WindowMode.Windowed;
                    Form.TopMost = false;
                    Logger.Log($"Updated Windows form configuration for {(_windowMode == WindowMode.Windowed ? "resizable" : "fixed")} windowed.");
                    break;

                case WindowMode.FullScreen:
                case WindowMode.BorderlessWindow:
                    // Full-screen and borderless forms lose their border and sit at the monitor
                    // origin. Full screen sizes to the mode resolution, while borderless takes the
                    // monitor's size.
                    RawRectangle bounds;
                    using (var output = _adapter.GetOutput(_monitorIndex))
                        bounds = output.Description.DesktopBounds;

                    Form.WindowState = FormWindowState.Normal;
                    Form.FormBorderStyle = FormBorderStyle.None;

                    Form.Location = (System.Drawing.Point)bounds.ToIntRect().Location;
                    Form.ClientSize = (System.Drawing.Size)(_windowMode == WindowMode.FullScreen ? _fullScreenMode.Resolution : bounds.ToIntRect().Size);

                    Form.MaximizeBox = false;
                    Logger.Log($"Updated Windows form configuration for {(_windowMode == WindowMode.FullScreen ? "full-screen" : "borderless window")}.");
                    break;

                default:
                    throw new NotSupportedException($"Unknown {nameof(WindowMode)} '{_windowMode}'.");
            }
        }

        /// <summary>
        /// Vsync is missing from this check because the loop handles it with a buffer resize.
        /// </summary>
        private bool NeedsAdjustDisplayMode()
            => _monitorIndex != _newMonitorIndex ||
               _windowMode != _newWindowMode ||
               _antialiasMode != _newAntialiasMode ||
               _fullScreenMode != _newFullScreenMode ||
               _windowSize != _newWindowSize;

        /// <summary>
        /// Expects the applied fields to already hold the new settings. The loop and
        /// OnFormActivated both call it.
        /// </summary>
        private void AdjustDisplayMode(bool multisamplingChanged)
        {
            Logger.Log("Getting ready to adjust the display mode...");

            // Runs before any window or swap chain change, so an unsupported full-screen mode
            // leaves the window untouched.
            if (_windowMode == WindowMode.FullScreen && !IsScreenModeSupported(_monitorIndex, _fullScreenMode))
                throw new InvalidOperationException($"Output #{_monitorIndex} does not support a screen mode of {_fullScreenMode}");

            // Detached so the sizes ConfigureWindow passes through do not overwrite _windowSize or
            // raise resize notifications; reattached at the end.
            Form.ClientSizeChanged -= OnClientSizeChanged;
            // Full screen is left first so ConfigureWindow works on a windowed swap chain.
            SwapChain.SetFullscreenState(false, null);

            ConfigureWindow();

            if (_windowMode == WindowMode.Windowed || _windowMode == WindowMode.WindowedFixed)
            {
                // The form's actual size is kept, which can differ from the request when
                // MinimumSize limits it.
                _windowSize = (IntVector2D)Form.ClientSize;
                _newWindowSize = _windowSize;
            }

            // A new sample count needs a new swap chain; CreateSwapChain also enters full screen
            // when that mode is applied.
            if (multisamplingChanged)
            {
                Logger.Log("Multisampling mode was changed. Need to recreate the swap chain...");

                SwapChainResizing?.Invoke();

                BackBuffer.Dispose();
                SwapChain.Dispose();
                CreateSwapChain();

                SwapChainResized?.Invoke();
            }
            else
            {
                // Format.Unknown keeps the current format. In full screen the refresh rate comes
                // from the best listed mode at the client size.
                var modeDesc = new ModeDescription(Form.ClientSize.Width, Form.ClientSize.Height,
                    _windowMode == WindowMode.FullScreen ? GetRefreshRateRational(_monitorIndex, _fullScreenMode) : Rational.Empty,
                    Format.Unknown);
                SwapChain.ResizeTarget(ref modeDesc);

                // Full screen stores the resolved mode as applied and pending, enters full screen
                // on the selected output, sets the target size again and raises the form.
                if (_windowMode == WindowMode.FullScreen)
                {
                    _fullScreenMode = modeDesc.ToScreenMode();
                    _newFullScreenMode = _fullScreenMode;

                    using (var output = _adapter.GetOutput(_monitorIndex))
                        SwapChain.SetFullscreenState(true, output);

                    SwapChain.ResizeTarget(ref modeDesc);
                    Form.BringToFront();
                }
                else
                {
                    SwapChain.SetFullscreenState(false, null);
                }

                // No client size is negative, so the next frame always runs ResizeBuffers and
                // fetches a new BackBuffer.
                _curBackBufferSize = new IntVector2D(-1, -1);

                Logger.Log("Adjusted the display mode:");
                Logger.Log($"\tSize: {modeDesc.Width}x{modeDesc.Height}");
                Logger.Log($"\tWindow Mode: {_windowMode}");
            }

            Form.ClientSizeChanged += OnClientSizeChanged;

            // Reassigned from the instance kept at construction after every mode change.
            Form.Icon = null;
            Form.Icon = _icon;

            // Both branches end by raising the base's resized-or-mode-changed notification.
            _modeChangeCount++;

            base.InvokeResizedOrModeChanged();
        }

        /// <summary>
        /// Uses the same match rule as GetRefreshRateRational, returning on the first listed mode
        /// that fits.
        /// </summary>
        private bool IsScreenModeSupported(int output, ScreenMode screenMode)
        {
            using (var adapterOutput = _adapter.GetOutput(output))
            {
                var modeDescList = adapterOutput.GetDisplayModeList(DISPLAY_MODE_FORMAT, (DisplayModeEnumerationFlags)0);
                foreach (var item in modeDescList)
                {
                    if (screenMode.RefreshRate != 0)
                    {
                        if (item.ToScreenMode() != screenMode)
                            continue;
                        return true;
                    }
                    else
                    {
                        if (item.Width != screenMode.Width || item.Height != screenMode.Height)
                            continue;
                        return true;
                    }
                }
            }

            return false;
        }

        private void OnClientSizeChanged(object sender, EventArgs e)
        {
            // A user resize updates both fields in windowed modes, so NeedsAdjustDisplayMode does
            // not mistake it for a requested size change.
            if (_windowMode == WindowMode.Windowed || _windowMode == WindowMode.WindowedFixed)
            {
                _windowSize = (IntVector2D)Form.ClientSize;
                _newWindowSize = _windowSize;
            }

            base.InvokeResizedOrModeChanged();
        }

        /// <summary>
        /// Any Resize while flagged minimized counts as a restore, including one that maximizes.
        /// </summary>
        private void OnFormResized(object sender, EventArgs e)
        {
            if (IsMinimized && !_formMinimized)
            {
                _formMinimized = true;
                base.InvokeMinimized();
            }
            else if (_formMinimized)
            {
                _formMinimized = false;
                base.InvokeRestored();
            }
        }

        private void OnFormClosing(object sender, CancelEventArgs e)
        {
            Logger.Log("Received user or OS request to close form.");
            // The base decides whether closing is allowed; a true result cancels the close.
            e.Cancel = base.InvokeClosing();

            if (e.Cancel)
                Logger.Log("Request to close form cancelled.");
        }

        private void OnFormClosed(object sender, EventArgs e)
        {
            base.InvokeClosed();
        }

        /// <summary>
        /// Entering the window restores full screen: the form goes topmost and
        /// AdjustDisplayMode(false) sets the mode again and brings it to the front.
        /// </summary>
        private void OnFormActivated(object sender, EventArgs e)
        {
            if (!_formMinimized)
                base.InvokeActivated();

            // to make full-screen app maximized when tabbing back from another running app
            if (_windowMode == WindowMode.FullScreen)
            {
                Form.TopMost = true;
                AdjustDisplayMode(false);
            }
        }

        /// <summary>
        /// Leaving a full-screen window minimizes it and drops full-screen state; OnFormActivated
        /// restores both.
        /// </summary>
        private void OnFormDeactivated(object sender, EventArgs e)
        {
            if (!_formMinimized)
                base.InvokeDeactivated();

            if (_windowMode == WindowMode.FullScreen)
            {
                Form.TopMost = false;
                Form.WindowState = FormWindowState.Minimized;
                SwapChain.SetFullscreenState(false, null);
            }
        }

        /// <summary>
        /// A drop is offered as Link only when a path was found and the base accepts it; otherwise
        /// the effect is None.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            var accept = false;
            var path = GetDragText(e);
            if (path != null)
                base.InvokeDragEnter(path, out accept);

            e.Effect = accept ? DragDropEffects.Link : DragDropEffects.None;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            var path = GetDragText(e);
            if (path != null)
                base.InvokeDragOver(path);
        }

        /// <summary>
        /// The form is activated first, so the window receiving the drop also takes focus.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            Form.Activate();

            var path = GetDragText(e);
            if (path != null)
                base.InvokeDragDrop(path);
        }

        private void OnDragLeave(object sender, EventArgs e)
        {
            base.InvokeDragLeave();
        }

        /// <summary>
        /// Adds detail only for SharpDX exceptions carrying the DeviceRemoved code. It reads the
        /// device's removal reason, logs known DXGI codes by native name and any other code with
        /// ToString.
        /// </summary>
        private void OnLoggingPlatformSpecificExceptionInfo(Exception ex)
        {
            var dx = ex as SharpDX.SharpDXException;
            if (dx != null && dx.HResult == SharpDX.DXGI.ResultCode.DeviceRemoved.Code)
            {
                var code = Device.DeviceRemovedReason;
                string s;
                if (code == (SharpDX.Result)SharpDX.DXGI.ResultCode.DeviceHung)
                    s = SharpDX.DXGI.ResultCode.DeviceHung.NativeApiCode;
                else if (code == (SharpDX.Result)SharpDX.DXGI.ResultCode.DeviceRemoved)
                    s = SharpDX.DXGI.ResultCode.DeviceRemoved.NativeApiCode;
                else if (code == (SharpDX.Result)SharpDX.DXGI.ResultCode.DeviceReset)
                    s = SharpDX.DXGI.ResultCode.DeviceReset.NativeApiCode;
                else if (code == (SharpDX.Result)SharpDX.DXGI.ResultCode.DriverInternalError)
                    s = SharpDX.DXGI.ResultCode.DriverInternalError.NativeApiCode;
                else if (code == (SharpDX.Result)SharpDX.DXGI.ResultCode.InvalidCall)
                    s = SharpDX.DXGI.ResultCode.InvalidCall.NativeApiCode;
                else
                    s = code.ToString();

                Logger.Log("Device removed reason: " + s);
            }
        }

        #region DISPLAY_DEVICE

        // http://msdn.microsoft.com/en-us/library/dd183569(v=vs.85).aspx
        // typedef struct _DISPLAY_DEVICE {
        //     DWORD cb;
        //     TCHAR DeviceName[32];
        //     TCHAR DeviceString[128];
        //     DWORD StateFlags;
        //     TCHAR DeviceID[128];
        //     TCHAR DeviceKey[128];
        // } DISPLAY_DEVICE, *PDISPLAY_DEVICE;

        private struct DISPLAY_DEVICE
        {
            /// <summary>
            /// Must hold the marshaled struct size before the native call. The constructor assigns
            /// every field first, as a struct constructor must before using this, then sets cb from
            /// Marshal.SizeOf.
            /// </summary>
            public int cb;

            /// <summary>
            /// These lengths match the native fixed arrays: 32 for DeviceName and 128 for the other
            /// strings.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;

            public int StateFlags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;

            /// <summary>
            /// The argument goes into StateFlags. The strings are prefilled with spaces at their
            /// fixed lengths, and that is what DeviceString holds if the call leaves it unchanged.
            /// </summary>
            public DISPLAY_DEVICE(int flags)
            {
                cb = 0;
                StateFlags = flags;
                DeviceName = new string(' ', 32);
                DeviceString = new string(' ', 128);
                DeviceID = new string(' ', 128);
                DeviceKey = new string(' ', 128);
                cb = Marshal.SizeOf(this);
            }
        }

        #endregion
    }
}
