/*
 * Tiles the active child widgets in lines that begin at one container corner and run horizontally
 * or vertically. Widget sizes are kept; only positions change. DoLayout keeps a rectangle for the
 * current line, which starts with zero size at the corner. GetNextChildLoc places each child next
 * to that rectangle. A new line starts, via GetStartOfNextLine, when wrap is on and the grown line
 * would be longer than the container, or when the line already holds maxPerLine widgets.
 */
using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Gui.Layout
{
	public partial class LayoutTileAlgorithm
	{
		public LayoutTileAlgorithm(LayoutDirection direction, bool wrap, int maxPerLine = int.MaxValue)
		{
			_direction = direction;
			_wrap = wrap;
			_maxPerLine = maxPerLine;
		}

		public void DoLayout(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
		{
			if (children == null)
			{
				throw new ArgumentNullException("children");
			}
			// Marks the first widget. It is placed with no padding and is never moved to a new
			// line, so a widget larger than the container is still placed.
			bool flag = true;
			Vector2D initialLayoutLocation = GetInitialLayoutLocation(containerRect);
			Rect rect = new Rect(initialLayoutLocation, Vector2D.Zero);
			// Counts the widgets on the current line. Because the count is checked before the
			// widget is added, maxPerLine 3 sends the fourth widget to a new line. A value of 0 or
			// less puts every widget after the first on a line of its own.
			int num = 0;
			foreach (Widget item in children.Where(w => w.IsActive))
			{
				Vector2D size = item.LocalRect.Size;
				Rect rect2 = new Rect(GetNextChildLoc(rect, size, flag ? Vector2D.Zero : widgetPadding), size);
				Rect rect3 = Rect.BoundRects(rect, rect2);
				// The wrap test looks at the line rect grown to include the candidate. If the
				// widget then moves, it is placed again flush at the start of the new line, with
				// no padding.
				if (!flag && ((_wrap && ShouldWrapToNextLine(rect3, containerRect)) || num >= _maxPerLine))
				{
					// The next line is measured from the previous line's rect, which does not
					// include the candidate widget.
					rect = new Rect(GetStartOfNextLine(rect, widgetPadding), Vector2D.Zero);
					rect2 = new Rect(GetNextChildLoc(rect, size, Vector2D.Zero), size);
					rect = Rect.BoundRects(rect, rect2);
					num = 0;
				}
				else
				{
					rect = rect3;
				}
				flag = false;
				item.LocalRect = rect2;
				num++;
			}
		}

		public bool ShouldSuppressAutoWidth(Widget widget)
		{
			return false;
		}

		public bool ShouldSuppressAutoHeight(Widget widget)
		{
			return false;
		}

		private Vector2D GetInitialLayoutLocation(Rect containerRect)
		{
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

		/// <summary>
		/// Padding is added on the side facing the line, and right or bottom anchored directions
		/// subtract the child's size. Example: TopRightHorizontal with the line's left edge at 200,
		/// padding 10 and a child 30 wide gives X 160.
		/// </summary>
		private Vector2D GetNextChildLoc(Rect curLineRect, Vector2D childSize, Vector2D widgetPadding)
		{
			switch (_direction)
			{
				case LayoutDirection.TopLeftHorizontal:
					return new Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Top);
				case LayoutDirection.TopLeftVertical:
					return new Vector2D(curLineRect.Left, curLineRect.Bottom + widgetPadding.Y);
				case LayoutDirection.TopRightHorizontal:
					return new Vector2D(curLineRect.Left - widgetPadding.X - childSize.X, curLineRect.Top);
				case LayoutDirection.TopRightVertical:
					return new Vector2D(curLineRect.Right - childSize.X, curLineRect.Bottom + widgetPadding.Y);
				case LayoutDirection.BottomLeftHorizontal:
					return new Vector2D(curLineRect.Right + widgetPadding.X, curLineRect.Bottom - childSize.Y);
				case LayoutDirection.BottomLeftVertical:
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
		/// Only the line's length along its own axis is compared, not its position, so a line that
		/// starts inside the container wraps once it is longer than the container.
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

		/// <summary>
		/// Horizontal lines step down from top corners or up from bottom corners, past the line
		/// plus padding. Vertical lines step right from left corners or left from right corners.
		/// The anchoring corner coordinate is kept on the other axis.
		/// </summary>
		private Vector2D GetStartOfNextLine(Rect curLineRect, Vector2D widgetPadding)
		{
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
