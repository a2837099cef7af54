/*
 * Serialized description of a particle effect: it holds a library particle effect and a bucket,
 * and turns into a game-side ParticleEffect that receives these rules and the call's parameters.
 */
using Halfling.Particles.Dim2;
using Halfling.Serialization;

namespace ZennoVik.Game.Effects
{
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "Particles")]
    internal class ParticleEffectRules : GameEffectRules
    {
        #region Serialized

        [Serial(Alias = "")]
        public Halfling.Particles.Dim2.ParticleEffect Effect;

        [Serial]
        public EffectBucket Bucket;

        #endregion

        public override GameEffect CreateGameEffect(EffectParameters parameters)
        {
            return new ParticleEffect(this, parameters);
        }
    }
}
