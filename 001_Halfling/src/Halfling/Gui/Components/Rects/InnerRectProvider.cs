/*
 * Splits an outer rectangle into an inner rectangle and a remainder rectangle, and recomputes both
 * whenever the outer rectangle, inner size, mode, padding or clipping flag changes. RefreshRect
 * first shrinks the outer rectangle by BorderPadding, places the inner rectangle according to
 * InnerRectMode, optionally clips it, and then derives the remainder from what is left. The
 * results are written into two SimpleRectProviders, and the class's own rect events forward to the
 * inner one. As a desired size provider, it combines the inner size and padding with the remainder
 * contents' desired size, caching width and height separately and raising a "potentially changed"
 * event whenever a cache is invalidated.
 */
using Halfling.Gui.Components.AutoSizing;
using System;

namespace Halfling.Gui.Components.Rects
{
	public class InnerRectProvider : IRectProvider, IDesiredSizeProvider
	{
		/// <summary>
		/// Holds the inner rectangle; the three explicit IRectProvider events below subscribe
		/// directly to it.
		/// </summary>
		private readonly SimpleRectProvider _rect;
		/// <summary>
		/// Holds the remainder rectangle; outside code reaches it only through the read-only
		/// wrapper in RemainderRectProvider.
		/// </summary>
		private readonly SimpleRectProvider _remainderRect;

		private IRectProvider p_outerRectProvider;
		/// <summary>
		/// May be null, in which case the desired size is just the inner size plus padding.
		/// </summary>
		private IDesiredSizeProvider p_remaiderContentsDesiredSizeProvider;
		private Geometry.Vector2D p_innerRectSize = new Geometry.Vector2D(32, 32);
		private InnerRectMode p_innerRectMode = InnerRectMode.Left;
		private Borders p_borderPadding;
		private bool p_clipInnerRect;

		/// <summary>
		/// Handlers are stored on _rect, so they fire when the inner rectangle changes, not when
		/// the outer one does.
		/// </summary>
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
		{
			add { _rect.ScreenRectChanged += value; }
			remove { _rect.ScreenRectChanged -= value; }
		}
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
		{
			add { _rect.ScreenRectLocationChanged += value; }
			remove { _rect.ScreenRectLocationChanged -= value; }
		}
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
		{
			add { _rect.ScreenRectSizeChanged += value; }
			remove { _rect.ScreenRectSizeChanged -= value; }
		}

