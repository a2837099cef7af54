namespace Halfling.Gui
{
	// Properties of the event args whose constructors are in Gui/Widgets/WidgetEvents.cs.

	public partial class WidgetEventArgs
	{
		/// <summary>The widget the event is about.</summary>
		public Widget Widget { get; private set; }
	}

	public partial class SettingsCopiedEventArgs
	{
		/// <summary>The widget the settings were copied from.</summary>
		public Widget SourceWidget { get; private set; }

		/// <summary>The widget the settings were copied into.</summary>
		public Widget DestWidget { get; private set; }
	}
}
