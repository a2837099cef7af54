/*
 * Builds a list item that draws a sprite inside its normal-state nine-slice and lays out all four
 * state text renderers in the space left over by that image. The constructor links an inner rect
 * provider to the nine-slice and inserts the sprite ahead of the text components. It points every
 * text renderer at the provider's remainder rect and sizes the widget from the nine-slices plus
 * the provider. Settings are then copied from a template, which by default is the lazily built
 * Default.
 */
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;
using Halfling.Graphics;
using Halfling.Serialization;
using System;
using System.Linq;

namespace Halfling.Gui
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class ImageListItem : ListItem
    {
        /// <summary>
        /// Gets or sets the default values to use when constructing this widget
        /// </summary>
        public static new ImageListItem Default
        {
            get
            {
                // Built on first read. Passing null skips the constructor's settings copy, because
                // the parameterless constructor reads Default and would recurse. ListItem.Default
                // supplies the base settings instead, and then the image fills its rect and fits
                // while keeping its aspect ratio.
                if (p_default == null) {
                    p_default = new ImageListItem((ImageListItem)null);

                    p_default.CopySettingsFrom(ListItem.Default);
                    p_default.ImageRectController.InnerRectMode = InnerRectMode.Fill;
                    p_default.ImageSprite.ScaleMode = SpriteScaleMode.FitMaintainAspect;
                }

                return p_default;
            }
            set { p_default = value; }
        }

        public ImageListItem(ImageListItem copySettingsFrom)
            : base(null)
        {
            //Create the image rect controller
            ImageRectController = new InnerRectProvider(StateNormalNineSlice);
            // The leftover area asks for the largest of the four text sizes, so it fits the state
            // that needs the most room.
            ImageRectController.RemainderContentsDesiredSizeProvider =
                new DesiredSizeMultiProvider(
                    DesiredSizeMultiOperation.Max, new IDesiredSizeProvider[] {
                            StateNormalTextRenderer,
                            StateHighlightedTextRenderer,
                            StatePressedTextRenderer,
                            StateDisabledTextRenderer
                        });


            //Create (update) the single sprite component
            ImageSprite = new WidgetSingleSprite(ImageRectController);

            //Now to have that added before our text components
            Int32 indexOfTextComponents = Mathx.Min(Mathx.Min(Components.IndexOf(StateNormalTextRenderer),
                Components.IndexOf(StateHighlightedTextRenderer)), Mathx.Min(Components.IndexOf(StatePressedTextRenderer),
                Components.IndexOf(StateDisabledTextRenderer)));

            //Insert image components
            Components.Insert(indexOfTextComponents, ImageSprite);

            //Configure the text renderer to use the right remainder
            StateNormalTextRenderer.RectProvider = this.ImageRectController.RemainderRectProvider;
            // All states share one remainder rect, so text stays in the same area whichever state
            // is shown.
            StateHighlightedTextRenderer.RectProvider = this.ImageRectController.RemainderRectProvider;
            StatePressedTextRenderer.RectProvider = this.ImageRectController.RemainderRectProvider;
            StateDisabledTextRenderer.RectProvider = this.ImageRectController.RemainderRectProvider;

            // Nine-slices sized 10, 12, 8 and 12 with a controller size of 40 give max 12 + 40 =
            // 52.
            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
                DesiredSizeMultiOperation.Add, new IDesiredSizeProvider[] {
                    new DesiredSizeMultiProvider(
                        DesiredSizeMultiOperation.Max,
                        new IDesiredSizeProvider[] {
                            StateNormalNineSlice,
                            StateHighlightedNineSlice,
                            StatePressedNineSlice,
                            StateDisabledNineSlice
                        }),
                        ImageRectController
                });

            // Runs after every component exists, so copied settings reach the image controller and
            // sprite.
            if (copySettingsFrom != null) { CopySettingsFrom(copySettingsFrom); }
        }
        public ImageListItem()
            : this(Default)
        { }
        public ImageListItem(ISprite imageSprite, ImageListItem copySettingsFrom)
            : this(copySettingsFrom)
        {
            // Applied after the chained constructor's template copy has finished.
            ImageSprite.CopySpriteFrom(imageSprite);
        }
        public ImageListItem(ISprite imageSprite)
            : this(Default)
        {
            ImageSprite.CopySpriteFrom(imageSprite);
        }

        public void CopySettingsFrom(ImageListItem other)
        {
            // Unlike the constructor, this method rejects a null template.
            if (other == null) { throw new ArgumentNullException(nameof(other)); }

            // The base copy is passed as a delegate alongside the image-specific step.
            DoCopySettingsFrom<ImageListItem>(base.CopySettingsFrom, other, () =>
            {
                ImageRectController.CopySettingsFrom(other.ImageRectController);
                ImageSprite.CopySettingsFrom(other.ImageSprite);
            });
        }
    }
}
