/*
 * Plays a sound for a game effect, either once or looping, and keeps its volume following the
 * effect's intensity. PlayOneShot and PlayContinuous start a sound through the game's
 * concurrent-sound player and hook its Stopped event, which drops the instance and reports the
 * effect finished. Each frame, Update moves the applied intensity toward the requested one and
 * pushes the resulting volume to the sound. EndContinuous stops at once, lets Update ramp down to
 * zero and then stop, or turns off looping, depending on the rules. Volume always combines
 * distance, zoom, intensity and the rules' base volume, clamped to 0..1.
 */
using System;
using Halfling;
using Halfling.Audio;
using Halfling.Scene.Dim2;
using Halfling.Timing;

namespace ZennoVik.Game.Effects
{
    internal class AudioEffect : GameEffect
    {
        /// <summary>
        /// The playing sound. It is null before playing and again once its Stopped handler has run.
        /// </summary>
        private SoundInstance _instance;
        /// <summary>
        /// The intensity currently applied to the volume. It lags behind Parameters.Intensity when
        /// ramp times are set, and it starts at 0, so a sound with a ramp-up begins silent.
        /// </summary>
        private float _intensity;
        /// <summary>
        /// Set by EndContinuous when a ramp-down is configured. It makes Update aim for zero
        /// intensity and stop the sound once zero is reached.
        /// </summary>
        private bool _isEndingContinuous;

        public AudioEffectRules Rules { get; }
        
        /// <summary>
        /// Playback progress as a fraction of the sound's duration. It reads 1 when nothing is
        /// playing, and setting it seeks, doing nothing without an instance; for example, 0.5 on a
        /// 4-second sound seeks to 2 seconds.
        /// </summary>
        public float NormalizedTime
        {
            get =>
                _instance is null
                    ? 1f
                    : _instance.Position / _instance.Sound.Duration;
            set
            {
                if (_instance is not null)
                {
                    _instance.Position = (Time)(value * (float)_instance.Sound.Duration);
                }
            }
        }

        public AudioEffect(AudioEffectRules rules, EffectParameters parameters)
            : base(rules, parameters)
        {
            Rules = rules ?? throw new ArgumentNullException(nameof(rules));
            UpdateBucket = UpdateBuckets.Effects;
        }

        public override bool PlayOneShot(bool suppressDelay = false)
        {
            // When this reports true, the method returns success without starting the sound yet.
            if (ConfigureOneShotDelay(Rules.Delay, suppressDelay))
            {
                return true;
            }
            
            // The gate uses the full requested intensity, so an effect that will ramp up from
            // silence still starts when its target volume is audible.
            var volume = CalculateVolume(Parameters.Intensity);
            if (volume > 0f || Rules.PlayAtZeroVolume)
            {
                // Without a ramp-up, the intensity jumps straight to the requested value.
                // Otherwise _intensity keeps its current value and Update raises it.
                if (Rules.IntensityRampUpTime <= 0f)
                {
                    _intensity = Parameters.Intensity;
                }

                // Play can return null, and then the method falls through to return false as if
                // nothing played.
                _instance = Game.ConcurrentSounds.Play(
                    Rules,
                    CalculateVolume(_intensity),
                    false
                );
                if (_instance is not null)
                {
                    // Whenever the sound stops, the instance is cleared and the effect reports
                    // itself finished.
                    _instance.Stopped += (a, b) =>
                    {
                        _instance = null;
                        OnFinished();
                    };
                    return true;
                }
            }

            return false;
        }
        public override void PlayContinuous()
        {
            // This uses the same intensity setup as PlayOneShot but has no volume gate, so a
            // continuous sound starts even when silent and can rise later.
            if (Rules.IntensityRampUpTime <= 0f)
            {
                _intensity = Parameters.Intensity;
            }
            var volume = CalculateVolume(_intensity);
            _instance = Game.ConcurrentSounds.Play(Rules, volume, true);
            if (_instance is not null)
            {
                _instance.Stopped += (a, b) =>
                {
                    _instance = null;
                    OnFinished();
                };
            }
        }
        public override void EndContinuous()
        {
            if (_instance is null)
            {
                OnFinished(); // Never started or already stopped: no Stopped event will finish it.
            }
            else if (Rules.EndContinuousImmediately || Rules.MaxConcurrent > 0)
            {
                // The sound is stopped early when the rules ask for it or when a concurrency limit
                // is set. With a ramp-down the stop is deferred to Update; without one it happens
                // immediately.
                if (Rules.IntensityRampDownTime > 0f)
                {
                    _isEndingContinuous = true; // Let Update stop it when the end is reached.
                }
                else
                {
                    _instance.Stop();
                }
            }
            else
            {
                // Otherwise only looping is switched off, so the sound ends after its current pass
                // and Stopped fires then.
                _instance.Loop = false;
            }
        }
        public void Stop()
        {
            _instance?.Stop();
        }

        /// <summary>
        /// Identifies the effect by the sound's file name, as used in MultiEffectNode's listing.
        /// </summary>
        public override string ToString()
            => (string)((Halfling.IO.Path)Rules.Sound.CreateParams.FilePath).Filename;

        protected override void Update(SceneRoot root)
        {
            if (_instance is not null)
            {
                // While ending, the target is zero whatever intensity is currently requested.
                var targetIntensity = _isEndingContinuous ? 0f : Parameters.Intensity;

                // ReSharper disable CompareOfFloatsByEqualityOperator
                if (targetIntensity > _intensity)
                {
                    if (Rules.IntensityRampUpTime > 0f)
                    {
                        // The step per frame is DeltaTime divided by the ramp time. With
                        // IntensityRampUpTime 0.5 and a 0.016 s frame, intensity rises by 0.032
                        // per frame, so 0 to 1 takes 0.5 s.
                        _intensity = Mathx.MoveToward(
                            _intensity,
                            targetIntensity,
                            root.Clock.DeltaTime / Rules.IntensityRampUpTime
                        );
                    }
                    else
                    {
                        _intensity = targetIntensity;
                    }
                }
                else if (targetIntensity < _intensity)
                {
                    if (Rules.IntensityRampDownTime > 0f)
                    {
                        _intensity = Mathx.MoveToward(
                            _intensity,
                            targetIntensity,
                            root.Clock.DeltaTime / Rules.IntensityRampDownTime
                        );
                    }
                    else
                    {
                        _intensity = targetIntensity;
                    }
                }
                // ReSharper restore CompareOfFloatsByEqualityOperator

                _instance.Volume = CalculateVolume(_intensity);

                // The exact comparison works because the ramp-down moves to, or is set to, the
                // literal target 0f.
                if (_isEndingContinuous && _intensity == 0f)
                {
                    _instance.Stop();
                }
            }
        }

        /// <summary>
        /// The volume is distance factor × zoom factor × intensity × Rules.Volume, clamped to 0..1;
        /// for example, 0.8 × 1 × 0.5 × 1.5 = 0.6.
        /// </summary>
        private float CalculateVolume(
            float intensity
        )
        {
            var distFactor = GetViewScaledDistanceFactor(
                Rules.DistanceLookupTable,
                Rules.UseBeamSegmentForDistance
            );
            var zoomFactor = GetZoomFactor(
                Rules.ZoomLookupTable
            );
            return Mathx.Clamp01(distFactor * zoomFactor * intensity * Rules.Volume);
        }
    }
}
