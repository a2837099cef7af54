/*
 * Serialized description of a beam effect, consisting of a sprite, a fade from one color,
 * thickness and length to another, and the render bucket the beam is drawn in; CreateGameEffect
 * turns it into a BeamEffect.
 */
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Timing;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game.Effects
{
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "Beam")]
    internal class BeamEffectRules : GameEffectRules
    {
        [Serial] public ISprite BeamSprite;

        /// <summary>
        /// Both fade colors default to transparent white, and the scale pairs default to 1, so an
        /// unset fade leaves the value unchanged.
        /// </summary>
        [Serial(Optional = true)] public Color FadeFromColor = Color.TransparentWhite;
        [Serial(Optional = true)] public Color FadeToColor = Color.TransparentWhite;

        [Serial(Optional = true)] public float FadeInTime;
        [Serial(Optional = true)] public float HoldTime;
        [Serial(Optional = true)] public float FadeOutTime;

        [Serial(Optional = true)] public float FadeFromThicknessScale = 1f;
        [Serial(Optional = true)] public float FadeToThicknessScale = 1f;

        [Serial(Optional = true)] public float FadeFromLengthScale = 1f;
        [Serial(Optional = true)] public float FadeToLengthScale = 1f;

        /// <summary>
        /// Required, and converted to a render bucket number by ToRenderBucket.
        /// </summary>
        [Serial] public EffectBucket Bucket;

        public override GameEffect CreateGameEffect(
            EffectParameters parameters
        ) 
            => new BeamEffect(this, parameters);
    }
}
