/*
 * Lets the user resize a widget by dragging the band between an outer and an inner screen
 * rectangle. While hovering, the cursor's position relative to the inner rect picks which edges
 * would move, and the matching cursor is shown. Pressing one of the configured mouse buttons on
 * that band records the start cursor and target rect and hooks ContinueResize onto
 * Widget.BeforeFrameInput. Each frame, the total cursor delta is applied to the chosen edges,
 * clamped by GetMinMaxEdges, and written to the target's ScreenRect. Once none of those buttons is
 * down, EndResize unhooks the handler and resets _dragEdges to None, which marks the idle state.
 */
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;
using Halfling.Input;
using Halfling.Utils;
using Halfling.Windows;
using System;
using System.Linq;

namespace Halfling.Gui.Components.Windows
{
    public class WidgetResizeController : WidgetComponent
    {
        /// <summary>
        /// Raised once when a drag starts, on each frame where the target rect actually changes,
        /// and once when the drag ends.
        /// </summary>
        public event EventHandler<EventArgs> EdgeDragStarted;
        public event EventHandler<EventArgs> EdgedMoved;
        public event EventHandler<EventArgs> EdgeDragEnded;

        /// <summary>
        /// A value of None means no drag is active. The start cursor and start rect are captured
        /// once, so each frame is computed from the total delta rather than by adding up per-frame
        /// steps.
        /// </summary>
        private DragEdges _dragEdges;
        private Vector2D _dragCursorStartLoc;
        private Rect _dragWidgetStartRect;

        private IRectProvider p_outerRectProvider;
        public IRectProvider OuterRectProvider
        {
            get => p_outerRectProvider;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                p_outerRectProvider = value;
            }
        }

