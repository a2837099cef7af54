using Halfling.Input;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Text
{
	// State of the controller whose members are in Source/Components/Text/WidgetTextEditController.cs.
	public partial class WidgetTextEditController
	{
		#region Fields

		private TextSelectionProvider p_selectionProvider;

		#endregion

		#region Properties

		/// <summary>
		/// Filters typed and inserted characters: returns the character to insert, or '\0' to drop it. Null lets every
		/// character through.
		/// </summary>
		[Serialize(Optional = true)]
		public CharFilter CharFilter { get; set; }

		#endregion
	}
}
