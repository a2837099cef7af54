/*
 * Defines a menu divider widget whose shared default template is built lazily on first read and
 * then copied into each instance created without an explicit template.
 */
namespace Halfling.Gui
{
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial class MenuSeparator : StaticWidget
    {
        public static MenuSeparator Default
        {
            get
            {
                if(p_default == null)
                {
                    // Passing null skips copying, so building the default never reads Default
                    // recursively.
                    p_default = new MenuSeparator(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.Height = 1;
                    p_default.NineSlice.CenterSprite.CopyFrom(new Graphics.Sprite(null, new Graphics.Color(0.6f, 0.6f, 0.6f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                    // Only the center slice draws, as a translucent grey fill one unit high.
                    p_default.NineSlice.Flags = NineSliceFlags.Center;
                }

                return p_default;
            }
            // Assigning null makes the next read rebuild the default.
            set => p_default = value;
        }

        public MenuSeparator(MenuSeparator copySettingsFrom)
            : base(null)
        {
            if(copySettingsFrom != null)
                this.CopySettingsFrom(copySettingsFrom);
        }

        public MenuSeparator() : this(MenuSeparator.Default)
        {
            // Do nothing
        }
    }
}
