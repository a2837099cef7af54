/*
 * Lays out the active child widgets in rows or columns and centers each one on the container. It
 * can anchor them at the container's middle or at one of its edges. DoLayout groups the children
 * with GetRows or GetColumns into RowOrColumn lines, wrapping only when wrap is on. It then hands
 * the lines to one of four Center* methods, which walk them in order and write each widget's X and
 * Y. Widget sizes are read but never changed. Widgets whose IsActive is false are skipped and keep
 * their old position.
 */
using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Gui.Layout
{
	public partial class LayoutCenterAlgorithm
	{
		/// <summary>
		/// One line of widgets with its running extent. As a row, Width is the sum of the widget
		/// widths plus one padding between each pair, and Height is the tallest widget. As a column
		/// the two roles swap, so each instance should grow through only one of the two Add
		/// methods.
		/// </summary>
		private class RowOrColumn
		{
			public List<Widget> Widgets
			{
				get;
			}

			public float Width
			{
				get;
				private set;
			}

			public float Height
			{
				get;
				private set;
			}

			/// <summary>
			/// The line starts at the first widget's own size, so a line holding one widget has no
			/// padding counted.
			/// </summary>
			public RowOrColumn(Widget firstWidget)
			{
				Widgets = new List<Widget>();
				Vector2D size = firstWidget.LocalRect.Size;
				Width = size.X;
				Height = size.Y;
				Widgets.Add(firstWidget);
			}

			/// <summary>
			/// Example: a row 50 wide and 20 tall, given a 30x40 widget and padding 5, becomes 85
			/// wide and 40 tall.
			/// </summary>
			public void AddToRow(Widget widget, float widgetXPadding)
			{
				Vector2D size = widget.LocalRect.Size;
				Width += size.X + widgetXPadding;
				Height = Mathx.Max(Height, size.Y);
				Widgets.Add(widget);
			}

			/// <summary>
			/// Example: a column 50 wide and 20 tall, given a 30x40 widget and padding 5, stays 50
			/// wide and becomes 65 tall.
			/// </summary>
			public void AddToColumn(Widget widget, float widgetYPadding)
			{
				Vector2D size = widget.LocalRect.Size;
				Width = Mathx.Max(Width, size.X);
				Height += size.Y + widgetYPadding;
				Widgets.Add(widget);
			}
		}

		public LayoutCenterAlgorithm(LayoutArrangement arrangement, bool wrap)
		{
			_arrangement = arrangement;
			_wrap = wrap;
		}

		/// <summary>
		/// MiddleByRow and MiddleByColumn shift the start back by half the total line extent so the
		/// block of lines sits around the container center. The edge arrangements start the first
		/// line flush with that edge and center each line on the other axis.
		/// </summary>
		public void DoLayout(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
		{
			switch (_arrangement)
			{
				case LayoutArrangement.MiddleByRow:
				{
					List<RowOrColumn> rows = GetRows(children, containerRect.Width, widgetPadding, out float num);
					Vector2D center = containerRect.Center;
					// The total height includes padding after every row, the last one too.
					// Example: rows 20 and 30 tall with padding 10 give a total of 70. With a
					// center Y of 100, the first row's top lands at 65 and the second row's top at
					// 95.
					center.Y -= num / 2f;
					CenterRowsDownward(rows, center, widgetPadding);
					break;
				}
				case LayoutArrangement.MiddleByColumn:
				{
					List<RowOrColumn> cols = GetColumns(children, containerRect.Height, widgetPadding, out float num5);
					Vector2D center4 = containerRect.Center;
					center4.X -= num5 / 2f;
					CenterColumnsRightward(cols, center4, widgetPadding);
					break;
				}
				case LayoutArrangement.Left:
				{
					List<RowOrColumn> cols2 = GetColumns(children, containerRect.Height, widgetPadding, out float _);
					// Columns begin at the left edge and run rightward, each one centered on the
					// container's vertical midpoint.
					Vector2D center3 = new Vector2D(containerRect.Left, containerRect.Y + containerRect.Height / 2f);
					CenterColumnsRightward(cols2, center3, widgetPadding);
					break;
				}
				case LayoutArrangement.Right:
				{
					List<RowOrColumn> cols3 = GetColumns(children, containerRect.Height, widgetPadding, out float _);
					// The first column's right edge touches the container's right edge, and later
					// columns are placed further to the left.
					Vector2D center2 = new Vector2D(containerRect.Right, containerRect.Y + containerRect.Height / 2f);
					CenterColumnsLeftward(cols3, center2, widgetPadding);
					break;
				}
				case LayoutArrangement.Top:
				{
					List<RowOrColumn> rows2 = GetRows(children, containerRect.Width, widgetPadding, out float _);
					Vector2D center7 = new Vector2D(containerRect.X + containerRect.Width / 2f, containerRect.Top);
					CenterRowsDownward(rows2, center7, widgetPadding);
					break;
				}
				case LayoutArrangement.Bottom:
				{
					List<RowOrColumn> rows3 = GetRows(children, containerRect.Width, widgetPadding, out float _);
					// The first row built sits on the bottom edge, and later rows stack above it.
					Vector2D center6 = new Vector2D(containerRect.X + containerRect.Width / 2f, containerRect.Bottom);
					CenterRowsUpward(rows3, center6, widgetPadding);
					break;
				}
				default:
					throw new NotSupportedException(string.Format("Unknown LayoutArrangement '{0}'.", _arrangement));
			}
		}

		/// <summary>
		/// This algorithm never suppresses auto width or height for any widget.
		/// </summary>
		public bool ShouldSuppressAutoWidth(Widget widget)
		{
			return false;
		}

		public bool ShouldSuppressAutoHeight(Widget widget)
		{
			return false;
		}

		/// <summary>
		/// Rows are filled greedily in child order. totalHeight sums each row's height plus
		/// padding.Y, counting padding after the last row as well.
		/// </summary>
		private List<RowOrColumn> GetRows(IEnumerable<Widget> children, float containerWidth, Vector2D widgetPadding, out float totalHeight)
		{
			List<RowOrColumn> list = new List<RowOrColumn>();
			RowOrColumn rowOrColumn = null;
			totalHeight = 0f;
			foreach (Widget item in children.Where(w => w.IsActive))
			{
				// The first widget of a row never triggers a wrap, so a widget wider than the
				// container still gets a row of its own. Example: a row 80 wide, a 30-wide widget,
				// padding 5 and a container 100 wide give 115 > 100, so a new row starts.
				if (rowOrColumn == null || (_wrap && rowOrColumn.Width + item.LocalRect.Width + widgetPadding.X > containerWidth))
				{
					if (rowOrColumn != null)
					{
						totalHeight += rowOrColumn.Height + widgetPadding.Y;
					}
					rowOrColumn = new RowOrColumn(item);
					list.Add(rowOrColumn);
				}
				else
				{
					rowOrColumn.AddToRow(item, widgetPadding.X);
				}
			}
			// Rows are only added to the total when they are closed, so the still-open last row is
			// added here. With no active children the total stays 0.
			if (rowOrColumn != null)
			{
				totalHeight += rowOrColumn.Height + widgetPadding.Y;
			}
			return list;
		}

		private List<RowOrColumn> GetColumns(IEnumerable<Widget> children, float containerHeight, Vector2D widgetPadding, out float totalWidth)
		{
			List<RowOrColumn> list = new List<RowOrColumn>();
			RowOrColumn rowOrColumn = null;
			totalWidth = 0f;
			foreach (Widget item in children.Where(w => w.IsActive))
			{
				if (rowOrColumn == null || (_wrap && rowOrColumn.Height + item.LocalRect.Height + widgetPadding.Y > containerHeight))
				{
					if (rowOrColumn != null)
					{
						totalWidth += rowOrColumn.Width + widgetPadding.X;
					}
					rowOrColumn = new RowOrColumn(item);
					list.Add(rowOrColumn);
				}
				else
				{
					rowOrColumn.AddToColumn(item, widgetPadding.Y);
				}
			}
			if (rowOrColumn != null)
			{
				totalWidth += rowOrColumn.Width + widgetPadding.X;
			}
			return list;
		}

		private static void CenterRowsDownward(List<RowOrColumn> rows, Vector2D center, Vector2D widgetPadding)
		{
			float num = center.Y;
			foreach (RowOrColumn row in rows)
			{
				// Each row is centered on center.X, and its widgets are top-aligned at the row's
				// Y. A widget shorter than the row leaves a gap beneath it.
				float num2 = center.X - row.Width / 2f;
				foreach (Widget widget in row.Widgets)
				{
					Rect localRect = widget.LocalRect;
					localRect.X = num2;
					localRect.Y = num;
					widget.LocalRect = localRect;
					num2 += localRect.Width + widgetPadding.X;
				}
				num += row.Height + widgetPadding.Y;
			}
		}

		private static void CenterRowsUpward(List<RowOrColumn> rows, Vector2D center, Vector2D widgetPadding)
		{
			float num = center.Y;
			foreach (RowOrColumn row in rows)
			{
				float num2 = center.X - row.Width / 2f;
				foreach (Widget widget in row.Widgets)
				{
					Rect localRect = widget.LocalRect;
					localRect.X = num2;
					// Widgets are bottom-aligned at the cursor, and the cursor then moves up past
					// the row's tallest widget plus padding.
					localRect.Y = num - localRect.Height;
					widget.LocalRect = localRect;
					num2 += localRect.Width + widgetPadding.X;
				}
				num -= row.Height + widgetPadding.Y;
			}
		}

		private static void CenterColumnsRightward(List<RowOrColumn> cols, Vector2D center, Vector2D widgetPadding)
		{
			float num = center.X;
			foreach (RowOrColumn col in cols)
			{
				// Each column is centered on center.Y, and its widgets are left-aligned at the
				// column's X.
				float num2 = center.Y - col.Height / 2f;
				foreach (Widget widget in col.Widgets)
				{
					Rect localRect = widget.LocalRect;
					localRect.X = num;
					localRect.Y = num2;
					widget.LocalRect = localRect;
					num2 += localRect.Height + widgetPadding.Y;
				}
				num += col.Width + widgetPadding.X;
			}
		}

		private static void CenterColumnsLeftward(List<RowOrColumn> cols, Vector2D center, Vector2D widgetPadding)
		{
			float num = center.X;
			foreach (RowOrColumn col in cols)
			{
				float num2 = center.Y - col.Height / 2f;
				foreach (Widget widget in col.Widgets)
				{
					Rect localRect = widget.LocalRect;
					// Widgets are right-aligned at the cursor, and the cursor then moves left past
					// the column's widest widget plus padding.
					localRect.X = num - localRect.Width;
					localRect.Y = num2;
					widget.LocalRect = localRect;
					num2 += localRect.Height + widgetPadding.Y;
				}
				num -= col.Width + widgetPadding.X;
			}
		}
	}
}
