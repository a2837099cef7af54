/*
 * Positions the active children of a container around its middle or against the middle of one of
 * its edges, moving each widget without changing its size. DoLayout first groups the widgets into
 * rows or columns (GetRows or GetColumns), using RowOrColumn to add up each group's size with
 * padding. It then picks an anchor point from the container rect and hands the groups to one of
 * four placement methods, which stack rows down or up, or columns right or left, from that anchor.
 * Each group is centered across the stacking direction. Inactive children are skipped and keep
 * their current rect.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Gui.Layout
{
  /// <summary>
  /// A layout algorithm that places child widgets in the middle.
  /// </summary>
  public partial class LayoutCenterAlgorithm
  {
    /// <summary>
    /// Create a new center layout algorithm.
    /// </summary>
    /// <param name="arrangement">How to arrange the children (flow direction and center/justified).</param>
    /// <param name="wrap">Should the widgets wrap to a new row/column or be allowed to expand off the edge?</param>
    public LayoutCenterAlgorithm(LayoutArrangement arrangement, bool wrap)
    {
      _arrangement = arrangement;
      _wrap = wrap;
    }

    /// <summary>
    /// Layout the children widgets using the settings this layout algorithm was
    /// given when it was constructed.
    /// </summary>
    /// <param name="children">Widgets to layout.</param>
    /// <param name="containerRect">The rect centered on.</param>
    /// <param name="widgetPadding">Spacing between the children.</param>
    public void DoLayout(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
    {
      switch (_arrangement)
      {
        // Rows are stacked downward from a start point raised by half the summed row heights.
        // Example: rows 20 and 20 high with padding.Y 5 give a total of 50, so with the container
        // center at Y 100 the rows start at Y 75 and 100.
        case LayoutArrangement.MiddleByRow:
          float totalRowsHeight;
          var rows = GetRows(children, containerRect.Width, widgetPadding, out totalRowsHeight);
          var rowCenter = containerRect.Center;
          rowCenter.Y -= totalRowsHeight / 2;
          CenterRowsDownward(rows, rowCenter, widgetPadding);
          break;
        case LayoutArrangement.MiddleByColumn:
          float totalColsWidth;
          var cols = GetColumns(children, containerRect.Height, widgetPadding, out totalColsWidth);
          var colCenter = containerRect.Center;
          colCenter.X -= totalColsWidth / 2;
          CenterColumnsRightward(cols, colCenter, widgetPadding);
          break;
        // Columns start at the container's left edge and run rightward, each centered vertically
        // on the container's middle. The out value is filled but not used for the anchor.
        case LayoutArrangement.Left:
          float maxColumnWidth;
          var colsAtLeft = GetColumns(children, containerRect.Height, widgetPadding, out maxColumnWidth);
          var centerAtLeftOfContainer = new Vector2D(containerRect.Left, containerRect.Y + containerRect.Height / 2.0f);
          CenterColumnsRightward(colsAtLeft, centerAtLeftOfContainer, widgetPadding);
          break;
        // Mirrors Left: the anchor is the middle of the right edge, and columns stack leftward
        // from it.
        case LayoutArrangement.Right:
          var centerAtRightOfContainer = new Vector2D(containerRect.Right, containerRect.Y + containerRect.Height / 2.0f);
          var colsAtRight = GetColumns(children, containerRect.Height, widgetPadding, out maxColumnWidth);
          CenterColumnsLeftward(colsAtRight, centerAtRightOfContainer, widgetPadding);
          break;
        // Rows hang from the middle of the top edge, each centered horizontally.
        case LayoutArrangement.Top:
          float maxRowHeight;
          var rowsAtTop = GetRows(children, containerRect.Width, widgetPadding, out maxRowHeight);
          var centerAtTopOfContainer = new Vector2D(containerRect.X + containerRect.Width / 2.0f, containerRect.Top);
          CenterRowsDownward(rowsAtTop, centerAtTopOfContainer, widgetPadding);
          break;
        // Rows stack upward from the middle of the bottom edge, so the first row collected ends up
        // lowest.
        case LayoutArrangement.Bottom:
          var rowsAtBottom = GetRows(children, containerRect.Width, widgetPadding, out maxRowHeight);
          var centerAtBottomOfContainer = new Vector2D(containerRect.X + containerRect.Width / 2.0f, containerRect.Bottom);
          CenterRowsUpward(rowsAtBottom, centerAtBottomOfContainer, widgetPadding);
          break;
        // Reached only by an arrangement value that none of the cases above handles.
        default:
          throw new NotSupportedException(string.Format("Unknown LayoutArrangement '{0}'.", _arrangement));
      }
    }
    
    /// <summary>
    /// No widget suppress stuff with center layout.
    /// </summary>
    /// <param name="widget">Widget to check.</param>
    /// <returns>False.</returns>
    public bool ShouldSuppressAutoWidth(Widget widget)
    {
      // DoLayout here only sets each child's X and Y and never its size, so this returns false for
      // every widget; ShouldSuppressAutoHeight below does the same.
      return false;
    }

    /// <summary>
    /// No widget suppress stuff with center layout.
    /// </summary>
    /// <param name="widget">Widget to check.</param>
    /// <returns>False.</returns>
    public bool ShouldSuppressAutoHeight(Widget widget)
    {
      return false;
    }

    /// <summary>
    /// Groups active children into rows in input order and reports through totalHeight the sum of
    /// row heights plus one padding.Y per row, the last row included.
    /// </summary>
    private List<RowOrColumn> GetRows(IEnumerable<Widget> children, float containerWidth,
      Vector2D widgetPadding, out float totalHeight)
    {
      var rows = new List<RowOrColumn>();
      RowOrColumn curRow = null;
      totalHeight = 0.0f;

      // Collect up all widgets into rows.
      foreach (var child in children.Where(w => w.IsActive))
      {
        // A row is started for the first widget and, when wrapping is on, whenever the widget
        // would push the row past containerWidth. Example: width 100, padding.X 10 and widgets 40
        // wide give 40, then 90, then 140 > 100, so the third widget starts a new row. A widget
        // that is wider than the container still gets a row of its own. With _wrap false, every
        // widget goes into one row.
        if (curRow == null || (_wrap && ((curRow.Width + child.LocalRect.Width + widgetPadding.X) > containerWidth)))
        {
          // A finished row's height counts only when a new row starts. The last row is added after
          // the loop.
          if (curRow != null)
            totalHeight += curRow.Height + widgetPadding.Y;
          curRow = new RowOrColumn(child);
          rows.Add(curRow);
          continue;
        }
        curRow.AddToRow(child, widgetPadding.X);
      }
      // With no active children, curRow stays null, so the list is empty and totalHeight stays 0.
      if (curRow != null)
        totalHeight += curRow.Height + widgetPadding.Y;
      return rows;
    }

    /// <summary>
    /// Same grouping as GetRows with the axes swapped. Wrapping compares the column height against
    /// containerHeight, and totalWidth adds each column's width plus padding.X.
    /// </summary>
    private List<RowOrColumn> GetColumns(IEnumerable<Widget> children, float containerHeight,
      Vector2D widgetPadding, out float totalWidth)
    {
      var cols = new List<RowOrColumn>();
      RowOrColumn curCol = null;
      totalWidth = 0.0f;

      // Collect up all widgets into columns.
      foreach (var child in children.Where(w => w.IsActive))
      {
        if (curCol == null || (_wrap && ((curCol.Height + child.LocalRect.Height + widgetPadding.Y) > containerHeight)))
        {
          if (curCol != null)
            totalWidth += curCol.Width + widgetPadding.X;
          curCol = new RowOrColumn(child);
          cols.Add(curCol);
          continue;
        }
        curCol.AddToColumn(child, widgetPadding.Y);
      }
      if (curCol != null)
        totalWidth += curCol.Width + widgetPadding.X;
      return cols;
    }

    /// <summary>
    /// Places rows top to bottom starting at center.Y. Each row is centered on center.X, and its
    /// widgets line up along the row's top edge.
    /// </summary>
    private static void CenterRowsDownward(List<RowOrColumn> rows, Vector2D center, Vector2D widgetPadding)
    {
      var y = center.Y;
      foreach (var row in rows)
      {
        // row.Width already includes the padding between its widgets, so subtracting half of it
        // centers the whole row.
        var x = center.X - row.Width / 2.0f;
        foreach (var child in row.Widgets)
        {
          var localRect = child.LocalRect;
          localRect.X = x;
          localRect.Y = y;
          child.LocalRect = localRect;
          x += localRect.Width + widgetPadding.X;
        }
        y += row.Height + widgetPadding.Y;
      }
    }

    /// <summary>
    /// Like CenterRowsDownward, but y marks the bottom edge of the current row, and each later row
    /// moves up by the previous row's height plus padding.
    /// </summary>
    private static void CenterRowsUpward(List<RowOrColumn> rows, Vector2D center, Vector2D widgetPadding)
    {
      var y = center.Y;
      foreach (var row in rows)
      {
        var x = center.X - row.Width / 2.0f;
        foreach (var child in row.Widgets)
        {
          var localRect = child.LocalRect;
          localRect.X = x;
          // Subtracting the widget's own height makes widgets line up by their bottom edges.
          localRect.Y = y - localRect.Height;
          child.LocalRect = localRect;
          x += localRect.Width + widgetPadding.X;
        }
        y -= row.Height + widgetPadding.Y;
      }
    }

    /// <summary>
    /// Places columns left to right from center.X. Each column is centered on center.Y, and its
    /// widgets line up along the column's left edge.
    /// </summary>
    private static void CenterColumnsRightward(List<RowOrColumn> cols, Vector2D center, Vector2D widgetPadding)
    {
      var x = center.X;
      foreach (var col in cols)
      {
        var y = center.Y - col.Height / 2.0f;
        foreach (var child in col.Widgets)
        {
          var localRect = child.LocalRect;
          localRect.X = x;
          localRect.Y = y;
          child.LocalRect = localRect;
          y += localRect.Height + widgetPadding.Y;
        }
        x += col.Width + widgetPadding.X;
      }
    }

    /// <summary>
    /// Like CenterColumnsRightward, but x marks the right edge of the current column, and columns
    /// advance leftward.
    /// </summary>
    private static void CenterColumnsLeftward(List<RowOrColumn> cols, Vector2D center, Vector2D widgetPadding)
    {
      var x = center.X;
      foreach (var col in cols)
      {
        var y = center.Y - col.Height / 2.0f;
        foreach (var child in col.Widgets)
        {
          var localRect = child.LocalRect;
          // Subtracting the widget's width makes widgets in the column line up by their right
          // edges.
          localRect.X = x - localRect.Width;
          localRect.Y = y;
          child.LocalRect = localRect;
          y += localRect.Height + widgetPadding.Y;
        }
        x -= col.Width + widgetPadding.X;
      }
    }

    private partial class RowOrColumn
    {
      /// <summary>
      /// A group starts with one widget, and its size equals that widget's size. More widgets are
      /// added only through AddToRow or AddToColumn.
      /// </summary>
      public RowOrColumn(Widget firstWidget)
      {
        Widgets = new List<Widget>();
        var initSize = firstWidget.LocalRect.Size;
        Width = initSize.X;
        Height = initSize.Y;
        Widgets.Add(firstWidget);
      }

      /// <summary>
      /// Width grows by the widget's width plus one gap, and Height is combined with the widget's
      /// height through Mathx.Max. Example: widgets 40 and 60 wide with gap 10 give a width of 110.
      /// </summary>
      public void AddToRow(Widget widget, float widgetXPadding)
      {
        var size = widget.LocalRect.Size;
        Width += size.X + widgetXPadding;
        Height = Mathx.Max(Height, size.Y);
        Widgets.Add(widget);
      }

      /// <summary>
      /// The column counterpart of AddToRow: Height grows by the widget's height plus one gap, and
      /// Width is combined through Mathx.Max.
      /// </summary>
      public void AddToColumn(Widget widget, float widgetYPadding)
      {
        var size = widget.LocalRect.Size;
        Width = Mathx.Max(Width, size.X);
        Height += size.Y + widgetYPadding;
        Widgets.Add(widget);
      }
    }
  }
}
