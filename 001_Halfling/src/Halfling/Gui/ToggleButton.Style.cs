namespace Halfling.Gui
{
	// The styles a toggle button can be created with (its defaults: DefaultCheck and DefaultRadio).
	public partial class ToggleButton
	{
		/// <summary>Which default settings a new toggle button takes.</summary>
		public enum Style
		{
			/// <summary>A check box that toggles on each click.</summary>
			Check,
			/// <summary>A radio button: one of a group is selected.</summary>
			Radio,

			CheckBox = Check,
			OnOff = Check,
			DoubleImage = Check,
		}
	}
}
