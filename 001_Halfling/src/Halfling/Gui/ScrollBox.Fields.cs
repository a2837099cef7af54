using Halfling.Gui.Components.ScrollBars;

namespace Halfling.Gui
{
	public partial class ScrollBox
	{
		private static ScrollBox p_default;
	}

	public partial class ScrollBox<TChild>
	{
		#region Components

		public ScrollBar HorizontalScrollBar { get; private set; }
		public ScrollBar VerticalScrollBar { get; private set; }
		/// <summary>Fills the corner between the two scroll bars while both are shown.</summary>
		public StaticWidget CornerWidget { get; private set; }
		public WidgetScrollBarController ScrollBarController { get; private set; }
		public WidgetScrollWheelController ScrollWheelController { get; private set; }

		#endregion
	}
}
