/*
 * Sets a Label's TextRenderer color to the stored Color, replacing any earlier color.
 */
using Halfling.Graphics;

namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class LabelColorModifier : BaseQuickWidgetModifier<Label, Color, LabelColorModifier>
	{
		public LabelColorModifier(Color value) : base(value)
		{}		
		
		protected override void Modify(Label widget, Color value)
		{
			widget.TextRenderer.Color = value;
		}
	}
}