		public Geometry.Rect ScreenRect => _rect.ScreenRect;
		/// <summary>
		/// Assigned once in the constructor; it wraps _remainderRect, so it updates on each
		/// RefreshRect.
		/// </summary>
		public IRectProvider RemainderRectProvider { get; private set; }
		public IRectProvider OuterRectProvider
		{
			get => p_outerRectProvider;
			set
			{
				// Rejected because RefreshRect reads OuterRectProvider.ScreenRect unconditionally.
				if (value == null) throw new ArgumentNullException("value");
				if (ReferenceEquals(value, p_outerRectProvider))
					return;

				// Detaches from the previous provider so it no longer triggers refreshes; on the
				// first assignment from the constructor there is none.
				if (p_outerRectProvider != null)
					p_outerRectProvider.ScreenRectChanged -= OnOuterRectChanged;
				p_outerRectProvider = value;
				p_outerRectProvider.ScreenRectChanged += OnOuterRectChanged;
				RefreshRect();
			}
		}
		public IDesiredSizeProvider RemainderContentsDesiredSizeProvider
		{
			get => p_remaiderContentsDesiredSizeProvider;
			set
			{
				// Null is accepted and simply drops the remainder's contribution to the desired
				// size.
				if (!ReferenceEquals(value, p_remaiderContentsDesiredSizeProvider))
				{
					if (p_remaiderContentsDesiredSizeProvider != null)
					{
						p_remaiderContentsDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= OnRemainderContentsDesiredHeightPotentiallyChanged;
						p_remaiderContentsDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= OnRemainderContentsDesiredWidthPotentiallyChanged;
					}
					p_remaiderContentsDesiredSizeProvider = value;
					if (p_remaiderContentsDesiredSizeProvider != null)
					{
						p_remaiderContentsDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged += OnRemainderContentsDesiredHeightPotentiallyChanged;
						p_remaiderContentsDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged += OnRemainderContentsDesiredWidthPotentiallyChanged;
					}
					// Both axes are invalidated because the new contents can affect width and
					// height in any mode.
					InvalidateDesiredSizes();
				}
			}
		}
		public Geometry.Vector2D InnerRectSize
		{
			get => p_innerRectSize;
			set
			{
				if (value != p_innerRectSize)
				{
					var oldSize = p_innerRectSize;
					p_innerRectSize = value;
					RefreshRect();
					// Only the changed axes are invalidated, so going from 32x32 to 48x32 raises
					// just the width event.
					if (oldSize.X != value.X)
						InvalidateDesiredWidth();
					if (oldSize.Y != value.Y)
						InvalidateDesiredHeight();
				}
			}
		}
		public float InnerRectWidth
		{
			get { return InnerRectSize.X; }
			set { InnerRectSize = new Geometry.Vector2D(value, InnerRectSize.Y); }
		}
		public float InnerRectHeight
		{
			get { return InnerRectSize.Y; }
			set { InnerRectSize = new Geometry.Vector2D(InnerRectSize.X, value); }
		}
		public InnerRectMode InnerRectMode
		{
			get => p_innerRectMode;
			set
			{
				if (value != p_innerRectMode)
				{
					p_innerRectMode = value;
					// The mode changes both the placement and the rule that combines desired
					// sizes, so both are redone.
					InvalidateDesiredSizes();
					RefreshRect();
				}
			}
		}
		public Borders BorderPadding
		{
			get { return p_borderPadding; }
			set
			{
				if (value != p_borderPadding)
				{
					var oldPadding = p_borderPadding;
					p_borderPadding = value;
					RefreshRect();
					// Only the horizontal sum matters for the desired width: Left 4/Right 6
					// changing to Left 6/Right 4 keeps the sum at 10, so no width event is raised,
					// although the rect is still refreshed.
					if (oldPadding.Left + oldPadding.Right != value.Left + value.Right)
						InvalidateDesiredWidth();
					if (oldPadding.Top + oldPadding.Bottom != value.Top + value.Bottom)
						InvalidateDesiredHeight();
				}
			}
		}
		public bool ClipInnerRect
		{
			get { return p_clipInnerRect; }
			set
			{
				if (value != p_clipInnerRect)
				{
					p_clipInnerRect = value;
					// Clipping does not enter the desired-size calculation, so only the rectangles
					// are refreshed.
					RefreshRect();
				}
			}
		}

		public InnerRectProvider(IRectProvider outerRectProvider)
		{
			if (outerRectProvider == null) throw new ArgumentNullException("outerRectProvider");

			// Both rect holders must exist before OuterRectProvider is set, because that setter
			// calls RefreshRect, which writes to them.
			_rect = new SimpleRectProvider(Geometry.Rect.Zero, this);
			_remainderRect = new SimpleRectProvider(Geometry.Rect.Zero, this);
			RemainderRectProvider = new ReadOnlyRectProvider(_remainderRect);
			OuterRectProvider = outerRectProvider;
		}

		/// <summary>
		/// Copies only the four layout settings, not the outer or remainder-contents providers;
		/// each assignment goes through its setter, so several refreshes and events may occur.
		/// </summary>
		public void CopySettingsFrom(InnerRectProvider other)
		{
			if (other == null) throw new ArgumentNullException("other");

			InnerRectSize = other.InnerRectSize;
			InnerRectMode = other.InnerRectMode;
			BorderPadding = other.BorderPadding;
			ClipInnerRect = other.ClipInnerRect;
		}

