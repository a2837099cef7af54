/*
 * Two modifiers aimed at the ITextEditProperties interface rather than at a concrete class, so any
 * widget implementing it can take them. One sets MaxTextLength and the other sets CharFilter.
 */
using Halfling.Gui.Components;
using Halfling.Input;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public sealed class TextEditMaxLengthModifier : BaseQuickWidgetModifier<Gui.Components.Text.ITextEditProperties, int, TextEditMaxLengthModifier>
    {
        public TextEditMaxLengthModifier(int value) : base(value)
        {

        }
        /// <summary>
        /// The length is written as given; zero and negative values are not rejected here.
        /// </summary>
        protected override void Modify(Gui.Components.Text.ITextEditProperties widget, int value)
        {
            widget.MaxTextLength = value;
        }
    }

    public sealed class TextEditCharFilter : BaseQuickWidgetModifier<Gui.Components.Text.ITextEditProperties, CharFilter, TextEditCharFilter>
    {
        public TextEditCharFilter(CharFilter value) : base(value)
        {

        }
        protected override void Modify(Gui.Components.Text.ITextEditProperties widget, CharFilter value)
        {
            widget.CharFilter = value;
        }
    }
}
