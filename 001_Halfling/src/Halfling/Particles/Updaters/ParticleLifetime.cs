/*
 * Advances each particle's life value by dt divided by Lifetime and deletes every particle whose
 * value reaches 1. Runs of consecutive dying particles are removed with one DeleteParticles call.
 */
using Halfling.Timing;

namespace Halfling.Particles.Updaters
{
    using Serialization;
    using Developer.Editing;
    using Gui.Quick;

    [ReflectiveSerialization( Explicit = true )]
    [SerialDerivedType( TypeName = "Lifetime" )]
    public class ParticleLifetime : BaseParticleDataUpdater
    {
        [Serialize( Optional = true )]
        public ParticleDataID LifeInOut { get; set; }

        [Serialize( Optional = true )]
        public Time Lifetime { get; set; }

        /// <summary>
        /// Opts out of multithreading because this updater deletes particles and changes the count
        /// while it runs.
        /// </summary>
        protected override bool AllowMultithreading() => false;

        protected override unsafe void UpdateParticles( ParticleSystemState state, float dt, int startIndex, int count )
        {
            var lifeData = ( float* ) state.GetParticleData( LifeInOut, ParticleDataType.Float ) + startIndex;
            // Fraction of the lifetime used this step; e.g. dt 0.5 with Lifetime 2 adds 0.25, so a
            // particle at 0.8 reaches 1.05 and is deleted.
            var add = dt / Lifetime;
            int curIndex = 0;
            while( curIndex < count )
            {
                var life = lifeData[ curIndex ];
                life += add;
                if( life >= 1 )
                {
                    // Scans forward for following particles that also reach 1 this step, so a
                    // single DeleteParticles call removes the whole run.
                    var startDeadIndex = curIndex + 1;
                    for( ; startDeadIndex < count; ++startDeadIndex )
                    {
                        if( lifeData[ startDeadIndex ] + add < 1 )
                            break;
                    }
                    var deadCount = startDeadIndex - curIndex;
                    state.DeleteParticles( curIndex + startIndex, deadCount );
                    // curIndex is not advanced after a deletion, so the next pass reads whichever
                    // particle DeleteParticles leaves at that slot.
                    count -= deadCount;
                }
                else
                {
                    lifeData[ curIndex ] = life;
                    ++curIndex;
                }
            }
        }
    }
}
