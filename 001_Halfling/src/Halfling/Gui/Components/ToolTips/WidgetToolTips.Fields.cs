using Halfling.Gui.Components.Text;

namespace Halfling.Gui.Components.ToolTips
{
	public partial class WidgetToolTips
	{
		#region Fields

		private string p_text;
		private ITextProvider p_textProvider;
		private string p_inputDisabledText;
		private ITextProvider p_inputDisabledTextProvider;
		private readonly SimpleTextProvider _toolTipTextProvider;

		#endregion
	}
}
