using Halfling.Gui.Components.ToolTips;

namespace Halfling.Gui
{
	public partial class Widget
	{
		private WidgetToolTips p_toolTips;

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
