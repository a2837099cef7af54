/*
 * Serialized settings for a screen shake: strength, duration and falloff curves. After
 * deserialization the distance settings are baked into a lookup table that ScreenShakeEffect
 * samples each frame.
 */
using System;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Game.Effects
{
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "ScreenShake")]
    internal class ScreenShakeEffectRules : GameEffectRules, IAfterReflectiveDeserialize
    {
        /// <summary>
        /// Has no Serial attribute, so under Explicit serialization it is only filled in by
        /// AfterReflectiveDeserialize.
        /// </summary>
        public FloatLookupTable DistanceLookupTable;

        #region Serialized

        [Serial(Optional = true)]
        public float ShakeAmount = 1;

        [Serial(Optional = true)]
        public Time Duration = (Time)1;

        [Serial(Optional = true)]
        public float DurationFalloff = 1;

        [Serial(Optional = true)]
        public float MaxDistance = float.MaxValue;

        [Serial(Optional = true)]
        public float MinDistance = float.MaxValue;

        [Serial(Optional = true)]
        public float DistanceFalloff = 1;

        #endregion

        public override GameEffect CreateGameEffect(EffectParameters parameters)
        {
            return new ScreenShakeEffect(this, parameters);
        }

        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            // The table has 100 samples between MinDistance and MaxDistance of (1 - t) raised to
            // DistanceFalloff. With a DistanceFalloff of 2, a t of 0.5 gives 0.25.
            DistanceLookupTable = new FloatLookupTable(MinDistance, MaxDistance, 100, t => (float)Math.Pow(1 - t, DistanceFalloff));
        }
    }
}
