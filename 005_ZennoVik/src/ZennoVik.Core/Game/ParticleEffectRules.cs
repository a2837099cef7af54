/*
 * Bundles a 2D particle effect definition with a particle bucket into one serialized rules object,
 * from which part effects take the updater, renderer and bucket.
 */
using Halfling;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Particles.Dim2;
using Halfling.Scene.Dim2;
using Halfling.Serialization;

namespace ZennoVik.Game
{
    [ReflectiveSerializable(Explicit = true)]
    class ParticleEffectRules
    {
        [Serial(Alias = "")]
        public Halfling.Particles.Dim2.ParticleEffect Effect;
        [Serial]
        public ParticleBucket Bucket;
    }
}
