/*
 * Holds the parts a 2D particle system works with: spawner, updater, renderer, random source and
 * accumulated time, all assigned once at construction.
 */
using Halfling.Random;

namespace Halfling.Particles.Dim2
{
	// Fields of ParticleSystem (ParticleSystem.cs).

	public partial class ParticleSystem
	{
		#region Fields

		private readonly IParticleSpawner _spawner;
		private readonly IParticleUpdater _updater;
		private readonly IParticleRenderer _renderer;
		private readonly Rand _rand;
		private readonly Wrapper<Timing.Time> _accumulatedTime;

		#endregion
	}
}
