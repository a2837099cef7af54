/*
 * Serialized base for effect rules, whose derived types are chosen by their registered names, such
 * as "Audio" and "Beam"; each derived type creates its matching GameEffect.
 */
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Game.Effects
{
    [ReflectiveSerializable(Explicit = true)]
    [SerialBaseType(
        Explicit = true,
        ValueFieldName = ""
    )]
    internal abstract class GameEffectRules
    {
        [Serial(Optional = true)] public Time Delay;
        [Serial(Optional = true)] public bool IgnoreIntensity;

        public abstract GameEffect CreateGameEffect(
            EffectParameters parameters
        );
    }
}
