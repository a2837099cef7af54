using Halfling.Gui.Components.Selection;

namespace Halfling.Gui
{
	// The nested interface and state of the list box whose members are in FarseerPhysics_3_5_Sizer/Halfling.Gui/ListBox.cs.
	public partial class ListBox<TChild> : ListBox<TChild>.IHasListBox
	{
		/// <summary>
		/// A widget that is or contains a list box (so that list box settings can be applied to it).
		/// </summary>
		public interface IHasListBox
		{
			ListBox<TChild> GetListBox();
		}

		/// <summary>Selects the children of this list box.</summary>
		public SelectionManager SelectionManager { get; private set; }
	}
}
