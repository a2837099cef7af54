/*
 * Stacks the active child widgets one after another in one of four directions. Each widget keeps
 * its size along the stacking axis and is stretched to fill the container on the other axis. There
 * is no wrapping and no bounds check, so a long stack can run past the container. The
 * ShouldSuppressAuto methods return true for exactly the axis this layout overwrites. Any
 * direction other than the four stacking ones throws NotSupportedException.
 */
using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Gui.Layout
{
	public partial class LayoutStretchAlgorithm
	{
		public LayoutStretchAlgorithm(LayoutDirection layoutDirection)
		{
			_direction = layoutDirection;
		}

		public void DoLayout(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
		{
			// The null check runs before the direction is looked at, so null children throw
			// ArgumentNullException even for an unsupported direction.
			if (children == null)
			{
				throw new ArgumentNullException("children");
			}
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
		/// Top-to-bottom and bottom-to-top layouts set every widget's width, so only those two
		/// report true here.
		/// </summary>
		public bool ShouldSuppressAutoWidth(Widget widget)
		{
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

		public bool ShouldSuppressAutoHeight(Widget widget)
		{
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

		private static void DoLayoutTopToBottom(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
		{
			// Example: container top 0, widget heights 20 and 30, padding 4 give Y values of 0 and
			// 24.
			float num = containerRect.Top;
			foreach (Widget item in children.Where(w => w.IsActive))
			{
				Rect localRect = item.LocalRect;
				localRect.X = containerRect.Left;
				localRect.Width = containerRect.Width;
				localRect.Y = num;
				num += localRect.Height + widgetPadding.Y;
				item.LocalRect = localRect;
			}
		}

		private static void DoLayoutBottomToTop(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
		{
			// Example: container bottom 100, a 20-tall widget then a 30-tall one with padding 4
			// give Y values of 80 and 46. The cursor moves to 76 after the first widget.
			float num = containerRect.Bottom;
			foreach (Widget item in children.Where(w => w.IsActive))
			{
				Rect localRect = item.LocalRect;
				localRect.X = containerRect.Left;
				localRect.Width = containerRect.Width;
				localRect.Y = num - localRect.Height;
				num -= localRect.Height + widgetPadding.Y;
				item.LocalRect = localRect;
			}
		}

		private static void DoLayoutLeftToRight(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
		{
			float num = containerRect.Left;
			foreach (Widget item in children.Where(w => w.IsActive))
			{
				Rect localRect = item.LocalRect;
				localRect.X = num;
				localRect.Y = containerRect.Top;
				localRect.Height = containerRect.Height;
				num += localRect.Width + widgetPadding.X;
				item.LocalRect = localRect;
			}
		}

		private static void DoLayoutRightToLeft(IEnumerable<Widget> children, Rect containerRect, Vector2D widgetPadding)
		{
			float num = containerRect.Right;
			foreach (Widget item in children.Where(w => w.IsActive))
			{
				Rect localRect = item.LocalRect;
				// The widget's right edge is set to the cursor, so the first widget touches the
				// container's right side.
				localRect.X = num - localRect.Width;
				localRect.Y = containerRect.Top;
				localRect.Height = containerRect.Height;
				num -= localRect.Width + widgetPadding.X;
				item.LocalRect = localRect;
			}
		}
	}
}
