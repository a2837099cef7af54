using System.Collections.Generic;
using Halfling.Random;
using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Particles.Dim2
{
	/// <summary>
	/// Makes new particles out of accumulated time (ParticleSystem and the scene's ParticleSpawner component call it).
	/// </summary>
	public interface IParticleSpawner
	{
		/// <summary>
		/// Spawns as many particles as the accumulated time pays for, adds them to the list, and takes the time spent off.
		/// </summary>
		/// <param name="particles">The list the new particles are added to.</param>
		/// <param name="accumulatedTime">Time accumulated for spawning; reduced by the time of each particle spawned.</param>
		/// <param name="rand">The random source for the particles' properties.</param>
		/// <returns>The number of particles spawned.</returns>
		int SpawnParticles(List<Particle> particles, Wrapper<Time> accumulatedTime, Rand rand);
	}

	/// <summary>
	/// Moves, ages and changes particles (the scene's ParticleUpdater component calls it every update).
	/// </summary>
	public interface IParticleUpdater
	{
		/// <summary>Updates the particles by the elapsed time.</summary>
		void UpdateParticles(Time deltaTime, List<Particle> particles);
	}

	/// <summary>
	/// Draws particles (the scene's ParticleRenderer component calls it).
	/// </summary>
	public interface IParticleRenderer
	{
		/// <summary>The bounding box of the particles once drawn, or null when there are none.</summary>
		Rect? CalculateBounds(List<Particle> particles);

		/// <summary>Draws the particles.</summary>
		void DrawParticles(List<Particle> particles);
	}
}
