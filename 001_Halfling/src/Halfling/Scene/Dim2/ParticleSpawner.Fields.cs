using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Particles.Dim2;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
	// Construction, settings and fields of the ParticleSpawner component (ParticleSpawner.cs).

	public partial class ParticleSpawner
	{
		#region Construction

		/// <summary>
		/// Creates a component that spawns particles with a spawner into an updater component's particles.
		/// </summary>
		/// <param name="spawner">The strategy that makes the particles.</param>
		/// <param name="rand">The random source for the particles' properties.</param>
		/// <param name="updater">The updater component that receives the particles (may be set later).</param>
		public ParticleSpawner(IParticleSpawner spawner, Rand rand, ParticleUpdater updater = null)
		{
			if (spawner == null)
				throw new ArgumentNullException(nameof(spawner));
			if (rand == null)
				throw new ArgumentNullException(nameof(rand));

			Spawner = spawner;
			_rand = rand;
			UpdaterComponent = updater;
			UpdateBucket = 1;
		}

		#endregion

		#region Settings

		/// <summary>The strategy that makes the particles.</summary>
		public IParticleSpawner Spawner { get; }

		/// <summary>The updater component whose particle list receives the spawned particles.</summary>
		public ParticleUpdater UpdaterComponent { get; set; }

		/// <summary>Whether spawned particles are moved into world space (else they stay in this node's space).</summary>
		public bool SpawnInWorldSpace { get; set; }

		/// <summary>Multiplies the time that pays for spawning (and the time of a one-shot spawn).</summary>
		public float SpeedFactor { get; set; } = 1f;

		/// <summary>Multiplies the scale of spawned particles.</summary>
		public float ScaleFactor { get; set; } = 1f;

		/// <summary>Multiplies the velocity of spawned particles, per axis.</summary>
		public Vector2D VelocityFactor { get; set; } = Vector2D.One;

		/// <summary>Multiplies the rotation speed of spawned particles.</summary>
		public float RotationVelocityFactor { get; set; } = 1f;

		/// <summary>Multiplies the scale speed of spawned particles, per axis.</summary>
		public Vector2D ScaleVelocityFactor { get; set; } = Vector2D.One;

		/// <summary>Multiplies the lifetime of spawned particles.</summary>
		public float LifetimeFactor { get; set; } = 1f;

		/// <summary>Multiplies the color of spawned particles.</summary>
		public Color ColorFactor { get; set; } = Color.White;

		/// <summary>Velocity added to spawned particles (after any move into world space).</summary>
		public Vector2D AdditionalVelocity { get; set; }

		#endregion

		#region Fields

		private readonly Rand _rand;
		private readonly Wrapper<Time> _accumulatedTime = new Wrapper<Time>((Time)0f);

		#endregion
	}
}
