using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Events;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Sizing;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Serialization;
using static Halfling.GlobalExtensions;

namespace Halfling.Gui.Components.Graphics
{
    /// <summary>
    /// Splits a widget up into three horizontally and vertically with different regions receiving different sprites.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetNineSlice : WidgetComponent, IRectProvider, IDesiredSizeProvider
    {
        #region Fields/Properties

        /// <summary>
        /// The flags whose sprites are currently added to the render node.
        /// </summary>
        NineSliceFlags _inRenderList = NineSliceFlags.None;

        /// <summary>
        /// The <see cref="IRectProvider"/> that determines the screen rectangle of the outside border of this widget.
        /// </summary>
        public IRectProvider RectProvider
        {
            get { return p_rectProvider; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                if (value != p_rectProvider)
                {
                    Rect? oldRect = null;
                    if (p_rectProvider != null)
                    {
                        WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectChanged);
                        oldRect = p_rectProvider.ScreenRect;
                    }

                    p_rectProvider = value;
                    WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectChanged);
                    Rect newRect = p_rectProvider.ScreenRect;

                    if (!Extensions.Equals(oldRect, newRect))
                        OnScreenRectChanged(p_rectProvider,new RectEventArgs(newRect,oldRect));
                }
            }
        }

        /// <summary>
        /// The borders to apply between the rect provided by <see cref="RectProvider"/> and the inner rect.
        /// <para/>
        /// For example, if this is (left:10,top:20,right:30,bottom:9), then the inner rectangle will be 10px to the
        /// right and 20px down from the left and top edge respectively, and will be shrunk by 30px on the right
        /// and by 9px on the bottom. Other sprites in this widget will be drawn within these bounds to assemble together
        /// to draw a square at the appropriate size.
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
        Borders p_borders = new Borders(1, 1, 1, 1);

        /// <summary>
        /// The bleed to apply to the outer rectangle determined by <see cref="RectProvider"/>. The bleed is intuitively
        /// the opposite of the <see cref="Borders"/>, adjusting the outer rectangle to gracefully handle artifacts along
        /// the edge of the graphic.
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
        Borders p_bleed;

        /// <summary>
        /// The list of edges to include when rendering. If an edge is not included in this, then neither any of its sprites
        /// nor its area will be included in the final rectangle.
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
        NineSliceFlags p_flags = NineSliceFlags.All;

        /// <summary>
        /// The padding between the rect provided by <see cref="RectProvider"/> and the rect provided by
        /// <see cref="ProvidedRect"/>, intuitively this is like the opposite of <see cref="Borders"/>,
        /// shrinking the rect provided by <see cref="ProvidedRect"/> relative to the size of the <see cref="RectProvider"/>
        /// rectangle.
        /// <para/>
        /// To be clear, this pushes the provided rect further towards the center, as opposed to the other sprites,
        /// which are pushed to the outside.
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
        Borders p_providedRectPadding;

        /// <summary>
        /// The <see cref="IRectProvider"/> that determines the screen rectangle of the inside border of this widget.
        /// This is the square formed from the boundaries specified by <see cref="Borders"/>.
        /// </summary>
        public Rect InnerScreenRect => _innerRectProvider.ScreenRect;

        /// <summary>
        /// Raised when the value of <see cref="InnerScreenRect"/> changes.
        /// </summary>
        public event EventHandler<RectEventArgs> InnerScreenRectChanged
        {
            add { _innerRectProvider.ScreenRectChanged += value; }
            remove { _innerRectProvider.ScreenRectChanged -= value; }
        }

        /// <summary>
        /// Raised when the value of <see cref="InnerScreenRect"/>.<see cref="Rect.Position"/> changes.
        /// </summary>
        public event EventHandler<RectEventArgs> InnerScreenLocationChanged
        {
            add { _innerRectProvider.ScreenRectLocationChanged += value; }
            remove { _innerRectProvider.ScreenRectLocationChanged -= value; }
        }

        /// <summary>
        /// Raised when the value of <see cref="InnerScreenRect"/>.<see cref="Rect.Size"/> changes.
        /// </summary>
        public event EventHandler<RectEventArgs> InnerScreenRectSizeChanged
        {
            add { _innerRectProvider.ScreenRectSizeChanged += value; }
            remove { _innerRectProvider.ScreenRectSizeChanged -= value; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="WidgetNineSlice"/> component.
        /// </summary>
        /// <param name="rectProvider">
        /// The <see cref="RectProvider"/> that determines the rectangle on the outside edge of the 3x3 grid.
        /// </param>
        public WidgetNineSlice(IRectProvider rectProvider)
        {
            if (rectProvider == null)
                throw new ArgumentNullException(nameof(rectProvider));

            _tlRect = new SimpleRectProvider(Rect.Zero,this);
            _topRect = new SimpleRectProvider(Rect.Zero, this);
            _trRect = new SimpleRectProvider(Rect.Zero, this);
            _leftRect = new SimpleRectProvider(Rect.Zero, this);
            _centerRect = new SimpleRectProvider(Rect.Zero, this);
            _rightRect = new SimpleRectProvider(Rect.Zero, this);
            _blRect = new SimpleRectProvider(Rect.Zero, this);
            _bottomRect = new SimpleRectProvider(Rect.Zero, this);
            _brRect = new SimpleRectProvider(Rect.Zero, this);
            _innerRectProvider = new SimpleRectProvider(Rect.Zero, this);
            _desiredSizeProvider = new SimpleDesiredSizeProvider(0, 0, this);
            _providedRectProvider = new SimpleRectProvider(Rect.Zero, this);

            this.RectProvider = rectProvider;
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

        #endregion
        #region Public Methods

        /// <summary>
        /// Copies all settings from <paramref name="other"/> to this <see cref="WidgetNineSlice"/>. This includes
        /// itself's sprites.
        /// </summary>
        public void CopySettingsFrom(WidgetNineSlice other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            base.CopySettingsFrom(other);
            TopLeftSprite.CopySettingsFrom(other.TopLeftSprite);
            TopSprite.CopySettingsFrom(other.TopSprite);
            TopRightSprite.CopySettingsFrom(other.TopRightSprite);
            LeftSprite.CopySettingsFrom(other.LeftSprite);
            CenterSprite.CopySettingsFrom(other.CenterSprite);
            RightSprite.CopySettingsFrom(other.RightSprite);
            BottomLeftSprite.CopySettingsFrom(other.BottomLeftSprite);
            BottomSprite.CopySettingsFrom(other.BottomSprite);
            BottomRightSprite.CopySettingsFrom(other.BottomRightSprite);
            Borders = other.Borders;
            Bleed = other.Bleed;
            ProvidedRectPadding = other.ProvidedRectPadding;
            Flags = other.Flags;
        }

        /// <summary>
        /// Takes <paramref name="material"/> and copies its settings to all vertices. Does NOT
        /// copy UV rect, so sprites must be fetched from an atlas's <see cref="Texture.AtlasLayout"/>.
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
        /// Takes <paramref name="sprite"/> and copies its color and UV settings to all vertices.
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

        #endregion
        #region IRectProvider

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
        {
            add { _providedRectProvider.ScreenRectChanged += value; }
            remove { _providedRectProvider.ScreenRectChanged -= value; }
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
        {
            add { _providedRectProvider.ScreenRectLocationChanged += value; }
            remove { _providedRectProvider.ScreenRectLocationChanged -= value; }
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
        {
            add { _providedRectProvider.ScreenRectSizeChanged += value; }
            remove { _providedRectProvider.ScreenRectSizeChanged -= value; }
        }

        Rect IRectProvider.ScreenRect => _providedRectProvider.ScreenRect;

        #endregion
        #region IDesiredSizeProvider

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
        {
            add { _desiredSizeProvider.DesiredScreenWidthPotentiallyChanged += value; }
            remove { _desiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= value; }
        }

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
        {
            add { _desiredSizeProvider.DesiredScreenHeightPotentiallyChanged += value; }
            remove { _desiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= value; }
        }

        float IDesiredSizeProvider.DesiredScreenWidth => _desiredSizeProvider.DesiredScreenWidth;

        float IDesiredSizeProvider.DesiredScreenHeight => _desiredSizeProvider.DesiredScreenHeight;

        #endregion
        #region Private Methods

        /// <summary>
        /// Updates <see cref="_desiredSizeProvider"/>.
        /// </summary>
        private void RefreshDesiredSize()
        {
            float totalWidth = 0;
            if ((Flags & NineSliceFlags.Left) != 0) totalWidth += Borders.Left - Bleed.Left + ProvidedRectPadding.Left;
            if ((Flags & NineSliceFlags.Right) != 0) totalWidth += Borders.Right - Bleed.Right + ProvidedRectPadding.Right;
            _desiredSizeProvider.DesiredScreenWidth = totalWidth;

            float totalHeight = 0;
            if ((Flags & NineSliceFlags.Top) != 0) totalHeight += Borders.Top - Bleed.Top + ProvidedRectPadding.Top;
            if ((Flags & NineSliceFlags.Bottom) != 0) totalHeight += Borders.Bottom - Bleed.Bottom + ProvidedRectPadding.Bottom;
            _desiredSizeProvider.DesiredScreenHeight = totalHeight;
        }

        /// <summary>
        /// A convenience version of the delegate format of OnScreenRectChanged.
        /// </summary>
        private void OnScreenRectChanged(object sender, RectEventArgs e)
        {
            RefreshInnerAndOuterRects();
            if (IsSignificantChange(e.OldRect, e.NewRect))
                SetNeedsRefresh();
        }

        /// <summary>
        /// Recalculates the rectangle provided by <see cref="_innerRectProvider"/> and <see cref="_outerRect"/>.
        /// </summary>
        private void RefreshInnerAndOuterRects()
        {
            _outerRect = this.RectProvider.ScreenRect;
            if ((Flags & NineSliceFlags.Left) != 0) _outerRect.Left -= Bleed.Left;
            if ((Flags & NineSliceFlags.Right) != 0) _outerRect.Right += Bleed.Right;
            if ((Flags & NineSliceFlags.Top) != 0) _outerRect.Top -= Bleed.Top;
            if ((Flags & NineSliceFlags.Bottom) != 0) _outerRect.Bottom += Bleed.Bottom;
            Rect innerRect = _outerRect;
            if ((Flags & NineSliceFlags.Left) != 0) innerRect.Left += Borders.Left;
            if ((Flags & NineSliceFlags.Right) != 0) innerRect.Right -= Borders.Right;
            if ((Flags & NineSliceFlags.Top) != 0) innerRect.Top += Borders.Top;
            if ((Flags & NineSliceFlags.Bottom) != 0) innerRect.Bottom -= Borders.Bottom;
            _innerRectProvider.ScreenRect = innerRect;
            RefreshProvidedRect();
        }

        private void RefreshProvidedRect()
        {
            Rect providedRect = _innerRectProvider.ScreenRect;
            if ((Flags & NineSliceFlags.Left) != 0) providedRect.Left += ProvidedRectPadding.Left;
            if ((Flags & NineSliceFlags.Right) != 0) providedRect.Right -= ProvidedRectPadding.Right;
            if ((Flags & NineSliceFlags.Top) != 0) providedRect.Top += ProvidedRectPadding.Top;
            if ((Flags & NineSliceFlags.Bottom) != 0) providedRect.Bottom -= ProvidedRectPadding.Bottom;
            _providedRectProvider.ScreenRect = providedRect;
        }

        /// <summary>
        /// Refreshes the positions of the appropriate sprites, assuming this component needs to.
        /// </summary>
        private void SetNeedsRefresh()
        {
            if (!_needsRefresh)
            {
                _needsRefresh = true;
                AddOneTimePreGuiDrawCallback(OnRefresh,true,PreDrawPriority.UpdateWidgetRenderTree);
            }
        }

        /// <summary>
        /// Refreshes the positions of all sprites without checking to see whether a refresh is necessary.
        /// </summary>
        private void OnRefresh()
        {
            Rect innerRect = _innerRectProvider.ScreenRect;

            NineSliceFlags flags = this.Flags & GetFlagsFromRects(_outerRect, innerRect);
            UpdateRenderList(flags);

            _tlRect.ScreenRect = Rect.FromEdges(_outerRect.Left, _outerRect.Top, innerRect.Left, innerRect.Top);
            _topRect.ScreenRect = Rect.FromEdges(innerRect.Left, _outerRect.Top, innerRect.Right, innerRect.Top);
            _trRect.ScreenRect = Rect.FromEdges( innerRect.Right, _outerRect.Top, _outerRect.Right, innerRect.Top);
            _leftRect.ScreenRect = Rect.FromEdges(_outerRect.Left, innerRect.Top, innerRect.Left, innerRect.Bottom);
            _centerRect.ScreenRect = innerRect;
            _rightRect.ScreenRect = Rect.FromEdges(innerRect.Right, innerRect.Top, _outerRect.Right, innerRect.Bottom);
            _blRect.ScreenRect = Rect.FromEdges(_outerRect.Left, innerRect.Bottom, innerRect.Left, _outerRect.Bottom);
            _bottomRect.ScreenRect = Rect.FromEdges(innerRect.Left, innerRect.Bottom, innerRect.Right, _outerRect.Bottom);
            _brRect.ScreenRect = Rect.FromEdges(innerRect.Right, innerRect.Bottom, _outerRect.Right, _outerRect.Bottom);

            _needsRefresh = false;
        }

        /// <summary>
        /// Updates the subnodes (sprites) added to this node to match the given <see cref="NineSliceFlags"/>,
        /// assuming these flags are different from the last updated flags.
        /// </summary>
        private void UpdateRenderList(NineSliceFlags flags)
        {
            if (flags != _inRenderList)
            {
                UpdateRenderList(flags, NineSliceFlags.Left | NineSliceFlags.Top, TopLeftSprite);
                UpdateRenderList(flags, NineSliceFlags.Top, TopSprite);
                UpdateRenderList(flags, NineSliceFlags.Top | NineSliceFlags.Right, TopRightSprite);
                UpdateRenderList(flags, NineSliceFlags.Left, LeftSprite);
                UpdateRenderList(flags, NineSliceFlags.Center, CenterSprite);
                UpdateRenderList(flags, NineSliceFlags.Right, RightSprite);
                UpdateRenderList(flags, NineSliceFlags.Left | NineSliceFlags.Bottom, BottomLeftSprite);
                UpdateRenderList(flags, NineSliceFlags.Bottom, BottomSprite);
                UpdateRenderList(flags, NineSliceFlags.Right | NineSliceFlags.Bottom, BottomRightSprite);

                _inRenderList = flags;
            }
        }

        /// <summary>
        /// UpdateRenderList helper method.
        /// </summary>
        private void UpdateRenderList(NineSliceFlags flags, NineSliceFlags requiredFlags, GuiSprite sprite)
        {
            if ((flags & requiredFlags) != requiredFlags)
                _renderNode.Remove(sprite.LeafNode);
            else if (!_renderNode.Contains(sprite.LeafNode))
                _renderNode.Add(sprite.LeafNode);
        }

        /// <summary>
        /// Gets the <see cref="NineSliceFlags"/> that represent the given rectangles.
        /// </summary>
        private static NineSliceFlags GetFlagsFromRects(Rect outerRect, Rect innerRect)
        {
            NineSliceFlags f = NineSliceFlags.None;

            if (outerRect.Left < innerRect.Left) f |= NineSliceFlags.Left;
            if (outerRect.Right > innerRect.Right) f |= NineSliceFlags.Right;
            if (outerRect.Top < innerRect.Top) f |= NineSliceFlags.Top;
            if (outerRect.Bottom > innerRect.Bottom) f |= NineSliceFlags.Bottom;
            if (innerRect.Width > 0 && innerRect.Height > 0) f |= NineSliceFlags.Center;

            return f;
        }
        #endregion
    }
}
