using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Gui
{
    /// <summary>
    /// A button that is better suited for lists.
    /// </summary>
    public class ListButton : SelectableButton
    {
        /// <summary>
        /// Creates a new list button.
        /// </summary>
        public ListButton() : this(ButtonSettings.Default)
        {

        }

        /// <summary>
        /// Creates a new list button with given settings.
        /// </summary>
        /// <param name="settings">The settings for this button</param>
        public ListButton(ButtonSettings settings)
            : base(settings)
        {
            DrawFlags = DrawFlags.Center;
        }

        protected override GuiAppearanceSettings GetCurAppearance()
        {
            if (InputState == InputState.Disabled)
                return Settings.ControlSettings.StateDisabledAppearance;

            if (Selected)
                return Settings.ControlSettings.StateDownAppearance;

            return base.GetCurAppearance();
        }

        protected override ISprite GetCurSprite()
        {
            if (InputState == InputState.Disabled)
                return StateDisabledSprite;
            if (Selected)
                return StateDownSprite;
            return StateNoneSprite;
        }
    }

    /// <summary>
    /// A button for color settings.
    /// </summary>
    public class ColorButton : DataButton<Color>
    {
        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        [Serialization.Serial(Optional = true)]
        public Color Color
        {
            get
            {
                return Data;
            }
            set
            {
                Data = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ColorButton class with the specified color.
        /// </summary>
        /// <param name="color">The color that is set with this button.</param>
        public ColorButton(Color color)
            : this(ButtonSettings.Default, color)
        {

        }

        /// <summary>
        /// Initializes a new instance of the ColorButton class.
        /// </summary>
        public ColorButton()
            : this(ButtonSettings.Default)
        {

        }

        /// <summary>
        /// Initializes a new instance of the ColorButton class with the specified color.
        /// </summary>
        /// <param name="settings">The settings for this button.</param>
        /// <param name="color">The color that is set with this button.</param>
        public ColorButton(ButtonSettings settings, Color color)
            : base(settings, color)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ColorButton class with the specified settings.
        /// </summary>
        /// <param name="settings">The settings for this button.</param>
        public ColorButton(ButtonSettings settings)
            : this(settings, Color.Zero)
        {

        }

        protected override void DrawCenter(ISprite sprite, Vector2D scale, IntRect pos)
        {
            GuiRenderer.DrawSprite(new Sprite(null, Color, Vector2D.Zero, Rect.Zero), scale, pos, this);
        }
    }
}
