using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui.Components.AutoSizing
{
	/// <summary>
	/// Sizes its widget from the desired size of the widget's content (<see cref="DesiredSizeProvider"/>), plus padding,
	/// within min/max, keeping the <see cref="Anchor"/> point of the widget in place and the widget inside <see cref="Bounds"/>.
	/// Every widget has one (<see cref="Widget.AutoSize"/>); it does nothing while both modes are <see cref="AutoSizeMode.Disable"/>.
	/// </summary>
	public class WidgetAutoSizeController : WidgetComponent, IDesiredSizeProvider
	{
		#region Fields

		private AutoSizeMode p_autoWidthMode = AutoSizeMode.Disable;
		private AutoSizeMode p_autoHeightMode = AutoSizeMode.Disable;
		private Vector2D p_anchor = Vector2D.Zero;
		private IDesiredSizeProvider p_desiredSizeProvider;
		private IRectProvider p_bounds;
		private float p_minWidth;
		private float p_maxWidth = float.PositiveInfinity;
		private float p_minHeight;
		private float p_maxHeight = float.PositiveInfinity;
		private float p_widthPadding;
		private float p_heightPadding;
		private bool _isApplying;

		#endregion

		#region Events

		public event EventHandler<EventArgs> DesiredScreenWidthPotentiallyChanged;
		public event EventHandler<EventArgs> DesiredScreenHeightPotentiallyChanged;

		#endregion

		#region Properties

		/// <summary>How the width follows the desired width.</summary>
		public AutoSizeMode AutoWidthMode
		{
			get { return p_autoWidthMode; }
			set
			{
				if (value != p_autoWidthMode)
				{
					p_autoWidthMode = value;
					OnWidthChanged();
				}
			}
		}

		/// <summary>How the height follows the desired height.</summary>
		public AutoSizeMode AutoHeightMode
		{
			get { return p_autoHeightMode; }
			set
			{
				if (value != p_autoHeightMode)
				{
					p_autoHeightMode = value;
					OnHeightChanged();
				}
			}
		}

		/// <summary>The point of the widget (as a fraction of its size) that stays in place when it is resized.</summary>
		public Vector2D Anchor
		{
			get { return p_anchor; }
			set { p_anchor = value; }
		}

		/// <summary>What says how large the content wants to be.</summary>
		public IDesiredSizeProvider DesiredSizeProvider
		{
			get { return p_desiredSizeProvider; }
			set
			{
				if (value != p_desiredSizeProvider)
				{
					if (p_desiredSizeProvider != null)
					{
						p_desiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= OnProviderWidthChanged;
						p_desiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= OnProviderHeightChanged;
					}
					p_desiredSizeProvider = value;
					if (p_desiredSizeProvider != null)
					{
						p_desiredSizeProvider.DesiredScreenWidthPotentiallyChanged += OnProviderWidthChanged;
						p_desiredSizeProvider.DesiredScreenHeightPotentiallyChanged += OnProviderHeightChanged;
					}
					OnWidthChanged();
					OnHeightChanged();
				}
			}
		}

		/// <summary>A screen rect the widget is kept inside when it is resized (null: none).</summary>
		public IRectProvider Bounds
		{
			get { return p_bounds; }
			set
			{
				if (value != p_bounds)
				{
					if (p_bounds != null) p_bounds.ScreenRectChanged -= OnBoundsChanged;
					p_bounds = value;
					if (p_bounds != null) p_bounds.ScreenRectChanged += OnBoundsChanged;
					Apply();
				}
			}
		}

		public float MinWidth
		{
			get { return p_minWidth; }
			set { p_minWidth = value; OnWidthChanged(); }
		}

		public float MaxWidth
		{
			get { return p_maxWidth; }
			set { p_maxWidth = value; OnWidthChanged(); }
		}

		public float MinHeight
		{
			get { return p_minHeight; }
			set { p_minHeight = value; OnHeightChanged(); }
		}

		public float MaxHeight
		{
			get { return p_maxHeight; }
			set { p_maxHeight = value; OnHeightChanged(); }
		}

		/// <summary>Added to the desired width of the content.</summary>
		public float WidthPadding
		{
			get { return p_widthPadding; }
			set { p_widthPadding = value; OnWidthChanged(); }
		}

		/// <summary>Added to the desired height of the content.</summary>
		public float HeightPadding
		{
			get { return p_heightPadding; }
			set { p_heightPadding = value; OnHeightChanged(); }
		}

		/// <summary>If true, the parent's auto-size doesn't count this widget.</summary>
		public bool IgnoreForParentAutoSize { get; set; }

		/// <summary>The content's desired width plus padding, within min and max.</summary>
		public float DesiredScreenWidth
		{
			get
			{
				float w = (p_desiredSizeProvider != null ? p_desiredSizeProvider.DesiredScreenWidth : 0) + p_widthPadding;
				return Math.Min(Math.Max(w, p_minWidth), p_maxWidth);
			}
		}

		/// <summary>The content's desired height plus padding, within min and max.</summary>
		public float DesiredScreenHeight
		{
			get
			{
				float h = (p_desiredSizeProvider != null ? p_desiredSizeProvider.DesiredScreenHeight : 0) + p_heightPadding;
				return Math.Min(Math.Max(h, p_minHeight), p_maxHeight);
			}
		}

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetAutoSizeController other)
		{
			if (other == null) throw new ArgumentNullException("other");
			base.CopySettingsFrom(other);
			p_anchor = other.p_anchor;
			p_minWidth = other.p_minWidth;
			p_maxWidth = other.p_maxWidth;
			p_minHeight = other.p_minHeight;
			p_maxHeight = other.p_maxHeight;
			p_widthPadding = other.p_widthPadding;
			p_heightPadding = other.p_heightPadding;
			IgnoreForParentAutoSize = other.IgnoreForParentAutoSize;
			p_autoWidthMode = other.p_autoWidthMode;
			p_autoHeightMode = other.p_autoHeightMode;
			OnWidthChanged();
			OnHeightChanged();
		}

		/// <summary>Resizes the widget to its desired size now (for the modes that apply it).</summary>
		public void Apply()
		{
			Widget widget = Widget;
			if (widget == null || !IsActive || _isApplying) return;

			bool applyWidth = Applies(p_autoWidthMode) && (widget.Parent == null || !widget.Parent.SuppressChildAutoWidth(widget));
			bool applyHeight = Applies(p_autoHeightMode) && (widget.Parent == null || !widget.Parent.SuppressChildAutoHeight(widget));
			if (!applyWidth && !applyHeight && p_bounds == null) return;

			Rect rect = widget.ScreenRect;
			Rect newRect = rect;

			if (applyWidth)
			{
				float w = DesiredScreenWidth;
				if (p_autoWidthMode == AutoSizeMode.GrowOnly) w = Math.Max(w, rect.Width);
				newRect.X = rect.X + (rect.Width - w) * p_anchor.X;
				newRect.Width = w;
			}

			if (applyHeight)
			{
				float h = DesiredScreenHeight;
				if (p_autoHeightMode == AutoSizeMode.GrowOnly) h = Math.Max(h, rect.Height);
				newRect.Y = rect.Y + (rect.Height - h) * p_anchor.Y;
				newRect.Height = h;
			}

			if (p_bounds != null)
			{
				newRect = KeepInside(newRect, p_bounds.ScreenRect);
			}

			if (newRect != rect)
			{
				_isApplying = true;
				try
				{
					widget.ScreenRect = newRect;
				}
				finally
				{
					_isApplying = false;
				}
			}
		}

		/// <summary>Moves (and if needed shrinks) a rect so that it lies inside bounds.</summary>
		public static Rect KeepInside(Rect rect, Rect bounds)
		{
			if (rect.Width > bounds.Width) rect.Width = bounds.Width;
			if (rect.Height > bounds.Height) rect.Height = bounds.Height;
			if (rect.X < bounds.X) rect.X = bounds.X;
			if (rect.Y < bounds.Y) rect.Y = bounds.Y;
			if (rect.X + rect.Width > bounds.X + bounds.Width) rect.X = bounds.X + bounds.Width - rect.Width;
			if (rect.Y + rect.Height > bounds.Y + bounds.Height) rect.Y = bounds.Y + bounds.Height - rect.Height;
			return rect;
		}

		private static bool Applies(AutoSizeMode mode)
		{
			return mode == AutoSizeMode.Enable || mode == AutoSizeMode.GrowOnly;
		}

		private void OnWidthChanged()
		{
			DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
			Apply();
		}

		private void OnHeightChanged()
		{
			DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
			Apply();
		}

		private void OnProviderWidthChanged(object sender, EventArgs e)
		{
			OnWidthChanged();
		}

		private void OnProviderHeightChanged(object sender, EventArgs e)
		{
			OnHeightChanged();
		}

		private void OnBoundsChanged(object sender, RectEventArgs e)
		{
			Apply();
		}

		protected override void OnComponentActivated()
		{
			Apply();
		}

		#endregion
	}
}
