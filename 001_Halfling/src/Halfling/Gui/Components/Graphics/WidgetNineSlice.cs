using System;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Halfling.Serialization.Base;
using Halfling.ObjectText;
using Halfling.Events;

namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// A component that draws nine-sliced graphics.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class WidgetNineSlice : 
		WidgetComponent,
		IRectProvider,
		IDesiredSizeProvider
	{
		/// <summary>
		/// Event that dispatches when the inner screen rect changes.
		/// </summary>
		public event EventHandler<RectEventArgs> InnerScreenRectChanged
		{
			add { _innerRectProvider.ScreenRectChanged += value; }
			remove { _innerRectProvider.ScreenRectChanged -= value; }
		}

		/// <summary>
		/// Event that dispatches when the inner screen rect location changes.
		/// </summary>
		public event EventHandler<RectEventArgs> InnerScreenLocationChanged
		{
			add { _innerRectProvider.ScreenRectLocationChanged += value; }
			remove { _innerRectProvider.ScreenRectLocationChanged -= value; }
		}

		/// <summary>
		/// Event that dispatches when the inner screen rect's size changes.
		/// </summary>
		public event EventHandler<RectEventArgs> InnerScreenRectSizeChanged
		{
			add { _innerRectProvider.ScreenRectSizeChanged += value; }
			remove { _innerRectProvider.ScreenRectSizeChanged -= value; }
		}

		/// <summary>
		/// The rect provider managing the outer-mode constraint rect of this panel.
		/// </summary>
		public IRectProvider RectProvider
		{
			get { return p_rectProvider; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				else if (value != p_rectProvider)
				{
					Rect? oldRect = null;

					if (p_rectProvider != null)
					{
						// unsubscribe from the old rect provider's events
						p_rectProvider.ScreenRectChanged -= _onScreenRectChanged;
						_onScreenRectChanged = null;
						oldRect = p_rectProvider.ScreenRect;
					}

					p_rectProvider = value;
					_onScreenRectChanged = WeakEventHandler<RectEventArgs>.Create(
						OnScreenRectChanged,
						e => p_rectProvider.ScreenRectChanged -= e);
					p_rectProvider.ScreenRectChanged += _onScreenRectChanged;

					Rect newRect = p_rectProvider.ScreenRect;
					if (!oldRect.Equals(newRect))
					{
						OnScreenRectChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
					}
				}
			}
		}

		/// <summary>
		/// The borders defining the sizes of each section of the nine-slice sprite.
		/// The borders are relative to the outer rect's size - not any artificial bleed
		/// created by this nine-slice sprite, so AVOID modifying bleed, since it will also
		/// modify the position of the inner rect.
		/// </summary>
		[Serialize(Optional = true)]
		public Borders Borders
		{
			get { return p_borders; }
			set
			{
				if (!value.Equals(p_borders))
				{
					p_borders = value;
					RefreshDesiredSize();
					RefreshInnerAndOuterRects();
					SetNeedsRefresh();
				}
			}
		}

		/// <summary>
		/// The amounts, in screen pixels, that each border should bleed outside of the relevant provided rect. A
		/// positive number indicates the border moves away from the interior of the graphic.
		/// 
		/// Borders.Left and Borders.Right affect the outer rect's X and Width.
		/// Borders.Top and Borders.Bottom affect the outer rect's Y and Height.
		/// </summary>
		[Serialize(Optional = true)]
		public Borders Bleed
		{
			get { return p_bleed; }
			set
			{
				if (!value.Equals(p_bleed))
				{
					p_bleed = value;
					RefreshDesiredSize();
					RefreshInnerAndOuterRects();
					SetNeedsRefresh();
				}
			}
		}

		/// <summary>
		/// The amounts, in screen pixels, that each border should extend the provided rect outside of
		/// of where the provided rect would normally occur. A positive number indicates the border moves
		/// away from the interior of the graphic. If the rect wasn't provided, this property has no effect.
		/// 
		/// Borders.Left and Borders.Right affect the provided rect's X and Width.
		/// Borders.Top and Borders.Bottom affect the provided rect's Y and Height.
		/// </summary>
		[Serialize(Optional = true)]
		public Borders ProvidedRectPadding
		{
			get { return p_providedRectPadding; }
			set
			{
				if (!value.Equals(p_providedRectPadding))
				{
					p_providedRectPadding = value;
					RefreshDesiredSize();
					RefreshProvidedRect();
				}
			}
		}

		/// <summary>
		/// The available regions in this nine-slice to render, as defined on a bitfield.
		/// 
		/// This is not the same thing as which regions are actually rendered, because the
		/// inner, outer, and bleed rects still control this. If, for example, the right bit
		/// is enabled, but the inner rect is flush with the edge of the outer's right side, the
		/// right part of the graphic won't be drawn.
		/// </summary>
		[Serialize(Optional = true)]
		public NineSliceFlags Flags
		{
			get { return p_flags; }
			set
			{
				if (value != p_flags)
				{
					p_flags = value;
					RefreshDesiredSize();
					RefreshInnerAndOuterRects();
					SetNeedsRefresh();
				}
			}
		}

		/// <summary>
		/// The screen rect of the inner area of this nine-slice graphic.
		/// </summary>
		public Rect InnerScreenRect
		{
			get { return _innerRectProvider.ScreenRect; }
		}

		/// <summary>
		/// Instantiates a new <see cref="WidgetNineSlice"/> component.
		/// </summary>
		/// <param name="rectProvider">
		/// IRectProvider that defines the outer screen rect of this nine-slice.
		/// </param>
		public WidgetNineSlice(IRectProvider rectProvider)
		{
			p_borders = new Borders(1.0f, 1.0f, 1.0f, 1.0f);
			p_flags = NineSliceFlags.All;

			if (rectProvider == null)
			{
				throw new ArgumentNullException("rectProvider");
			}

			// instantiate rect providers for sprites
			_tlRect = new SimpleRectProvider(Rect.Zero, this);
			_topRect = new SimpleRectProvider(Rect.Zero, this);
			_trRect = new SimpleRectProvider(Rect.Zero, this);
			_leftRect = new SimpleRectProvider(Rect.Zero, this);
			_centerRect = new SimpleRectProvider(Rect.Zero, this);
			_rightRect = new SimpleRectProvider(Rect.Zero, this);
			_blRect = new SimpleRectProvider(Rect.Zero, this);
			_bottomRect = new SimpleRectProvider(Rect.Zero, this);
			_brRect = new SimpleRectProvider(Rect.Zero, this);
			_innerRectProvider = new SimpleRectProvider(Rect.Zero, this);
			_desiredSizeProvider = new SimpleDesiredSizeProvider(0.0f, 0.0f, this);
			_providedRectProvider = new SimpleRectProvider(Rect.Zero, this);

			RectProvider = rectProvider;

			// instantiate sprites
			TopLeftSprite = new GuiSprite(_tlRect);
			TopSprite = new GuiSprite(_topRect);
			TopRightSprite = new GuiSprite(_trRect);
			LeftSprite = new GuiSprite(_leftRect);
			CenterSprite = new GuiSprite(_centerRect);
			RightSprite = new GuiSprite(_rightRect);
			BottomLeftSprite = new GuiSprite(_blRect);
			BottomSprite = new GuiSprite(_bottomRect);
			BottomRightSprite = new GuiSprite(_brRect);

			RefreshDesiredSize();
			RefreshInnerAndOuterRects();
			SetNeedsRefresh();
		}

		/// <summary>
		/// Copies all basic settings from another <see cref="WidgetNineSlice"/> (except ID)
		/// into this one.
		/// </summary>
		public void CopySettingsFrom(WidgetNineSlice other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			base.CopySettingsFrom(other);

			TopLeftSprite.CopyFrom(other.TopLeftSprite);
			TopSprite.CopyFrom(other.TopSprite);
			TopRightSprite.CopyFrom(other.TopRightSprite);
			LeftSprite.CopyFrom(other.LeftSprite);
			CenterSprite.CopyFrom(other.CenterSprite);
			RightSprite.CopyFrom(other.RightSprite);
			BottomLeftSprite.CopyFrom(other.BottomLeftSprite);
			BottomSprite.CopyFrom(other.BottomSprite);
			BottomRightSprite.CopyFrom(other.BottomRightSprite);

			Borders = other.Borders;
			Bleed = other.Bleed;
			ProvidedRectPadding = other.ProvidedRectPadding;
			Flags = other.Flags;
		}

		/// <summary>
		/// Copies the appearance settings from the provided material (not path, position, or size)
		/// into all borders in this nine-slice sprite. This copy does not include vertex color.
		/// </summary>
		public void CopyBordersFrom(IMaterial material)
		{
			TopLeftSprite.CopyFrom(material);
			TopSprite.CopyFrom(material);
			TopRightSprite.CopyFrom(material);
			LeftSprite.CopyFrom(material);
			RightSprite.CopyFrom(material);
			BottomLeftSprite.CopyFrom(material);
			BottomSprite.CopyFrom(material);
			BottomRightSprite.CopyFrom(material);
		}

		/// <summary>
		/// Copies the appearance settings from the provided sprite (not position or size, but
		/// including UVRect and path) into all borders in this nine-slice sprite. This copy
		/// DOES include vertex color.
		/// </summary>
		public void CopyBordersFrom(ISprite sprite)
		{
			TopLeftSprite.CopyFrom(sprite);
			TopSprite.CopyFrom(sprite);
			TopRightSprite.CopyFrom(sprite);
			LeftSprite.CopyFrom(sprite);
			RightSprite.CopyFrom(sprite);
			BottomLeftSprite.CopyFrom(sprite);
			BottomSprite.CopyFrom(sprite);
			BottomRightSprite.CopyFrom(sprite);
		}

		/// <summary>
		/// Event that dispatches when the provided rect changes.
		/// </summary>
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
		{
			add { _providedRectProvider.ScreenRectChanged += value; }
			remove { _providedRectProvider.ScreenRectChanged -= value; }
		}

		/// <summary>
		/// Event that dispatches when the provided rect changes location.
		/// </summary>
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
		{
			add { _providedRectProvider.ScreenRectLocationChanged += value; }
			remove { _providedRectProvider.ScreenRectLocationChanged -= value; }
		}

		/// <summary>
		/// Event that dispatches when the provided rect changes size.
		/// </summary>
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
		{
			add { _providedRectProvider.ScreenRectSizeChanged += value; }
			remove { _providedRectProvider.ScreenRectSizeChanged -= value; }
		}

		/// <summary>
		/// The provided rect. This rect's screen location depends on the inner rect's screen location,
		/// and it is positioned using <see cref="ProvidedRectPadding"/>.
		/// </summary>
		Rect IRectProvider.ScreenRect
		{
			get { return _providedRectProvider.ScreenRect; }
		}


		/// <summary>
		/// Event that dispatches when the desired screen width may have changed.
		/// </summary>
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
		{
			add { _desiredSizeProvider.DesiredScreenWidthPotentiallyChanged += value; }
			remove { _desiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= value; }
		}

		/// <summary>
		/// Event that dispatches when the desired screen height may have changed.
		/// </summary>
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
		{
			add { _desiredSizeProvider.DesiredScreenHeightPotentiallyChanged += value; }
			remove { _desiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= value; }
		}

		/// <summary>
		/// The width of the inner bounding box that would fit this panel.
		/// </summary>
		float IDesiredSizeProvider.DesiredScreenWidth
		{
			get { return _desiredSizeProvider.DesiredScreenWidth; }
		}

		/// <summary>
		/// The height of the inner bounding box that would fit this panel.
		/// </summary>
		float IDesiredSizeProvider.DesiredScreenHeight
		{
			get { return _desiredSizeProvider.DesiredScreenHeight; }
		}

		/// <summary>
		/// Refreshes the desired screen size of this nine-slice.
		/// </summary>
		private void RefreshDesiredSize()
		{
			float newWidth = 0.0f;

			if ((Flags & NineSliceFlags.Left) != 0)
			{
				newWidth += Borders.Left - Bleed.Left + ProvidedRectPadding.Left;
			}
			if ((Flags & NineSliceFlags.Right) != 0)
			{
				newWidth += Borders.Right - Bleed.Right + ProvidedRectPadding.Right;
			}
			_desiredSizeProvider.DesiredScreenWidth = newWidth;

			float newHeight = 0.0f;
			if ((Flags & NineSliceFlags.Top) != 0)
			{
				newHeight += Borders.Top - Bleed.Top + ProvidedRectPadding.Top;
			}
			if ((Flags & NineSliceFlags.Bottom) != 0)
			{
				newHeight += Borders.Bottom - Bleed.Bottom + ProvidedRectPadding.Bottom;
			}
			_desiredSizeProvider.DesiredScreenHeight = newHeight;
		}

		/// <summary>
		/// Occurs when the provided outer rect's screen rect has changed.
		/// </summary>
		private void OnScreenRectChanged(object sender, RectEventArgs e)
		{
			RefreshInnerAndOuterRects();
			SetNeedsRefresh();
		}

		/// <summary>
		/// Refreshes the inner and outer rects, to be called after inner, outer, or bleed
		/// rects have changed.
		/// </summary>
		private void RefreshInnerAndOuterRects()
		{
			_outerRect = RectProvider.ScreenRect;

			if ((Flags & NineSliceFlags.Left) != 0)
			{
				_outerRect.Left -= Bleed.Left;
			}
			if ((Flags & NineSliceFlags.Right) != 0)
			{
				_outerRect.Right += Bleed.Right;
			}
			if ((Flags & NineSliceFlags.Top) != 0)
			{
				_outerRect.Top -= Bleed.Top;
			}
			if ((Flags & NineSliceFlags.Bottom) != 0)
			{
				_outerRect.Bottom += Bleed.Bottom;
			}

			Rect innerRect = _outerRect;
			if ((Flags & NineSliceFlags.Left) != 0)
			{
				innerRect.Left += Borders.Left;
			}
			if ((Flags & NineSliceFlags.Right) != 0)
			{
				innerRect.Right -= Borders.Right;
			}
			if ((Flags & NineSliceFlags.Top) != 0)
			{
				innerRect.Top += Borders.Top;
			}
			if ((Flags & NineSliceFlags.Bottom) != 0)
			{
				innerRect.Bottom -= Borders.Bottom;
			}

			_innerRectProvider.ScreenRect = innerRect;

			RefreshProvidedRect();
		}

		private void RefreshProvidedRect()
		{
			Rect rect = _innerRectProvider.ScreenRect;

			if ((Flags & NineSliceFlags.Left) != 0)
			{
				rect.Left += ProvidedRectPadding.Left;
			}
			if ((Flags & NineSliceFlags.Right) != 0)
			{
				rect.Right -= ProvidedRectPadding.Right;
			}
			if ((Flags & NineSliceFlags.Top) != 0)
			{
				rect.Top += ProvidedRectPadding.Top;
			}
			if ((Flags & NineSliceFlags.Bottom) != 0)
			{
				rect.Bottom -= ProvidedRectPadding.Bottom;
			}

			_providedRectProvider.ScreenRect = rect;
		}

		/// <summary>
		/// Tells the nine-slice component that the sprites need to be refreshed.
		/// </summary>
		private void SetNeedsRefresh()
		{
			if (!_needsRefresh)
			{
				_needsRefresh = true;
				AddOneTimePreGuiDrawCallback(() => OnRefresh(), true, 600);
			}
		}

		/// <summary>
		/// Occurs on refresh; refreshes rects and render tree state.
		/// Each subsection of the nine-slice's rect spans from inner to outer.
		/// </summary>
		private void OnRefresh()
		{
			Rect innerRect = _innerRectProvider.ScreenRect;
			var flags = (Flags & GetFlagsFromRects(_outerRect, innerRect));

			// update render list if necessary
			UpdateRenderList(flags);

			// update rect providers
			// left
			_tlRect.ScreenRect = Rect.FromEdges(
				_outerRect.Left,
				_outerRect.Top,
				innerRect.Left,
				innerRect.Top);
			_leftRect.ScreenRect = Rect.FromEdges(
				_outerRect.Left,
				innerRect.Top,
				innerRect.Left,
				innerRect.Bottom);
			_blRect.ScreenRect = Rect.FromEdges(
				_outerRect.Left,
				innerRect.Bottom,
				innerRect.Left,
				_outerRect.Bottom);

			// center
			_topRect.ScreenRect = Rect.FromEdges(
				innerRect.Left,
				_outerRect.Top,
				innerRect.Right,
				innerRect.Top);
			_centerRect.ScreenRect = innerRect;
			_bottomRect.ScreenRect = Rect.FromEdges(
				innerRect.Left,
				innerRect.Bottom,
				innerRect.Right,
				_outerRect.Bottom);

			// right
			_trRect.ScreenRect = Rect.FromEdges(
				innerRect.Right,
				_outerRect.Top,
				_outerRect.Right,
				innerRect.Top);
			_rightRect.ScreenRect = Rect.FromEdges(
				innerRect.Right,
				innerRect.Top,
				_outerRect.Right,
				innerRect.Bottom);
			_brRect.ScreenRect = Rect.FromEdges(
				innerRect.Right,
				innerRect.Bottom,
				_outerRect.Right,
				_outerRect.Bottom);

			_needsRefresh = false;
		}

		/// <summary>
		/// Updates the render tree with sprites depending on the flags.
		/// </summary>
		private void UpdateRenderList(NineSliceFlags flags)
		{
			if (flags != _inRenderList)
			{
				UpdateRenderList(
					flags,
					NineSliceFlags.Left | NineSliceFlags.Top,
					TopLeftSprite);
				UpdateRenderList(
					flags,
					NineSliceFlags.Top,
					TopSprite);
				UpdateRenderList(
					flags,
					NineSliceFlags.Top | NineSliceFlags.Right,
					TopRightSprite);
				UpdateRenderList(
					flags,
					NineSliceFlags.Left,
					LeftSprite);
				UpdateRenderList(
					flags,
					NineSliceFlags.Center,
					CenterSprite);
				UpdateRenderList(
					flags,
					NineSliceFlags.Right,
					RightSprite);
				UpdateRenderList(
					flags,
					NineSliceFlags.Left | NineSliceFlags.Bottom,
					BottomLeftSprite);
				UpdateRenderList(
					flags,
					NineSliceFlags.Bottom,
					BottomSprite);
				UpdateRenderList(
					flags,
					NineSliceFlags.Right | NineSliceFlags.Bottom,
					BottomRightSprite);

				_inRenderList = flags;
			}
		}

		/// <summary>
		/// Updates a render list with the given section of the nine slice.
		/// </summary>
		private void UpdateRenderList(
			NineSliceFlags flags,
			NineSliceFlags requiredFlags,
			GuiSprite sprite)
		{
			if ((flags & requiredFlags) != requiredFlags)
			{
				// remove sprite from list
				_renderNode.Remove(sprite.LeafNode);
			}
			else
			{
				// add to list if not in the list already
				if (!_renderNode.Contains(sprite.LeafNode))
				{
					_renderNode.Add(sprite.LeafNode);
				}
			}
		}

		/// <summary>
		/// Gets the flags describing which nine-slice sections are being drawn.
		/// </summary>
		private static NineSliceFlags GetFlagsFromRects(Rect outerRect, Rect innerRect)
		{
			NineSliceFlags retVal = NineSliceFlags.None;

			if (outerRect.Left < innerRect.Left)
			{
				retVal |= NineSliceFlags.Left;
			}
			if (outerRect.Right > innerRect.Right)
			{
				retVal |= NineSliceFlags.Right;
			}
			if (outerRect.Top < innerRect.Top)
			{
				retVal |= NineSliceFlags.Top;
			}
			if (outerRect.Bottom > innerRect.Bottom)
			{
				retVal |= NineSliceFlags.Bottom;
			}
			if (innerRect.Width > 0 && innerRect.Height > 0)
			{
				retVal |= NineSliceFlags.Center;
			}

			return retVal;
		}
	}
}
