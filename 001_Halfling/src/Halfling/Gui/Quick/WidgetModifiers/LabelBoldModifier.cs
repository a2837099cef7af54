/*
 * Turns the Bold flag of a Label's font style on or off according to the stored boolean.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class LabelBoldModifier : BaseQuickWidgetModifier<Label, bool, LabelBoldModifier>
	{
		public LabelBoldModifier(bool value) : base(value)
		{}		
		
		protected override void Modify(Label widget, bool value)
		{
			// OR and AND-NOT change only the Bold bit, so other styles stay. For example,
			// Bold|Italic with false gives Italic.
			if(value)
				widget.TextRenderer.FontStyle |= System.Drawing.FontStyle.Bold;
			else
				widget.TextRenderer.FontStyle &= ~System.Drawing.FontStyle.Bold;
		}
	}
}
