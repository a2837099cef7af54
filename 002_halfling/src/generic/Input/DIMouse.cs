using System;
using System.Text;
using SystemInput = System.Windows.Forms.Cursor;
using DXMouse = SharpDX.DirectInput.Mouse;
using DXCoopLevel = SharpDX.DirectInput.CooperativeLevel;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Logging;
using Halfling.Windows;

namespace Halfling.Input
{
    /// <summary>
    /// Represents a mouse that is driven by DirectInput.
    /// </summary>
    public sealed class DIMouse : Mouse
    {
        private readonly D3DWindow _window;
        private readonly DXMouse _dev;

        private IntVector2D _loc;
        private ButtonStates _curState;
        private ButtonStates _lastState;

        private IntRect? _trapArea;
        private bool _disposed = false;

        /// <summary>
        /// Gets a value indicating where the mouse cursor is on the mouse's platfom-defined input plane.
        /// </summary>
        public override IntVector2D Location
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

                if (IsDisabled)
                {
                    return new IntVector2D(int.MinValue, int.MinValue);
                }
                return _loc;
            }
            set
            {
                if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

                if (!IsDisabled)
                {
                    SystemInput.Position = _window.Control.PointToScreen(new System.Drawing.Point(value.X, value.Y));

                    _loc = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating how far the mouse has moved in device space (as reported by the OS) between the last 
        /// two samples. Positive values indicate upward (X) or rightward (Y) movements.
        /// </summary>
        public override IntVector2D Velocity
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

                if (IsDisabled)
                {
                    return IntVector2D.Zero;
                }
                return new IntVector2D(_curState.Velocity.X, _curState.Velocity.Y);
            }
        }

        /// <summary>
        /// Gets a value indicating how far the mouse wheel has scrolled in device space (as reported by the OS) between
        /// the last two samples. Values greater than zero indicate forward (away from the user) wheel movements.
        /// </summary>
        public override int WheelVelocity
        {
            get
            {
                if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

                if (IsDisabled)
                {
                    return 0;
                }
                return _curState.Velocity.Z;
            }
        }

        private readonly MultiDictionary<MouseButton, ButtonEmulation>
            _buttonEmulation = new MultiDictionary<MouseButton, ButtonEmulation>(false);
        private readonly MultiDictionary<MouseButton, ButtonEmulation>
            _suppressForEmulation = new MultiDictionary<MouseButton, ButtonEmulation>(false);

        /// <summary>
        /// Initializes a new instance of the DIMouse class.
        /// </summary>
        /// <param name="window">The main window of this application. This should not be null if fullscreen is true.</param>
        /// <param name="hideCursor">Whether to hide the cursor.</param>
        public DIMouse(D3DWindow window, bool hideCursor)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            _window = window;
            _window.Activated += OnWindowActivatedOrModeChanged;
            _window.ResizedOrModeChanged += OnWindowActivatedOrModeChanged;
            
            SystemInput.Clip = (System.Drawing.Rectangle)GetUntrapRect();

