/*
 * Names the list box of selectable buttons without type arguments.
 */
namespace Halfling.Gui
{
	using Components.Selection;

	public class ListBox : ListBox<SelectableButton>
	{
		// PROPERTIES =========================================================
		#region Properties

		public new static ListBox<SelectableButton> Default
		{
			get { return ListBox<SelectableButton>.Default; }
			set { ListBox<SelectableButton>.Default = value; }
		}

		#endregion

		// CONSTRUCTOR ========================================================
		#region Constructor

		public ListBox(ListBox<SelectableButton> copySettingsFrom)
			: base(copySettingsFrom)
		{
		}

		/// <summary>
		/// Copies from the forwarded Default, so a template assigned through either ListBox.Default
		/// or ListBox&lt;SelectableButton&gt;.Default shapes every box built with this constructor.
		/// </summary>
		public ListBox()
			: this(ListBox.Default)
		{
		}

		#endregion
	}
}
