/*
 * Arranges a container's active child widgets in tiled lines that begin at one corner of the
 * container and run horizontally or vertically away from it, wrapping onto a new line when
 * enabled. DoLayout walks the children once, growing a rect around the current line and asking the
 * direction-specific helpers where the next child goes, whether the line has overflowed and where
 * the next line starts. Each helper switches on the same direction value, so a new direction must
 * be added to all four switches. Only widget positions change; each widget keeps the size it
 * already had.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Gui.Layout
{
    /// <summary>
    /// The algorithm that controls the actual layout of the widgets in a wrap tile layout.
    /// </summary>
    public partial class LayoutTileAlgorithm
    {
        /// <summary>
        /// The per-line count limit only applies when wrap is true. The default of int.MaxValue
        /// leaves only the container size to trigger a wrap.
        /// </summary>
        public LayoutTileAlgorithm(LayoutDirection direction, bool wrap, int maxPerLine = int.MaxValue)
        {
            _direction = direction;
            _wrap = wrap;
            _maxPerLine = maxPerLine;
        }

        /// <summary>
        /// Each child is placed next to the rect covering the current line so far. That rect is
        /// then grown to include the child, or replaced by a fresh zero-size rect at the next
        /// line's start when the line overflows or is full. Inactive children are skipped and keep
        /// their old ScreenRect.
        /// </summary>
        public void DoLayout(IEnumerable<Gui.Widget> children, Geometry.Rect containerScreenRect, Geometry.Vector2D widgetPadding)
        {
            if(children == null)
            {
                throw new ArgumentNullException("children");
            }

            bool firstChild = true;
            // The line rect starts with zero size at the chosen corner, so the first child is
            // placed flush against that corner.
            Geometry.Vector2D layoutLoc = GetInitialLayoutLocation(containerScreenRect);
            Geometry.Rect curLayoutRect = new Geometry.Rect(layoutLoc, Geometry.Vector2D.Zero);
            int curLinePosition = 0;
            foreach(Widget widget in children.Where(w => w.IsActive))
            {
                Geometry.Vector2D widgetSize = widget.ScreenRect.Size;
                // Padding goes only between neighbours, so the first child gets none and sits
                // exactly at the corner.
                Geometry.Rect nextChildLoc = new Geometry.Rect(GetNextChildLoc(curLayoutRect, widgetSize, firstChild ? Geometry.Vector2D.Zero : widgetPadding), widgetSize);
                Geometry.Rect totalRect = Geometry.Rect.BoundRects(curLayoutRect, nextChildLoc);
                // The first child is never wrapped, so every line holds at least one widget even
                // if that widget alone is larger than the container. Without wrap, every child
                // stays on one line and the container size is ignored.
                if(_wrap && !firstChild)
                {
                    // curLinePosition counts the children already placed on this line. With
                    // _maxPerLine 3, the fourth child sees 3 and starts a new line. A limit of
                    // zero or less puts every child on its own line.
                    bool tooManyChildren = curLinePosition >= _maxPerLine;
                    if(ShouldWrapToNextLine(totalRect, containerScreenRect) || tooManyChildren)
                    {
                        // The next line is offset from the whole current line's rect. Its
                        // cross-axis step is therefore set by the line's largest child plus
                        // padding, not by the last child.
                        curLayoutRect = new Geometry.Rect(GetStartOfNextLine(curLayoutRect, widgetPadding), Geometry.Vector2D.Zero);
                        // The wrapped child is the first on its new line, so it again gets no
                        // padding.
                        nextChildLoc = new Geometry.Rect(GetNextChildLoc(curLayoutRect, widgetSize, Geometry.Vector2D.Zero), widgetSize);
                        curLayoutRect = Geometry.Rect.BoundRects(curLayoutRect, nextChildLoc);
                        // Reset to 0 here; the increment below makes the wrapped child count as 1
                        // on its line.
                        curLinePosition = 0;
                    }
                    else
                    {
                        curLayoutRect = totalRect;
                    }
                }
                else
                {
                    curLayoutRect = totalRect;
                }
                firstChild = false;
                widget.ScreenRect = nextChildLoc;
                curLinePosition += 1;
            }
        }

        /// <summary>
        /// Returns false for every widget; the same holds for ShouldSuppressAutoHeight below.
        /// </summary>
        public bool ShouldSuppressAutoWidth(Widget widget)
        {
            return false;
        }

        public bool ShouldSuppressAutoHeight(Widget widget)
        {
            return false;
        }

        private Geometry.Vector2D GetInitialLayoutLocation(Geometry.Rect containerScreenRect)
        {
            switch(_direction)
            {
                case LayoutDirection.TopLeftHorizontal:
                case LayoutDirection.TopLeftVertical:
                    return containerScreenRect.TopLeftCorner;
                case LayoutDirection.TopRightHorizontal:
                case LayoutDirection.TopRightVertical:
                    return containerScreenRect.TopRightCorner;
                case LayoutDirection.BottomLeftHorizontal:
                case LayoutDirection.BottomLeftVertical:
                    return containerScreenRect.BottomLeftCorner;
                case LayoutDirection.BottomRightHorizontal:
                case LayoutDirection.BottomRightVertical:
                    return containerScreenRect.BottomRightCorner;
                default:
                    throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
            }
        }

        /// <summary>
        /// Places the child against the growing end of the line rect along the main axis, and
        /// aligns it to the line's anchored edge on the cross axis. Right- and bottom-anchored
        /// directions subtract the child's own size so that its far edge touches the line. For
        /// example, in TopRightHorizontal with a line Left of 60, padding 5 and a child 40 wide,
        /// the child's x is 60 - 5 - 40 = 15.
        /// </summary>
        private Geometry.Vector2D GetNextChildLoc(Geometry.Rect curLineRect, Geometry.Vector2D childSize, Geometry.Vector2D widgetPadding)
        {
            switch(_direction)
            {
                case LayoutDirection.TopLeftHorizontal:
                    return new Geometry.Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Top);
                case LayoutDirection.TopLeftVertical:
                    return new Geometry.Vector2D(curLineRect.Left, curLineRect.Bottom + widgetPadding.Y);

                case LayoutDirection.TopRightHorizontal:
                    return new Geometry.Vector2D(curLineRect.Left - widgetPadding.X - childSize.X, curLineRect.Top);
                case LayoutDirection.TopRightVertical:
                    return new Geometry.Vector2D(curLineRect.Right - childSize.X, curLineRect.Bottom + widgetPadding.Y);

                case LayoutDirection.BottomLeftHorizontal:
                    return new Geometry.Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Bottom - childSize.Y);
                case LayoutDirection.BottomLeftVertical:
                    return new Geometry.Vector2D(curLineRect.Left, curLineRect.Top - widgetPadding.Y - childSize.Y);

                case LayoutDirection.BottomRightHorizontal:
                    return new Geometry.Vector2D(curLineRect.Left - widgetPadding.X - childSize.X, curLineRect.Bottom - childSize.Y);
                case LayoutDirection.BottomRightVertical:
                    return new Geometry.Vector2D(curLineRect.Right - childSize.X, curLineRect.Top - widgetPadding.Y - childSize.Y);

                default:
                    throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
            }
        }

        /// <summary>
        /// Only the line's extent along the main axis is compared with the container's size. Lines
        /// that run past the container on the cross axis are not detected.
        /// </summary>
        private bool ShouldWrapToNextLine(Geometry.Rect curLineRect, Geometry.Rect containerScreenRect)
        {
            switch (_direction)
            {
                case LayoutDirection.TopLeftHorizontal:
                case LayoutDirection.TopRightHorizontal:
                case LayoutDirection.BottomLeftHorizontal:
                case LayoutDirection.BottomRightHorizontal:
                    return curLineRect.Width > containerScreenRect.Width;

                case LayoutDirection.TopLeftVertical:
                case LayoutDirection.TopRightVertical:
                case LayoutDirection.BottomLeftVertical:
                case LayoutDirection.BottomRightVertical:
                    return curLineRect.Height > containerScreenRect.Height;

                default:
                    throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
            }
        }
        
        /// <summary>
        /// Keeps the corner's coordinate on the main axis and steps past the current line, plus
        /// padding, on the cross axis. The returned point is the anchor for a zero-size rect. For
        /// right-anchored directions GetNextChildLoc then subtracts the child's width from it, so
        /// each new line stays aligned to the container's right edge.
        /// </summary>
        private Geometry.Vector2D GetStartOfNextLine(Geometry.Rect curLineRect, Geometry.Vector2D widgetPadding)
        {
            switch(_direction)
            {
                case LayoutDirection.TopLeftHorizontal:
                    return new Geometry.Vector2D(curLineRect.Left, curLineRect.Bottom + widgetPadding.Y);
                case LayoutDirection.TopLeftVertical:
                    return new Geometry.Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Top);

                case LayoutDirection.TopRightHorizontal:
                    return new Geometry.Vector2D(curLineRect.Right, curLineRect.Bottom + widgetPadding.Y);
                case LayoutDirection.TopRightVertical:
                    return new Geometry.Vector2D(curLineRect.Left - widgetPadding.X, curLineRect.Top);

                case LayoutDirection.BottomLeftHorizontal:
                    return new Geometry.Vector2D(curLineRect.Left, curLineRect.Top - widgetPadding.Y);
                case LayoutDirection.BottomLeftVertical:
                    return new Geometry.Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Bottom);

                case LayoutDirection.BottomRightHorizontal:
                    return new Geometry.Vector2D(curLineRect.Right, curLineRect.Top - widgetPadding.Y);
                case LayoutDirection.BottomRightVertical:
                    return new Geometry.Vector2D(curLineRect.Left - widgetPadding.X, curLineRect.Bottom);

                default:
                    throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
            }
        }
    }
}
