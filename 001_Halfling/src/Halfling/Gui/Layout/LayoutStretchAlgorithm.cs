/*
 * Stacks the active children one after another along the chosen direction, stretching each to fill
 * the container across that direction. DoLayout picks one of four stacking methods by direction.
 * Each method moves a cursor from one container edge, places a widget against it, then advances it
 * by the widget's own size plus padding. The ShouldSuppress methods report which dimension
 * DoLayout overwrites for the current direction. Widgets keep their size along the stacking
 * direction, and nothing limits them to the container's far edge.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Gui.Layout
{
  /// <summary>
  /// A layout algorithm that stretches the children widgets.
  /// </summary>
  public partial class LayoutStretchAlgorithm
  {
    /// <summary>
    /// Create a new stretch layout algorithm.
    /// </summary>
    /// <param name="layoutDirection">How to stretch the widgets.</param>
    public LayoutStretchAlgorithm(LayoutDirection layoutDirection)
    {
      _direction = layoutDirection;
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
      // Passing null for children throws here, before any widget is touched.
      if (children == null)
        throw new ArgumentNullException("children");
      switch (_direction)
      {
        case LayoutDirection.TopToBottom:
          DoLayoutTopToBottom(children, containerRect, widgetPadding);
          break;
        case LayoutDirection.BottomToTop:
          DoLayoutBottomToTop(children, containerRect, widgetPadding);
          break;
        case LayoutDirection.LeftToRight:
          DoLayoutLeftToRight(children, containerRect, widgetPadding);
          break;
        case LayoutDirection.RightToLeft:
          DoLayoutRightToLeft(children, containerRect, widgetPadding);
          break;
        default:
          throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
      }
    }

    /// <summary>
    /// Suppress auto widths on the widget?
    /// </summary>
    public bool ShouldSuppressAutoWidth(Widget widget)
    {
      // Returns true exactly for the vertical directions, where DoLayout sets every widget's width
      // to the container width. The widget argument is not consulted.
      switch (_direction)
      {
        case LayoutDirection.TopToBottom:
        case LayoutDirection.BottomToTop:
          return true;

        case LayoutDirection.LeftToRight:
        case LayoutDirection.RightToLeft:
          return false;

        default:
          throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
      }
    }

    /// <summary>
    /// Suppress auto heights on the widget?
    /// </summary>
    public bool ShouldSuppressAutoHeight(Widget widget)
    {
      // Returns true exactly for the horizontal directions, where DoLayout sets every widget's
      // height to the container height.
      switch (_direction)
      {
        case LayoutDirection.TopToBottom:
        case LayoutDirection.BottomToTop:
          return false;

        case LayoutDirection.LeftToRight:
        case LayoutDirection.RightToLeft:
          return true;

        default:
          throw new NotSupportedException(string.Format("Unknown LayoutDirection '{0}'.", _direction));
      }
    }

    /// <summary>
    /// Each widget is moved to the container's left edge and given the full container width, while
    /// keeping its own height.
    /// </summary>
    private static void DoLayoutTopToBottom(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
    {
      var curTop = containerRect.Top;
      foreach (var widget in children.Where(w => w.IsActive))
      {
        var widgetRect = widget.LocalRect;
        widgetRect.X = containerRect.Left;
        widgetRect.Width = containerRect.Width;
        widgetRect.Y = curTop;
        // Example: container top 0, padding.Y 5, heights 30 and 20 give Y values of 0 and 35.
        curTop += widgetRect.Height + widgetPadding.Y;
        widget.LocalRect = widgetRect;
      }
    }

    /// <summary>
    /// The cursor starts at the container's bottom edge and moves upward, so the first widget ends
    /// up lowest.
    /// </summary>
    private static void DoLayoutBottomToTop(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
    {
      var curTop = containerRect.Bottom;
      foreach (var widget in children.Where(w => w.IsActive))
      {
        var widgetRect = widget.LocalRect;
        widgetRect.X = containerRect.Left;
        widgetRect.Width = containerRect.Width;
        // Each widget's bottom edge sits on the cursor. Example: bottom 200, height 30 and
        // padding.Y 5 give Y 170, with the cursor moving to 165.
        widgetRect.Y = curTop - widgetRect.Height;
        curTop -= widgetRect.Height + widgetPadding.Y;
        widget.LocalRect = widgetRect;
      }
    }

    /// <summary>
    /// Each widget is moved to the container's top edge and given the full container height. Widths
    /// are kept, and widgets run rightward with padding.X between them.
    /// </summary>
    private static void DoLayoutLeftToRight(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
    {
      var curLeft = containerRect.Left;
      foreach (var widget in children.Where(w => w.IsActive))
      {
        var widgetRect = widget.LocalRect;
        widgetRect.X = curLeft;
        widgetRect.Y = containerRect.Top;
        widgetRect.Height = containerRect.Height;
        curLeft += widgetRect.Width + widgetPadding.X;
        widget.LocalRect = widgetRect;
      }
    }

    private static void DoLayoutRightToLeft(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
    {
      var curLeft = containerRect.Right;
      foreach (var widget in children.Where(w => w.IsActive))
      {
        var widgetRect = widget.LocalRect;
        // The cursor marks each widget's right edge, so widgets run leftward from the container's
        // right edge and the first one is rightmost.
        widgetRect.X = curLeft - widgetRect.Width;
        widgetRect.Y = containerRect.Top;
        widgetRect.Height = containerRect.Height;
        curLeft -= widgetRect.Width + widgetPadding.X;
        widget.LocalRect = widgetRect;
      }
    }
  }
}
