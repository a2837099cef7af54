namespace Halfling.Gui.Components.Toggles
{
	// State of the toggle whose members are in Halfling/Halfling/Gui/Components/Toggles/XorToggle.cs.
	public partial class XorToggle
	{
		private readonly IToggle[] _toggles;
	}
}
