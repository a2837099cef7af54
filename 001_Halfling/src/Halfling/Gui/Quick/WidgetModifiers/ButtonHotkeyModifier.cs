/*
 * Assigns the stored input button to a Button widget's Hotkey property when the modifier is
 * applied.
 */
using Halfling.Input;

namespace Halfling.Gui.Quick.WidgetModifiers
{	
	public sealed class ButtonHotkeyModifier : BaseQuickWidgetModifier<Button, IInputButton, ButtonHotkeyModifier>
	{
		public ButtonHotkeyModifier(IInputButton value) : base(value)
		{}		
		
		protected override void Modify(Button widget, IInputButton value)
		{
			widget.Hotkey = value;
		}
	}
}
