using Halfling.Timing;

namespace Halfling.Audio
{
	public abstract partial class SoundInstance
	{
		/// <summary>Gets the sound being played, or null once the instance is released.</summary>
		public abstract Sound Sound { get; }

		/// <summary>Gets the group the instance plays in.</summary>
		public abstract AudioGroup AudioGroup { get; }

		/// <summary>Gets whether the instance has stopped.</summary>
		public abstract bool IsStopped { get; }

		public abstract bool Paused { get; set; }

		public abstract bool Loop { get; set; }

		public abstract float Volume { get; set; }

		public abstract float Speed { get; set; }

		/// <summary>Gets or sets the play position in the sound.</summary>
		public abstract Time Position { get; set; }

		/// <summary>Gets or sets the filter applied to the instance, or null for none.</summary>
		public virtual FilterParams? Filter { get; set; }
	}
}
