using Halfling.Timing;

namespace Halfling.Graphics
{
	/// <summary>
	/// Frames shown one after another, each for the same interval (the surface sprite animators copy from an AnimatedSprite).
	/// </summary>
	public interface IAnimatedSprite
	{
		ISprite[] Frames { get; }

		/// <summary>The time each frame is shown.</summary>
		Time Interval { get; }

		AnimationWrapMode WrapMode { get; }
	}
}
