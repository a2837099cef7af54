/*
 * Makes a widget the source of a mouse drag-and-drop, and defines the event arguments shared with
 * drop targets. Pressing the configured button on an input-active widget starts a pre-drag.
 * ContinueDrag then runs every frame through BeforeFrameInput, turns the pre-drag into a real drag
 * once the cursor has moved DragThreshold from the press point, and tracks the target under the
 * cursor. Releasing the button, losing input or deactivating calls EndDrag, which delivers Data to
 * the first accepting WidgetDragAndDropTarget or cancels. Each phase raises this component's
 * events and the matching root events, which targets listen to.
 */
using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Input;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Events;

namespace Halfling.Gui.Components.DragAndDrop
{
	public partial class DragAndDropEventArgs : EventArgs
	{
		public DragAndDropEventArgs(Widget sourceWidget, Widget targetWidget, object data)
		{
			SourceWidget = sourceWidget;
			TargetWidget = targetWidget;
			Data = data;
		}
	}

	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetDragAndDropSource : WidgetComponent
	{
		public event EventHandler<DragAndDropEventArgs> DragAndDropStarted;
		public event EventHandler<DragAndDropEventArgs> DragAndDropMoved;
		public event EventHandler<DragAndDropEventArgs> DragAndDropCompleted;
		public event EventHandler<DragAndDropEventArgs> DragAndDropCanceled;
		public event EventHandler<DragAndDropEventArgs> DragAndDropEnded;

		public event EventHandler<ValueChangedEventArgs<DragAndDropState>> DragAndDropStateChanged;

		public DragAndDropState DragAndDropState
		{
			get
			{
				return p_dndState;
			}
			// Raises DragAndDropStateChanged only on a real change, so the per-frame reassignments
			// in ContinueDrag do not flood listeners.
			private set
			{
				if (value != p_dndState)
				{
					var oldValue = p_dndState;
					p_dndState = value;
					DragAndDropStateChanged?.Invoke(this, new ValueChangedEventArgs<DragAndDropState>(oldValue, value));
				}
			}
		}

        [Serialize(Optional = true)]
        public IInputButton MouseButton
        {
            get
            {
                return this.p_mouseButton;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // While active, this moves the press registration from the old button to the new
                // one. While inactive, OnComponentActivated registers whichever button is set at
                // that time.
                if (IsActive)
                {
                    Widget.UnregisterMouseButtonPressed(this.p_mouseButton, OnMouseButtonPressed);
                }
                this.p_mouseButton = value;
                if (IsActive)
                {
                    Widget.RegisterMouseButtonPressed(this.p_mouseButton, OnMouseButtonPressed);
                }
            }
        }

		public void CopySettingsFrom(WidgetDragAndDropSource other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			base.CopySettingsFrom(other);
			MouseButton = other.MouseButton;
			Data = other.Data;
			ColorScaleWhileDragging = other.ColorScaleWhileDragging;
			DropSound = other.DropSound;
			AudioGroup = other.AudioGroup;
		}

        protected override void OnComponentActivated()
        {
            Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
            Widget.InputDeactivated += OnWidgetInputDeactivated;
        }

        protected override void OnComponentDeactivated()
        {
            // Ends any drag before unregistering. A drag in progress therefore finishes as a drop
            // on an accepting target under the cursor, or as a cancel, and the widget's color
            // scale is restored.
            EndDrag();
            Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
            Widget.InputDeactivated -= OnWidgetInputDeactivated;
        }

        private void OnWidgetInputDeactivated(object sender, EventArgs e)
        {
            EndDrag();
        }

        private void OnMouseButtonPressed(object sender, InputButtonEventArgs inputButtonEventArgs)
        {
            if (Widget.IsInputActive)
            {
                StartPreDrag();
            }
        }

        private void StartPreDrag()
        {
            // Stops a second press from adding ContinueDrag to BeforeFrameInput twice.
            if (_isPreDragging || IsDragging)
            {
                return;
            }
            Widget.BeforeFrameInput += ContinueDrag;
            _dragCursorStartLoc = Root.UIMouseLocation;
            _isPreDragging = true;
        }

        private void ContinueDrag(object sender, EventArgs eventArgs)
        {
            // Releasing the button or deactivating the component takes the else branch, and that
            // is how a drag ends in a drop.
            if (this.MouseButton.IsDown && IsActive)
            {
                // do nothing while cursor hasn't moved more than threshold
                if (_isPreDragging)
                {
                    var distance = (Root.UIMouseLocation - _dragCursorStartLoc).Magnitude;
                    // Example: pressed at (100, 100) with the cursor now at (103, 104) gives a
                    // distance of 5. With a threshold of 5 or less the drag starts this frame;
                    // otherwise the pre-drag continues.
                    if (distance >= DragThreshold)
                    {
                        _isPreDragging = false;
                        IsDragging = true;
                        var dropTarget = GetTarget();
                        var dropWidget = dropTarget?.Widget;
                        // The state only says whether some target would accept the drop;
                        // DropInvalid means nothing under the cursor does.
                        DragAndDropState = dropWidget != null ? DragAndDropState.DropValid : DragAndDropState.DropInvalid;
                        DragAndDropStarted?.Invoke(this, new DragAndDropEventArgs(Widget, dropWidget, Data));
                        Root.OnDragAndDropStarted(Widget, dropWidget, Data);

                        // Saved before multiplying, so EndDrag can put back the widget's own color
                        // scale rather than the scaled one.
                        _originalColorScale = Widget.RenderSettings.ColorScale;
                        Widget.RenderSettings.ColorScale *= ColorScaleWhileDragging;

                        if (DragWidget != null)
                        {
                            Root.AddDropTarget(DragWidget);

                            // Places the drag widget with a zero-size anchor at the cursor's
                            // fraction of the screen rect. For example, Left 0, Right 800 and
                            // cursor X 200 give X 0.25.
                            var screenRect = Root.RectProvider.ScreenRect;
                            var proportionalX = Mathx.InverseLerp(screenRect.Left, screenRect.Right, Root.UIMouseLocation.X);
                            var proportionalY = Mathx.InverseLerp(screenRect.Top, screenRect.Bottom, Root.UIMouseLocation.Y);
                            DragWidget.AnchorRect = new Rect(position: new Vector2D(x: proportionalX, y: proportionalY), size: Vector2D.Zero);
                        }
                    }
                }
                else if (IsDragging)
                {
                    var dropTarget = GetTarget();
                    var dropWidget = dropTarget?.Widget;
                    DragAndDropState = dropWidget != null ? DragAndDropState.DropValid : DragAndDropState.DropInvalid;
                    // Moved events fire only when the cursor has changed since the last frame;
                    // _dragCursorPrevLoc is updated at the end of every frame the button is held.
                    if (!Root.UIMouseLocation.Equals(_dragCursorPrevLoc))
                    {
                        DragAndDropMoved?.Invoke(this, new DragAndDropEventArgs(Widget, dropWidget, Data));
                        Root.OnDragAndDropMoved(Widget, dropWidget, Data);
                    }

                    if (DragWidget != null)
                    {
                        var screenRect = Root.RectProvider.ScreenRect;
                        var proportionalX = Mathx.InverseLerp(screenRect.Left, screenRect.Right, Root.UIMouseLocation.X);
                        var proportionalY = Mathx.InverseLerp(screenRect.Top, screenRect.Bottom, Root.UIMouseLocation.Y);
                        DragWidget.AnchorRect = new Rect(position: new Vector2D(x: proportionalX, y: proportionalY), size: Vector2D.Zero);
                    }
                }
                _dragCursorPrevLoc = Root.UIMouseLocation;
            }
            else
            {
                EndDrag();
            }
        }

        private void EndDrag()
        {
            // A pre-drag that never passed the threshold ends quietly: only the frame handler is
            // removed, with no events, state change or sound.
            if (this._isPreDragging)
            {
                Widget.BeforeFrameInput -= ContinueDrag;
                this._isPreDragging = false;
            }
            else if (IsDragging)
            {
                Widget.BeforeFrameInput -= ContinueDrag;
                IsDragging = false;

                if (DragWidget != null)
                {
                    Root.RemoveDropTarget(DragWidget);
                }

                DragAndDropState = DragAndDropState.None;

                // The final lookup uses the cursor position at this moment, not the last frame's.
                var dropTarget = GetTarget();
                if (dropTarget != null)
                {
                    // The target is told first, then this component's Completed event and the
                    // root's, so listeners see the drop already applied.
                    dropTarget.ReceiveDrop(Widget, Data);
                    DragAndDropCompleted?.Invoke(this, new DragAndDropEventArgs(Widget, dropTarget.Widget, Data));
                    Root.OnDragAndDropCompleted(Widget, dropTarget.Widget, Data);
                }
                else
                {
                    DragAndDropCanceled?.Invoke(this, new DragAndDropEventArgs(Widget, null, Data));
                    Root.OnDragAndDropCanceled(Widget, Data);
                }
                // Ended fires after either outcome and carries the target widget, or null after a
                // cancel.
                DragAndDropEnded?.Invoke(this, new DragAndDropEventArgs(Widget, dropTarget?.Widget, Data));
                Root.OnDragAndDropEnded(Widget, dropTarget?.Widget, Data);

                Widget.RenderSettings.ColorScale = _originalColorScale;
                if (DropSound != null)
                {
                    App.Audio.Play(DropSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
                }
            }
        }

        private WidgetDragAndDropTarget GetTarget()
        {
            // Returns the first component whose CanReceiveDropFrom accepts this widget and Data.
            // Widgets are checked in the order the root lists them under the cursor, then each
            // widget's components in turn; returns null if none accepts.
            var widgetsUnderCursor = Root.GetWidgetsUnderPoint(Root.UIMouseLocation, ignoreCursorTarget: true, includeUnpickable: true);
            foreach (var widget in widgetsUnderCursor)
            {
                foreach (var widgetDragAndDropTarget in widget.Components.GetAll<WidgetDragAndDropTarget>())
                {
                    if (widgetDragAndDropTarget.CanReceiveDropFrom(Widget, Data))
                    {
                        return widgetDragAndDropTarget;
                    }
                }
            }
            return null;
        }

    }
}
