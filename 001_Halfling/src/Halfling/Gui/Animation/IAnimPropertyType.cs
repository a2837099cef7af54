namespace Halfling.Gui.Animation
{
	/// <summary>
	/// A float property of a widget that influencers animate.
	/// </summary>
	public interface IAnimPropertyType
	{
		float GetCurrentValue(Widget widget);

		void SetValue(Widget widget, float val);
	}
}