		/// <summary>
		/// Backing delegate for the explicit interface event, raised by InvalidateDesiredWidth.
		/// </summary>
		private event					EventHandler<EventArgs>		e_desiredScreenWidthPotentiallyChanged;
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
		{
			add { e_desiredScreenWidthPotentiallyChanged += value; }
			remove { e_desiredScreenWidthPotentiallyChanged -= value; }
		}
		private event					EventHandler<EventArgs>		e_desiredScreenHeightPotentiallyChanged;
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
		{
			add { e_desiredScreenHeightPotentiallyChanged += value; }
			remove { e_desiredScreenHeightPotentiallyChanged -= value; }
		}

		/// <summary>
		/// Starts true so the first read computes a value; cleared after each computation and set
		/// again by InvalidateDesiredWidth.
		/// </summary>
		private bool _needsRefreshDesiredWidth = true;
		private float p_desiredScreenWidth;
		private bool _needsRefreshDesiredHeight = true;
		private float p_desiredScreenHeight;

		float IDesiredSizeProvider.DesiredScreenWidth
		{
			get
			{
				if (_needsRefreshDesiredWidth)
				{
					// The base is the inner width plus horizontal padding; the remainder is then
					// combined with it. Modes that place inner and remainder side by side add the
					// two widths, modes that stack them take the maximum, and full-width modes use
					// the remainder alone. Example: Left mode, inner 32, padding 2+2, remainder
					// 100 gives 136; Top mode with the same numbers gives max(36, 100) = 100.
					p_desiredScreenWidth = InnerRectWidth + BorderPadding.Left + BorderPadding.Right;
					if (RemainderContentsDesiredSizeProvider != null)
					{
						var remainderWidth = RemainderContentsDesiredSizeProvider.DesiredScreenWidth;
						switch (InnerRectMode)
						{
							case InnerRectMode.Fill:
								// Inner rect and remainder both cover the whole padded area, so
								// the inner size and padding are ignored.
								p_desiredScreenWidth = remainderWidth;
								break;

							case InnerRectMode.TopLeft:
							case InnerRectMode.TopRight:
							case InnerRectMode.BottomLeft:
							case InnerRectMode.BottomRight:
								p_desiredScreenWidth += remainderWidth;
								break;

							case InnerRectMode.Top:
							case InnerRectMode.Bottom:
								p_desiredScreenWidth = Math.Max(p_desiredScreenWidth, remainderWidth);
								break;

							case InnerRectMode.Left:
							case InnerRectMode.Right:
								p_desiredScreenWidth += remainderWidth;
								break;

							case InnerRectMode.Center:
								p_desiredScreenWidth = Math.Max(p_desiredScreenWidth, remainderWidth);
								break;

							case InnerRectMode.LeftStretch:
							case InnerRectMode.RightStretch:
								p_desiredScreenWidth += remainderWidth;
								break;

							case InnerRectMode.TopStretch:
							case InnerRectMode.BottomStretch:
								// The inner strip spans the full width, so the remainder's width
								// stands in for the whole.
								p_desiredScreenWidth = remainderWidth;
								break;

							default:
								// Throwing here leaves the refresh flag set, so the next read
								// tries again.
								throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
						}
					}
					_needsRefreshDesiredWidth = false;
				}
				return p_desiredScreenWidth;
			}
		}
		float IDesiredSizeProvider.DesiredScreenHeight
		{
			get
			{
				if (_needsRefreshDesiredHeight)
				{
					// Mirrors the width logic with the axes swapped: Top/Bottom and the
					// Top/BottomStretch modes add, Left/Right and Center take the maximum, and
					// Left/RightStretch use the remainder alone. Example: Top mode, inner height
					// 32, no padding, remainder 50 gives 82.
					p_desiredScreenHeight = InnerRectHeight + BorderPadding.Top + BorderPadding.Bottom;
					if (RemainderContentsDesiredSizeProvider != null)
					{
						var remainderHeight = RemainderContentsDesiredSizeProvider.DesiredScreenHeight;
						switch (InnerRectMode)
						{
							case InnerRectMode.Fill:
								p_desiredScreenHeight = remainderHeight;
								break;

							case InnerRectMode.TopLeft:
							case InnerRectMode.TopRight:
							case InnerRectMode.BottomLeft:
							case InnerRectMode.BottomRight:
								p_desiredScreenHeight += remainderHeight;
								break;

							case InnerRectMode.Top:
							case InnerRectMode.Bottom:
								p_desiredScreenHeight += remainderHeight;
								break;

							case InnerRectMode.Left:
							case InnerRectMode.Right:
								p_desiredScreenHeight = Math.Max(p_desiredScreenHeight, remainderHeight);
								break;

							case InnerRectMode.Center:
								p_desiredScreenHeight = Math.Max(p_desiredScreenHeight, remainderHeight);
								break;

							case InnerRectMode.LeftStretch:
							case InnerRectMode.RightStretch:
								p_desiredScreenHeight = remainderHeight;
								break;

							case InnerRectMode.TopStretch:
							case InnerRectMode.BottomStretch:
								p_desiredScreenHeight += remainderHeight;
								break;

							default:
								throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
						}
					}
					_needsRefreshDesiredHeight = false;
				}
				return p_desiredScreenHeight;
			}
		}
		/// <summary>
		/// Only full ScreenRectChanged is subscribed on the outer provider, and each notification
		/// recomputes both rectangles.
		/// </summary>
		private void OnOuterRectChanged(object sender, RectEventArgs e)
		{
			RefreshRect();
		}
		private void OnRemainderContentsDesiredWidthPotentiallyChanged(object sender, EventArgs e)
		{
			InvalidateDesiredWidth();
		}
		private void OnRemainderContentsDesiredHeightPotentiallyChanged(object sender, EventArgs e)
		{
			InvalidateDesiredHeight();
		}
		private void InvalidateDesiredSizes()
		{
			InvalidateDesiredWidth();
			InvalidateDesiredHeight();
		}
		private void InvalidateDesiredWidth()
		{
			// The flag is set before the event is raised, so a handler that reads
			// DesiredScreenWidth gets a recomputed value.
			_needsRefreshDesiredWidth = true;
			e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}
		private void InvalidateDesiredHeight()
		{
			_needsRefreshDesiredHeight = true;
			e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}

