/*
 * Drag and drop between widgets, split into a source component and a target component. Pressing
 * the source's mouse button starts a pre-drag that checks the cursor every frame before input.
 * Once the cursor moves DragThreshold, it becomes a real drag that dims the widget, can pin a drag
 * widget to the cursor and reports progress to the root. Releasing the button, losing input or
 * deactivating the component ends the drag: the data goes to the first accepting target under the
 * cursor, or the drag is canceled. Targets follow the root's drag events to show whether the
 * current drag could land on them.
 */
using System;
using System.Diagnostics;

using Halfling.Audio;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Sound;

namespace Halfling.Gui.Components.DragAndDrop;

[ReflectiveSerialization(Explicit = true)]
public partial class WidgetDragAndDropSource : WidgetComponent
{
    /// <summary>
    /// Losing input mid-gesture ends the pre-drag or drag at once, through the same path as a
    /// button release.
    /// </summary>
    private void OnWidgetInputDeactivated(Object? sender, EventArgs e)
    {
        EndDrag();
    }

    private void OnMouseButtonPressed(Object sender, Gui.Components.Input.InputButtonEventArgs inputButtonEventArgs)
    {
        // Presses on a widget whose input is inactive are ignored, so no per-frame checking is set
        // up for them.
        if ( Widget!.IsInputActive )
            StartPreDrag();
    }

    private void StartPreDrag()
    {
        // Guards against a second press while a gesture is in progress. Without it, ContinueDrag
        // would be added to BeforeFrameInput twice and run twice per frame.
        if ( _isPreDragging || IsDragging )
            return;

        Widget!.BeforeFrameInput += ContinueDrag;

        _dragCursorStartLoc = Root!.UIMouseLocation;

        // At this point, we don't know whether we will actually drag, or simply perform a click or tap. We just cache the position, and wait for the mouse to move outside the drag start threshold.
        _isPreDragging = true;
    }

    private void ContinueDrag(Object? sender, EventArgs eventArgs)
    {
        // The gesture continues only while the button is held and the component is active.
        // Otherwise it ends through EndDrag, which also detaches this handler.
        if ( MouseButton!.IsDown && IsActive )
        {
            // If we are pre-dragging, wait until it has moved the drag threshold distance before we actually begin dragging.
            if ( _isPreDragging )
            {
                Debug.Assert(!IsDragging);
                Debug.Assert(DragAndDropState == DragAndDropState.None);

                // Straight-line distance from the press point. A press at (10, 10) with the cursor
                // now at (13, 14) gives 5, which starts the drag when DragThreshold is 5 or less.
                Single dragDistance = (Root!.UIMouseLocation - _dragCursorStartLoc).Magnitude;

                if ( dragDistance >= DragThreshold )
                {
                    _isPreDragging = false;
                    IsDragging     = true;

                    // The target under the cursor is looked up before any event is raised, so the
                    // initial state and the started events already say whether the drag begins
                    // over an accepting target.
                    Widget? target = GetTarget()?.Widget;

                    DragAndDropState = (target != null) ? DragAndDropState.DroppingOn : DragAndDropState.InTransit;

                    DragAndDropStarted?.Invoke(this, new DragAndDropEventArgs(Widget!, target, Data));
                    Root.OnDragAndDropStarted(Widget!, target, Data);

                    // The color scale is saved before it is multiplied so that EndDrag can restore
                    // it exactly.
                    _originalColorScale = Widget!.RenderSettings.ColorScale;
                    Widget.RenderSettings.ColorScale *= ColorScaleWhileDragging;

                    if ( DragWidget != null )
                    {
                        // The drag widget is added with AddDropTarget here and removed with
                        // RemoveDropTarget in EndDrag. Its zero-size anchor rect is placed at the
                        // cursor's position relative to the screen rect edges.
                        Root.AddDropTarget(DragWidget);
                        Rect screenRect = Root.RectProvider.ScreenRect;
                        Vector2D normMouseLoc = new Vector2D(Mathx.InverseLerp(screenRect.Left, screenRect.Right, Root.UIMouseLocation.X), Mathx.InverseLerp(screenRect.Top, screenRect.Bottom, Root.UIMouseLocation.Y));
                        DragWidget.AnchorRect = new Rect(normMouseLoc, Vector2D.Zero);
                    }
                }
            }
            // If we are already dragging, continue.
            else if ( IsDragging )
            {
                Widget? target = GetTarget()?.Widget;

                DragAndDropState = (target != null) ? DragAndDropState.DroppingOn : DragAndDropState.InTransit;

                // The state above is recomputed every frame, but Moved events fire only on frames
                // where the cursor position changed.
                if ( !Root!.UIMouseLocation.Equals(_dragCursorPrevLoc) ) // Only signal drag-and-drop moved when cursor actually moved.
                {
                    DragAndDropMoved?.Invoke(this, new DragAndDropEventArgs(Widget!, target, Data));
                    Root.OnDragAndDropMoved(Widget!, target, Data);
                }

                if ( DragWidget != null )
                {
                    Rect screenRect = Root.RectProvider.ScreenRect;
                    Vector2D normMouseLoc = new Vector2D(Mathx.InverseLerp(screenRect.Left, screenRect.Right, Root.UIMouseLocation.X), Mathx.InverseLerp(screenRect.Top, screenRect.Bottom, Root.UIMouseLocation.Y));
                    DragWidget.AnchorRect = new Rect(normMouseLoc, Vector2D.Zero);
                }
            }

            // Also updated during pre-drag frames, so the first moved check after the drag starts
            // compares against the previous frame's position.
            _dragCursorPrevLoc = Root!.UIMouseLocation;
        }
        else // Mouse button is released; end the drag
        {
            EndDrag();
        }
    }

