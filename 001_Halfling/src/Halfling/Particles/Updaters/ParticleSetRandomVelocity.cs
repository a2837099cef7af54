/*
 * Sets each particle's 2D velocity from a random speed and a random direction, both drawn per
 * particle, writing into the VelocityOut channel starting at startIndex.
 */
using Halfling.Geometry;
using Halfling.Random;

namespace Halfling.Particles.Updaters
{
    using Serialization;
    using Developer.Editing;
    using Gui.Quick;

    [ReflectiveSerialization( Explicit = true )]
    [SerialDerivedType( TypeName = "SetRandomVelocity" )]
    public class ParticleSetRandomVelocity : BaseParticleDataUpdater
    {
        [Serialize( Optional = true )]
        public ParticleDataID VelocityOut { get; set; }

        [Serialize( Optional = true )]
        public Range<float> Speed { get; set; }

        [Serialize( Optional = true )]
        public Range<Angle> Direction { get; set; }

        protected override unsafe void UpdateParticles( ParticleSystemState state, float dt, int startIndex, int count )
        {
            var dataOut = ( Vector2D* ) state.GetParticleData( VelocityOut, ParticleDataType.Vector2D ) + startIndex;
            var rand = Rand ?? App.Rand;
            for( int i = 0; i < count; ++i )
            {
                var speed = rand.Single( Speed );
                var angle = rand.Angle( Direction );
                // Scales the direction from FromAngle by the drawn speed, so speed and heading
                // vary independently.
                dataOut[ i ] = Vector2D.FromAngle( angle ) * speed;
            }
        }
    }
}
