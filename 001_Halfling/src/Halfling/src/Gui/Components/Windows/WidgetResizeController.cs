/*
 * Lets the user resize a widget, or ResizeTarget when set, by dragging its border: the area inside
 * OuterRectProvider but outside InnerRectProvider. The cursor's place in that border picks the
 * edges, masked by AllowedEdges, and hovering there shows the matching resize cursor. A press of
 * MouseButton records the start cursor and start rect and hooks BeforeFrameInput. Each frame then
 * moves the dragged edges by the total cursor offset, applies ForceAspectRatio, clamps each edge
 * within limits from MinSize, MaxSize, border thickness and BoundsProvider, and assigns the result
 * to the target's ScreenRect. Releasing the button or deactivating the component ends the drag on
 * the next frame.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Halfling.Mathz;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Fonts;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.ScrollBars;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Toggles;
using Cursor = Halfling.Windows.Cursor;

namespace Halfling.Gui.Components.Windows
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetResizeController : WidgetComponent
    {
        #region Events

        public event EventHandler<EventArgs> EdgeDragStarted;

        public event EventHandler<EventArgs> EdgedMoved;

        public event EventHandler<EventArgs> EdgeDragEnded;

        #endregion

        #region Properties

        public IRectProvider OuterRectProvider
        {
            get => p_outerRectProvider;
            set => p_outerRectProvider = value ?? throw new ArgumentNullException(nameof(value));
        }
        public IRectProvider InnerRectProvider
        {
            get => p_innerRectProvider;
            set => p_innerRectProvider = value ?? throw new ArgumentNullException(nameof(value));
        }

        [Serialize(Optional = true)]
        public IInputButton MouseButton
        {
            get => p_mouseButton;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                // Registration is tied to IsActive, matching OnComponentActivated and
                // OnComponentDeactivated, so a button swap on an inactive component registers
                // nothing.
                if (IsActive) Widget.UnregisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
                p_mouseButton = value;
                if (IsActive) Widget.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rect providers, ResizeTarget and BoundsProvider are not copied; MouseButton goes through
        /// its setter so the press registration follows it.
        /// </summary>
        public void CopySettingsFrom(WidgetResizeController other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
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

        protected override void OnComponentActivated()
        {
            Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        /// <summary>
        /// A running resize is not ended here; ContinueResize sees IsActive false on the next frame
        /// and calls EndResize.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
        }

        protected internal override bool OnMouseEntered()
        {
            return OnMouseStayed();
        }

        protected internal override bool OnMouseStayed()
        {
            if (Widget.IsInputActive)
            {
                // When no resize is running, the method reports true only while the cursor is over
                // an allowed border edge, so the interior is not claimed. During a resize it
                // always returns true.
                if (_dragEdges == DragEdges.None)
                {
                    DragEdges edges = GetDragMode(Root.UIMouseLocation);
                    var cursor = GetResizeCursor(edges);
                    // A null cursor, such as for DragEdges.None, leaves the current window cursor
                    // unchanged.
                    if (cursor != null) App.Window.Cursors.CurrentCursor = cursor;
                    return edges != DragEdges.None;
                }
                else
                    return true;
            }
            else return false;
        }

        private void OnMouseButtonPressed(object sender, InputButtonEventArgs inputButtonEventArgs)
        {
            if (Widget.IsInputActive)
            {
                DragEdges edges = GetDragMode(Root.UIMouseLocation);
                if (edges != DragEdges.None) StartResize(edges);
            }
        }

        private void StartResize(DragEdges dragEdges)
        {
            // Ignores a new start while a resize is running, and ignores a start with no edges.
            if (_dragEdges != DragEdges.None || dragEdges == DragEdges.None) return;

            Widget.BeforeFrameInput += ContinueResize;

            // Every frame works from this snapshot plus the total cursor offset, not step by step,
            // so clamping on one frame does not carry over into the next.
            _dragCursorStartLoc = Root.UIMouseLocation;
            _dragWidgetStartRect = GetTargetWidget().ScreenRect;
            _dragEdges = dragEdges;

            EdgeDragStarted?.Invoke(this, EventArgs.Empty);
        }

        private void ContinueResize(object sender, EventArgs eventArgs)
        {
            if (_dragEdges == DragEdges.None) return;
            if (MouseButton.IsDown && IsActive)
            {
                Vector2D cursorDiff = Root.UIMouseLocation - _dragCursorStartLoc;
                Widget targetWidget = GetTargetWidget();

                Rect newRect = _dragWidgetStartRect;
                // Limits are computed from the start rect; the edge opposite each dragged edge
                // never moves, so the limits stay valid for the whole drag.
                GetMinMaxEdges(newRect, out Edges minEdges, out Edges maxEdges);

                bool dragLeft = (_dragEdges & DragEdges.Left) != 0;
                bool dragRight = (_dragEdges & DragEdges.Right) != 0;
                bool dragTop = (_dragEdges & DragEdges.Top) != 0;
                bool dragBottom = (_dragEdges & DragEdges.Bottom) != 0;

                //Update new rect with drag offset
                if (dragLeft) newRect.Left += cursorDiff.X; else if (dragRight) newRect.Right += cursorDiff.X;
                // Left takes precedence over Right and Top over Bottom. GetDragMode never sets
                // both edges of a pair, because it uses else-if.
                if (dragTop) newRect.Top += cursorDiff.Y; else if (dragBottom) newRect.Bottom += cursorDiff.Y;

                //Force through new rect through aspect radio properties
                if (!ForceAspectRatio.Equals(0))
                {
                    // Grows whichever side is short so that width / height equals
                    // ForceAspectRatio. With ratio 2 and a 300x100 rect: horizWidth = max(300,
                    // 200) = 300 and vertHeight = max(150, 100) = 150, giving 300x150. Dragging
                    // left or top keeps the right or bottom edge fixed.
                    float horizWidth = Mathx.Max(newRect.Width, newRect.Height * ForceAspectRatio);
                    float vertHeight = Mathx.Max(newRect.Width / ForceAspectRatio, newRect.Height);
                    if (dragLeft) newRect.Left = newRect.Right - horizWidth; else newRect.Width = horizWidth;
                    if (dragTop) newRect.Top = newRect.Bottom - vertHeight; else newRect.Height = vertHeight;
                }

                //Force through new rect through min-max constraints
                if (newRect.Left < minEdges.Left || newRect.Left > maxEdges.Left)
                {
                    // Example: with limits 0..200 and Left at -30, newLeft is 0 and diff is 30.
                    // The width shrinks by 30, and with ratio 2 the height shrinks by 15, by
                    // moving Top down when dragging top or Bottom up otherwise, keeping the ratio.
                    float newLeft = Mathx.Clamp(newRect.Left, minEdges.Left, maxEdges.Left);
                    float diff = newLeft - newRect.Left;
                    newRect.Left += diff;
                    if (!ForceAspectRatio.Equals(0))
                    {
                        if (dragTop) newRect.Top += diff / ForceAspectRatio; else newRect.Bottom -= diff / ForceAspectRatio;
                    }
                }
                // diff is negative when Right exceeds its maximum; subtracting it from Top, or
                // adding it to Bottom, shrinks the height to match the narrower width.
                if (newRect.Right < minEdges.Right || newRect.Right > maxEdges.Right)
                {
                    float newRight = Mathx.Clamp(newRect.Right, minEdges.Right, maxEdges.Right);
                    float diff = newRight - newRect.Right;
                    newRect.Right += diff;
                    if (!ForceAspectRatio.Equals(0))
                    {
                        if (dragTop) newRect.Top -= diff / ForceAspectRatio; else newRect.Bottom += diff / ForceAspectRatio;
                    }
                }
                // Vertical clamps change the width by diff times the ratio, which keeps width /
                // height fixed.
                if (newRect.Top < minEdges.Top || newRect.Top > maxEdges.Top)
                {
                    float newTop = Mathx.Clamp(newRect.Top, minEdges.Top, maxEdges.Top);
                    float diff = newTop - newRect.Top;
                    newRect.Top += diff;
                    if (!ForceAspectRatio.Equals(0))
                    {
                        if (dragLeft) newRect.Left += diff * ForceAspectRatio; else newRect.Right -= diff * ForceAspectRatio;
                    }
                }
                // A positive diff here makes the rect taller, so the width grows by diff times the
                // ratio on the side that is not anchored.
                if (newRect.Bottom < minEdges.Bottom || newRect.Bottom > maxEdges.Bottom)
                {
                    float newBottom = Mathx.Clamp(newRect.Bottom, minEdges.Bottom, maxEdges.Bottom);
                    float diff = newBottom - newRect.Bottom;
                    newRect.Bottom += diff;
                    if (!ForceAspectRatio.Equals(0))
                    {
                        if (dragLeft) newRect.Left -= diff * ForceAspectRatio; else newRect.Right += diff * ForceAspectRatio;
                    }
                }

                //Set new rect, trigger event, and update cursor
                if (!newRect.Equals(targetWidget.ScreenRect))
                {
                    // EdgedMoved is raised only when the rect actually changes, not on every frame
                    // the button is held.
                    targetWidget.ScreenRect = newRect;
                    EdgedMoved?.Invoke(this, EventArgs.Empty);
                }
                // The resize cursor is set again every frame, because the cursor can leave the
                // border during the drag.
                var cursor = GetResizeCursor(_dragEdges);
                if (cursor != null) App.Window.Cursors.CurrentCursor = cursor;
            }
            else
            {
                // Reached when the button is released or the component is no longer active.
                EndResize();
            }
        }

        private void EndResize()
        {
            if (_dragEdges == DragEdges.None) return;
            // Unhooks the per-frame handler so ContinueResize stops running once the resize ends.
            Widget.BeforeFrameInput -= ContinueResize;
            _dragEdges = DragEdges.None;
            EdgeDragEnded?.Invoke(this, EventArgs.Empty);
        }

        private Widget GetTargetWidget()
        {
            // Lets this widget's border resize another widget; without ResizeTarget the owning
            // widget itself is resized.
            return ResizeTarget ?? Widget;
        }

        /// <summary>
        /// Gets the drag mode, based on whether and where the mouse is on the specified widget.
        /// </summary>
        private DragEdges GetDragMode(Vector2D cursorLoc)
        {
            // Example: with outer rect (0,0)-(200,100) and inner rect (5,5)-(195,95), the cursor
            // at (2,50) gives Left and at (197,98) gives Right|Bottom. Inside the inner rect gives
            // None. Left and Top use strict <, and Right and Bottom use >=.
            if (OuterRectProvider.ScreenRect.Contains(cursorLoc))
            {
                Rect innerRect = InnerRectProvider.ScreenRect;
                DragEdges edges = DragEdges.None;
                if (cursorLoc.X < innerRect.Left) edges |= DragEdges.Left; else if (cursorLoc.X >= innerRect.Right) edges |= DragEdges.Right;
                if (cursorLoc.Y < innerRect.Top) edges |= DragEdges.Top; else if (cursorLoc.Y >= innerRect.Bottom) edges |= DragEdges.Bottom;
                return edges & AllowedEdges;
            }
            else
            {
                return DragEdges.None;
            }
        }

        private Cursor GetResizeCursor(DragEdges dragEdges)
        {
            // Only the four single edges and the four corners have cursors; any other value falls
            // through to null.
            switch (dragEdges)
            {
                case DragEdges.Left: return ResizeLeftCursor;
                case DragEdges.Right: return ResizeRightCursor;
                case DragEdges.Top: return ResizeTopCursor;
                case DragEdges.Bottom: return ResizeBottomCursor;
                case DragEdges.Left | DragEdges.Top: return ResizeTopLeftCursor;
                case DragEdges.Right | DragEdges.Top: return ResizeTopRightCursor;
                case DragEdges.Left | DragEdges.Bottom: return ResizeBottomLeftCursor;
                case DragEdges.Right | DragEdges.Bottom: return ResizeBottomRightCursor;
            }

            return null;
        }

        /// <summary>
        /// Gives the allowed range for each edge, measured from the opposite edge of curRect.
        /// nonMinWidth and nonMinHeight are the border thickness, so the rect never gets smaller
        /// than its border. Example: Left 100, Right 300, MinSize.X 50, MaxSize.X 400 and a border
        /// of 10 allow Left in [-100, 250] and Right in [150, 500].
        /// </summary>
        private void GetMinMaxEdges(Rect curRect, out Edges minEdges, out Edges maxEdges)
        {
            minEdges = default;
            maxEdges = default;

            Rect innerRect = InnerRectProvider.ScreenRect;
            Rect outerRect = OuterRectProvider.ScreenRect;
            float nonMinWidth = outerRect.Width - innerRect.Width;
            float nonMinHeight = outerRect.Height - innerRect.Height;

            minEdges.Left = curRect.Right - MaxSize.X;
            maxEdges.Left = curRect.Right - Mathx.Max(MinSize.X, nonMinWidth);
            minEdges.Right = curRect.Left + Mathx.Max(MinSize.X, nonMinWidth);
            maxEdges.Right = curRect.Left + MaxSize.X;
            minEdges.Top = curRect.Bottom - MaxSize.Y;
            maxEdges.Top = curRect.Bottom - Mathx.Max(MinSize.Y, nonMinHeight);
            minEdges.Bottom = curRect.Top + Mathx.Max(MinSize.Y, nonMinHeight);
            maxEdges.Bottom = curRect.Top + MaxSize.Y;

            if (BoundsProvider != null)
            {
                var boundsRect = BoundsProvider.ScreenRect;
                // Each range is narrowed to the bounds rect. If the ranges do not overlap, they
                // fall back to curRect's own edges through the implicit conversion, which pins
                // those edges at their start positions.
                minEdges = Edges.FindIntersection(minEdges, boundsRect) ?? curRect;
                maxEdges = Edges.FindIntersection(maxEdges, boundsRect) ?? curRect;
            }
        }

        private partial struct Edges
        {
            /// <summary>
            /// Here the four fields are treated as limits rather than a drawn rect: Left and Top
            /// take the larger value, Right and Bottom the smaller. The result is null when the
            /// limits cross.
            /// </summary>
            public static Edges? FindIntersection(Edges edges, Rect rect)
            {
                Edges intersection = new Edges() {
                    Left = edges.Left >= rect.Left ? edges.Left : rect.Left,
                    Right = edges.Right <= rect.Right ? edges.Right : rect.Right,
                    Top = edges.Top >= rect.Top ? edges.Top : rect.Top,
                    Bottom = edges.Bottom <= rect.Bottom ? edges.Bottom : rect.Bottom,
                };
                if (intersection.Left > intersection.Right || intersection.Top > intersection.Bottom) return null;
                return intersection;
            }

            /// <summary>
            /// Lets a Rect stand in for Edges, as in the "?? curRect" fallbacks in GetMinMaxEdges.
            /// </summary>
            public static implicit operator Edges(Rect r)
            {
                return new Edges() { Left = r.Left, Right = r.Right, Top = r.Top, Bottom = r.Bottom };
            }
        };

        #endregion
    }
}