            _dev = new DXMouse(DirectInputManager.GetDirectInput());
            _dev.Acquire();
            Logger.Log("Created DirectInput mouse.");
        }

        /// <summary>
        /// Disposes of resources that were created with the Mouse object.
        /// </summary>
        /// <param name="disposing">Whether to dispose the input device's other resources rather than finalizing this device's unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _dev.Dispose();
                Logger.Log("Disposed DirectInput mouse.");

                DirectInputManager.ReleaseDirectInput();
                _disposed = true;
            }
            // Call base's Dispose in order to propogate the call to any generic devices.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Polls the device and updates all of its state.
        /// </summary>
        public override void Poll()
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

            _lastState = _curState;

            if (_window.Control.Focused)
            {
                _curState = new ButtonStates(_dev.GetCurrentState(), this);
            }
            else
            {
                _curState = new ButtonStates();
            }

            IntVector2D sysLoc = (IntVector2D)SystemInput.Position;
            _loc = (IntVector2D)_window.Control.PointToClient(
                new System.Drawing.Point(sysLoc.X, sysLoc.Y));

            UpdateGenericDevices();
        }

        /// <summary>
        /// Determines whether a given button is down.
        /// </summary>
        /// <param name="b">The button to query.</param>
        /// <returns>Whether the specified button is currently depressed.</returns>
        public override bool ButtonIsDown(MouseButton b)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

            if (IsDisabled)
            {
                return false;
            }
            return _curState.IsDown(b);
        }

        /// <summary>
        /// Determines whether a given button was down last time the mouse was polled.
        /// </summary>
        /// <param name="b">The button to query.</param>
        /// <returns>Whether the specified button was depressed last time the mouse was polled.</returns>
        public override bool ButtonWasDown(MouseButton b)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

            if (IsDisabled)
            {
                return false;
            }
            return _lastState.IsDown(b);
        }

        /// <summary>
        /// Forces the mouse to keep itself within its platform-defined input plane.
        /// </summary>
        public override void Trap()
        {
            Trap(new IntRect(IntVector2D.Zero, _window.Size));
        }

        /// <summary>
        /// Forces the mouse to keep itself within a given area.
        /// </summary>
        /// <param name="area">The confining area.</param>
        public override void Trap(IntRect area)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

            _trapArea = area;
            area.Location = _window.ClientToScreen(area.Location);
            SystemInput.Clip = (System.Drawing.Rectangle)area;
        }

        /// <summary>
        /// Stops confining the mouse within any range.
        /// </summary>
        public override void Untrap()
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

            _trapArea = null;

            SystemInput.Clip = (System.Drawing.Rectangle)GetUntrapRect();
        }

        /// <summary>
        /// Gets a string that contains input device information. This method is meant to be used for debugging purposes.
        /// </summary>
        /// <returns>The debug string.</returns>
        public override string GetDebugText()
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

            StringBuilder sb = new StringBuilder("");

            sb.Append(string.Format("{0}\n", GetType().Name));
            sb.Append(string.Format("  location: {0}\n", Location));
            sb.Append(string.Format("  state: {0} {1} {2}\n", ButtonIsDown(MouseButton.Left), ButtonIsDown(MouseButton.Right), ButtonIsDown(MouseButton.Middle)));

            return sb.ToString();
        }

        public override void EmulateButtonWithKey(MouseButton emulatedButton, MouseButton substituteButton,
            Keyboard kb, bool exclusiveModifiers, params Key[] keys)
        {
            var btnEmu = new ButtonEmulation(substituteButton, kb, keys, exclusiveModifiers);
            _buttonEmulation.Add(emulatedButton, btnEmu);
            _suppressForEmulation.Add(substituteButton, btnEmu);
        }

        #region Implementation
        private void OnWindowActivatedOrModeChanged(object sender, EventArgs e)
        {
            if (_trapArea != null)
            {
                Trap((IntRect)_trapArea);
            }
            else
            {
                SystemInput.Clip = (System.Drawing.Rectangle)GetUntrapRect();
            }
        }

        private IntRect GetUntrapRect()
        {
            if (_window.Fullscreen)
            {
                return new IntRect(_window.ClientToScreen(IntVector2D.Zero), _window.ClientToScreen(_window.Size));
            }
            else
            {
                return IntRect.Zero;
            }
        }

        private struct ButtonStates
        {
            private readonly bool _left;
            private readonly bool _right;
            private readonly bool _middle;

            public readonly IntVector3D Velocity;

            public ButtonStates(SharpDX.DirectInput.MouseState state, DIMouse diMouse)
            {
                bool[] buttons = state.Buttons;

                _left = GetButtonState(MouseButton.Left, buttons, diMouse);
                _right = GetButtonState(MouseButton.Right, buttons, diMouse);
                _middle = GetButtonState(MouseButton.Middle, buttons, diMouse);

                Velocity.X = state.X;
                Velocity.Y = state.Y;
                Velocity.Z = state.Z;
            }

            public bool IsDown(MouseButton mb)
            {
                switch (mb)
                {
                    case MouseButton.Left:
                        return _left;
                    case MouseButton.Right:
                        return _right;
                    case MouseButton.Middle:
                        return _middle;
                    default:
                        throw new NotSupportedException(string.Format("MouseButton '{0}' is not supported.", mb));
                }
            }

            private static bool GetButtonState(MouseButton mb, bool[] buttons, DIMouse diMouse)
            {
                // Check if there are any emulation commands for us.
                if (diMouse._buttonEmulation.ContainsKey(mb))
                {
                    // If so, test if we need to emulate.
                    if (Algorithms.Exists(diMouse._buttonEmulation[mb],
                        btnEmu => btnEmu.KeysAreDown() && buttons[ButtonToIndex(btnEmu.SubstituteButton)]))
                    {
                        return true;
                    }
                }

                // Otherwise, check if this button is suppressed for another button.
                if (diMouse._suppressForEmulation.ContainsKey(mb))
                {
                    // If so, test if the other button is being emulated.
                    if (Algorithms.Exists(diMouse._suppressForEmulation[mb], btnEmu => btnEmu.KeysAreDown()))
                    {
                        return false;
                    }
                }

                // At this point, return what the OS has to say.
                if (buttons[ButtonToIndex(mb)])
                {
                    return true;
                }
                return false;
            }
            
            private static int ButtonToIndex(MouseButton b)
            {
                switch (b)
                {
                    case MouseButton.Left:
                        return 0;
                    case MouseButton.Right:
                        return 1;
                    case MouseButton.Middle:
                        return 2;
                    default:
                        throw new NotSupportedException(
                            string.Format("Unable to convert button '{0}' to its DirectInput equivalent.", b));
                }
            }
        }

        private class ButtonEmulation
        {
            public readonly MouseButton SubstituteButton;

            private readonly Keyboard _keyboard;

            private readonly Key[] _keys;

            private readonly bool _exclusiveModifiers;

            public ButtonEmulation(MouseButton substituteButton, Keyboard kb, Key[] keys, bool exclusiveModifiers)
            {
                SubstituteButton = substituteButton;
                _keyboard = kb;
                _keys = keys;
                _exclusiveModifiers = exclusiveModifiers;
            }

            public bool KeysAreDown()
            {
                return _keyboard.KeysAreDown(_exclusiveModifiers, _keys);
            }
        }
        #endregion
    }
}
