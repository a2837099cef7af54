using System;
using System.Linq;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;
using Halfling.Serialization;
using Halfling.Graphics;

namespace Halfling.Gui
{
  //	Represents a single sprite button widget.
  [ReflectiveSerialization(Explicit = true)]
  public partial class ImageButton
    : Button
  {
    #region Default

    /// <summary>
    /// Gets or sets the default widget settings.
    /// </summary>
    /// <value>The default.</value>
    public static ImageButton Default
    {
      get
      {
        if (p_default == null)
        {
          p_default = new ImageButton(copySettingsFrom: null);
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

    #endregion
    #region .ctor

    /// <summary>
    /// Initializes a new instance of the ImageButton class.
    /// </summary>
    /// <param name="copySettingsFrom">The button to copy settings from.</param>
    public ImageButton(ImageButton copySettingsFrom)
      : base(copySettingsFrom: null)
    {
      ImageRectController = new InnerRectProvider(outerRectProvider: StateNormalNineSlice);
      ImageRectController.RemainderContentsDesiredSizeProvider = new DesiredSizeMultiProvider(
          operation: DesiredSizeMultiOperation.Max,
          providers: new IDesiredSizeProvider[]
          {
                StateNormalTextRenderer,
                StateHighlightedTextRenderer,
                StatePressedTextRenderer,
                StateDisabledTextRenderer
          }
      );

      ImageSprite = new WidgetSingleSprite(ImageRectController);
      int insertIndex = Math.Min(
          Math.Min(
              Components.IndexOf(StateNormalTextRenderer),
              Components.IndexOf(StateHighlightedTextRenderer)
          ),
          Math.Min(
              Components.IndexOf(StatePressedTextRenderer),
              Components.IndexOf(StateDisabledTextRenderer)
          )
      );
      Components.Insert(insertIndex, ImageSprite);

      StateNormalTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
      StateHighlightedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
      StatePressedTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;
      StateDisabledTextRenderer.RectProvider = ImageRectController.RemainderRectProvider;

      AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
          operation: DesiredSizeMultiOperation.Add,
          providers: new IDesiredSizeProvider[] {
                new DesiredSizeMultiProvider(
                    operation: DesiredSizeMultiOperation.Max,
                    providers: new IDesiredSizeProvider[] {
                        StateNormalNineSlice,
                        StateHighlightedNineSlice,
                        StatePressedNineSlice,
                        StateDisabledNineSlice
                    }
                ),
                ImageRectController
          }
      );
      if (copySettingsFrom != null)
        CopySettingsFrom(copySettingsFrom);
    }

    /// <summary>
    /// Initializes a new instance of the ImageButton class.
    /// </summary>
    public ImageButton()
      : this(copySettingsFrom: Default)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ImageButton class.
    /// </summary>
    /// <param name="imageSprite">The sprite.</param>
    /// <param name="copySettingsFrom">The button to copy settings from.</param>
    public ImageButton(ISprite imageSprite, ImageButton copySettingsFrom)
      : this(copySettingsFrom: copySettingsFrom)
    {
      ImageSprite.CopySpriteFrom(imageSprite);
    }

    /// <summary>
    /// Initializes a new instance of the ImageButton class.
    /// </summary>
    /// <param name="imageSprite">The sprite.</param>
    public ImageButton(ISprite imageSprite)
      : this(copySettingsFrom: Default)
    {
      ImageSprite.CopySpriteFrom(imageSprite);
    }

    #endregion
    #region Methods

    /// <summary>
    /// Copies the settings from another button.
    /// </summary>
    /// <param name="other">The other button.</param>
    public void CopySettingsFrom(ImageButton other)
    {
      if (other == null)
        throw new ArgumentNullException(nameof(other));

      this.DoCopySettingsFrom(
          desiredCopier: base.CopySettingsFrom,
          other: other,
          myCopier: () => {
            ImageRectController.CopySettingsFrom(other.ImageRectController);
            ImageSprite.CopySettingsFrom(other.ImageSprite);
          }
      );
    }

    #endregion

  }
}
