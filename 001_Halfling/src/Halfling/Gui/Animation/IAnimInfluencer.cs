namespace Halfling.Gui.Animation
{
	/// <summary>
	/// Something that a <see cref="Components.Animation.WidgetAnimator"/> asks each frame for weighted property values.
	/// </summary>
	public interface IAnimInfluencer
	{
		/// <summary>
		/// Whether the widget is drawn while the influencer is active, even when it is not rendering-active.
		/// </summary>
		bool ForceWidgetRendering { get; }

		/// <summary>
		/// Adds the influenced property values to <paramref name="values"/>.
		/// </summary>
		/// <returns><c>true</c> while the influencer is active; <c>false</c> when it is done.</returns>
		bool AddPropertyValues(IAnimatorPropertyValues values);
	}
}
