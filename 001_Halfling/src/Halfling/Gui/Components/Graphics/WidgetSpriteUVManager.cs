namespace Halfling.Gui.Components.Graphics
{
    using System;
    using System.Linq;
    using Halfling.Graphics.RenderTrees;
    using Halfling.Gui;
    using Halfling.Gui.Components;
    using Halfling.Serialization.Generic;
    using Halfling.Graphics;
    using Halfling.Geometry;
    using Halfling.Serialization;
    using Halfling.Events;
    using Halfling.Input;
    using Halfling.Gui.Components.AutoSizing;
    using Halfling.Gui.Components.Rects;
    using System.Diagnostics;

    /// <summary>
    /// Automatically updates the UVRect of an IWidgetSprite based on changes in the
    /// sprite rect and outer rect.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class WidgetSpriteUVManager
    {
        #region Private Fields

        bool p_enabled;
        IRectProvider p_spriteRectProvider;
        IRectProvider p_outerRectProvider;
        IWidgetSprite p_sprite;
        Rect p_baseUVRect = new Rect(0, 0, 1, 1);
        SpriteUVMode p_uMode;
        SpriteUVMode p_vMode;
        float p_repeatWidth = 32;
        float p_repeatHeight = 32;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new WidgetSpriteUVManager with the specified input components. The
        /// sprite component can be changed at any time with the <see cref="Sprite"/> property.
        /// </summary>
        /// <param name="spriteRectProvider">Cannot be null.</param>
        /// <param name="outerRectProvider">Cannot be null.</param>
        /// <param name="sprite">May be null.</param>
        public WidgetSpriteUVManager(IRectProvider spriteRectProvider, IRectProvider outerRectProvider, IWidgetSprite sprite, bool enabled = true)
        {
            if (spriteRectProvider == null)
                throw new ArgumentNullException("spriteRectProvider");
            if (outerRectProvider == null)
                throw new ArgumentNullException("outerRectProvider");
            this.SpriteRectProvider = spriteRectProvider;
            this.OuterRectProvider = outerRectProvider;
            this.Sprite = sprite;

            this.Enabled = enabled;
        }

        #endregion

        /// <summary>
        /// Copies all of the settings that may be copied from the given WidgetSpriteUVManager. Input
        /// and output components are ignored.
        /// </summary>
        /// <param name="other"></param>
        public void CopySettingsFrom(WidgetSpriteUVManager other)
        {
            if (other == null) throw new ArgumentNullException("other");
            this.Enabled = other.Enabled;
            this.BaseUVRect = other.BaseUVRect;
            this.UMode = other.UMode;
            this.VMode = other.VMode;
            this.RepeatWidth = other.RepeatWidth;
            this.RepeatHeight = other.RepeatHeight;
        }

        #region Public Properties

        /// <summary>
        /// Enables or disables UV updating. If UV updating is disabled the underlying sprite's UVRect
        /// will not be modified by this WidgetSpriteUVManager.
        /// </summary>
        [Serialize(Optional = true)]
        public bool Enabled
        {
            get { return p_enabled; }
            set
            {
                if (value != p_enabled)
                {
                    p_enabled = value;
                    if (Enabled && Sprite != null)
                        RefreshUVs();
                }
            }
        }

        /// <summary>
        /// The input IRectProvider whose ScreenRect specifies where the <see cref="Sprite"/> is located. Cannot
        /// be null.
        /// </summary>
        public IRectProvider SpriteRectProvider
        {
            get { return p_spriteRectProvider; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (value != p_spriteRectProvider)
                {
                    if (p_spriteRectProvider != null)
                        WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_spriteRectProvider, "ScreenRectChanged", OnSpriteOrOuterRectChanged, false);
                    p_spriteRectProvider = value;
                    if (p_spriteRectProvider != null)
                        WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_spriteRectProvider, "ScreenRectChanged", OnSpriteOrOuterRectChanged, false);
                    if (Enabled && Sprite != null)
                        RefreshUVs();
                }
            }
        }

        /// <summary>
        /// The input IRectProvider location of the "outer" rect, which is the container or window
        /// in which the sprite is being rendered. E.g., the rect of the sprite widget in relation
        /// to its parent widget's rect would be the outer rect. Cannot be null.
        /// </summary>
        public IRectProvider OuterRectProvider
        {
            get { return p_outerRectProvider; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (value != p_outerRectProvider)
                {
                    if (p_outerRectProvider != null)
                        WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_outerRectProvider, "ScreenRectChanged", OnSpriteOrOuterRectChanged, false);
                    p_outerRectProvider = value;
                    if (p_outerRectProvider != null)
                        WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_outerRectProvider, "ScreenRectChanged", OnSpriteOrOuterRectChanged, false);
                    if (Enabled && Sprite != null)
                        RefreshUVs();
                }
            }
        }

        /// <summary>
        /// The IWidgetSprite whose UVRect will be dynamically managed. May be null,
        /// in which case the Enabled state of the WidgetSpriteUVManager does not
        /// matter.
        /// </summary>
        public IWidgetSprite Sprite
        {
            get { return p_sprite; }
            set
            {
                if (value != p_sprite)
                {
                    p_sprite = value;
                    if (Enabled && Sprite != null)
                        RefreshUVs();
                }
            }
        }

        /// <summary>
        /// Specifies the base UV rectangle for the UVRect that will be calculated.
        /// 
        /// For example, a base UV rect of (0, 0, 0.25, 1) would indicate a sprite that renders the
        /// left 1/4 portion of a texture.
        /// </summary>
        [Serialize(Optional = true)]
        public Rect BaseUVRect
        {
            get { return p_baseUVRect; }
            set
            {
                if (!value.Equals(p_baseUVRect))
                {
                    p_baseUVRect = value;
                    if (Enabled && Sprite != null)
                        RefreshUVs();
                }
            }
        }

        /// <summary>
        /// The UV mode to use to horizontally adjust the UVs of this WidgetSpriteUVManager.
        /// 
        /// <see cref="SpriteUVMode"/> for the available options and what they do.
        /// </summary>
        [Serialize(Optional = true)]
        public SpriteUVMode UMode
        {
            get { return p_uMode; }
            set
            {
                if (value != p_uMode)
                {
                    p_uMode = value;
                    if (Enabled && Sprite != null)
                        RefreshUVs();
                }
            }
        }

        /// <summary>
        /// The UV mode to use to vertically adjust the UVs of this WidgetSpriteUVManager.
        /// 
        /// <see cref="UMode"/> for the available options and what they do.
        /// </summary>
        [Serialize(Optional = true)]
        public SpriteUVMode VMode
        {
            get { return p_vMode; }
            set
            {
                if (value != p_vMode)
                {
                    p_vMode = value;
                    if (Enabled && Sprite != null)
                        RefreshUVs();
                }
            }
        }

        /// <summary>
        /// The width of a single repeated unit of the SpriteRect when using 
        /// <see cref="WidgetSpriteUVManager.UMode"/> = <see cref="SpriteUVMode.Repeat"/>.
        /// 
        /// This value is in pixels unadjusted for UI scaling.
        /// 
        /// By default, this value is 32, meaning that 32x32 squares of sprites
        /// will be repeated to cover the entire container (one texture would
        /// naturally always span from u = 0 -> 1, v = 0 -> 1).
        /// </summary>
        [Serialize(Optional = true)]
        public float RepeatWidth
        {
            get { return p_repeatWidth; }
            set
            {
                if (!value.Equals(p_repeatWidth))
                {
                    p_repeatWidth = value;
                    if (Enabled && Sprite != null && UMode == SpriteUVMode.Repeat)
                        RefreshUVs();
                }
            }
        }

        /// <summary>
        /// The height of a single repeated unit of the SpriteRect when using
        /// <see cref="WidgetSpriteUVManager.VMode"/> = <see cref="SpriteUVMode.Repeat"/>.
        /// 
        /// This value is in pixels unadjusted for UI scaling.
        /// 
        /// By default, this value is 32, meaning that 32x32 squares of sprites
        /// will be repeated to cover the entire container (one texture would
        /// naturally always span from u = 0 -> 1, v = 0 -> 1).
        /// </summary>
        [Serialize(Optional = true)]
        public float RepeatHeight
        {
            get { return p_repeatHeight; }
            set
            {
                if (!value.Equals(p_repeatHeight))
                {
                    p_repeatHeight = value;
                    if (Enabled && Sprite != null && VMode == SpriteUVMode.Repeat)
                        RefreshUVs();
                }
            }
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Fires when the rect of the widget sprite or outer rect changes.
        /// </summary>
        void OnSpriteOrOuterRectChanged(object sender, RectEventArgs e)
        {
            if (Enabled && Sprite != null)
                RefreshUVs();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Refreshes the underlying sprite's UVRect to match what should be used.
        /// </summary>
        void RefreshUVs()
        {
            Debug.Assert(Enabled);
            Debug.Assert(Sprite != null);

            Rect newUVRect;

            Rect spriteRect = SpriteRectProvider.ScreenRect;
            Rect outerRect = OuterRectProvider.ScreenRect;

            // Adjust U.
            switch (UMode)
            {
                case SpriteUVMode.Stretch:
                    newUVRect.X = BaseUVRect.X;
                    newUVRect.Width = BaseUVRect.Width;
                    break;
                case SpriteUVMode.Crop:
                    float l = (spriteRect.X - outerRect.X) / outerRect.Width;
                    newUVRect.X = BaseUVRect.X + BaseUVRect.Width * l;
                    l = spriteRect.Width / outerRect.Width;
                    newUVRect.Width = BaseUVRect.Width * l;
                    break;
                case SpriteUVMode.Repeat:
                    float rr = outerRect.Width / RepeatWidth;
                    float rl = (spriteRect.X - outerRect.X) / outerRect.Width * rr;
                    newUVRect.X = BaseUVRect.X + BaseUVRect.Width * rl;
                    rl = spriteRect.Width / outerRect.Width * rr;
                    newUVRect.Width = BaseUVRect.Width * rl;
                    break;
                default:
                    throw new NotSupportedException($"Unknown SpriteUVMode '{UMode}'.");
            }

            // Adjust V.
            switch (VMode)
            {
                case SpriteUVMode.Stretch:
                    newUVRect.Y = BaseUVRect.Y;
                    newUVRect.Height = BaseUVRect.Height;
                    break;
                case SpriteUVMode.Crop:
                    float l = (spriteRect.Y - outerRect.Y) / outerRect.Height;
                    newUVRect.Y = BaseUVRect.Y + BaseUVRect.Height * l;
                    l = spriteRect.Height / outerRect.Height;
                    newUVRect.Height = BaseUVRect.Height * l;
                    break;
                case SpriteUVMode.Repeat:
                    float rr = outerRect.Height / RepeatHeight;
                    float rl = (spriteRect.Y - outerRect.Y) / outerRect.Height * rr;
                    newUVRect.Y = BaseUVRect.Y + BaseUVRect.Height * rl;
                    rl = spriteRect.Height / outerRect.Height * rr;
                    newUVRect.Height = BaseUVRect.Height * rl;
                    break;
                default:
                    throw new NotSupportedException($"Unknown SpriteUVMode '{UMode}'.");
            }

            Sprite.UVRect = newUVRect;
        }

        #endregion
    }
}
