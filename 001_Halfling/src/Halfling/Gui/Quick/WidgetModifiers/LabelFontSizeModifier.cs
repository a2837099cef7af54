/*
 * Sets a Label's TextRenderer font size to the stored integer, unchanged.
 */
namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class LabelFontSizeModifier : BaseQuickWidgetModifier<Label, int, LabelFontSizeModifier>
	{
		public LabelFontSizeModifier(int value) : base(value)
		{}		
		
		protected override void Modify(Label widget, int value)
		{
			widget.TextRenderer.FontSize = value;
		}
	}
}
