using System;
using System.Linq;
using Halfling.Gui.Components;
using Halfling.Gui.Graphics.Text;
using Halfling.Gui.Components.Graphics;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Graphics;
using Halfling.Gui.Components.NineSlicing;
using Halfling.Serialization;

using Color = Halfling.Graphics.Color;
using Point = Halfling.Geometry.Dim2.Point;
using Rect = Halfling.Geometry.Dim2.Rectangle;

using Halfling.Gui.Components.Widgets.Text;

namespace Halfling.Gui
{
    /// <summary>
    /// The Image widget draws a Sprite.
    /// </summary>
    [ReflectiveSerialization(Explicit=true)]
    public partial class Image : StaticWidget, IImageWidget
    {
        
        /// <summary>
        /// The default Image settings that new Image's will **copy** from.
        /// </summary>
        public new static Image Default 
        {
            get
            {
                if (p_default == null) 
                { 
                    p_default = new Image(null);  
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.NineSlice.Flags = NineSliceFlags.None;

                    p_default.InputBlockMode = InputBlockMode.Auto;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        WidgetSingleSprite IImageWidget.ImageSprite { get { return Sprite; } }

        /// <summary>
        /// Creates a image widget, cloning the given settings.
        /// </summary>
        public Image(Image copySettingsFrom)
        : base(null)
        {
            

            Sprite = new WidgetSingleSprite(this);
            Components.Add(Sprite);

            AutoSize.DesiredSizeProvider = Sprite;
            
            if (copySettingsFrom != null) { CopySettingsFrom(copySettingsFrom); }
        }
        /// <summary>
        /// Creates an image widget with the default style.
        /// </summary>
        public Image()
        : this(Image.Default)
        { }
        /// <summary>
        /// Creates a new image widget, cloning the given settings and drawing the given sprite.
        /// </summary>
        public Image(ISprite sprite, Image copySettingsFrom)
        : this(copySettingsFrom)
        {
            Sprite.CopySpriteFrom(sprite);
        }
        /// <summary>
        /// Creates an image widget with the default settings and drawing the given sprite.
        /// </summary>
        public Image(ISprite sprite)
        :this(Image.Default)
        {
            Sprite.CopySpriteFrom(sprite);
        }


        

        public void CopySettingsFrom(Image other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            DoCopySettingsFrom(base.CopySettingsFrom, 
                other,
                () =>
                {
                    Sprite.CopySettingsFrom(other.Sprite);
                }
            );
        }
    }
}
