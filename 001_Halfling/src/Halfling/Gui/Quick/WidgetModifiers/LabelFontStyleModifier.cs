/*
 * Replaces a Label's whole FontStyle with the stored value, overwriting any flags set earlier by
 * the bold, italic or underline modifiers.
 */
using Halfling.Graphics.Text;

namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class LabelFontStyleModifier : BaseQuickWidgetModifier<Label, System.Drawing.FontStyle, LabelFontStyleModifier>
	{
		public LabelFontStyleModifier(System.Drawing.FontStyle value) : base(value)
		{}		
		
		protected override void Modify(Label widget, System.Drawing.FontStyle value)
		{
			widget.TextRenderer.FontStyle = value;
		}
	}
}
