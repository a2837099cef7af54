/*
 * Gives each particle in a slice a velocity that points from AwayFromPoint toward the particle's
 * location, with a speed drawn at random from Speed.
 */
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.View;

namespace Halfling.Particles.Updaters
{
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "SetRandomVelocityFromPoint")]
    public class ParticleSetRandomVelocityFromPoint : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        public ParticleDataID LocationIn { get; set; }

        [Serialize(Optional = true)]
        public ParticleDataID VelocityOut { get; set; }

        [Serialize(Optional = true)]
        public Range<float> Speed { get; set; }

        [Serialize(Optional = true)]
        public Vector2D AwayFromPoint { get; set; }

        protected override unsafe void UpdateParticles(ParticleSystemState state, float dt,
                                                          int startIndex, int count)
        {
            // Both streams are read and written as Vector2D and offset by startIndex, so index i
            // is the i-th particle of the slice.
            Vector2D* locationInPtr = ((Vector2D*) state.GetParticleData(LocationIn, ParticleDataType.Vector2D)) + startIndex;
            Vector2D* velocityOutPtr = ((Vector2D*) state.GetParticleData(VelocityOut, ParticleDataType.Vector2D)) + startIndex;
            // Uses this updater's own Rand when one is set, otherwise the application-wide one.
            Rand rand = Rand ?? App.Rand;
            for(int i = 0; i < count; i++)
            {
                // A new speed is drawn for every particle, so particles at the same spot can still
                // move at different speeds.
                float speed = rand.Single(Speed);
                // The direction has unit length, so the velocity's magnitude equals speed: a
                // particle at (3, 4) with AwayFromPoint at the origin and speed 2 gets (1.2, 1.6).
                Vector2D normalizedDir = (locationInPtr[i] - AwayFromPoint).Normalize();
                velocityOutPtr[i] = normalizedDir * speed;
            }
        }
    }
}
