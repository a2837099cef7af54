using System;
using System.Linq;

using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components;
using Halfling.Serialization.Generic;
using Halfling.Events;
using Halfling.Graphics.RenderTrees;
using Halfling.Input;

namespace Halfling.Gui.Components.Graphics
{
    /// <summary>
    /// WidgetComponent that displays a single sprite.
    /// 
    /// Dependencies: IRectProvider, IDesiredSizeProvider.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class WidgetSingleSprite : WidgetComponent, IGenericContentDeserializable, ISprite, IRectProvider, IDesiredSizeProvider
    {
        #region Private Fields

        IRectProvider p_rectProvider;
        SpriteScaleMode p_scaleMode = SpriteScaleMode.StretchNoAspect;
        bool p_clipped;
        GuiSprite _sprite;
        SimpleRectProvider _spriteRectProvider;
        SimpleDesiredSizeProvider _desiredSize;
        bool _needsRefreshRect;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new WidgetSingleSprite that renders within the given rect. Cannot be null.
        /// </summary>
        /// <param name="rectProvider">Cannot be null.</param>
        public WidgetSingleSprite(IRectProvider rectProvider)
        {
            if (rectProvider == null) throw new ArgumentNullException("rectProvider");

            _spriteRectProvider = new SimpleRectProvider(Rect.Zero, this);
            _desiredSize = new SimpleDesiredSizeProvider(0, 0, this);


            _sprite = new GuiSprite(_spriteRectProvider);
            _renderNode.Add(_sprite.LeafNode);

            this.RectProvider = rectProvider;

            SetNeedsRefresh();
        }

        /// <summary>
        /// Creates a new WidgetSingleSprite that renders within the given rect. Cannot be null.
        /// 
        /// Additionally copies sprite properties (including color settings) from the given material.
        /// </summary>
        /// <param name="rectProvider">Cannot be null.</param>
        /// <param name="sprite">May be null.</param>
        public WidgetSingleSprite(IRectProvider rectProvider, ISprite sprite)
            : this(rectProvider)
        {
            this.CopySpriteFrom(sprite);
        }

        #endregion

        /// <summary>
        /// Copies most settings from another WidgetSingleSprite, including its sprite settings
        /// (see <see cref="WidgetSingleSprite.CopySpriteFrom(ISprite)"/>).
        /// </summary>
        /// <param name="other">Cannot be null.</param>
        public void CopySettingsFrom(WidgetSingleSprite other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            base.CopySettingsFrom(other);
            this.CopySpriteFrom(other);
            this.ScaleMode = other.ScaleMode;
            this.Clipped = other.Clipped;
        }

        /// <summary>
        /// Copies only sprite properties (including color settings, UVs, shader, etc.) from the given material.
        /// </summary>
        /// <param name="material"></param>
        public void CopySpriteFrom(IMaterial material)
        {
            _sprite.CopyFrom(material);
        }

        /// <summary>
        /// Copies the color and UV rect property from the given sprite directly.
        /// 
        /// Also sets the DesiredScreenSize property to the sprite's size.
        /// </summary>
        /// <param name="sprite"></param>
        public void CopySpriteFrom(ISprite sprite)
        {
            _sprite.CopyFrom(sprite);

            this.DesiredSize = sprite != null ? sprite.Size : new Vector2D(0, 0);
        }

        /// <summary>
        /// Reads the serialized settings of this sprite. If no desired size was stored, it is
        /// derived from the texture size and the UV rect.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="progressTracker"></param>
        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            reader.ReflectiveRead(this, false, null);
            if (Texture != null && !reader.HasValueAt("DesiredSize"))
                DesiredSize = (Vector2D)Texture.ActualSize * UVRect.Size;
        }

        /// <summary>
        /// Creates a new WidgetSingleSprite with the given settings and adds it to the components
        /// of the given widget.
        /// </summary>
        /// <param name="attachTo">The widget to attach the new component to.</param>
        /// <param name="copySpriteFrom">The sprite whose properties are copied. May be null.</param>
        /// <param name="scaleMode">The scale mode of the new component.</param>
        /// <param name="clipped">Whether the new component is clipped.</param>
        /// <param name="rectProvider">The rect to render within; defaults to the widget itself.</param>
        /// <returns>The new WidgetSingleSprite.</returns>
        public static WidgetSingleSprite AttachNew(Widget attachTo, ISprite copySpriteFrom, SpriteScaleMode scaleMode = SpriteScaleMode.None, bool clipped = false, IRectProvider rectProvider = null)
        {
            WidgetSingleSprite sprite = new WidgetSingleSprite(rectProvider ?? attachTo) { ScaleMode = scaleMode, Clipped = clipped };
            sprite.CopySpriteFrom(copySpriteFrom);
            attachTo.Components.Add(sprite);
            return sprite;
        }

        #region IProperties

