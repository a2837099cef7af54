using Halfling.Input;

namespace Halfling.Gui.Components.Input
{
	// Property of the event args whose constructor is in Gui/Components/Input/InputButtonEventArgs.cs.
	public partial class InputButtonEventArgs
	{
		/// <summary>The button the event is about.</summary>
		public IInputButton Button { get; private set; }
	}
}
