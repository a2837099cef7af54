/*
 * Bundles the text styling a GUI element uses (font, size, style, foreground and background
 * colors, horizontal and vertical alignment, wrapping, and whether text is XML-formatted) into one
 * serializable set of public fields. The copy constructor duplicates a settings object field by
 * field. Four static properties each build a preset the first time they are read and return that
 * same cached instance afterwards. Because the fields are public, changing a preset's fields
 * affects every caller that reads it; copying the preset first keeps the change local.
 */
namespace Halfling.Gui
{
    using SysDrawing = System.Drawing;

    using Serialization;
    using Graphics;
    using Graphics.Text;

    [ReflectiveSerializable(Explicit = true), DeserializeOnceAndSave]
    public class GuiTextSettings
    {
        [Serial]
        public bool XmlFormatting;
        [Serial]
        public DynamicFont Font;
        [Serial]
        public Color Color;
        [Serial]
        public Color BackColor;
        [Serial]
        public int FontSize;
        [Serial]
        public SysDrawing.FontStyle FontStyle;
        [Serial]
        public HAlignment HAlignment;
        [Serial]
        public VAlignment VAlignment;
        [Serial]
        public bool AutoWrap;

        public GuiTextSettings()
        {
        }

        /// <summary>
        /// Copies each field by plain assignment, so a field added to the class must also be added
        /// here or copies will keep that field's default. A null copyFrom throws
        /// NullReferenceException on the first read.
        /// </summary>
        public GuiTextSettings(GuiTextSettings copyFrom)
        {
            XmlFormatting = copyFrom.XmlFormatting;
            Font = copyFrom.Font;
            Color = copyFrom.Color;
            BackColor = copyFrom.BackColor;
            FontSize = copyFrom.FontSize;
            FontStyle = copyFrom.FontStyle;
            HAlignment = copyFrom.HAlignment;
            VAlignment = copyFrom.VAlignment;
            AutoWrap = copyFrom.AutoWrap;
        }

        /// <summary>
        /// Stays null until Default is first read, then holds the single shared instance that every
        /// later read returns.
        /// </summary>
        private static GuiTextSettings _default;

        public static GuiTextSettings Default
        {
            get
            {
                // Only the first read constructs the preset; every later read skips this block and
                // returns the cached object.
                if (_default == null)
                {
                    _default = new GuiTextSettings()
                    {
                        XmlFormatting = false,
                        Font = DynamicFont.Default,
                        Color = Color.White,
                        BackColor = Color.Zero,
                        FontSize = 16,
                        FontStyle = SysDrawing.FontStyle.Regular,
                        HAlignment = HAlignment.Center,
                        VAlignment = VAlignment.Center,
                        AutoWrap = true
                    };
                }

                return _default;
            }
        }

        private static GuiTextSettings _defaultListed;

        /// <summary>
        /// Same values as Default except HAlignment is Left instead of Center, giving left-aligned
        /// text for list rows.
        /// </summary>
        public static GuiTextSettings DefaultListed
        {
            get
            {
                if (_defaultListed == null)
                {
                    _defaultListed = new GuiTextSettings()
                    {
                        XmlFormatting = false,
                        Font = DynamicFont.Default,
                        Color = Color.White,
                        BackColor = Color.Zero,
                        FontSize = 16,
                        FontStyle = SysDrawing.FontStyle.Regular,
                        HAlignment = HAlignment.Left,
                        VAlignment = VAlignment.Center,
                        AutoWrap = true
                    };
                }

                return _defaultListed;
            }
        }

        /// <summary>
        /// Cache for DefaultDisabled, filled on first read in the same way as _default.
        /// </summary>
        private static GuiTextSettings _defaultDisabled;

        /// <summary>
        /// Same values as Default except the text color is mid-gray, with 0.5 for each of the three
        /// channels, instead of white.
        /// </summary>
        public static GuiTextSettings DefaultDisabled
        {
            get
            {
                if (_defaultDisabled == null)
                {
                    _defaultDisabled = new GuiTextSettings()
                    {
                        XmlFormatting = false,
                        Font = DynamicFont.Default,
                        Color = new Color(0.5f, 0.5f, 0.5f),
                        BackColor = Color.Zero,
                        FontSize = 16,
                        FontStyle = SysDrawing.FontStyle.Regular,
                        HAlignment = HAlignment.Center,
                        VAlignment = VAlignment.Center,
                        AutoWrap = true
                    };
                }

                return _defaultDisabled;
            }
        }

        private static GuiTextSettings _defaultInput;

        /// <summary>
        /// Same values as Default except the text is black and HAlignment is Left instead of
        /// Center.
        /// </summary>
        public static GuiTextSettings DefaultInput
        {
            get
            {
                if (_defaultInput == null)
                {
                    _defaultInput = new GuiTextSettings()
                    {
                        XmlFormatting = false,
                        Font = DynamicFont.Default,
                        Color = Color.Black,
                        BackColor = Color.Zero,
                        FontSize = 16,
                        FontStyle = SysDrawing.FontStyle.Regular,
                        HAlignment = HAlignment.Left,
                        VAlignment = VAlignment.Center,
                        AutoWrap = true
                    };
                }

                return _defaultInput;
            }
        }
    }
}
