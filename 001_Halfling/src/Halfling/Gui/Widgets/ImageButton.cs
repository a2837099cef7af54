/*
 * Builds a button that draws a sprite inside its own rectangle, with the state text laid out in
 * whatever space is left over. The constructor wires the parts together. An InnerRectProvider over
 * the normal-state nine-slice splits the area into two rectangles: the image sprite draws in one,
 * and all four state text renderers are pointed at the other. Automatic sizing adds the largest
 * nine-slice size to the controller's size. Settings are copied only after this wiring, so copied
 * values land on the new components.
 */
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
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.ShaderParameters;
using Halfling.Gui.Components.AutoSizing.DesiredSizeProviders;
using Halfling.Gui.Components.NineSlicing;
using Halfling.Gui.Components.Text;
using Halfling.Serialization;
using Halfling.Gui.Components.Givers;

using Color = Halfling.Graphics.Color;
using Point = Halfling.Geometry.Dim2.Point;
using Rect = Halfling.Geometry.Dim2.Rectangle;

namespace Halfling.Gui
{
    /// <summary>
    /// A Button which supports a center-drawn and optionally dynamically sized sprite.
    /// </summary>
    [ReflectiveSerialization(Explicit=true)]
    public partial class ImageButton : Button
    {
        /// <summary>
        /// The default ImageButton settings that new ImageButton's will **copy** from.
        /// </summary>
        public new static ImageButton Default
        {
            get
            {
                // The instance is built lazily on first access, through the null-settings
                // constructor; the parameterless constructor would read Default again and recurse.
                if (p_default == null)
                {
                    p_default = new ImageButton(null);
                    p_default.CopySettingsFrom(Button.Default);
                    p_default.ImageRectController.InnerRectMode = InnerRectMode.Fill;
                    p_default.ImageSprite.ScaleMode = SpriteScaleMode.FitMaintainAspect;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }



        /// <summary>
        /// Creates an ImageButton using the given settings.
        /// </summary>
        public ImageButton(ImageButton copySettingsFrom)
        : base(null)
        {
            // The controller measures against the normal-state nine-slice only, so the image
            // rectangle does not depend on the current button state.
            ImageRectController = new InnerRectProvider(StateNormalNineSlice);
            // The remainder area asks for the largest desired size among the four state text
            // renderers, so it fits whichever state's text is biggest.
            ImageRectController.RemainderContentsDesiredSizeProvider = new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
                new IDesiredSizeProvider[] {
                        StateNormalTextRenderer, StateHighlightedTextRenderer, StatePressedTextRenderer, StateDisabledTextRenderer
                    }
                );
            ImageSprite = new WidgetSingleSprite(ImageRectController);
            
            // Finds the earliest of the four text renderers in the component list. With renderers
            // at positions 3, 4, 5 and 6, index is 3, so the sprite goes in at 3 and the renderers
            // move to 4 through 7.
            var index = Mathx.Min(Mathx.Min(Components.IndexOf(StateNormalTextRenderer),
                                    Components.IndexOf(StateHighlightedTextRenderer)), 
                                    Mathx.Min(Components.IndexOf(StatePressedTextRenderer), 
                                    Components.IndexOf(StateDisabledTextRenderer))
                                    );
            Components.Insert(index,ImageSprite);

            StateNormalTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StateHighlightedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StatePressedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
            StateDisabledTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;

            // The desired size is the largest of the four nine-slices plus the image controller's
            // size. Nine-slice widths of 10, 12, 12 and 10 with a controller width of 40 give 12 +
            // 40 = 52.
            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
                DesiredSizeMultiOperation.Add,
                new IDesiredSizeProvider[] {
                        new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
                            new IDesiredSizeProvider[] { 
                                StateNormalNineSlice, StateHighlightedNineSlice, StatePressedNineSlice, StateDisabledNineSlice
                            }
                        ),
                        ImageRectController
                    }
                );

            if (copySettingsFrom != null) { CopySettingsFrom(copySettingsFrom); }
        }
        /// <summary>
        /// Creates an ImageButton with the default style.
        /// </summary>
        public ImageButton()
        :this(ImageButton.Default)
        { } 
        /// <summary>
        /// Creates an ImageButton by duplicating the given settings and using the given Sprite.
        /// </summary>
        public ImageButton(ISprite imageSprite, ImageButton copySettingsFrom)
        :this(copySettingsFrom)
        {
            // Runs after the settings copy in the chained constructor, so this sprite is applied
            // last.
            ImageSprite.CopySpriteFrom(imageSprite);
        }
        /// <summary>
        /// Creates an ImageButton with the default style and using the given Sprite.
        /// </summary>
        public ImageButton(ISprite imageSprite)
        :this(ImageButton.Default)
        {
            ImageSprite.CopySpriteFrom(imageSprite);
        }




        public void CopySettingsFrom(ImageButton other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            // Hands the base Button copy and the image-specific copy to DoCopySettingsFrom. The
            // image-specific copy covers the rectangle split settings and the sprite settings.
            DoCopySettingsFrom(base.CopySettingsFrom, 
                other,
                () =>
                {
                    ImageRectController.CopySettingsFrom(other.ImageRectController);
                    ImageSprite.CopySettingsFrom(other.ImageSprite);
                }
            );
        }
    }
}
