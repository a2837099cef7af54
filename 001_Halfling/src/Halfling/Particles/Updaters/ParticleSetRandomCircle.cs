/*
 * Places each particle's 2D location at a random point of a circle, either on its edge or anywhere
 * inside it, writing into the LocationOut channel from startIndex.
 */
using Halfling.Geometry;
using Halfling.Random;

namespace Halfling.Particles.Updaters
{
    using Serialization;
    using Developer.Editing;
    using Gui.Quick;

    [ReflectiveSerialization( Explicit = true )]
    [SerialDerivedType( TypeName = "SetRandomCircle" )]
    public class ParticleSetRandomCircle : BaseParticleDataUpdater
    {
        [Serialize( Optional = true )]
        public ParticleDataID LocationOut { get; set; }

        [Serialize( Optional = true )]
        public Circle Circle { get; set; }

        [Serialize( Optional = true )]
        public bool Perimeter { get; set; }

        protected override unsafe void UpdateParticles( ParticleSystemState state, float dt, int startIndex, int count )
        {
            var dataOut = ( Vector2D* ) state.GetParticleData( LocationOut, ParticleDataType.Vector2D ) + startIndex;
            var rand = Rand ?? App.Rand;
            if( Perimeter )
            {
                // Perimeter points take the direction from FromAngle for a random angle, scale it
                // by Radius and add it to the center.
                for( int i = 0; i < count; ++i )
                {
                    var angle = rand.Angle();
                    dataOut[ i ] = Circle.Center + Vector2D.FromAngle( angle ) * Circle.Radius;
                }
            }
            else
            {
                // Interior points come from the generator's PointInside for the whole circle.
                for( int i = 0; i < count; ++i )
                    dataOut[ i ] = rand.PointInside( Circle );
            }
        }
    }
}