        /// <summary>
        /// The rect within which the sprite is rendered. Cannot be null.
        /// </summary>
        public IRectProvider RectProvider
        {
            get
            {
                return p_rectProvider;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (value != p_rectProvider)
                {
                    Rect? oldRect = null;

                    if (p_rectProvider != null)
                    {
                        WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged", OnScreenRectChanged, false);
                        oldRect = p_rectProvider.ScreenRect;
                    }

                    p_rectProvider = value;

                    WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged", OnScreenRectChanged, false);
                    Rect newRect = p_rectProvider.ScreenRect;

                    if (!oldRect.Equals(newRect))
                        OnScreenRectChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
                }
            }
        }

        /// <summary>
        /// This material's shader.
        /// </summary>
        public Shader Shader
        {
            get { return _sprite.Shader; }
            set { _sprite.Shader = value; }
        }

        /// <summary>
        /// This material's constant shader constants.
        /// </summary>
        public ShaderConstantCollection ShaderConstants
        {
            get { return _sprite.ShaderConstants; }
            set { _sprite.ShaderConstants = value; }
        }

        /// <summary>
        /// This material's texture.
        /// </summary>
        public Texture Texture
        {
            get { return _sprite.Texture; }
            set { _sprite.Texture = value; }
        }

        /// <summary>
        /// This material's uniform color.
        /// </summary>
        public Color Color
        {
            get { return _sprite.Color; }
            set { _sprite.Color = value; }
        }

        /// <summary>
        /// This material's target blend mode.
        /// </summary>
        public TargetBlendMode TargetBlendMode
        {
            get { return _sprite.TargetBlendMode; }
            set { _sprite.TargetBlendMode = value; }
        }

        /// <summary>
        /// This material's non-uniform color.
        /// </summary>
        public Color VertexColor
        {
            get { return _sprite.VertexColor; }
            set { _sprite.VertexColor = value; }
        }

        /// <summary>
        /// This material's UV rect.
        /// </summary>
        public Rect UVRect
        {
            get { return _sprite.UVRect; }
            set { _sprite.UVRect = value; }
        }

        /// <summary>
        /// This sprite's size before scale mode is applied.
        /// 
        /// Defaults to (0, 0) when sprite.Texture = null.
        /// </summary>
        Vector2D ISprite.Size
        {
            get { return DesiredSize; }
        }

        /// <summary>
        /// The width and height that this sprite would like to be. Used internally to establish
        /// the <see cref="WidgetSingleSprite.RectProvider"/> rect dimensions in combination with
        /// the <see cref="WidgetSingleSprite.ScaleMode"/> property.
        /// </summary>
        [Serialize(Optional = true)]
        public Vector2D DesiredSize
        {
            get { return new Vector2D(_desiredSize.DesiredScreenWidth, _desiredSize.DesiredScreenHeight); }
            set
            {
                if (!value.X.Equals(_desiredSize.DesiredScreenWidth) ||
                    !value.Y.Equals(_desiredSize.DesiredScreenHeight))
                {
                    _desiredSize.DesiredScreenWidth = value.X;
                    _desiredSize.DesiredScreenHeight = value.Y;
                    SetNeedsRefresh();
                }
            }
        }

        /// <summary>
        /// How the sprite scales its actual size to fit within the <see cref="WidgetSingleSprite.RectProvider"/> rect.
        /// </summary>
        [Serialize(Optional = true)]
        public SpriteScaleMode ScaleMode
        {
            get { return p_scaleMode; }
            set
            {
                if (value != p_scaleMode)
                {
                    p_scaleMode = value;
                    SetNeedsRefresh();
                }
            }
        }

        /// <summary>
        /// Whether the sprite is clipped to only maintain its required aspect ratio.
        /// </summary>
        [Serialize(Optional = true)]
        public bool Clipped
        {
            get { return p_clipped; }
            set
            {
                if (value != p_clipped)
                {
                    p_clipped = value;
                    SetNeedsRefresh();
                }
            }
        }

        /// <summary>
        /// The bounding rectangle of the sprite ON the screen (after transformation to screen space and clipping).
        /// 
        /// Potentially very expensive to calculate - should not be retrieved too often.
        /// </summary>
        public Rect RenderedRect
        {
            get
            {
                OnRefresh();
                return _spriteRectProvider.ScreenRect;
            }
        }

        #endregion

        #region IMaterial Event Forwarders

