/*
 * Phases a quick GUI can be in; None is the zero default.
 */
namespace Halfling.Gui.Quick
{
	public enum QuickGuiPhase
	{
		None = 0,
		Declaration,
		Output
	}
}
