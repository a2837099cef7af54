using System;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Input;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Input
{
    /// <summary>
    /// A WidgetComponent that lets the user drag something with a mouse button.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class BaseWidgetDragController : WidgetComponent
    {
        /// <summary>
        /// This event fires when the drag first starts.
        /// </summary>
        public event EventHandler<EventArgs> DragStarted;

        /// <summary>
        /// This event fires when the drag moves.
        /// </summary>
        public event EventHandler<EventArgs> DragMoved;

        /// <summary>
        /// This event fires when the drag ends.
        /// </summary>
        public event EventHandler<EventArgs> DragEnded;

        /// <summary>
        /// This event is raised whenever the <see cref="InputState"/> changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<InputState>> InputStateChanged;

        /// <summary>
        /// The input state of this widget.
        /// </summary>
        public InputState InputState
        {
            get => p_inputState;
            private set
            {
                if (value == p_inputState) return;
                InputState oldInputState = p_inputState;
                p_inputState = value;
                InputStateChanged?.Invoke(this,
                    new ValueChangedEventArgs<InputState>(oldInputState, InputState));
            }
        }

        /// <summary>
        /// The mouse button that may be used to start dragging this widget.
        /// </summary>
        [Serialize(Optional = true)]
        public IInputButton MouseButton
        {
            get => p_mouseButton;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (IsActive) Widget.UnregisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
                p_mouseButton = value;
                if (IsActive) Widget.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
            }
        }

        /// <summary>
        /// Constructs this BaseWidgetDragController.
        /// </summary>
        public BaseWidgetDragController()
        {
            p_inputState = InputState.Inactive;
            p_mouseButton = Widget.GlobalDefaultInteractionButton;
        }

        /// <summary>
        /// Copies all of the settings in the other BaseWidgetDragController over to this one.
        /// </summary>
        /// <param name="other">The other BaseWidgetDragController.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="other"/> is null.
        /// </exception>
        public void CopySettingsFrom(BaseWidgetDragController other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            base.CopySettingsFrom(other);

            MouseButton = other.MouseButton;
            DragCursor = other.DragCursor;
        }

        #region WidgetComponent Method Implementations

        /// <summary>
        /// This method is called when the component is attached to the Widget.
        /// </summary>
        /// <param name="widget">The Widget that the component was attached to.</param>
        protected override void OnComponentAttached(Widget widget)
        {
            Widget.InputActivated += OnWidgetInputActivated;
            Widget.InputDeactivated += OnWidgetInputDeactivated;
        }

        /// <summary>
        /// This method is called when the component is detached from the Widget.
        /// </summary>
        /// <param name="widget">The Widget that the component was detached from.</param>
        protected override void OnComponentDetaching(Widget widget)
        {
            Widget.InputActivated -= OnWidgetInputActivated;
            Widget.InputDeactivated -= OnWidgetInputDeactivated;
        }

        /// <summary>
        /// This method is called when the component is activated.
        /// </summary>
        protected override void OnComponentActivated()
        {
            InputState = Widget.IsInputActive ? InputState.Normal : InputState.Inactive;
            Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        /// <summary>
        /// This method is called when the component is deactivated.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            EndDrag();
            InputState = Widget.IsInputActive ? InputState.Disabled : InputState.DisabledInactive;
            Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        #endregion

        private void OnWidgetInputActivated(object sender, EventArgs e)
        {
            InputState = IsActive ? InputState.Normal : InputState.Disabled;
        }

        private void OnWidgetInputDeactivated(object sender, EventArgs e)
        {
            EndDrag();
            InputState = IsActive ? InputState.Inactive : InputState.DisabledInactive;
        }

        #region Mouse Behavior Code

        /// <summary>
        /// This method is a callback for when the mouse enters the Widget this component is attached to.
        /// </summary>
        /// <returns>true if the mouse entering the component caused the cursor to change; otherwise false.</returns>
        protected internal override bool OnMouseEntered()
        {
            return OnMouseStayed();
        }

        /// <summary>
        /// This method is a callback for when the mouse stays over the Widget this component is attached to.
        /// </summary>
        /// <returns>true if the mouse staying caused the cursor to change; otherwise false.</returns>
        protected internal override bool OnMouseStayed()
        {
            if (Widget.IsInputActive)
            {
                if (!_isDragging && !MouseButton.IsDown) InputState = InputState.Highlighted;
                if (DragCursor != null) App.Window.Cursors.CurrentCursor = DragCursor;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method is a callback for when the mouse moves out of the Widget this component is attached to.
        /// </summary>
        protected internal override void OnMouseLeft()
        {
            if (!_isDragging && Widget.IsInputActive) InputState = InputState.Normal;
        }

        #endregion

        private void OnMouseButtonPressed(object sender, InputButtonEventArgs inputButtonEventArgs)
        {
            if (Widget.IsInputActive) StartDrag();
        }

        private void StartDrag()
        {
            if (_isDragging) return;
            Widget.BeforeFrameInput += ContinueDrag;

            _dragCursorStartLoc = Root.UIMouseLocation;

            _isDragging = true;
            InputState = InputState.Pressed;
            OnDragStarted(_dragCursorStartLoc);
            DragStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This method is called after a drag is started.
        /// </summary>
        /// <param name="cursorStartLoc">The cursor's initial location.</param>
        protected virtual void OnDragStarted(Vector2D cursorStartLoc)
        {
            //do nothing, let subclasses do something
        }

        private void ContinueDrag(object sender, EventArgs eventArgs)
        {
            if (!_isDragging) return;

            if (MouseButton.IsDown && IsActive)
            {
                Vector2D totalCursorDelta = Root.UIMouseLocation - _dragCursorStartLoc;
                if (OnDragContinued(_dragCursorStartLoc, totalCursorDelta))
                    DragMoved?.Invoke(this, EventArgs.Empty);

                if (DragCursor != null) App.Window.Cursors.CurrentCursor = DragCursor;
            }
            else EndDrag();
        }

        /// <summary>
        /// This method is called after the drag is continued.
        /// </summary>
        /// <param name="cursorStartLoc">The cursor's initial location.</param>
        /// <param name="totalCursorDelta">The total cursor movement since the drag started.</param>
        /// <returns>true if a <see cref="DragMoved"/> event should be raised; otherwise, false.</returns>
        protected virtual bool OnDragContinued(Vector2D cursorStartLoc, Vector2D totalCursorDelta)
        {
            return true; //do nothing, let subclasses do something
        }

        private void EndDrag()
        {
            if (!_isDragging) return;
            Widget.BeforeFrameInput -= ContinueDrag;
            _isDragging = false;
            InputState = Widget.IsMouseOver ? InputState.Highlighted : InputState.Normal;
            Vector2D totalCursorDelta = Root.UIMouseLocation - _dragCursorStartLoc;
            OnDragEnded(_dragCursorStartLoc, totalCursorDelta);
            DragEnded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This method is called after the drag ends.
        /// </summary>
        /// <param name="cursorStartLoc">The cursor's initial location.</param>
        /// <param name="totalCursorDelta">The total cursor movement since the drag started.</param>
        protected virtual void OnDragEnded(Vector2D cursorStartLoc, Vector2D totalCursorDelta)
        {
            //do nothing, let subclasses do something
        }
    }
}