        private IRectProvider p_innerRectProvider;
        public IRectProvider InnerRectProvider
        {
            get => p_innerRectProvider;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                p_innerRectProvider = value;
            }
        }

        /// <summary>
        /// By default this holds a single element with the enum's default value. The press check
        /// and the per-frame held check both test against this list.
        /// </summary>
        private MouseButton[] p_mouseButtons = new MouseButton[1];
        public MouseButton[] MouseButtons
        {
            get => p_mouseButtons;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                p_mouseButtons = value;
            }
        }

        private DragEdges p_allowedEdges = DragEdges.All;
        public DragEdges AllowedEdges
        {
            get => p_allowedEdges;
            set => p_allowedEdges = value;
        }

        private Vector2D p_minSize = Vector2D.Zero;
        public Vector2D MinSize
        {
            get => p_minSize;
            set => p_minSize = value;
        }

        /// <summary>
        /// 1e6 in each axis, so the upper size limit only matters once it is set lower.
        /// </summary>
        private Vector2D p_maxSize = new Vector2D(1e6f, 1e6f);
        public Vector2D MaxSize
        {
            get => p_maxSize;
            set => p_maxSize = value;
        }

        /// <summary>
        /// When non-null, the per-edge limits are intersected with this rect in GetMinMaxEdges.
        /// Null leaves only the size limits in force.
        /// </summary>
        public IRectProvider BoundsProvider { get; set; } = null;

        /// <summary>
        /// When null, the widget that owns this component is resized instead (see GetTargetWidget).
        /// </summary>
        public Widget ResizeTarget { get; set; } = null;

        /// <summary>
        /// When hovering, a null cursor leaves the window cursor unchanged. During a drag, the
        /// value is assigned as is every frame, even when it is null.
        /// </summary>
        public Cursor ResizeLeftCursor { get; set; } = null;
        public Cursor ResizeRightCursor { get; set; } = null;
        public Cursor ResizeTopCursor { get; set; } = null;
        public Cursor ResizeBottomCursor { get; set; } = null;
        public Cursor ResizeTopLeftCursor { get; set; } = null;
        public Cursor ResizeTopRightCursor { get; set; } = null;
        public Cursor ResizeBottomLeftCursor { get; set; } = null;
        public Cursor ResizeBottomRightCursor { get; set; } = null;


        public WidgetResizeController(IRectProvider outerRectProvider, IRectProvider innerRectProvider, Widget resizeTarget = null)
        {
            if (outerRectProvider == null)
            {
                throw new ArgumentNullException(nameof(outerRectProvider));
            }
            if (innerRectProvider == null)
            {
                throw new ArgumentNullException(nameof(innerRectProvider));
            }
            OuterRectProvider = outerRectProvider;
            InnerRectProvider = innerRectProvider;
            ResizeTarget = resizeTarget;
        }

        public void CopySettingsFrom(WidgetResizeController other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            base.CopySettingsFrom(other);
            // The array is cloned so that later edits to the other controller's array don't change
            // this one. The rect providers, BoundsProvider and ResizeTarget are not copied.
            MouseButtons = (MouseButton[])other.MouseButtons.Clone();
            AllowedEdges = other.AllowedEdges;
            MinSize = other.MinSize;
            MaxSize = other.MaxSize;
            ResizeLeftCursor = other.ResizeLeftCursor;
            ResizeRightCursor = other.ResizeRightCursor;
            ResizeTopCursor = other.ResizeTopCursor;
            ResizeBottomCursor = other.ResizeBottomCursor;
            ResizeTopLeftCursor = other.ResizeTopLeftCursor;
            ResizeTopRightCursor = other.ResizeTopRightCursor;
            ResizeBottomLeftCursor = other.ResizeBottomLeftCursor;
            ResizeBottomRightCursor = other.ResizeBottomRightCursor;
        }


        /// <summary>
        /// Entering is handled the same way as staying, so the resize cursor appears on the first
        /// frame over the band.
        /// </summary>
        protected internal override bool OnMouseEntered()
        {
            return OnMouseStayed();
        }

        /// <summary>
        /// Returns true when the cursor is over an allowed edge zone, or while a drag is in
        /// progress. During a drag, the cursor is left to ContinueResize.
        /// </summary>
        protected internal override bool OnMouseStayed()
        {
            if (!Widget.IsInputEnabled)
            {
                return false;
            }

            if (_dragEdges == DragEdges.None)
            {
                var dragMode = GetDragMode(Root.UIMouseLocation);
                var newCursor = GetResizeCursor(dragMode);
                if (newCursor != null)
                {
                    App.Window.Cursor = newCursor;
                }

                return dragMode != DragEdges.None;
            }

            return true;
        }

        /// <summary>
        /// The drag mode is recomputed at the press location. The press is ignored inside the inner
        /// rect, outside the outer rect, or for a button not in MouseButtons.
        /// </summary>
        protected internal override void OnMouseButtonPressed(MouseButton button)
        {
            if (!Widget.IsInputEnabled)
            {
                return;
            }

            var dragMode = GetDragMode(Root.UIMouseLocation);
            if (dragMode != DragEdges.None && MouseButtons.Contains(button))
            {
                StartResize(dragMode);
            }
        }

        /// <summary>
        /// Four independent edge coordinates, used as per-side limits rather than as one rectangle.
        /// </summary>
        struct Edges
        {
            public float Left;
            public float Right;
            public float Top;
            public float Bottom;

            /// <summary>
            /// Pulls each side inward to the rect: Left and Top take the larger value, Right and
            /// Bottom the smaller. For example, Left 0 and Right 50 against a rect spanning 20 to
            /// 100 gives 20 to 50. Left 0 and Right 10 against that rect gives Left 20 and Right
            /// 10, which is empty, so the result is null.
            /// </summary>
            public static Edges? FindIntersection(Edges edges, Rect rect)
            {
                var newEdges = new Edges
                {
                    Left = (edges.Left >= rect.Left) ? edges.Left : rect.Left,
                    Right = (edges.Right <= rect.Right) ? edges.Right : rect.Right,
                    Top = (edges.Top >= rect.Top) ? edges.Top : rect.Top,
                    Bottom = (edges.Bottom <= rect.Bottom) ? edges.Bottom : rect.Bottom,
                };

                if (newEdges.Left > newEdges.Right || newEdges.Top > newEdges.Bottom)
                {
                    return null;
                }

                return newEdges;
            }

            public static implicit operator Edges(Rect r)
            {
                return new Edges
                {
                    Left = r.Left,
                    Right = r.Right,
                    Top = r.Top,
                    Bottom = r.Bottom,
                };
            }
        }

        /// <summary>
        /// For each side, computes the range it may move to while the opposite side stays at
        /// curRect. The minimum size is at least the border thickness, meaning outer size minus
        /// inner size. For example, take curRect.Left 100, Right 400, MinSize.X 50, a 20-wide
        /// border and MaxSize.X 1000. Left then gets the range -600 to 350, and Right gets 150 to
        /// 1100.
        /// </summary>
        private void GetMinMaxEdges(Rect curRect, out Edges minEdges, out Edges maxEdges)
        {
            minEdges = new Edges();
            maxEdges = new Edges();

            var innerRect = InnerRectProvider.ScreenRect;
            var outerRect = OuterRectProvider.ScreenRect;
            float innerOuterDiffX = outerRect.Width - innerRect.Width;
            float innerOuterDiffY = outerRect.Height - innerRect.Height;

            minEdges.Left = curRect.Right - MaxSize.X;
            maxEdges.Left = curRect.Right - Math.Max(MinSize.X, innerOuterDiffX);
            minEdges.Right = curRect.Left + Math.Max(MinSize.X, innerOuterDiffX);
            maxEdges.Right = curRect.Left + MaxSize.X;
            minEdges.Top = curRect.Bottom - MaxSize.Y;
            maxEdges.Top = curRect.Bottom - Math.Max(MinSize.Y, innerOuterDiffY);
            minEdges.Bottom = curRect.Top + Math.Max(MinSize.Y, innerOuterDiffY);
            maxEdges.Bottom = curRect.Top + MaxSize.Y;

            // If an intersection comes out empty, that whole limit set falls back to curRect's own
            // edges.
            if (BoundsProvider != null)
            {
                var boundsRect = BoundsProvider.ScreenRect;
                minEdges = Edges.FindIntersection(minEdges, boundsRect) ?? curRect;
                maxEdges = Edges.FindIntersection(maxEdges, boundsRect) ?? curRect;
            }
        }

        /// <summary>
        /// Ignored while a drag is already running, so ContinueResize is never subscribed twice.
        /// Also ignored when there are no edges to move.
        /// </summary>
        private void StartResize(DragEdges dragEdges)
        {
            if (_dragEdges != DragEdges.None || dragEdges == DragEdges.None)
            {
                return;
            }

            Widget.BeforeFrameInput += ContinueResize;

            _dragCursorStartLoc = Root.UIMouseLocation;
            _dragWidgetStartRect = GetTargetWidget().ScreenRect;
            _dragEdges = dragEdges;

            EdgeDragStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Polls the mouse buttons each frame rather than waiting for a release event. The drag
        /// continues while any listed button is held.
        /// </summary>
        private void ContinueResize(object sender, EventArgs eventArgs)
        {
            if (_dragEdges == DragEdges.None)
            {
                return;
            }


            if (MouseButtons.Any(b => App.Mouse.ButtonIsDown(b)))
            {
                var delta = Root.UIMouseLocation - _dragCursorStartLoc;
                var widget = GetTargetWidget();
                var curRect = _dragWidgetStartRect;

                GetMinMaxEdges(curRect, out Edges minEdges, out Edges maxEdges);

                // Only one horizontal edge moves per drag, with Left checked first; the same
                // applies to Top over Bottom below. For example, start Left 100 with delta.X -30
                // gives 70, which lies in -600 to 350 and is kept.
                if ((_dragEdges & DragEdges.Left) != 0)
                {
                    curRect.Left = Mathx.Clamp(curRect.Left + delta.X, minEdges.Left, maxEdges.Left);
                }
                else if ((_dragEdges & DragEdges.Right) != 0)
                {
                    curRect.Right = Mathx.Clamp(curRect.Right + delta.X, minEdges.Right, maxEdges.Right);
                }

                if ((_dragEdges & DragEdges.Top) != 0)
                { 
                    curRect.Top = Mathx.Clamp(curRect.Top + delta.Y, minEdges.Top, maxEdges.Top);
                }
                else if ((_dragEdges & DragEdges.Bottom) != 0)
                {
                    curRect.Bottom = Mathx.Clamp(curRect.Bottom + delta.Y, minEdges.Bottom, maxEdges.Bottom);
                }

                // The rect is written and EdgedMoved is raised only on a real change, so holding
                // still during a drag fires no events.
                if (curRect != widget.ScreenRect)
                {
                    widget.ScreenRect = curRect;
                    EdgedMoved?.Invoke(this, EventArgs.Empty);
                }

                // The cursor is set again every frame, because the hover path does not touch it
                // while a drag is active.
                App.Window.Cursor = GetResizeCursor(_dragEdges);
            }
            else
            {
                EndResize();
            }
        }

        private void EndResize()
        {
            if (_dragEdges == DragEdges.None)
            {
                return;
            }

            // The handler is removed before the state is cleared, so no further frame updates run
            // after EdgeDragEnded.
            Widget.BeforeFrameInput -= ContinueResize;
            _dragEdges = DragEdges.None;

            EdgeDragEnded?.Invoke(this, EventArgs.Empty);
        }

        private Widget GetTargetWidget()
        {
            return ResizeTarget ?? Widget;
        }

        /// <summary>
        /// The X and Y axes are classified separately: left of inner.Left gives Left, and at or
        /// past inner.Right gives Right; the same holds vertically, so corners combine two flags.
        /// For example, with the inner rect's Left and Top at 10, a cursor at (5, 5) gives
        /// Left|Top. If AllowedEdges lacks Top, the result is just Left. A point inside the inner
        /// rect gives None.
        /// </summary>
        private DragEdges GetDragMode(Vector2D cursorLoc)
        {
            if (OuterRectProvider.ScreenRect.Contains(cursorLoc))
            {
                var innerRect = InnerRectProvider.ScreenRect;
                var dragEdges = DragEdges.None;

                if (cursorLoc.X < innerRect.Left)
                {
                    dragEdges |= DragEdges.Left;
                }
                else if (cursorLoc.X >= innerRect.Right)
                {
                    dragEdges |= DragEdges.Right;
                }

                if (cursorLoc.Y < innerRect.Top)
                {
                    dragEdges |= DragEdges.Top;
                }
                else if (cursorLoc.Y >= innerRect.Bottom)
                {
                    dragEdges |= DragEdges.Bottom;
                }

                return dragEdges & AllowedEdges;
            }

            return DragEdges.None;
        }


        /// <summary>
        /// Maps exactly one edge, or one corner pair, to its cursor. None, and any other
        /// combination, falls through to null.
        /// </summary>
        private Cursor GetResizeCursor(DragEdges dragEdges)
        {
            switch (dragEdges)
            {
                default:
                    return null;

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

            }
        }



    }
}
