using System;
using System.Linq;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Graphics;
using Halfling.Serialization;
using Halfling.Graphics;

namespace Halfling.Gui
{
  //	Represents a simple image widget with a single sprite.
  [ReflectiveSerialization(Explicit = true)]
  public partial class Image
    : StaticWidget,
      IImageWidget
  {
    #region Default

    /// <summary>
    /// Gets or sets the default widget settings.
    /// </summary>
    /// <value>The default.</value>
    public static Image Default
    {
      get
      {
        if (p_default == null)
        {
          p_default = new Image(copySettingsFrom: null);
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

    #endregion
    #region IImageWidget

    WidgetSingleSprite IImageWidget.ImageSprite => Sprite;

    #endregion
    #region .ctor

    /// <summary>
    /// Initializes a new instance of the Image class.
    /// </summary>
    /// <param name="copySettingsFrom">The widget to copy settings from.</param>
    public Image(Image copySettingsFrom)
      : base(copySettingsFrom: null)
    {
      Sprite = new WidgetSingleSprite(this);
      Components.Add(Sprite);

      AutoSize.DesiredSizeProvider = Sprite;

      if (copySettingsFrom != null)
        CopySettingsFrom(copySettingsFrom);
    }

    /// <summary>
    /// Initializes a new instance of the Image class.
    /// </summary>
    public Image()
      : this(copySettingsFrom: Default)
    {
    }

    /// <summary>
    /// Initializes a new instance of the Image class.
    /// </summary>
    /// <param name="sprite">The sprite.</param>
    /// <param name="copySettingsFrom">The widget to copy settings from.</param>
    public Image(ISprite sprite, Image copySettingsFrom)
      : this(copySettingsFrom: copySettingsFrom)
    {
      Sprite.CopySpriteFrom(sprite);
    }

    /// <summary>
    /// Initializes a new instance of the Image class.
    /// </summary>
    /// <param name="sprite">The sprite.</param>
    public Image(ISprite sprite)
      : this(copySettingsFrom: Default)
    {
      Sprite.CopySpriteFrom(sprite);
    }

    #endregion
    #region Methods

    /// <summary>
    /// Copies the settings from another image.
    /// </summary>
    /// <param name="other">The other image.</param>
    public void CopySettingsFrom(Image other)
    {
      if (other == null)
        throw new ArgumentNullException(nameof(other));

      this.DoCopySettingsFrom(
          desiredCopier: base.CopySettingsFrom,
          other: other,
          myCopier: () => {
            Sprite.CopySettingsFrom(other.Sprite);
          }
      );
    }

    #endregion

  }
}
