using Halfling.Graphics.Text;

namespace Halfling.Gui.Components.Graphics
{
	public partial class WidgetTextRenderer
	{
		/// <summary>
		/// Whether text too wide for the rect wraps onto new lines (<see cref="OversizeMode.Wrap"/>); turning it off
		/// leaves the text unwrapped (<see cref="OversizeMode.None"/>).
		/// </summary>
		public bool AutoWrap
		{
			get => OversizeMode == OversizeMode.Wrap;
			set => OversizeMode = value ? OversizeMode.Wrap : OversizeMode.None;
		}
	}
}
