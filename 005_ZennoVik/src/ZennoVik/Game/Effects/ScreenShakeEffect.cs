/*
 * Timed camera shake that registers itself with the camera's screen shake controller when played
 * and unregisters when its time runs out. One-shot and continuous play both set a start time, and
 * Update turns that start time into a per-frame shake amount. A continuous shake uses
 * Time.MaxValue as its start and holds full strength; EndContinuous moves the start to now, so it
 * fades out over Duration.
 */
using System;
using Halfling;
using Halfling.Performance;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using ZennoVik.Game.Cameras;

namespace ZennoVik.Game.Effects
{
    internal class ScreenShakeEffect : GameEffect, IScreenShaker
    {
        /// <summary>
        /// Null means idle; a future value means a pending delay before shaking starts.
        /// </summary>
        private Time? _shakingSince;
        private float _shakeAmount;

        public ScreenShakeEffectRules Rules { get; }
        float IScreenShaker.ScreenShakeAmount => _shakeAmount;

        public ScreenShakeEffect(ScreenShakeEffectRules rules, EffectParameters parameters) : base(rules, parameters)
        {
            if (rules == null)
                throw new ArgumentNullException(nameof(rules));
            Rules = rules;
            UpdateBucket = (int)GameUpdateBucket.ScreenShakeEffect;
        }
        
        public override bool PlayOneShot(bool suppressDelay = false)
        {
            // The shake starts after Rules.Delay unless suppressDelay is set.
            _shakingSince = RootNode.Clock.Time + (suppressDelay ? (Time)0 : Rules.Delay);
            Game.Camera.ScreenShakeController.AddScreenShaker(this);
            return true;
        }

        public override void PlayContinuous()
        {
            _shakingSince = new Time?(Time.MaxValue);
            Game.Camera.ScreenShakeController.AddScreenShaker(this);
        }

        public override void EndContinuous()
        {
            _shakingSince = new Time?(RootNode.Clock.Time);
        }

        protected override void Update(SceneRoot root)
        {
            if (_shakingSince != null)
            {
                var stopTime = _shakingSince.Value + Rules.Duration;
                // Past start plus Duration, the amount is zeroed before unregistering, so the
                // controller never keeps a stale value.
                if (root.Clock.Time >= stopTime)
                {
                    _shakeAmount = 0;
                    _shakingSince = null;
                    Game.Camera.ScreenShakeController.RemoveScreenShaker(this);
                    OnFinished();
                }
                else
                {
                    // Before a delayed start the shaker stays registered but contributes zero.
                    if (root.Clock.Time >= _shakingSince.Value || _shakingSince == Time.MaxValue)
                    {
                        var distanceFactor = GetViewScaledDistanceFactor(Rules.DistanceLookupTable);
                        // The ratio runs from stopTime back to the start, giving 1 at the start
                        // and 0 at the stop. With a Duration of 1 and a DurationFalloff of 2,
                        // halfway through the shake gives 0.5 squared, which is 0.25.
                        var durationFactor = _shakingSince == Time.MaxValue 
                            ? 1 
                            : (float)Math.Pow(Mathx.InverseLerp(stopTime, _shakingSince.Value, root.Clock.Time), Rules.DurationFalloff);
                        _shakeAmount = distanceFactor * durationFactor * Parameters.Intensity * Rules.ShakeAmount;
                    }
                    else
                    {
                        _shakeAmount = 0;
                    }
                }
            }
        }
    }
}
