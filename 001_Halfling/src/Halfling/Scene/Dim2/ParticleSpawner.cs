/*
 * Spawns particles into another component's particle list and adjusts only the ones just added.
 * Update adds clock time scaled by SpeedFactor to a wrapped accumulator that the spawner reads and
 * changes, and the spawner returns how many particles it appended. SpawnOneShot does the same with
 * a fresh budget, leaving the accumulator untouched. Both do nothing without an updater component.
 */
using System.Collections.Generic;
using Halfling.Timing;
using Halfling.Particles.Dim2;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Component that spawns 2D particles.
	/// </summary>
	public partial class ParticleSpawner : Component
	{
		#region Public members

		/// <summary>
		/// Gets or sets the bucket of this component's <see cref="Component.Update"/> method.
		/// </summary>
		public new int UpdateBucket
		{
			get { return base.UpdateBucket; }
			set { base.UpdateBucket = value; }
		}

		/// <summary>
		/// Spawns particles according to the spawner in this component.
		/// </summary>
		public void SpawnOneShot()
		{
			if (UpdaterComponent != null)
			{
				// The one-shot budget is SpeedFactor read as time, so a SpeedFactor of 1 gives the
				// spawner one time unit.
				Wrapper<Time> accumulatedTime = new Wrapper<Time>((Time)SpeedFactor);
				int particles = Spawner.SpawnParticles(UpdaterComponent.Particles, accumulatedTime, _rand);
				int newParticlesCount = UpdaterComponent.Particles.Count;
				TransformSpawnedParticles(newParticlesCount - particles, newParticlesCount - 1);
			}
		}

		#endregion

		#region Partial implementation

		#region Update logic

		protected override void Update(SceneRoot root)
		{
			if (UpdaterComponent != null)
			{
				_accumulatedTime.Value += root.Clock.DeltaTime * SpeedFactor;
				// Clamping at zero keeps a negative SpeedFactor from building up negative time
				// that later spawns would have to pay back first.
				_accumulatedTime.Value = (Time)Mathx.Max((float)_accumulatedTime.Value, 0.0f);
				int particles = Spawner.SpawnParticles(
					UpdaterComponent.Particles, _accumulatedTime, _rand);
				int newParticlesCount = UpdaterComponent.Particles.Count;
				// New particles sit at the end of the list: with 10 before and 3 spawned, indices
				// 10 to 12 are adjusted; with none spawned, start 13 exceeds end 12 and the loop
				// is skipped.
				TransformSpawnedParticles(newParticlesCount - particles, newParticlesCount - 1);
			}
		}

		#endregion

		#endregion

		#region Private helpers

		private void TransformSpawnedParticles(int startIndex, int endIndex)
		{
			for (int i = startIndex; i <= endIndex; i++)
			{
				var particle = UpdaterComponent.Particles[i];
				particle.Scale *= ScaleFactor;
				particle.Velocity.X *= VelocityFactor.X;
				particle.Velocity.Y *= VelocityFactor.Y;
				particle.RotationVelocity *= RotationVelocityFactor;
				particle.ScaleVelocity.X *= ScaleVelocityFactor.X;
				particle.ScaleVelocity.Y *= ScaleVelocityFactor.Y;
				particle.Lifetime *= LifetimeFactor;
				particle.Color *= ColorFactor;
				if (SpawnInWorldSpace)
				{
					particle.Location = Node.TransformPointToWorld(particle.Location);
					particle.Rotation = Node.TransformRotationToWorld(particle.Rotation);
					particle.Scale = Node.TransformScaleToWorld(particle.Scale);
					particle.Velocity = Node.TransformVectorToWorld(particle.Velocity);
					particle.ScaleVelocity = Node.TransformScaleToWorld(particle.ScaleVelocity);
				}
				// AdditionalVelocity is added after any world-space conversion, so the node's
				// rotation does not turn it.
				particle.Velocity += AdditionalVelocity;
			}
		}

		#endregion

		#region Cloning

		protected override Component GetClone(IDictionary<object, object> clones)
		{
			// The clone keeps the same Spawner and random source but gets its own updater clone,
			// made with the same clones map.
			return new ParticleSpawner(Spawner, _rand, (ParticleUpdater)UpdaterComponent.Clone(clones))
			{
				SpawnInWorldSpace = SpawnInWorldSpace
			};
		}

		#endregion
	}
}
