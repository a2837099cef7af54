/*
 * Lets the user resize a widget, or ResizeTarget when one is set, by dragging the band that lies
 * inside OuterRectProvider's rect and outside InnerRectProvider's rect. GetDragMode turns the
 * cursor position into edge flags masked by AllowedEdges; on hover these pick the resize cursor,
 * and on a button press they choose which edges move. A press records the start cursor position
 * and the start rect, then hooks BeforeFrameInput. Every frame, ContinueResize adds the total
 * cursor delta to the start rect, can enforce ForceAspectRatio, clamps each edge to limits built
 * from MinSize, MaxSize, the band size and BoundsProvider, and writes ScreenRect. The resize ends
 * on the first frame where the button is up or the component is inactive.
 */
using System;
using System.Runtime.CompilerServices;

using Halfling.Geometry;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Toggles;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Windows;

namespace Halfling.Gui.Components.Windows
{
    /// <summary>
    /// A component for arbitrary resizing of a widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetResizeController : WidgetComponent
    {
        /// <summary>
        /// An event raised when a drag is initiated as a result of mouse input.
        /// </summary>
        public event EventHandler<EventArgs> EdgeDragStarted;

        /// <summary>
        /// An event raised when a drag is continued as a result of mouse input.
        /// </summary>
        public event EventHandler<EventArgs> EdgedMoved;

        /// <summary>
        /// An event raised when a drag is terminated, either by releasing the mouse button or no longer holding the mouse virtually over the widget.
        /// </summary>
        public event EventHandler<EventArgs> EdgeDragEnded;

        /// <summary>
        /// Provides an outer rect to bound resizing for constraints. If the mouse is outside this rect upon mouse button press, no resize will start.
        /// </summary>
        public IRectProvider OuterRectProvider
        {
            get
            {
                return p_outerRectProvider;
            }
            set
            {
                // Null is rejected because GetDragMode and GetMinMaxEdges read ScreenRect from
                // both providers without checking.
                p_outerRectProvider = value ??
                                      throw new ArgumentNullException("value");
            }
        }

        /// <summary>
        /// Provides an inner rect for resize dragging to be initiated.
        /// </summary>
        public IRectProvider InnerRectProvider
        {
            get
            {
                return p_innerRectProvider;
            }
            set
            {
                p_innerRectProvider = value ??
                                      throw new ArgumentNullException("value");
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
                // The press handler is only registered while the component is active, so the
                // buttons are swapped only then; otherwise OnComponentActivated registers
                // whichever button is current.
                if (IsActive)
                {
                    Widget.UnregisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
                }
                p_mouseButton = value;
                if (IsActive)
                {
                    Widget.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
                }
            }
        }

        /// <summary>
        /// Copies the settings from another instance.
        /// </summary>
        /// <param name="other">The instance to copy from.</param>
        public void CopySettingsFrom(WidgetResizeController other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            base.CopySettingsFrom(other);
            MouseButton = other.MouseButton;
            AllowedEdges = other.AllowedEdges;
            MinSize = other.MinSize;
            MaxSize = other.MaxSize;
            ForceAspectRatio = other.ForceAspectRatio;
            ResizeLeftCursor = other.ResizeLeftCursor;
            ResizeRightCursor = other.ResizeRightCursor;
            ResizeTopCursor = other.ResizeTopCursor;
            ResizeBottomCursor = other.ResizeBottomCursor;
            ResizeTopLeftCursor = other.ResizeTopLeftCursor;
            ResizeTopRightCursor = other.ResizeTopRightCursor;
            ResizeBottomLeftCursor = other.ResizeBottomLeftCursor;
            ResizeBottomRightCursor = other.ResizeBottomRightCursor;
        }

        /// <inheritdoc/>
        protected override void OnComponentActivated()
        {
            // This registration is paired with the unregister in OnComponentDeactivated.
            // Deactivating does not end a running resize; ContinueResize ends it on its next frame
            // when it sees IsActive is false.
            Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        /// <inheritdoc/>
        protected override void OnComponentDeactivated()
        {
            Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        /// <inheritdoc/>
        protected internal override bool OnMouseEntered()
        {
            return OnMouseStayed();
        }

        /// <inheritdoc/>
        protected internal override bool OnMouseStayed()
        {
            // Returns true while a resize is running or the cursor is over an allowed edge, and
            // false when input is inactive or the cursor is over no allowed edge.
            if (Widget.IsInputActive)
            {
                if (_dragEdges == DragEdges.None)
                {
                    DragEdges dragEdges = GetDragMode(Root.UIMouseLocation);
                    Cursor resizeCursor = GetResizeCursor(dragEdges);
                    // A null cursor, either for no edge or for a cursor property left unset,
                    // leaves the current window cursor unchanged.
                    if (resizeCursor != null)
                    {
                        App.Window.Cursors.CurrentCursor = resizeCursor;
                    }
                    return dragEdges != DragEdges.None;
                }
                return true;
            }
            return false;
        }

        #region Private methods

        /// <summary>
        /// Handler for pressing the drag button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="inputButtonEventArgs"></param>
        private void OnMouseButtonPressed(object sender, InputButtonEventArgs inputButtonEventArgs)
        {
            if (Widget.IsInputActive)
            {
                DragEdges dragEdges = GetDragMode(Root.UIMouseLocation);
                if (dragEdges != DragEdges.None)
                {
                    StartResize(dragEdges);
                }
            }
        }

        /// <summary>
        /// Starts a new drag operation.
        /// </summary>
        private void StartResize(DragEdges dragEdges)
        {
            // This guard stops a second press from subscribing ContinueResize to BeforeFrameInput
            // twice or replacing the recorded start values in the middle of a drag.
            if (_dragEdges != DragEdges.None || dragEdges == DragEdges.None)
            {
                return;
            }

            Widget.BeforeFrameInput += ContinueResize;
            // Each frame recomputes from these start values instead of accumulating per-frame
            // deltas, so clamping in one frame does not carry over into later frames.
            _dragCursorStartLoc = Root.UIMouseLocation;
            _dragWidgetStartRect = GetTargetWidget().ScreenRect;
            _dragEdges = dragEdges;
            EdgeDragStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Continues a drag operation when new input is received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void ContinueResize(object sender, EventArgs eventArgs)
        {
            if (_dragEdges == DragEdges.None)
            {
                return;
            }

            // This checks IsActive as well because deactivation only unregisters the press
            // handler, which leaves ending a running resize to this method.
            if (MouseButton.IsDown && IsActive)
            {
                Vector2D delta = Root.UIMouseLocation - _dragCursorStartLoc;
                Widget targetWidget = GetTargetWidget();
                Rect newWidgetRect = _dragWidgetStartRect;
                // The limits are taken from the start rect, so each moving edge is bounded
                // relative to where the opposite edge began.
                GetMinMaxEdges(_dragWidgetStartRect, out Edges minEdges, out Edges maxEdges);
                bool isLeftDrag = (_dragEdges & DragEdges.Left) != 0;
                bool isRightDrag = (_dragEdges & DragEdges.Right) != 0;
                bool isTopDrag = (_dragEdges & DragEdges.Top) != 0;
                bool isBottomDrag = (_dragEdges & DragEdges.Bottom) != 0;
                // For example, a left drag from a start rect spanning Left 100 to Right 300, with
                // the cursor moved 20 to the left, puts Left at 80 and gives a width of 220.
                if (isLeftDrag)
                {
                    newWidgetRect.Left += delta.X;
                }
                else if (isRightDrag)
                {
                    newWidgetRect.Right += delta.X;
                }
                if (isTopDrag)
                {
                    newWidgetRect.Top += delta.Y;
                }
                else if (isBottomDrag)
                {
                    newWidgetRect.Bottom += delta.Y;
                }

                // Force aspect ratio if necessary.
                if (!ForceAspectRatio.Equals(0.0f))
                {
                    // ForceAspectRatio is width over height, and taking the maximum grows the
                    // short side rather than shrinking the long one. With a ratio of 2 and a 220
                    // by 100 rect, the width stays 220 and the height becomes 110. Left and top
                    // drags keep the right and bottom edges fixed.
                    float newWidgetWidth = Mathx.Max(newWidgetRect.Width, newWidgetRect.Height * ForceAspectRatio);
                    float newWidgetHeight = Mathx.Max(newWidgetRect.Width / ForceAspectRatio, newWidgetRect.Height);
                    if (isLeftDrag)
                    {
                        newWidgetRect.Left = newWidgetRect.Right - newWidgetWidth;
                    }
                    else
                    {
                        newWidgetRect.Width = newWidgetWidth;
                    }
                    if (isTopDrag)
                    {
                        newWidgetRect.Top = newWidgetRect.Bottom - newWidgetHeight;
                    }
                    else
                    {
                        newWidgetRect.Height = newWidgetHeight;
                    }
                }

                // Enforce boundaries.
                if (newWidgetRect.Left < minEdges.Left || newWidgetRect.Left > maxEdges.Left)
                {
                    // The clamp value is how far the edge is pulled back inside its limits. With a
                    // forced ratio, the vertical size changes by clamp divided by the ratio: a
                    // clamp of +10 at ratio 2 shrinks the width by 10 and the height by 5, moving
                    // Top down on a top drag and Bottom up otherwise.
                    float clamp = Mathx.Clamp(newWidgetRect.Left, minEdges.Left, maxEdges.Left) - newWidgetRect.Left;
                    newWidgetRect.Left += clamp;
                    if (!ForceAspectRatio.Equals(0.0f))
                    {
                        if (isTopDrag)
                        {
                            newWidgetRect.Top += clamp / ForceAspectRatio;
                        }
                        else
                        {
                            newWidgetRect.Bottom -= clamp / ForceAspectRatio;
                        }
                    }
                }
                if (newWidgetRect.Right < minEdges.Right || newWidgetRect.Right > maxEdges.Right)
                {
                    // The signs are mirrored from the left-edge case: a clamp of -10 here narrows
                    // the width by 10, and Top -= -5 or Bottom += -5 shrinks the height by 5 at
                    // ratio 2.
                    float clamp = Mathx.Clamp(newWidgetRect.Right, minEdges.Right, maxEdges.Right) - newWidgetRect.Right;
                    newWidgetRect.Right += clamp;
                    if (!ForceAspectRatio.Equals(0.0f))
                    {
                        if (isTopDrag)
                        {
                            newWidgetRect.Top -= clamp / ForceAspectRatio;
                        }
                        else
                        {
                            newWidgetRect.Bottom += clamp / ForceAspectRatio;
                        }
                    }
                }
                if (newWidgetRect.Top < minEdges.Top || newWidgetRect.Top > maxEdges.Top)
                {
                    // For a vertical clamp the horizontal size follows by clamp multiplied by the
                    // ratio, moving Left on a left drag and Right otherwise.
                    float clamp = Mathx.Clamp(newWidgetRect.Top, minEdges.Top, maxEdges.Top) - newWidgetRect.Top;
                    newWidgetRect.Top += clamp;
                    if (!ForceAspectRatio.Equals(0.0f))
                    {
                        if (isLeftDrag)
                        {
                            newWidgetRect.Left += clamp * ForceAspectRatio;
                        }
                        else
                        {
                            newWidgetRect.Right -= clamp * ForceAspectRatio;
                        }
                    }
                }
                if (newWidgetRect.Bottom < minEdges.Bottom || newWidgetRect.Bottom > maxEdges.Bottom)
                {
                    float clamp = Mathx.Clamp(newWidgetRect.Bottom, minEdges.Bottom, maxEdges.Bottom) - newWidgetRect.Bottom;
                    newWidgetRect.Bottom += clamp;
                    if (!ForceAspectRatio.Equals(0.0f))
                    {
                        if (isLeftDrag)
                        {
                            newWidgetRect.Left -= clamp * ForceAspectRatio;
                        }
                        else
                        {
                            newWidgetRect.Right += clamp * ForceAspectRatio;
                        }
                    }
                }

                // ScreenRect is written, and EdgedMoved raised, only when the result differs from
                // the current rect, so a stationary cursor raises no events.
                if (!newWidgetRect.Equals(targetWidget.ScreenRect))
                {
                    targetWidget.ScreenRect = newWidgetRect;
                    EdgedMoved?.Invoke(this, EventArgs.Empty);
                }

                // The edge cursor is reapplied every frame because OnMouseStayed stops choosing a
                // cursor once _dragEdges is set.
                Cursor resizeCursor = GetResizeCursor(_dragEdges);
                if (resizeCursor != null)
                {
                    App.Window.Cursors.CurrentCursor = resizeCursor;
                }
            }
            else
            {
                EndResize();
            }
        }

        /// <summary>
        /// Terminates a drag operation.
        /// </summary>
        private void EndResize()
        {
            if (_dragEdges == DragEdges.None)
            {
                return;
            }

            // Unsubscribing and clearing _dragEdges together lets a later press start a new resize
            // through StartResize's guard.
            Widget.BeforeFrameInput -= ContinueResize;
            _dragEdges = DragEdges.None;
            EdgeDragEnded?.Invoke(this, EventArgs.Empty);
        }

        private Widget GetTargetWidget()
        {
            return ResizeTarget ?? Widget;
        }

        private DragEdges GetDragMode(Vector2D cursorLoc)
        {
            // A cursor outside the outer rect never starts or shows a resize.
            if (OuterRectProvider.ScreenRect.Contains(cursorLoc))
            {
                Rect innerScreenRect = InnerRectProvider.ScreenRect;
                DragEdges result = DragEdges.None;
                // Left and Top use a strict less-than and Right and Bottom use greater-or-equal,
                // so the inner rect's right and bottom edges fall in the band. With outer 0 to 200
                // and inner 5 to 195, x of 3 gives Left, x of 195 gives Right, x of 100 gives
                // neither, and the point (3, 3) gives Left plus Top.
                if (cursorLoc.X < innerScreenRect.Left)
                {
                    result |= DragEdges.Left;
                }
                else if (cursorLoc.X >= innerScreenRect.Right)
                {
                    result |= DragEdges.Right;
                }
                if (cursorLoc.Y < innerScreenRect.Top)
                {
                    result |= DragEdges.Top;
                }
                else if (cursorLoc.Y >= innerScreenRect.Bottom)
                {
                    result |= DragEdges.Bottom;
                }
                // Masking can reduce a corner to a single edge: if only Left is allowed, Left plus
                // Top becomes Left.
                return result & AllowedEdges;
            }
            return DragEdges.None;
        }

        private Cursor GetResizeCursor(DragEdges dragEdges)
        {
            // Only exact single edges and the four corners have cursors; None, or any other
            // combination, returns null.
            switch (dragEdges)
            {
                case DragEdges.Left:
                    return ResizeLeftCursor;
                case DragEdges.Right:
                    return ResizeRightCursor;
                case DragEdges.Top:
                    return ResizeTopCursor;
                case DragEdges.Bottom:
                    return ResizeBottomCursor;
                case DragEdges.Left | DragEdges.Top:
                    return ResizeTopLeftCursor;
                case DragEdges.Right | DragEdges.Top:
                    return ResizeTopRightCursor;
                case DragEdges.Left | DragEdges.Bottom:
                    return ResizeBottomLeftCursor;
                case DragEdges.Right | DragEdges.Bottom:
                    return ResizeBottomRightCursor;
                default:
                    return null;
            }
        }

        private void GetMinMaxEdges(Rect curRect, out Edges minEdges, out Edges maxEdges)
        {
            minEdges = default(Edges);
            maxEdges = default(Edges);
            Rect innerScreenRect = InnerRectProvider.ScreenRect;
            Rect outerScreenRect = OuterRectProvider.ScreenRect;
            // The band thickness is a floor on the size, used as the minimum whenever it exceeds
            // MinSize. For example, an outer width of 210 and an inner width of 200 give 10; with
            // MinSize.X 50, Right 300 and MaxSize.X 400, Left is limited to the range -100 to 250.
            float expandedAreaWidth = outerScreenRect.Width - innerScreenRect.Width;
            float expandedAreaHeight = outerScreenRect.Height - innerScreenRect.Height;
            minEdges.Left = curRect.Right - MaxSize.X;
            maxEdges.Left = curRect.Right - Mathx.Max(MinSize.X, expandedAreaWidth);
            minEdges.Right = curRect.Left + Mathx.Max(MinSize.X, expandedAreaWidth);
            maxEdges.Right = curRect.Left + MaxSize.X;
            minEdges.Top = curRect.Bottom - MaxSize.Y;
            maxEdges.Top = curRect.Bottom - Mathx.Max(MinSize.Y, expandedAreaHeight);
            minEdges.Bottom = curRect.Top + Mathx.Max(MinSize.Y, expandedAreaHeight);
            maxEdges.Bottom = curRect.Top + MaxSize.Y;
            // Each limit range is narrowed to the bounds rect. If a range does not overlap the
            // bounds at all, it falls back, through the implicit conversion below, to the start
            // rect's edges, which pins every edge at its start position.
            if (BoundsProvider != null)
            {
                Rect boundsScreenRect = BoundsProvider.ScreenRect;
                minEdges = Edges.FindIntersection(minEdges, boundsScreenRect) ?? curRect;
                maxEdges = Edges.FindIntersection(maxEdges, boundsScreenRect) ?? curRect;
            }
        }

        private partial struct Edges
        {
            public static Edges? FindIntersection(Edges edges, Rect rect)
            {
                // The intersection keeps the tighter value on each side: the larger Left and Top,
                // and the smaller Right and Bottom. It is null only when it is empty; equal edges
                // still count as valid.
                Edges intersection = new Edges
                {
                    Left = edges.Left >= rect.Left ? edges.Left : rect.Left,
                    Right = edges.Right <= rect.Right ? edges.Right : rect.Right,
                    Top = edges.Top >= rect.Top ? edges.Top : rect.Top,
                    Bottom = edges.Bottom <= rect.Bottom ? edges.Bottom : rect.Bottom
                };
                if (intersection.Left > intersection.Right || intersection.Top > intersection.Bottom)
                {
                    return null;
                }
                return intersection;
            }

            /// <summary>
            /// This conversion lets a Rect stand in for Edges, as in the fallback in
            /// GetMinMaxEdges.
            /// </summary>
            public static implicit operator Edges(Rect r)
            {
                return new Edges
                {
                    Left = r.Left,
                    Right = r.Right,
                    Top = r.Top,
                    Bottom = r.Bottom
                };
            }
        }
        #endregion
    }
}
