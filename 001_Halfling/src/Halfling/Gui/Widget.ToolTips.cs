using Halfling.Gui.Components.ToolTips;

namespace Halfling.Gui
{
	public partial class Widget
	{
		private WidgetToolTips p_toolTips;

		/// <summary>
		/// Where the tool tips of this widget and its descendants are shown; when null, the
		/// widget's own tool tip display component or its parent's display is used.
		/// </summary>
		public IToolTipDisplay ToolTipDisplay { get; set; }

		/// <summary>
		/// The widget's tool tip source; added to the components the first time it is asked for.
		/// </summary>
		public WidgetToolTips ToolTips
		{
			get
			{
				if (p_toolTips == null)
				{
					p_toolTips = new WidgetToolTips();
					Components.Add(p_toolTips);
				}
				return p_toolTips;
			}
		}
	}
}
