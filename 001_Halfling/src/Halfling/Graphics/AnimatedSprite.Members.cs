using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Graphics
{
	// The state of AnimatedSprite (_Halfling/Serialization/Generic/AnimatedSprite.cs) that its file doesn't declare.
	public partial class AnimatedSprite : IAnimatedSprite
	{
		private ISprite[] p_frames;

		/// <summary>The time each frame is shown.</summary>
		[Serialize]
		public Time Interval { get; set; }

		/// <summary>How frames are picked once the time passes the last frame.</summary>
		[Serialize(Optional = true)]
		public AnimationWrapMode WrapMode { get; set; }
	}
}
