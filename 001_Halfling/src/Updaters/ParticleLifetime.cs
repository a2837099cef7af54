/*
 * Ages each particle's normalized life value by the step time over Lifetime, and deletes particles
 * once that value reaches 1.
 */
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true)]
	[SerialDerivedType(TypeName = "Lifetime")]
	public class ParticleLifetime : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID LifeInOut { get; set; }

		[Serialize(Optional = true)]
		public Time Lifetime { get; set; }

		/// <summary>
		/// Reports false to the host; this updater deletes particles from the state while it runs.
		/// </summary>
		protected override bool AllowMultithreading()
		{
			return false;
		}

		unsafe protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			var lifePtr = (float*) ((int*) state.GetParticleData(LifeInOut, ParticleDataType.Float) + startIndex);

			// Life grows by dt as a fraction of Lifetime. With Lifetime 2 and dt 0.5, each step
			// adds 0.25, so a particle at 0.8 reaches 1.05 and is deleted.
			var tDelta = ((Time)dt) / Lifetime;

			int i = 0;
			while(i < count)
			{
				var life = lifePtr[i];
				life += tDelta;
				if(life >= 1)
				{
					// delete the run of expired particles up to the next living one
					int secondDeadIndex;
					// Scans ahead for following particles that will also expire this step, so a
					// contiguous run goes out in one DeleteParticles call.
					for(secondDeadIndex = i + 1; secondDeadIndex < count; ++secondDeadIndex)
					{
						if(lifePtr[secondDeadIndex] + tDelta < 1)
							break;
					}

					var deleteCount = secondDeadIndex - i;
					state.DeleteParticles(startIndex + i, deleteCount);
					// i is not advanced and count shrinks, so the slot at i is read again on the
					// next pass. Expired values are never written back.
					count -= deleteCount;
				}
				else
				{
					lifePtr[i] = life;
					++i;
				}
			}
		}
	}
}
