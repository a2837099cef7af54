using Halfling.Gui.Components.Hierarchy;

namespace Halfling.Gui
{
	/// <summary>
	/// A one-time callback queued on a GUI root.
	/// </summary>
	public delegate void GuiRootCallback(IGuiRoot root);
}
