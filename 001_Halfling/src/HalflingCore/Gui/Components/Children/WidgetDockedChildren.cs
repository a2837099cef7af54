/*
 * Docks each active, non-ignored child in turn against one edge of the client area and publishes
 * the space left over as its own rect. Size, location, child and setting changes call
 * SetNeedsLayout, which sets a flag and queues one OnLayout callback before the next input or
 * draw, so many changes collapse into a single pass. OnLayout works in client-relative
 * coordinates, places children in enumeration order and stores what remains. RefreshRemainderRect
 * then pads that rect, moves it to screen space and hands it to _remainderRectProvider, whose rect
 * and events back both the Remainder* members and the IRectProvider members.
 */
using System;

using Halfling.Geometry;
using Halfling.Gui.Components.Rects;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Children {
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetDockedChildren<TChild> : WidgetChildren<TChild>, IRectProvider
	where TChild : Widget {
		/// <summary>
		/// Forwards to the inner remainder provider, so handlers see the padded, screen-space
		/// remainder rather than the client area.
		/// </summary>
		public event EventHandler<RectEventArgs> RemainderScreenRectChanged {
			add { this._remainderRectProvider.ScreenRectChanged += value; }
			remove { this._remainderRectProvider.ScreenRectChanged -= value; }
		}

		public event EventHandler<RectEventArgs> RemainderScreenRectLocationChanged {
			add { this._remainderRectProvider.ScreenRectLocationChanged += value; }
			remove { this._remainderRectProvider.ScreenRectLocationChanged -= value; }
		}

		public event EventHandler<RectEventArgs> RemainderScreenRectSizeChanged {
			add { this._remainderRectProvider.ScreenRectSizeChanged += value; }
			remove { this._remainderRectProvider.ScreenRectSizeChanged -= value; }
		}

		[Serialize(Optional = true)]
		public Vector2D WidgetPadding {
			get { return this.p_widgetPadding; }
			set {
				// Skipping equal values avoids queuing a layout pass that would change nothing.
				if(!value.Equals(this.p_widgetPadding)) {
					this.p_widgetPadding = value;
					this.SetNeedsLayout();
				}
			}
		}

		[Serialize(Optional = true)]
		public Borders RemainderPadding {
			get { return this.p_remainderPadding; }
			set {
				if(!value.Equals(this.p_remainderPadding)) {
					this.p_remainderPadding = value;
					// Remainder padding only shrinks the stored remainder, so the remainder rect
					// is recomputed without a new layout pass.
					this.RefreshRemainderRect();
				}
			}
		}

		public Rect RemainderScreenRect {
			get { return this._remainderRectProvider.ScreenRect; }
		}

		public WidgetDockedChildren(IRectProvider rectProvider) : base(rectProvider) {
			// Holds Rect.Zero until the first layout pass or location change fills it in.
			this._remainderRectProvider = new SimpleRectProvider(Rect.Zero, this);

			this.ClientScreenRectSizeChanged += this.OnClientSizeChanged;
			this.ClientScreenRectLocationChanged += this.OnClientLocationChanged;

			this.ChildAdded += this.OnChildAdded;
			this.ChildRemoved += this.OnChildRemoved;
			this.ChildOrderChanged += this.OnChildForcedLayout;
		}

		public void CopySettingsFrom<T>(WidgetDockedChildren<T> other) where T : Widget {
			if(other == null) {
				throw new ArgumentNullException(nameof(other));
			}

			// Both values go through their setters, so a copy that changes either one schedules a
			// layout or a remainder refresh, just as a direct assignment would.
			base.CopySettingsFrom(other);

			this.WidgetPadding = other.WidgetPadding;
			this.RemainderPadding = other.RemainderPadding;
		}

		/// <summary>
		/// Top and bottom children are given the full current width by GetWidgetDockedRect, so
		/// their own auto width is overridden.
		/// </summary>
		protected override bool SuppressChildAutoWidth(Widget widget) {
			switch(widget.DockMode) {
				case DockMode.Top:
				case DockMode.Bottom:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Left and right children are likewise given the full current height.
		/// </summary>
		protected override bool SuppressChildAutoHeight(Widget widget) {
			switch(widget.DockMode) {
				case DockMode.Left:
				case DockMode.Right:
					return true;

				default:
					return false;
			}
		}

		private void OnClientSizeChanged(object sender, RectEventArgs e) {
			if(IsSignificantChange(e.OldRect?.Size, e.NewRect?.Size)) {
				this.SetNeedsLayout();
			}
		}

		/// <summary>
		/// Child rects are client-relative, so a move only shifts the remainder in screen space and
		/// needs no layout pass.
		/// </summary>
		private void OnClientLocationChanged(object sender, RectEventArgs e) {
			this.RefreshRemainderRect();
		}

		private void OnChildAdded(object sender, ChildEventArgs<TChild> e) {
			TChild child = e.Child;

			child.LocalRectChanged += this.OnChildLocalRectChanged;
			// Activation, dock mode and the ignore flag decide whether and where a child takes
			// space, so they always relayout, while rect changes first pass the significance
			// check.
			child.SelfActivated += this.OnChildForcedLayout;
			child.SelfDeactivated += this.OnChildForcedLayout;
			child.DockModeChanged += this.OnChildForcedLayout;
			child.IgnoreInLayoutChanged += this.OnChildForcedLayout;

			this.SetNeedsLayout();
		}

		private void OnChildRemoved(object sender, ChildEventArgs<TChild> e) {
			TChild child = e.Child;

			// Unsubscribing the same handlers stops a removed child from triggering layouts here.
			child.LocalRectChanged -= this.OnChildLocalRectChanged;
			child.SelfActivated -= this.OnChildForcedLayout;
			child.SelfDeactivated -= this.OnChildForcedLayout;
			child.DockModeChanged -= this.OnChildForcedLayout;
			child.IgnoreInLayoutChanged -= this.OnChildForcedLayout;

			this.SetNeedsLayout();
		}

		private void OnChildLocalRectChanged(object sender, RectEventArgs e) {
			if(IsSignificantChange(e.OldRect, e.NewRect)) {
				this.SetNeedsLayout();
			}
		}

		private void OnChildForcedLayout(object sender, EventArgs e) {
			this.SetNeedsLayout();
		}

		private void SetNeedsLayout() {
			if(!this._needsLayout) {
				this._needsLayout = true;
				// The flag stays set until OnLayout runs, so later calls before then queue nothing
				// more.
				this.AddOneTimePreGuiInputOrDrawCallback(this.OnLayout, acceptDuplicate: true, priority: 200);
			}
		}

		private void OnLayout() {
			// Returns at once if the flag was already cleared.
			if(!this._needsLayout) {
				return;
			}

			Vector2D zero = Vector2D.Zero;
			Rect clientRelativeRect = new Rect(zero, this.ClientScreenRect.Size);
			Rect curRect = clientRelativeRect, remainderRect = clientRelativeRect;

			// Each child docks against the space left by earlier ones, so with a Left child
			// followed by a Top child, the top child starts to the right of the left one.
			foreach(TChild child in this) {
				if(!child.SelfActive || child.IgnoreInLayout) {
					continue;
				}

				Rect dockedRect, curRect2, remainderRect2;

				// GetWidgetDockedRect reads child.LocalRect, and the child's Rect setter may not
				// take the value as given, so the slot is recomputed from the same starting rects
				// until the assigned rect stays; only then do curRect and remainderRect advance.
				do {
					curRect2 = curRect;
					remainderRect2 = remainderRect;
					Rect widgetDockRect = this.GetWidgetDockedRect(ref curRect2, ref remainderRect2, child.DockMode, child.LocalRect);

					// Each edge of the docked slot is offset by the matching edge of the child's
					// LocalAnchorRect before it is assigned to child.Rect.
					dockedRect = Rect.FromEdges(
						widgetDockRect.Left - child.LocalAnchorRect.Left,
						widgetDockRect.Top - child.LocalAnchorRect.Top,
						widgetDockRect.Right - child.LocalAnchorRect.Right,
						widgetDockRect.Bottom - child.LocalAnchorRect.Bottom
					);

					child.Rect = dockedRect;
				} while(!child.Rect.Equals(dockedRect));

				curRect = curRect2;
				remainderRect = remainderRect2;
			}

			this._clientRelativeRemainderRect = remainderRect;
			this.RefreshRemainderRect();

			this._needsLayout = false;
			// Used space is the space docking consumed: a 200-wide client with one left child 50
			// wide leaves a 150-wide remainder, so _usedWidth is 50.
			this._usedWidth = this.ClientScreenRect.Width - remainderRect.Width;
			this._usedHeight = this.ClientScreenRect.Height - remainderRect.Height;

			// Calls the base versions directly because the overrides below drop these calls while
			// the container is active.
			base.InvalidateDesiredWidth();
			base.InvalidateDesiredHeight();
			base.InvalidateContentsBounds();
		}

		/// <summary>
		/// While the container is active, its desired size changes only when OnLayout finishes, so
		/// invalidations from elsewhere are ignored; an inactive container passes them through.
		/// </summary>
		protected override void InvalidateDesiredWidth() {
			if(!this.SelfActive) {
				base.InvalidateDesiredWidth();
			}
		}

		protected override void InvalidateDesiredHeight() {
			if(!this.SelfActive) {
				base.InvalidateDesiredHeight();
			}
		}

		/// <summary>
		/// Contents bounds are invalidated only from OnLayout, through the base call.
		/// </summary>
		protected override void InvalidateContentsBounds() {}

		/// <summary>
		/// Adds the used space from the last completed layout to the clip, border and remainder
		/// padding on both sides.
		/// </summary>
		protected override Vector2D CalculateDesiredSizes() {
			return new Vector2D(
				this._usedWidth + this.ClipPadding.Left + this.ClipPadding.Right + this.BorderPadding.Left + this.BorderPadding.Right + this.RemainderPadding.Left + this.RemainderPadding.Right,
				this._usedHeight + this.ClipPadding.Top + this.ClipPadding.Bottom + this.BorderPadding.Top + this.BorderPadding.Bottom + this.RemainderPadding.Top + this.RemainderPadding.Bottom
			);
		}

		/// <summary>
		/// Takes one slot from curRect. curRect then moves past the widget plus WidgetPadding,
		/// while the remainder edge stops at the widget itself. Example: curRect left edge 0, width
		/// 50, padding X 5 gives a slot from 0 to 50, curRect.Left becomes 55 and
		/// remainderRect.Left becomes 50. Only the dock axis of localRect is used; the other
		/// dimension comes from curRect.
		/// </summary>
		private Rect GetWidgetDockedRect(ref Rect curRect, ref Rect remainderRect, DockMode dockMode, Rect localRect) {
			switch(dockMode) {
				case DockMode.Left: {
					float width = localRect.Width;
					Rect dockedRect = new Rect(curRect.Left, curRect.Top, width, curRect.Height);

					curRect.Left += width + this.WidgetPadding.X;
					remainderRect.Left = dockedRect.Right;

					return dockedRect;
				}

				case DockMode.Right: {
					float width = localRect.Width;
					Rect dockedRect = new Rect(curRect.Right - width, curRect.Top, width, curRect.Height);

					curRect.Right -= width + this.WidgetPadding.X;
					remainderRect.Right = dockedRect.Left;

					return dockedRect;
				}

				case DockMode.Top: {
					float height = localRect.Height;
					Rect dockedRect = new Rect(curRect.Left, curRect.Top, curRect.Width, height);

					curRect.Top += height + this.WidgetPadding.Y;
					remainderRect.Top = dockedRect.Bottom;

					return dockedRect;
				}

				case DockMode.Bottom: {
					float height = localRect.Height;
					Rect dockedRect = new Rect(curRect.Left, curRect.Bottom - height, curRect.Width, height);

					curRect.Bottom -= height + this.WidgetPadding.Y;
					remainderRect.Bottom = dockedRect.Top;

					return dockedRect;
				}

				default: {
					throw new NotSupportedException($"Unknown widget DockMode '{dockMode}'.");
				}
			}
		}

		private void RefreshRemainderRect() {
			// Shrinks the remainder by RemainderPadding, then offsets it by the client's screen
			// location.
			Rect remainderRect = this.RemainderPadding.ShrinkRect(this._clientRelativeRemainderRect);
			remainderRect.Location += this.ClientScreenRect.Location;
			this._remainderRectProvider.ScreenRect = remainderRect;
		}

		event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged {
			add { this._remainderRectProvider.ScreenRectChanged += value; }
			remove { this._remainderRectProvider.ScreenRectChanged -= value; }
		}

		event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged {
			add { this._remainderRectProvider.ScreenRectLocationChanged += value; }
			remove { this._remainderRectProvider.ScreenRectLocationChanged -= value; }
		}

		event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged {
			add { this._remainderRectProvider.ScreenRectSizeChanged += value; }
			remove { this._remainderRectProvider.ScreenRectSizeChanged -= value; }
		}

		Rect IRectProvider.ScreenRect {
			get { return this._remainderRectProvider.ScreenRect; }
		}
	}
}
