/*
 * Each sealed class wraps one value, passed to the base constructor, and applies it to a Label's
 * TextRenderer in Modify; every class also names itself as its base's third type argument. Six of
 * the seven simply assign the value to a renderer property, while the strikeout modifier toggles a
 * single font-style flag.
 */
using Halfling.Gui.Components;
using Halfling.Graphics.Text;
using Halfling.Geometry;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class LabelStrikeoutModifier : BaseQuickWidgetModifier<Label, bool, LabelStrikeoutModifier>
    {
        public LabelStrikeoutModifier(bool value) : base(value) {}

        protected override void Modify(Label widget, bool value)
        {
            // Only the Strikeout bit is set or cleared, so other style bits survive; for example,
            // Bold|Strikeout with false becomes Bold, and Bold with true becomes Bold|Strikeout.
            if(value)
                widget.TextRenderer.FontStyle |= System.Drawing.FontStyle.Strikeout;
            else
                widget.TextRenderer.FontStyle &= ~System.Drawing.FontStyle.Strikeout;
        }
    }

    public sealed class LabelHAlignmentModifier : BaseQuickWidgetModifier<Label, HAlignment, LabelHAlignmentModifier>
    {
        public LabelHAlignmentModifier(HAlignment value) : base(value) {}

        protected override void Modify(Label widget, HAlignment value)
        {
            // Plain assignment replaces whatever horizontal alignment the renderer had, unlike the
            // flag merge used for strikeout.
            widget.TextRenderer.HAlignment = value;
        }
    }

    public sealed class LabelVAlignmentModifier : BaseQuickWidgetModifier<Label, VAlignment, LabelVAlignmentModifier>
    {
        public LabelVAlignmentModifier(VAlignment value) : base(value) {}

        protected override void Modify(Label widget, VAlignment value)
        {
            widget.TextRenderer.VAlignment = value;
        }
    }
    
    public sealed class LabelOversizeModeModifier : BaseQuickWidgetModifier<Label, OversizeMode, LabelOversizeModeModifier>
    {
        public LabelOversizeModeModifier(OversizeMode value) : base(value) {}

        protected override void Modify(Label widget, OversizeMode value)
        {
            // The whole OversizeMode value is replaced rather than combined with the current one.
            widget.TextRenderer.OversizeMode = value;
        }
    }

    public sealed class LabelXmlFormattingModifier : BaseQuickWidgetModifier<Label, bool, LabelXmlFormattingModifier>
    {
        public LabelXmlFormattingModifier(bool value) : base(value) {}

        protected override void Modify(Label widget, bool value)
        {
            // The boolean is copied directly, so false turns XML formatting off as well as true
            // turning it on.
            widget.TextRenderer.XmlFormatting = value;
        }
    }

    public sealed class LabelPaddingModifier : BaseQuickWidgetModifier<Label, Borders, LabelPaddingModifier>
    {
        public LabelPaddingModifier(Borders value) : base(value) {}

        protected override void Modify(Label widget, Borders value)
        {
            // The entire Borders value replaces the renderer's padding at once.
            widget.TextRenderer.Padding = value;
        }
    }


    public sealed class LabelClipModifier : BaseQuickWidgetModifier<Label, bool, LabelClipModifier>
    {
        public LabelClipModifier(bool value) : base(value) {}

        protected override void Modify(Label widget, bool value)
        {
            // Both true and false are written through, so this modifier can turn clipping off as
            // well as on.
            widget.TextRenderer.Clip = value;
        }
    }


}
