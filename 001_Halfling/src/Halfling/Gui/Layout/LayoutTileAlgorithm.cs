/*
 * Tiles the active children in lines that start from one corner of the container and run
 * horizontally or vertically, keeping each widget's size. DoLayout keeps a rect covering the
 * current line, starting as an empty rect at the corner chosen by GetInitialLayoutLocation. It
 * places each widget next to that rect with GetNextChildLoc. When the grown line would be too long
 * (ShouldWrapToNextLine, only with wrapping on) or already holds _maxPerLine widgets, it starts a
 * new line at GetStartOfNextLine instead. Every helper switches on the same direction, so they
 * must agree on which corner and axis each direction uses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Gui.Layout
{
  /// <summary>
  /// A layout algorithm that tiles widgets.
  /// </summary>
  public partial class LayoutTileAlgorithm
  {
    /// <summary>
    /// Create a new tile layout algorithm.
    /// </summary>
    /// <param name="direction">The direction to flow the widgets in.</param>
    /// <param name="wrap">Should the widgets wrap to a new row/column or be allowed to expand off the edge?</param>
    /// <param name="maxPerLine">Maximum amount of widgets to layout at once before going to the next line
    /// regardless of whether or not <paramref name="wrap"/> is true.</param>
    public LayoutTileAlgorithm(LayoutDirection direction, bool wrap, int maxPerLine = Int32.MaxValue)
    {
      _direction = direction;
      _wrap = wrap;
      // The default of Int32.MaxValue leaves no practical count limit. A value of 1 or less puts
      // every widget on its own line, since the count is checked before adding from the second
      // widget on.
      _maxPerLine = maxPerLine;
    }

    /// <summary>
    /// Layout the children widgets using the settings this layout algorithm was
    /// given when it was constructed.
    /// </summary>
    /// <param name="children">Widgets to layout.</param>
    /// <param name="containerRect">The rect to layout in.</param>
    /// <param name="widgetPadding">Spacing between the children.</param>
    public void DoLayout(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
    {
      if (children == null)
        throw new ArgumentNullException("children");

      // The first widget gets no leading padding and is never checked for wrapping, so it always
      // sits exactly at the starting corner, even if it is larger than the container.
      bool firstIter = true;
      var initialLayoutLoc = GetInitialLayoutLocation(containerRect);
      // The line starts as a zero-size rect at the corner, so the first widget is placed against
      // that point.
      var curLineRect = new Rect(initialLayoutLoc, Vector2D.Zero);

      int widgetsInCurLine = 0;
      foreach (var widget in children.Where(w => w.IsActive))
      {
        var curWidgetSize = widget.LocalRect.Size;
        var nextChildRect = new Rect(
          GetNextChildLoc(curLineRect, curWidgetSize, firstIter ? Vector2D.Zero : widgetPadding),
          curWidgetSize);
        // The line rect as it would be if this widget joined it. Rect.BoundRects builds it from
        // the line and the widget.
        var potentialCurLineRect = Rect.BoundRects(curLineRect, nextChildRect);
        if (!firstIter && ((_wrap && ShouldWrapToNextLine(potentialCurLineRect, containerRect))
          || widgetsInCurLine >= _maxPerLine))
        {
          // The new line starts as a zero-size rect placed past the finished line's full
          // cross-axis size. The widget is then placed against it with no padding, just as the
          // first widget was placed against the corner.
          curLineRect = new Rect(GetStartOfNextLine(curLineRect, widgetPadding), Vector2D.Zero);
          nextChildRect = new Rect(GetNextChildLoc(curLineRect, curWidgetSize, Vector2D.Zero), curWidgetSize);
          curLineRect = Rect.BoundRects(curLineRect, nextChildRect);
          // Reset to 0 and then incremented below, so after a break the count is 1 for the widget
          // that opened the line.
          widgetsInCurLine = 0;
        }
        else
        {
          curLineRect = potentialCurLineRect;
        }
        firstIter = false;
        widget.LocalRect = nextChildRect;
        ++widgetsInCurLine;
      }
    }

    /// <summary>
    /// No widget suppress stuff with tile layout.
    /// </summary>
    /// <param name="widget">Widget to check.</param>
    /// <returns>False.</returns>
    public bool ShouldSuppressAutoWidth(Widget widget)
    {
      return false;
    }

    /// <summary>
    /// No widget suppress stuff with tile layout.
    /// </summary>
    /// <param name="widget">Widget to check.</param>
    /// <returns>False.</returns>
    public bool ShouldSuppressAutoHeight(Widget widget)
    {
      return false;
    }

    private Vector2D GetInitialLayoutLocation(Rect containerRect)
    {
      // Both the horizontal and the vertical flow of each corner start from that corner.
      switch (_direction)
      {
        case LayoutDirection.TopLeftHorizontal:
        case LayoutDirection.TopLeftVertical:
          return containerRect.TopLeftCorner;

        case LayoutDirection.TopRightHorizontal:
        case LayoutDirection.TopRightVertical:
          return containerRect.TopRightCorner;

        case LayoutDirection.BottomLeftHorizontal:
        case LayoutDirection.BottomLeftVertical:
          return containerRect.BottomLeftCorner;

        case LayoutDirection.BottomRightHorizontal:
        case LayoutDirection.BottomRightVertical:
          return containerRect.BottomRightCorner;

        default:
          throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
      }
    }

    private Vector2D GetNextChildLoc(Rect curLineRect, Vector2D childSize, Vector2D widgetPadding)
    {
      // For flows from the right, the child's width is subtracted so its right edge ends up
      // padding.X left of the line. For flows from the bottom, its height is subtracted so its
      // bottom edge lines up with the line's bottom.
      switch (_direction)
      {
        case LayoutDirection.TopLeftHorizontal:
          return new Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Top);
        case LayoutDirection.TopLeftVertical:
          return new Vector2D(curLineRect.Left, curLineRect.Bottom + widgetPadding.Y);

        case LayoutDirection.TopRightHorizontal:
          return new Vector2D(curLineRect.Left - widgetPadding.X - childSize.X, curLineRect.Top);
        case LayoutDirection.TopRightVertical:
          // Widgets in a column flowing from the top right line up by their right edges.
          return new Vector2D(curLineRect.Right - childSize.X, curLineRect.Bottom + widgetPadding.Y);

        case LayoutDirection.BottomLeftHorizontal:
          return new Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Bottom - childSize.Y);
        case LayoutDirection.BottomLeftVertical:
          // The child goes above the column: its bottom edge ends up padding.Y above the column's
          // top.
          return new Vector2D(curLineRect.Left, curLineRect.Top - widgetPadding.Y - childSize.Y);

        case LayoutDirection.BottomRightHorizontal:
          return new Vector2D(curLineRect.Left - widgetPadding.X - childSize.X, curLineRect.Bottom - childSize.Y);
        case LayoutDirection.BottomRightVertical:
          return new Vector2D(curLineRect.Right - childSize.X, curLineRect.Top - widgetPadding.Y - childSize.Y);

        default:
          throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
      }
    }

    /// <summary>
    /// Compares only the line's extent along the flow axis with the container's. Example: container
    /// width 100, padding.X 10 and widgets 40 wide give line widths of 40 and 90, then 140 &gt; 100
    /// for the third widget, so it wraps.
    /// </summary>
    private bool ShouldWrapToNextLine(Rect curLineRect, Rect containerRect)
    {
      switch (_direction)
      {
        case LayoutDirection.TopLeftHorizontal:
        case LayoutDirection.TopRightHorizontal:
        case LayoutDirection.BottomLeftHorizontal:
        case LayoutDirection.BottomRightHorizontal:
          return curLineRect.Width > containerRect.Width;

        case LayoutDirection.TopLeftVertical:
        case LayoutDirection.TopRightVertical:
        case LayoutDirection.BottomLeftVertical:
        case LayoutDirection.BottomRightVertical:
          return curLineRect.Height > containerRect.Height;

        default:
          throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
      }
    }

    private Vector2D GetStartOfNextLine(Rect curLineRect, Vector2D widgetPadding)
    {
      // Each new line keeps the line's starting edge and moves past its full cross-axis size plus
      // padding. Because the line rect grows to fit its largest widget, the next line clears the
      // tallest widget in a row or the widest in a column.
      switch (_direction)
      {
        case LayoutDirection.TopLeftHorizontal:
          return new Vector2D(curLineRect.Left, curLineRect.Bottom + widgetPadding.Y);
        case LayoutDirection.TopLeftVertical:
          return new Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Top);

        case LayoutDirection.TopRightHorizontal:
          return new Vector2D(curLineRect.Right, curLineRect.Bottom + widgetPadding.Y);
        case LayoutDirection.TopRightVertical:
          return new Vector2D(curLineRect.Left - widgetPadding.X, curLineRect.Top);

        case LayoutDirection.BottomLeftHorizontal:
          // Lines that start at the bottom stack upward, so the new line begins padding.Y above
          // the finished line's top.
          return new Vector2D(curLineRect.Left, curLineRect.Top - widgetPadding.Y);
        case LayoutDirection.BottomLeftVertical:
          return new Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Bottom);

        case LayoutDirection.BottomRightHorizontal:
          return new Vector2D(curLineRect.Right, curLineRect.Top - widgetPadding.Y);
        case LayoutDirection.BottomRightVertical:
          return new Vector2D(curLineRect.Left - widgetPadding.X, curLineRect.Bottom);

        default:
          throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
      }
    }
  }
}
