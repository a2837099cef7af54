/*
 * Gives each particle a random color. Hue, saturation, value and alpha are drawn independently
 * from their ranges and converted with FromHSVA into the ColorOut channel, starting at startIndex.
 */
using Halfling.Gui.Quick;

using Graphics = Halfling.Graphics;

namespace Halfling.Particles.Updaters
{
    using Developer.Editing;
    using Serialization;

    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "SetRandomHsvColor")]
    public class ParticleSetRandomHsvColor : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        public ParticleDataID ColorOut { get; set; }

        [Serialize(Optional = true)]
        public Range<float> HueRange { get; set; }

        [Serialize(Optional = true)]
        public Range<float> SaturationRange { get; set; }

        [Serialize(Optional = true)]
        public Range<float> ValueRange { get; set; }

        [Serialize(Optional = true)]
        public Range<float> AlphaRange { get; set; }

        protected override unsafe void UpdateParticles( ParticleSystemState state, float dt, int startIndex, int count )
        {
            var dataOut = ( Graphics.Color* ) state.GetParticleData( ColorOut, ParticleDataType.Color ) + startIndex;
            // Uses this updater's own generator when one is set, otherwise the application-wide
            // one.
            var rand = Rand ?? App.Rand;
            for( int i = 0; i < count; ++i )
            {
                // Four separate draws per particle, so each component varies on its own rather
                // than along a shared random factor.
                var h = rand.Single( HueRange );
                var s = rand.Single( SaturationRange );
                var v = rand.Single( ValueRange );
                var a = rand.Single( AlphaRange );
                dataOut[ i ] = Graphics.Color.FromHSVA( h, s, v, a );
            }
        }
    }
}
