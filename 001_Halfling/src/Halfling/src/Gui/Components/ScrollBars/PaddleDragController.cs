/*
 * Lets the user drag a scroll bar paddle with the mouse. A press of MouseButton, registered with
 * the widget while its input is active, starts a drag that hooks the widget's BeforeFrameInput. On
 * each frame, the cursor position minus the grab offset is turned into a value by the
 * PaddleRectController and written to the value provider. The drag ends when the button is found
 * released, when the widget's input is deactivated, or when the component is deactivated; each of
 * these unhooks the per-frame handler. InputState is recomputed from component activity, widget
 * input activity, hover and drag, and every real change raises InputStateChanged.
 */
using System;
using System.Windows.Forms;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Fonts;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.Text;
using Halfling.Events;
using Halfling.Gui.Components.Values;

namespace Halfling.Gui.Components.ScrollBars
{
    /// <summary>
    /// A component for dragging the paddle of a scroll bar.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class PaddleDragController : WidgetComponent
    {
        #region Constructors

        /// <summary>
        /// Starts as Inactive with the widget-wide default button; OnComponentActivated sets the
        /// real state. The explicit null checks report the constructor's parameter names rather
        /// than the setters' "value".
        /// </summary>
        public PaddleDragController(IModifiableValueProvider<float> valueProvider, PaddleRectController rectController) : base()
        {
            p_inputState = InputState.Inactive;
            p_mouseButton = Widget.GlobalDefaultInteractionButton;
            if (valueProvider == null) throw new ArgumentNullException(nameof(valueProvider));
            if (rectController == null) throw new ArgumentNullException(nameof(rectController));
            ValueProvider = valueProvider;
            RectController = rectController;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when MouseButton is pressed over the paddle and a drag starts.
        /// </summary>
        public event EventHandler<EventArgs> DragStarted;

        /// <summary>
        /// Occurs when MouseButton.IsDown is still true and the dragged paddle has changed the value.
        /// </summary>
        public event EventHandler<EventArgs> DragMoved;

        /// <summary>
        /// Occurs when the drag ends.
        /// </summary>
        public event EventHandler<EventArgs> DragEnded;

        /// <summary>
        /// Occurs when the InputState property changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<InputState>> InputStateChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The value provider used by the paddle.
        /// </summary>
        public IModifiableValueProvider<float> ValueProvider
        {
            get => p_valueProvider;
            set => p_valueProvider = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// The component that controls the paddle rect.
        /// </summary>
        public PaddleRectController RectController
        {
            get => p_rectController;
            set => p_rectController = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// The mouse button that must be pressed over the paddle for a drag to start.
        /// </summary>
        [Serialize(Optional = true)]
        public IInputButton MouseButton
        {
            get => p_mouseButton;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                // Moves the press handler from the old button to the new one, so presses of the
                // old button stop starting drags. With no widget attached, only the field changes.
                if (Widget != null) Widget.UnregisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
                p_mouseButton = value;
                if (Widget != null) Widget.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
            }
        }

        /// <summary>
        /// The current input state of the component, which depends on whether they widget is active / clicked / etc.
        /// </summary>
        public InputState InputState
        {
            get => p_inputState;
            private set
            {
                // Only real changes raise InputStateChanged, so setting Highlighted on every
                // OnMouseStayed call raises nothing after the first time.
                if (value != p_inputState)
                {
                    var oldInputState = p_inputState;
                    p_inputState = value;
                    InputStateChanged?.Invoke(this, new ValueChangedEventArgs<InputState>(oldInputState, InputState));
                }
            }
        }

        #endregion

        #region Methods

        public void CopySettingsFrom(PaddleDragController other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Goes through the MouseButton setter so the press registration follows the copied
            // button.
            base.CopySettingsFrom(other);
            MouseButton = other.MouseButton;
        }

        protected override void OnComponentAttached(Widget widget)
        {
            // Input activation events stay subscribed for the whole attachment, not only while the
            // component is active, so InputState stays in step even when the component is
            // inactive.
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
            // Component active plus widget input active gives Normal; component active but widget
            // input inactive gives Inactive.
            InputState = Widget.IsInputActive ? InputState.Normal : InputState.Inactive;
            Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        protected override void OnComponentDeactivated()
        {
            Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
            // EndDrag sets Highlighted or Normal itself, so the disabled state must be assigned
            // after it to win.
            EndDrag();
            InputState = Widget.IsInputActive ? InputState.Disabled : InputState.InactiveDisabled;
        }

        private void OnWidgetInputActivated(object sender, EventArgs e)
        {
            // The widget's input is now active, so the state depends only on whether this
            // component is active.
            InputState = IsActive ? InputState.Normal : InputState.Disabled;
        }

        private void OnWidgetInputDeactivated(object sender, EventArgs e)
        {
            // Losing widget input cancels any drag first, then picks the inactive variant that
            // matches the component's own activity.
            EndDrag();
            InputState = IsActive ? InputState.Inactive : InputState.InactiveDisabled;
        }

        protected internal override bool OnMouseEntered()
        {
            // Entering is handled exactly like staying, so the hover state appears on the first
            // frame over the paddle.
            return OnMouseStayed();
        }

        protected internal override bool OnMouseStayed()
        {
            if (Widget.IsInputActive)
            {
                // Hover does not replace Pressed during a drag, nor replace the state when the
                // button is already held from a press made elsewhere. The method still returns
                // true whenever the widget's input is active.
                if (!_isDragging && !MouseButton.IsDown)
                    InputState = InputState.Highlighted;
                return true;
            }
            else return false;
        }

        protected internal override void OnMouseLeft()
        {
            // Leaving during a drag keeps Pressed, because the drag continues while the cursor is
            // outside the paddle.
            if (!_isDragging && Widget.IsInputActive)
                InputState = IsActive ? InputState.Normal : InputState.Disabled;
        }

        private void OnMouseButtonPressed(object sender, InputButtonEventArgs inputButtonEventArgs)
        {
            if (Widget.IsInputActive) StartDrag();
        }

        private void StartDrag()
        {
            // Prevents a second BeforeFrameInput subscription, which would run ContinueDrag twice
            // per frame.
            if (_isDragging) return;

            Widget.BeforeFrameInput += ContinueDrag;
            // Grab offset of the cursor inside the paddle. For example, mouse (105, 40) over a
            // paddle at (100, 30) gives (5, 10); a later mouse position of (125, 40) then puts the
            // paddle at (120, 30), so the paddle does not jump to the cursor.
            _paddleRelativeDragOffset = Root.UIMouseLocation - Widget.ScreenRect.Location;
            _isDragging = true;

            InputState = InputState.Pressed;
            DragStarted?.Invoke(this, EventArgs.Empty);
        }

        private void ContinueDrag(object sender, EventArgs eventArgs)
        {
            // Only ever subscribed while dragging; the guard makes a stray call harmless.
            if (!_isDragging) return;
            if (MouseButton.IsDown)
            {
                Vector2D newPaddleLoc = Root.UIMouseLocation - _paddleRelativeDragOffset;
                float newValue = RectController.GetValueFromPaddleLocation(newPaddleLoc);
                // Writes only when the value actually differs, so DragMoved is raised only for
                // real changes, not for every frame the button is held.
                if (!newValue.Equals(ValueProvider.Value))
                {
                    ValueProvider.Value = newValue;
                    DragMoved?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                // A release is found by polling the button on the next frame, not by a release
                // event.
                EndDrag();
            }
        }

        private void EndDrag()
        {
            // Both deactivation paths call EndDrag unconditionally, so this guard keeps DragEnded
            // from firing when no drag is running.
            if (!_isDragging) return;

            Widget.BeforeFrameInput -= ContinueDrag;
            _isDragging = false;
            // Picks the hover state if the cursor is still over the paddle; the deactivation
            // callers override this afterwards.
            InputState = Widget.IsMouseOver ? InputState.Highlighted : InputState.Normal;
            DragEnded?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