		private void RefreshRect()
		{
			// Padding is applied first, so both the inner and remainder rectangles lie inside the
			// padded area.
			var outerRect = BorderPadding.ShrinkRect(OuterRectProvider.ScreenRect);
			var innerRect = GetInnerRect(outerRect);
			if (ClipInnerRect)
				innerRect = innerRect.FindIntersection(outerRect) ?? outerRect;
			_rect.ScreenRect = innerRect;
			// The remainder is derived from the clipped inner rect, not the unclipped one.
			_remainderRect.ScreenRect = GetRemainderRect(innerRect, outerRect);
		}
		/// <summary>
		/// Positions an InnerRectSize box against the edges or centre of the padded area; Top is
		/// the smaller coordinate, as Bottom minus height shows. Example Top mode: outer
		/// (0,0,100,50) with a 32x32 inner gives x = 50 - 16 = 34, y = 0.
		/// </summary>
		private Geometry.Rect GetInnerRect(Geometry.Rect outerRect)
		{
			switch (InnerRectMode)
			{
				case InnerRectMode.Fill:
					return outerRect;
				case InnerRectMode.TopLeft:
					return new Geometry.Rect(outerRect.TopLeft, this.InnerRectSize);
				case InnerRectMode.Top:
					return new Geometry.Rect(outerRect.Center.X - this.InnerRectWidth / 2, outerRect.Top, this.InnerRectWidth, this.InnerRectHeight);
				case InnerRectMode.TopRight:
					return new Geometry.Rect(outerRect.Right - this.InnerRectWidth, outerRect.Top, this.InnerRectWidth, this.InnerRectHeight);
				case InnerRectMode.Left:
					return new Geometry.Rect(outerRect.Left, outerRect.Center.Y - this.InnerRectHeight / 2, this.InnerRectWidth, this.InnerRectHeight);
				case InnerRectMode.Center:
					return Geometry.Rect.CenteredOn(outerRect.Center, this.InnerRectSize);
				case InnerRectMode.Right:
					return new Geometry.Rect(outerRect.Right - this.InnerRectWidth, outerRect.Center.Y - this.InnerRectHeight / 2, this.InnerRectWidth, this.InnerRectHeight);
				case InnerRectMode.BottomLeft:
					return new Geometry.Rect(outerRect.Left, outerRect.Bottom - this.InnerRectHeight, this.InnerRectWidth, this.InnerRectHeight);
				case InnerRectMode.Bottom:
					return new Geometry.Rect(outerRect.Center.X - this.InnerRectWidth / 2, outerRect.Bottom - this.InnerRectHeight, this.InnerRectWidth, this.InnerRectHeight);
				case InnerRectMode.BottomRight:
					return new Geometry.Rect(outerRect.Right - this.InnerRectWidth, outerRect.Bottom - this.InnerRectHeight, this.InnerRectWidth, this.InnerRectHeight);
				case InnerRectMode.LeftStretch:
					return new Geometry.Rect(outerRect.Left, outerRect.Top, this.InnerRectWidth, outerRect.Height);
				case InnerRectMode.RightStretch:
					return new Geometry.Rect(outerRect.Right - this.InnerRectWidth, outerRect.Top, this.InnerRectWidth, outerRect.Height);
				case InnerRectMode.TopStretch:
					return new Geometry.Rect(outerRect.Left, outerRect.Top, outerRect.Width, this.InnerRectHeight);
				case InnerRectMode.BottomStretch:
					return new Geometry.Rect(outerRect.Left, outerRect.Bottom - this.InnerRectHeight, outerRect.Width, this.InnerRectHeight);
				default:
					throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
			}
		}
		/// <summary>
		/// Builds the leftover area from edges (left, top, right, bottom). In edge modes it is the
		/// strip beside the inner rect; in corner modes it is the block diagonal to it, such as
		/// from the inner's bottom-right to the outer's bottom-right for TopLeft. Example Left
		/// mode: outer (0,0,100,50) with inner width 32 gives x from 32 to 100 at full height.
		/// </summary>
		private Geometry.Rect GetRemainderRect(Geometry.Rect innerRect, Geometry.Rect outerRect)
		{
			switch (InnerRectMode)
			{
				case InnerRectMode.Fill:
					return outerRect;
				case InnerRectMode.TopLeft:
					return Geometry.Rect.FromEdges(innerRect.Right, innerRect.Bottom, outerRect.Right, outerRect.Bottom);
				case InnerRectMode.Top:
					return Geometry.Rect.FromEdges(outerRect.Left, innerRect.Bottom, outerRect.Right, outerRect.Bottom);
				case InnerRectMode.TopRight:
					return Geometry.Rect.FromEdges(outerRect.Left, innerRect.Bottom, innerRect.Left, outerRect.Bottom);
				case InnerRectMode.Left:
					return Geometry.Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right, outerRect.Bottom);
				case InnerRectMode.Center:
					// A centred box leaves no single rectangular remainder, so the whole padded
					// area is returned.
					return outerRect;
				case InnerRectMode.Right:
					return Geometry.Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left, outerRect.Bottom);
				case InnerRectMode.BottomLeft:
					return Geometry.Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right, innerRect.Top);
				case InnerRectMode.Bottom:
					return Geometry.Rect.FromEdges(outerRect.Left, outerRect.Top, outerRect.Right, innerRect.Top);
				case InnerRectMode.BottomRight:
					return Geometry.Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left, innerRect.Top);
				case InnerRectMode.LeftStretch:
					return Geometry.Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right, outerRect.Bottom);
				case InnerRectMode.RightStretch:
					return Geometry.Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left, outerRect.Bottom);
				case InnerRectMode.TopStretch:
					return Geometry.Rect.FromEdges(outerRect.Left, innerRect.Bottom, outerRect.Right, outerRect.Bottom);
				case InnerRectMode.BottomStretch:
					return Geometry.Rect.FromEdges(outerRect.Left, outerRect.Top, outerRect.Right, innerRect.Top);
				default:
					throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
			}
		}
	}
}
