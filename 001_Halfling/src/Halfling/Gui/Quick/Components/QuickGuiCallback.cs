/*
 * Delegate type for code that is handed the QuickGui instance.
 */
namespace Halfling.Gui.Quick.Components
{
	public delegate void QuickGuiCallback(QuickGui gui);
}
