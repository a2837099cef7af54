/*
 * Gives the generic layout box a non-generic name for plain widgets; its Default reads and writes
 * the closed generic type's default, so the parameterless constructor copies that shared template.
 */
namespace Halfling.Gui
{
	public class LayoutBox : LayoutBox<Widget, Widget>
	{
		// PROPERTIES =========================================================
		#region Properties

		public new static LayoutBox<Widget, Widget> Default
		{
			get { return LayoutBox<Widget, Widget>.Default; }
			set { LayoutBox<Widget, Widget>.Default = value; }
		}

		#endregion

		// CONSTRUCTOR ========================================================
		#region Constructor

		public LayoutBox(LayoutBox<Widget, Widget> copySettingsFrom) : base(copySettingsFrom)
		{
		}

		public LayoutBox()
			: this(LayoutBox.Default)
		{
		}

		#endregion
	}
}
