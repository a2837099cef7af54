/*
 * Positions children through an interchangeable ILayoutAlgorithm and reports a desired size built
 * from the children's desired rects. Changes call SetNeedsLayout, which queues one OnLayout
 * callback before the next input or draw. OnLayout hands the active, non-ignored children and the
 * client-relative area to the algorithm. While no algorithm is set, nothing is scheduled, no
 * child's auto size is suppressed, and desired size and invalidation fall back to the base
 * behavior.
 */
using System;
using System.Collections.Generic;

using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Children {
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetLayoutChildren<TChild> : WidgetChildren<TChild>
	where TChild : Widget {
		public ILayoutAlgorithm LayoutAlgorithm {
			get { return this.p_layoutAlgorithm; }
			set {
				// Clearing the algorithm schedules nothing; a layout that is already queued only
				// clears its flag in OnLayout.
				if(value != this.p_layoutAlgorithm) {
					this.p_layoutAlgorithm = value;

					if(this.p_layoutAlgorithm != null) {
						this.SetNeedsLayout();
					}
				}
			}
		}

		[Serialize(Optional = true)]
		public Vector2D WidgetPadding {
			get { return this.p_widgetPadding; }
			set {
				if(!value.Equals(this.p_widgetPadding)) {
					this.p_widgetPadding = value;

					// Without an algorithm the padding is only stored; it takes effect in the pass
					// that assigning an algorithm schedules.
					if(this.LayoutAlgorithm != null) {
						this.SetNeedsLayout();
					}
				}
			}
		}

		public WidgetLayoutChildren(IRectProvider rectProvider) : base(rectProvider) {
			this.ClientScreenRectSizeChanged += this.OnClientSizeChanged;

			this.ChildAdded += this.OnChildAdded;
			this.ChildRemoved += this.OnChildRemoved;
			this.ChildOrderChanged += this.OnChildForcedLayout;
		}

		public void CopySettingsFrom<T>(WidgetLayoutChildren<T> other) where T : Widget {
			if(other == null) {
				throw new ArgumentNullException(nameof(other));
			}

			base.CopySettingsFrom(other);

			// Both values go through their setters, so a differing algorithm or padding schedules
			// a layout.
			this.LayoutAlgorithm = other.LayoutAlgorithm;
			this.WidgetPadding = other.WidgetPadding;
		}

		protected override bool SuppressChildAutoWidth(Widget widget) {
			// With no algorithm, no child's auto width or height is overridden.
			return this.LayoutAlgorithm?.ShouldSuppressAutoWidth(widget) ?? false;
		}

		protected override bool SuppressChildAutoHeight(Widget widget) {
			return this.LayoutAlgorithm?.ShouldSuppressAutoHeight(widget) ?? false;
		}

		private void OnClientSizeChanged(object sender, RectEventArgs e) {
			if(this.LayoutAlgorithm != null && IsSignificantChange(e.OldRect?.Size, e.NewRect?.Size)) {
				this.SetNeedsLayout();
			}
		}

		private void OnChildAdded(object sender, ChildEventArgs<TChild> e) {
			TChild child = e.Child;

			child.LocalRectChanged += this.OnChildLocalRectChanged;
			child.SelfActivated += this.OnChildForcedLayout;
			child.SelfDeactivated += this.OnChildForcedLayout;
			child.IgnoreInLayoutChanged += this.OnChildForcedLayout;

			// Lets a child's changing desired size invalidate this container's desired size.
			child.AutoSize.DesiredScreenWidthPotentiallyChanged += this.OnChildDesiredWidthPotentiallyChanged;
			child.AutoSize.DesiredScreenHeightPotentiallyChanged += this.OnChildDesiredHeightPotentiallyChanged;

			if(this.LayoutAlgorithm != null) {
				this.SetNeedsLayout();
			}
		}

		private void OnChildRemoved(object sender, ChildEventArgs<TChild> e) {
			TChild child = e.Child;

			child.LocalRectChanged -= this.OnChildLocalRectChanged;
			child.SelfActivated -= this.OnChildForcedLayout;
			child.SelfDeactivated -= this.OnChildForcedLayout;
			child.IgnoreInLayoutChanged -= this.OnChildForcedLayout;

			// Mirrors OnChildAdded, so removed children no longer raise layouts or invalidations
			// here.
			child.AutoSize.DesiredScreenWidthPotentiallyChanged -= this.OnChildDesiredWidthPotentiallyChanged;
			child.AutoSize.DesiredScreenHeightPotentiallyChanged -= this.OnChildDesiredHeightPotentiallyChanged;

			if(this.LayoutAlgorithm != null) {
				this.SetNeedsLayout();
			}
		}

		private void OnChildLocalRectChanged(object sender, RectEventArgs e) {
			if(this.LayoutAlgorithm != null && IsSignificantChange(e.OldRect, e.NewRect)) {
				this.SetNeedsLayout();
			}
		}

		private void OnChildForcedLayout(object sender, EventArgs e) {
			if(this.LayoutAlgorithm != null) {
				this.SetNeedsLayout();
			}
		}

		private void OnChildDesiredWidthPotentiallyChanged(object sender, EventArgs e) {
			// The sender is the child's auto-size controller. Only children with auto width
			// enabled invalidate this container's desired width, and they do it through the base
			// method because the override below drops the call while active.
			WidgetAutoSizeController autoSize = (WidgetAutoSizeController)sender;
			if(autoSize.AutoWidthMode != WidthAutoMode.Disabled) {
				base.InvalidateDesiredWidth();
			}
		}

		private void OnChildDesiredHeightPotentiallyChanged(object sender, EventArgs e) {
			WidgetAutoSizeController autoSize = (WidgetAutoSizeController)sender;
			if(autoSize.AutoHeightMode != HeightAutoMode.Disabled) {
				base.InvalidateDesiredHeight();
			}
		}

		private void SetNeedsLayout() {
			if(!this._needsLayout) {
				this._needsLayout = true;
				this.AddOneTimePreGuiInputOrDrawCallback(this.OnLayout, acceptDuplicate: true, priority: 200);
			}
		}

		private void OnLayout() {
			// Returns at once if the flag was already cleared.
			if(!this._needsLayout) {
				return;
			}

			if(this.LayoutAlgorithm != null) {
				// The algorithm works in client-relative space, with the origin at zero.
				Rect r = new Rect(Vector2D.Zero, this.ClientScreenRect.Size);
				this.LayoutAlgorithm.DoLayout(this.GetChildrenForLayout(), r, this.WidgetPadding);

				this._needsLayout = false;

				base.InvalidateDesiredWidth();
				base.InvalidateDesiredHeight();
				base.InvalidateContentsBounds();
			} else {
				// Without an algorithm the pass is dropped and children keep their rects.
				this._needsLayout = false;
			}
		}

		/// <summary>
		/// Yields lazily, so the children are read while the algorithm enumerates them.
		/// </summary>
		private IEnumerable<Widget> GetChildrenForLayout() {
			foreach(TChild child in this) {
				if(child.SelfActive && !child.IgnoreInLayout) {
					yield return child;
				}
			}
		}

		protected override void InvalidateDesiredWidth() {
			// With an algorithm set and the container active, desired size is invalidated only by
			// OnLayout or by a child's auto-size change.
			if(this.LayoutAlgorithm == null || !this.SelfActive) {
				base.InvalidateDesiredWidth();
			}
		}

		protected override void InvalidateDesiredHeight() {
			if(this.LayoutAlgorithm == null || !this.SelfActive) {
				base.InvalidateDesiredHeight();
			}
		}

		/// <summary>
		/// Contents bounds are invalidated only from OnLayout, through the base call.
		/// </summary>
		protected override void InvalidateContentsBounds() {}

		protected override Vector2D CalculateDesiredSizes() {
			if(this.LayoutAlgorithm == null) {
				return base.CalculateDesiredSizes();
			}

			// Starts as null, so when no active child has a desired rect the content size is zero.
			// Child rects (0,0,40,20) and (50,10,30,30) bound to 80 by 40.
			Rect? desiredChildContentBounds = null;

			foreach(TChild child in this) {
				// Only children reported as IsActive count here.
				if(!child.IsActive) {
					continue;
				}

				Rect? childDesiredRect = GetChildDesiredRect(child);

				if(childDesiredRect.HasValue) {
					if(!desiredChildContentBounds.HasValue) {
						desiredChildContentBounds = childDesiredRect;
					} else {
						desiredChildContentBounds = Rect.BoundRects(desiredChildContentBounds.Value, childDesiredRect.Value);
					}
				}
			}

			float desiredContentWidth = desiredChildContentBounds?.Width ?? 0, desiredContentHeight = desiredChildContentBounds?.Height ?? 0;
			return new Vector2D(
				desiredContentWidth + this.ClipPadding.Left + this.ClipPadding.Right + this.BorderPadding.Left + this.BorderPadding.Right,
				desiredContentHeight + this.ClipPadding.Top + this.ClipPadding.Bottom + this.BorderPadding.Top + this.BorderPadding.Bottom
			);
		}
	}
}
