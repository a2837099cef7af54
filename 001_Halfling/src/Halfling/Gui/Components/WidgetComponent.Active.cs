namespace Halfling.Gui.Components
{
	public partial class WidgetComponent
	{
		/// <summary>
		/// The component's own active flag (same as <see cref="SelfActive"/>; the component is active when this is set and
		/// its widget is active).
		/// </summary>
		public bool ComponentActive
		{
			get => SelfActive;
			set => SelfActive = value;
		}
	}
}
