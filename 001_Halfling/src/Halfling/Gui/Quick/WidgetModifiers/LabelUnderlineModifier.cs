/*
 * Turns the Underline flag of a Label's font style on or off according to the stored boolean.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class LabelUnderlineModifier : BaseQuickWidgetModifier<Label, bool, LabelUnderlineModifier>
	{
		public LabelUnderlineModifier(bool value) : base(value)
		{}		
		
		protected override void Modify(Label widget, bool value)
		{
			// Only the Underline bit changes. For example, Underline|Bold with false gives Bold.
			if(value)
				widget.TextRenderer.FontStyle |= System.Drawing.FontStyle.Underline;
			else
				widget.TextRenderer.FontStyle &= ~System.Drawing.FontStyle.Underline;
		}
	}
}
