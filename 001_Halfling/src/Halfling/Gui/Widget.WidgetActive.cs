using Halfling.Gui.Components.Toggles;

namespace Halfling.Gui
{
	// A widget can be switched on and off by a toggle (e.g. a selected button showing its panel), like a component.
	public partial class Widget : IActiveStateToggled
	{
		/// <summary>
		/// Whether the widget itself is switched on (ignoring its parent); same as <see cref="SelfActive"/>.
		/// </summary>
		public bool WidgetActive
		{
			get { return SelfActive; }
			set { SelfActive = value; }
		}

		/// <summary>
		/// Whether the widget itself takes input (ignoring its parent); same as <see cref="SelfInputActive"/>.
		/// </summary>
		public bool WidgetInputEnabled
		{
			get { return SelfInputActive; }
			set { SelfInputActive = value; }
		}

		bool IActiveStateToggled.Active
		{
			get { return SelfActive; }
			set { SelfActive = value; }
		}
	}
}