    private void EndDrag()
    {
        // A pre-drag that never crossed the threshold raises no events and plays no sound. It only
        // stops the per-frame checking, so a press and release behaves as a plain click.
        if ( _isPreDragging ) // End a pre-drag
        {
            Debug.Assert(!IsDragging);
            Debug.Assert(DragAndDropState == DragAndDropState.None);

            Widget!.BeforeFrameInput -= ContinueDrag;

            _isPreDragging = false;
        }
        else if ( IsDragging ) // End an actual drag
        {
            Widget!.BeforeFrameInput -= ContinueDrag;

            IsDragging = false;

            if ( DragWidget != null )
                Root!.RemoveDropTarget(DragWidget);

            // The state goes to None before the final target lookup, so DragAndDropStateChanged
            // listeners see the drag as over before Completed or Canceled is raised.
            DragAndDropState = DragAndDropState.None;

            WidgetDragAndDropTarget? target = GetTarget();
            if ( target != null )
            {
                // The target receives the drop before the source's Completed event fires and the
                // root is notified. Ended follows in both the completed and the canceled case.
                target.ReceiveDrop(Widget!, Data);

                DragAndDropCompleted?.Invoke(this, new DragAndDropEventArgs(Widget!, target.Widget, Data));
                Root!.OnDragAndDropCompleted(Widget!, target.Widget, Data);
            }
            else
            {
                DragAndDropCanceled?.Invoke(this, new DragAndDropEventArgs(Widget!, null, Data));
                Root!.OnDragAndDropCanceled(Widget!, Data);
            }

            DragAndDropEnded?.Invoke(this, new DragAndDropEventArgs(Widget!, target?.Widget, Data));
            Root!.OnDragAndDropEnded(Widget!, target?.Widget, Data);

            Widget!.RenderSettings.ColorScale = _originalColorScale;

            // The drop sound plays for both completed and canceled drops.
            if ( DropSound != null )
                App.Audio.Play(DropSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
        }
    }

    /// <summary>
    /// Returns the first accepting target, visiting widgets in the order GetWidgetsUnderPoint
    /// yields them and each widget's target components in GetAll order. Null means nothing under
    /// the cursor accepts this source and data.
    /// </summary>
    private WidgetDragAndDropTarget? GetTarget()
    {
        foreach ( Widget widget in Root!.GetWidgetsUnderPoint(Root.UIMouseLocation, true) )
        {
            foreach ( WidgetDragAndDropTarget target in widget.Components!.GetAll<WidgetDragAndDropTarget>() )
            {
                if ( target.CanReceiveDropFrom(Widget!, Data) )
                    return target;
            }
        }

        return null;
    }




    public event EventHandler<DragAndDropEventArgs>? DragAndDropStarted;

    public event EventHandler<DragAndDropEventArgs>? DragAndDropMoved;

    public event EventHandler<DragAndDropEventArgs>? DragAndDropCompleted;

    public event EventHandler<DragAndDropEventArgs>? DragAndDropCanceled;

    public event EventHandler<DragAndDropEventArgs>? DragAndDropEnded;

    public event EventHandler<ValueChangedEventArgs<DragAndDropState>>? DragAndDropStateChanged;


    public DragAndDropState DragAndDropState
    {
        get => p_dndState;
        private set
        {
            if ( value != p_dndState )
            {
                DragAndDropState oldValue = p_dndState;
                p_dndState = value;
                DragAndDropStateChanged?.Invoke(this, new ValueChangedEventArgs<DragAndDropState>(oldValue, value));
            }
        }
    }


    [Serialize(Optional = true)]
    public Halfling.Input.IInputButton? MouseButton
    {
        // Null is rejected, so a button can only be replaced. There is no equality check: while
        // active, the old registration is dropped and the new one added even when the same button
        // is assigned again.
        get => p_mouseButton;
        set
        {
            if ( value is null )
                throw new ArgumentNullException(nameof(value));

            if ( IsActive )
                Widget!.UnregisterMouseButtonPressed(p_mouseButton!, OnMouseButtonPressed);

            p_mouseButton = value;

            if ( IsActive )
                Widget!.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
        }
    }

    public void CopySettingsFrom(WidgetDragAndDropSource other)
    {
        if ( other is null )
            throw new ArgumentNullException(nameof(other));

        base.CopySettingsFrom(other);

        MouseButton              = other.MouseButton;
        Data                     = other.Data;
        ColorScaleWhileDragging  = other.ColorScaleWhileDragging;
        DropSound                = other.DropSound;
        AudioGroup               = other.AudioGroup;
    }

    protected override void OnComponentActivated()
    {
        // MouseButton must already be set when the component activates.
        this.Widget!.RegisterMouseButtonPressed(MouseButton!, OnMouseButtonPressed);
        this.Widget!.InputDeactivated += OnWidgetInputDeactivated;
    }

    protected override void OnComponentDeactivated()
    {
        // Ending the gesture first settles any drag in progress as completed or canceled and
        // restores the widget's color. The press registration is removed only after that.
        EndDrag();
        this.Widget!.UnregisterMouseButtonPressed(MouseButton!, OnMouseButtonPressed);
        this.Widget!.InputDeactivated -= OnWidgetInputDeactivated;
    }
}


[ReflectiveSerialization(Explicit = true)]
public partial class WidgetDragAndDropTarget : WidgetComponent
{
    public event EventHandler<DragAndDropEventArgs>? ReceivedDrop;

