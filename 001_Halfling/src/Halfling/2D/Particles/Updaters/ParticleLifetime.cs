/*
 * Advances each particle's life value by its share of Lifetime for this frame and deletes
 * particles once that value reaches 1.
 */
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Particles.Updaters
{
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "Lifetime")]
    public class ParticleLifetime : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        public ParticleDataID LifeInOut { get; set; }

        [Serialize(Optional = true)]
        public Time Lifetime { get; set; }

        /// <summary>
        /// Runs single-threaded, because UpdateParticles removes particles from state while it
        /// loops.
        /// </summary>
        protected override bool AllowMultithreading() => false;

        protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var lifeData = (float*)state.GetParticleData(LifeInOut, ParticleDataType.Float) + startIndex;
            // Fraction of Lifetime that passes this frame; e.g. if dt and Lifetime are 0.05 and 2
            // seconds, delta is 0.025 per call.
            float delta = (Time)dt / Lifetime;
            for (int i = 0; i < count;)
            {
                float life = lifeData[i];
                life += delta;
                if (life >= 1.0f)
                {
                    // Extends the run over the following particles that also reach 1 this frame,
                    // so each contiguous expired block is deleted in one call. Afterwards i is not
                    // advanced, so the slot at i is checked again against the reduced count.
                    int j = i + 1;
                    for (; j < count; ++j)
                    {
                        if (lifeData[j] + delta < 1.0f)
                        {
                            break;
                        }
                    }

                    int pcount = j - i;
                    state.DeleteParticles(i + startIndex, pcount);
                    count -= pcount;
                }
                else
                {
                    lifeData[i] = life;
                    ++i;
                }
            }
        }
    }
}
