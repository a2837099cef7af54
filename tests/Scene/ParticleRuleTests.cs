/*
 * Checks rules of 2D particles: how ParticleUpdater moves, drags and ages particles over a time
 * step, how it samples a color ramp by age, and that a one-shot spawn in ParticleSystem makes
 * exactly one particle.
 */
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Particles.Dim2;
using Halfling.Random;
using Xunit;

namespace Halfling.Tests.Scene
{
	public class ParticleRuleTests
	{
		[Fact]
		public void UpdaterMovesByTheOldVelocityThenAppliesDragAndAges()
		{
			var updater = new ParticleUpdater { DragFactor = 0.25f };
			var particle = Particle.Alloc();
			particle.Location = Vector2D.Zero;
			particle.Velocity = new Vector2D(4f, 0f);
			particle.Lifetime = 10f;
			var particles = new List<Particle> { particle };

			// A 2-second step. The move uses the velocity from before drag is applied, so the
			// particle lands at 8, not at a shorter distance.
			updater.UpdateParticles(2f, particles);

			Assert.Equal(8f, particle.Location.X, 3);      // moved 4 units/s for 2 s
			Assert.Equal(0.25f, particle.Velocity.X, 3);   // 4 * 0.25^2
			Assert.Equal(2f, (float)particle.Age, 3);
		}

		[Fact]
		public void ColorRampIsSampledAtTheParticlesAgeFraction()
		{
			var updater = new ParticleUpdater { Colors = new[] { new Color(1f, 0f, 0f, 1f), new Color(0f, 0f, 1f, 1f) } };
			var particle = Particle.Alloc();
			particle.Lifetime = 4f;
			particle.Age = 1f;   // a quarter of its life
			var particles = new List<Particle> { particle };

			// A zero step leaves the age at 1 of 4. Interpolating a quarter of the way from red to
			// blue gives R 0.75 and B 0.25.
			updater.UpdateParticles(0f, particles);

			Assert.Equal(0.75f, particle.Color.R, 3);
			Assert.Equal(0.25f, particle.Color.B, 3);
		}

		[Fact]
		public void OneShotSpawnsASingleParticleWhateverTheSpawnInterval()
		{
			foreach (float interval in new[] { 0.25f, 2f })
			{
				// One interval is shorter than a second and one longer; neither may change the
				// count of a one-shot spawn.
				var system = new ParticleSystem(new ParticleSpawner { SpawnInterval = interval }, new ParticleUpdater(), new ParticleRenderer(), new FastRand(3));

				system.SpawnOneShot();

				Assert.Single(system);
			}
		}
	}
}