        #region IRectProvider Event Forwarders

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
        {
            add
            {
                _spriteRectProvider.ScreenRectChanged += value;
            }
            remove
            {
                _spriteRectProvider.ScreenRectChanged -= value;
            }
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
        {
            add
            {
                _spriteRectProvider.ScreenRectLocationChanged += value;
            }
            remove
            {
                _spriteRectProvider.ScreenRectLocationChanged -= value;
            }
        }

        event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
        {
            add
            {
                _spriteRectProvider.ScreenRectSizeChanged += value;
            }
            remove
            {
                _spriteRectProvider.ScreenRectSizeChanged -= value;
            }
        }

        /// <summary>
        /// This is the <see cref="WidgetSingleSprite.RectProvider"/> rect adjusted to fit the <see cref="WidgetSingleSprite.ScaleMode"/>.
        /// </summary>
        Rect IRectProvider.ScreenRect
        {
            get { return _spriteRectProvider.ScreenRect; }
        }

        #endregion

        #region For IDesiredSizeProvider Event Forwarders

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
        {
            add
            {
                _desiredSize.DesiredScreenWidthPotentiallyChanged += value;
            }
            remove
            {
                _desiredSize.DesiredScreenWidthPotentiallyChanged -= value;
            }
        }

        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
        {
            add
            {
                _desiredSize.DesiredScreenHeightPotentiallyChanged += value;
            }
            remove
            {
                _desiredSize.DesiredScreenHeightPotentiallyChanged -= value;
            }
        }

        float IDesiredSizeProvider.DesiredScreenWidth
        {
            get { return _desiredSize.DesiredScreenWidth; }
        }

        float IDesiredSizeProvider.DesiredScreenHeight
        {
            get { return _desiredSize.DesiredScreenHeight; }
        }

        #endregion

        #endregion

        #region Event Handlers


        /// <summary>
        /// Fires when the screen rect of the <see cref="WidgetSingleSprite.RectProvider"/> changes.
        /// </summary>
        void OnScreenRectChanged(object sender, RectEventArgs e)
        {
            SetNeedsRefresh();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Marks that the sprite rect needs to be refreshed.
        /// </summary>
        void SetNeedsRefresh()
        {
            if (!_needsRefreshRect)
            {
                _needsRefreshRect = true;
                AddOneTimePreGuiDrawCallback(OnRefresh, true, PreDrawPriority.UpdateWidgetRenderTree);
            }
        }

        /// <summary>
        /// Refreshes this sprite's rect, if it needs refreshed.
        /// </summary>
        void OnRefresh()
        {
            if (!_needsRefreshRect)
                return;

            Rect rect = RectProvider.ScreenRect;
            Vector2D actualSize = GetActualSize(DesiredSize, rect.Size, ScaleMode);
            _spriteRectProvider.ScreenRect = Rect.CenteredOn(rect.Center, actualSize);

            // Update clipping and such
            _renderNode.Clipper = Clipped ? (Rect?)rect : null;

            _needsRefreshRect = false;
        }

        /// <summary>
        /// Helper method to determine the actual size of the sprite based on the desired size (e.g., the raw image size),
        /// the container size, and the scale mode.
        /// </summary>
        /// <param name="desiredSize">The sprite's best case scenario size. May not be null.</param>
        /// <param name="containerSize">The size of the containing rect for this sprite. May not be null.</param>
        /// <param name="scaleMode">The scaling mode to use. May not be null.</param>
        /// <returns></returns>
        static Vector2D GetActualSize(Vector2D desiredSize, Vector2D containerSize, SpriteScaleMode scaleMode)
        {
            switch (scaleMode)
            {
                case SpriteScaleMode.None:
                case SpriteScaleMode.Center:
                    return desiredSize;
                case SpriteScaleMode.ScaleDown:
                    if (desiredSize.X <= containerSize.X && desiredSize.Y <= containerSize.Y)
                        return desiredSize;
                    return GetActualSize(desiredSize, containerSize, SpriteScaleMode.FitMaintainAspect);
                case SpriteScaleMode.StretchNoAspect:
                    return containerSize;
                case SpriteScaleMode.FitMaintainAspect:
                    float ar = desiredSize.X / desiredSize.Y;
                    float ContainerAR = containerSize.X / containerSize.Y;
                    if (ar > ContainerAR)
                    {
                        // Using ContainerSize.X for width
                        // SetWidth = Original Width * (ContainerSize.X/OriginalWidth)
                        // SetHeight = Original Height * (ContainerSize.X/OriginalWidth)
                        return new Vector2D(containerSize.X, containerSize.X / ar);
                    }
                    else
                    {
                        // Using ContainerSize.Y for height
                        // SetWidth = Original Width * (ContainerSize.Y/OriginalHeight)
                        // SetHeight = Original Height * (ContainerSize.Y/OriginalHeight)
                        return new Vector2D(containerSize.Y * ar, containerSize.Y);
                    }
                case SpriteScaleMode.FillMaintainAspect:
                    float ar2 = desiredSize.X / desiredSize.Y;
                    float ContainerAR2 = containerSize.X / containerSize.Y;
                    if (ar2 > ContainerAR2)
                    {
                        // Using ContainerSize.Y for height (since height is our limiting factor)
                        return new Vector2D(containerSize.Y * ar2, containerSize.Y);
                    }
                    else
                    {
                        // Using ContainerSize.X for width (since width is our limiting factor)
                        return new Vector2D(containerSize.X, containerSize.X / ar2);
                    }
                default:
                    throw new InvalidOperationException(string.Format("SpriteScaleMode '{0}' is not supported.", scaleMode));
            }
        }

        #endregion
    }
}
