using System;

using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Values;
using Halfling.Input;
using Halfling.Serialization;

namespace Halfling.Gui.Components.ScrollBars
{
    /// <summary>
    /// A component for dragging a ScrollBar paddle to a new position.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class PaddleDragController : WidgetComponent
    {
        /// <summary>
        /// An event raised when a drag is initiated as a result of mouse input.
        /// </summary>
        public event EventHandler<EventArgs> DragStarted;

        /// <summary>
        /// An event raised when a drag is continued as a result of mouse input.
        /// </summary>
        public event EventHandler<EventArgs> DragMoved;

        /// <summary>
        /// An event raised when a drag is terminated, either by releasing the mouse button or no longer holding the mouse virtually over the widget.
        /// </summary>
        public event EventHandler<EventArgs> DragEnded;

        /// <summary>
        /// An event raised when the input state changes as a result of mouse input or keyboard focus.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<InputState>> InputStateChanged;

        /// <summary>
        /// Provides access to the value being written to.
        /// </summary>
        public IModifiableValueProvider<float> ValueProvider
        {
            get
            {
                return p_valueProvider;
            }
            set
            {
                p_valueProvider = value ??
                                  throw new ArgumentNullException("value");
            }
        }

        /// <summary>
        /// Provides access to the RectController.
        /// </summary>
        public PaddleRectController RectController
        {
            get
            {
                return p_rectController;
            }
            set
            {
                p_rectController = value ??
                                   throw new ArgumentNullException("value");
            }
        }

        /// <summary>
        /// Gets the input state of the paddle.
        /// </summary>
        public InputState InputState
        {
            get
            {
                return p_inputState;
            }
            private set
            {
                if (value != p_inputState)
                {
                    InputState old = p_inputState;
                    p_inputState = value;
                    InputStateChanged?.Invoke(this, new ValueChangedEventArgs<InputState>(old, InputState));
                }
            }
        }

        /// <summary>
        /// Gets or sets the mouse button to be checked for dragging.
        /// </summary>
        [Serialize(Optional = true)]
        public IInputButton MouseButton
        {
            get
            {
                return p_mouseButton;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                Widget?.UnregisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
                p_mouseButton = value;
                Widget?.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
            }
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="valueProvider">The value provider.</param>
        /// <param name="rectController"></param>
        public PaddleDragController(IModifiableValueProvider<float> valueProvider, PaddleRectController rectController)
        {
            p_inputState = InputState.Inactive;
            p_mouseButton = Widget.GlobalDefaultInteractionButton;
            if (valueProvider == null)
            {
                throw new ArgumentNullException("valueProvider");
            }
            if (rectController == null)
            {
                throw new ArgumentNullException("rectController");
            }
            ValueProvider = valueProvider;
            RectController = rectController;
        }

        /// <summary>
        /// Copies the settings from another instance.
        /// </summary>
        /// <param name="other">The instance to copy from.</param>
        public void CopySettingsFrom(PaddleDragController other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            base.CopySettingsFrom(other);
            MouseButton = other.MouseButton;
        }

        #region Private methods

        protected override void OnComponentAttached(Widget widget)
        {
            Widget.InputActivated += OnWidgetInputActivated;
            Widget.InputDeactivated += OnWidgetInputDeactivated;
        }

        protected override void OnComponentDetaching(Widget widget)
        {
            Widget.InputActivated -= OnWidgetInputActivated;
            Widget.InputDeactivated -= OnWidgetInputDeactivated;
        }

        protected override void OnComponentActivated()
        {
            InputState = Widget.IsInputActive ? InputState.Normal : InputState.Disabled;
            Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        protected override void OnComponentDeactivated()
        {
            Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
            EndDrag();
            InputState = Widget.IsInputActive ? InputState.Inactive : InputState.InactiveDisabled;
        }

        private void OnWidgetInputActivated(object sender, EventArgs e)
        {
            InputState = IsActive ? InputState.Normal : InputState.Inactive;
        }

        private void OnWidgetInputDeactivated(object sender, EventArgs e)
        {
            EndDrag();
            InputState = IsActive ? InputState.Disabled : InputState.InactiveDisabled;
        }

        /// <inheritdoc/>
        protected internal override bool OnMouseEntered()
        {
            return OnMouseStayed();
        }

        /// <inheritdoc/>
        protected internal override bool OnMouseStayed()
        {
            if (Widget.IsInputActive)
            {
                if (!_isDragging && !MouseButton.IsDown)
                {
                    InputState = InputState.Highlighted;
                }
                return true;
            }
            return false;
        }

        /// <inheritdoc/>
        protected internal override void OnMouseLeft()
        {
            if (!_isDragging && Widget.IsInputActive)
            {
                InputState = IsActive ? InputState.Normal : InputState.Inactive;
            }
        }

        /// <summary>
        /// Handler for pressing the drag button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="inputButtonEventArgs"></param>
        private void OnMouseButtonPressed(object sender, InputButtonEventArgs inputButtonEventArgs)
        {
            if (Widget.IsInputActive)
            {
                StartDrag();
            }
        }

        /// <summary>
        /// Starts a new drag operation.
        /// </summary>
        private void StartDrag()
        {
            if (_isDragging)
            {
                return;
            }

            Widget.BeforeFrameInput += ContinueDrag;
            _paddleRelativeDragOffset = Root.UIMouseLocation - Widget.ScreenRect.Location;
            _isDragging = true;
            InputState = InputState.Pressed;
            DragStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Continues a drag operation when new input is received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void ContinueDrag(object sender, EventArgs eventArgs)
        {
            if (!_isDragging)
            {
                return;
            }

            if (MouseButton.IsDown)
            {
                Vector2D paddleLocation = Root.UIMouseLocation - _paddleRelativeDragOffset;
                float newValue = RectController.GetValueFromPaddleLocation(paddleLocation);
                if (!newValue.Equals(ValueProvider.Value))
                {
                    ValueProvider.Value = newValue;
                    DragMoved?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                EndDrag();
            }
        }

        /// <summary>
        /// Terminates a drag operation.
        /// </summary>
        private void EndDrag()
        {
            if (!_isDragging)
            {
                return;
            }

            Widget.BeforeFrameInput -= ContinueDrag;
            _isDragging = false;
            InputState = Widget.IsMouseOver ? InputState.Highlighted : InputState.Normal;
            DragEnded?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
