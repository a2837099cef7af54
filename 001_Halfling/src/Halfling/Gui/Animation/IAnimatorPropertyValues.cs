namespace Halfling.Gui.Animation
{
	/// <summary>
	/// Collects the weighted values that influencers give for animated properties in one frame.
	/// </summary>
	public interface IAnimatorPropertyValues
	{
		void AddValue(IAnimPropertyType propertyType, float value, float weight);
	}
}
