/*
 * Describes an audio effect that is loaded by reflective serialization: playback settings,
 * distance and zoom ranges, and concurrency limits. Once loading finishes, it builds two lookup
 * tables from the ranges and falloff exponents. GameEffect's distance and zoom helpers read these
 * tables. CreateGameEffect pairs these shared rules with per-instance parameters in a new
 * AudioEffect.
 */
using System;
using Halfling;
using Halfling.Audio;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Game.Effects
{
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "Audio")]
    internal class AudioEffectRules : GameEffectRules, IAfterReflectiveDeserialize
    {
        [Serial] public Sound Sound;
        [Serial(Optional = true)] public float Volume = 1f;
        [Serial(Optional = true)] public float Speed = 1f;
        [Serial(Optional = true)] public float SpeedVariation;
        [Serial(Optional = true)] public Time IntensityRampUpTime;
        [Serial(Optional = true)] public Time IntensityRampDownTime;

        [Serial(Optional = true)] public float MaxDistance = float.MaxValue;
        [Serial(Optional = true)] public float MinDistance = float.MaxValue;
        [Serial(Optional = true)] public float DistanceFalloff = 1f;
        [Serial(Optional = true)] public float MaxZoom = float.MaxValue;
        [Serial(Optional = true)] public float MinZoom = float.MaxValue;
        [Serial(Optional = true)] public float ZoomFalloff = 2f;

        [Serial(Optional = true)] public bool UseBeamSegmentForDistance;
        [Serial(Optional = true)] public bool PlayAtZeroVolume;
        [Serial(Optional = true)] public bool EndContinuousImmediately;
        [Serial(Optional = true)] public int MaxConcurrent;
        [Serial(Optional = true)] public float MaxConcurrentVolume = 1f;
        [Serial(Optional = true)] public Time? ConcurrencyDuration;

        public FloatLookupTable DistanceLookupTable;
        public FloatLookupTable ZoomLookupTable;

        public override GameEffect CreateGameEffect(
            EffectParameters parameters
        )
            => new AudioEffect(this, parameters);

        /// <summary>
        /// Adds a random offset between -SpeedVariation and SpeedVariation to Speed; for example,
        /// Speed 1 and variation 0.2 give a value from about 0.8 to 1.2.
        /// </summary>
        public float GetRandomSpeed()
            => Speed + App.Rand.Single(-SpeedVariation, SpeedVariation);

        /// <summary>
        /// Runs after every serialized field is filled in, so the tables reflect the loaded ranges
        /// and falloffs instead of the field defaults.
        /// </summary>
        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            // Each table samples the curve (1 - t)^falloff 100 times across the range; with
            // falloff 2, t = 0.5 gives 0.25, and larger exponents fall off faster.
            DistanceLookupTable = new FloatLookupTable(
                MinDistance, MaxDistance,
                100,
                (t => (float)Math.Pow(1f - t, DistanceFalloff))
            );
            ZoomLookupTable = new FloatLookupTable(
                MinZoom, MaxZoom,
                100,
                (t => (float)Math.Pow(1f - t, ZoomFalloff))
            );
        }
    }
}
