namespace Halfling.Graphics
{
	public enum AnimationWrapMode
	{
		/// <summary>
		/// Loops back to the first frame after the last one has displayed.
		/// </summary>
		Loop,

		/// <summary>
		/// Stops the animation after the last frame has displayed.
		/// </summary>
		Clamp,

		/// <summary>
		/// Reflects the animation back and forth repeatedly.
		/// </summary>
		PingPong,
	}
}
