/*
 * Serializable pairing of a particle effect with a particle bucket.
 */
using Halfling;
using Halfling.App;
using Halfling.Assets;
using Halfling.Particles.Dim2;
using Halfling.Serialization;
namespace ZennoVik.Game {
    [ReflectiveSerializable(Explicit = true)]
    internal class ParticleEffectRules {
        [Serial(Alias = "")]
        public ParticleEffect Effect;
        [Serial]
        public ParticleBucket Bucket;
    }
}
