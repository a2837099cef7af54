/*
 * Turns the Italic flag of a Label's font style on or off according to the stored boolean.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class LabelItalicModifier : BaseQuickWidgetModifier<Label, bool, LabelItalicModifier>
	{
		public LabelItalicModifier(bool value) : base(value)
		{}		
		
		protected override void Modify(Label widget, bool value)
		{
			// Only the Italic bit changes. For example, Bold with true gives Bold|Italic.
			if(value)
				widget.TextRenderer.FontStyle |= System.Drawing.FontStyle.Italic;
			else
				widget.TextRenderer.FontStyle &= ~System.Drawing.FontStyle.Italic;
		}
	}
}