    public event EventHandler<ValueChangedEventArgs<DragAndDropState>>? DragAndDropStateChanged;


    public DragAndDropState DragAndDropState
    {
        get => p_dndState;
        private set
        {
            if ( value != p_dndState )
            {
                DragAndDropState oldValue = p_dndState;
                p_dndState = value;
                DragAndDropStateChanged?.Invoke(this, new ValueChangedEventArgs<DragAndDropState>(oldValue, value));
            }
        }
    }

    /// <summary>
    /// A null condition means the target accepts any source and data, as long as it is active and
    /// its widget's input is active.
    /// </summary>
    public WidgetDragAndDropTarget(DragAndDropCondition? dropCondition = null)
    {
        p_dndState = DragAndDropState.None;

        DropCondition = dropCondition;
    }

    public void CopySettingsFrom(WidgetDragAndDropTarget other)
    {
        if ( other is null )
            throw new ArgumentNullException(nameof(other));

        base.CopySettingsFrom(other);

        DropCondition = other.DropCondition;
        DropSound = other.DropSound;
        AudioGroup = other.AudioGroup;
    }

    /// <summary>
    /// Called both when a source looks for a target and when this target reacts to root events. A
    /// target that is inactive, or whose widget input is inactive, neither receives drops nor
    /// changes state.
    /// </summary>
    public Boolean CanReceiveDropFrom(Widget source, Object? data)
    {
        if ( source is null )
            throw new ArgumentNullException(nameof(source));

        if ( !IsActive || !this.Widget!.IsInputActive )
            return false;

        return DropCondition?.Invoke(source, data) ?? true;
    }

    public void ReceiveDrop(Widget source, Object? data)
    {
        if ( source is null )
            throw new ArgumentNullException(nameof(source));

        // Callers are expected to check CanReceiveDropFrom first. In debug builds, a drop the
        // target would refuse fails this assertion.
        Debug.Assert(CanReceiveDropFrom(source, data) == true);

        ReceivedDrop?.Invoke(this, new DragAndDropEventArgs(source, this.Widget!, data));

        if ( DropSound != null )
            App.Audio.Play(DropSound, AudioGroup ?? Root!.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
    }

    protected override void OnComponentActivated()
    {
        // Targets learn about drags only through the root's events, so each active target follows
        // every drag reported there.
        Root!.DragAndDropStarted += OnDragAndDropInProgress;
        Root!.DragAndDropMoved   += OnDragAndDropInProgress;
        Root!.DragAndDropEnded   += OnDragAndDropEnded;

        this.Widget!.InputDeactivated += OnInputDeactivated;
    }

    protected override void OnComponentDeactivated()
    {
        Root!.DragAndDropStarted  -= OnDragAndDropInProgress;
        Root!.DragAndDropMoved    -= OnDragAndDropInProgress;
        Root!.DragAndDropEnded    -= OnDragAndDropEnded;

        this.Widget!.InputDeactivated -= OnInputDeactivated;

        this.DragAndDropState = DragAndDropState.None;
    }

    private void OnDragAndDropInProgress(Object? sender, DragAndDropEventArgs e)
    {
        // Only targets that would accept this drag change state. A target becomes DroppingOn when
        // the event names this widget as the target, and InTransit otherwise to show the drag
        // could land here.
        if ( Widget!.IsInputActive && CanReceiveDropFrom(e.SourceWidget!, e.Data) )
            this.DragAndDropState = ( e.TargetWidget == this.Widget ) ? DragAndDropState.DroppingOn : DragAndDropState.InTransit;
    }

    private void OnDragAndDropEnded(Object? sender, DragAndDropEventArgs e)
    {
        // Resets only targets that accept the drag, using the same filter as while the drag was in
        // progress.
        if ( this.Widget!.IsInputActive && CanReceiveDropFrom(e.SourceWidget!, e.Data) )
        {
            Debug.Assert(DragAndDropState != DragAndDropState.None);
            this.DragAndDropState = DragAndDropState.None;
        }
    }

    private void OnInputDeactivated(Object? sender, EventArgs e)
    {
        // Losing input clears the target's state at once, even in the middle of a drag.
        this.DragAndDropState = DragAndDropState.None;
    }
}
