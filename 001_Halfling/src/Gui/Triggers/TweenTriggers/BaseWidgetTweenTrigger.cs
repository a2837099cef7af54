/*
 * Drives a widget weight that fades from zero to MaxWeight over InTime after StartTween, holds
 * there, and fades back to zero over OutTime after StopTween. A nested calculator reads the shared
 * Clock on each call to compute that weight, and its weight function is handed to the widget
 * through the constructor's callback. StartTween and StopTween must alternate, and the _isStarted
 * flag turns repeated calls into no-ops.
 */
using System;
using Halfling.Gui.Animation;
using Halfling.Timing;

namespace Halfling.Gui.Triggers.TweenTriggers
{
    public abstract class BaseWidgetTweenTrigger : BaseWidgetTrigger
    {
        public delegate void AddInfluencersCallback(Widget widget, InfluencerWeightFunc weightFunc);

        private readonly AddInfluencersCallback _addInfluencers;

        /// <summary>
        /// Kept after it finishes so that StartTween can choose between reusing it and registering
        /// a new one.
        /// </summary>
        private WeightFuncCalculator _curWeightFunc;
        private bool _isStarted;

        public Time InTime { get; set; }

        public Time OutTime { get; set; }

        /// <summary>
        /// When true, stopping during the fade-in lets the fade-in finish before the fade-out
        /// begins.
        /// </summary>
        public bool FullIn { get; set; }

        public EasingFunc InEasingFunc { get; set; }

        public EasingFunc OutEasingFunc { get; set; }

        public float MaxWeight { get; set; }

        private Clock p_clock;

        public Clock Clock
        {
            get { return p_clock; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                p_clock = value;
            }
        }

        protected BaseWidgetTweenTrigger(AddInfluencersCallback addInfluencers)
        {
            if (addInfluencers == null)
                throw new ArgumentNullException(nameof(addInfluencers));

            InTime = (Time) 0.2f;
            OutTime = (Time) 0.2f;
            MaxWeight = 1.0f;
            Clock = App.Clock;

            _addInfluencers = addInfluencers;
        }

        /// <summary>
        /// Copies settings only, so the clone has no calculator and starts idle.
        /// </summary>
        protected BaseWidgetTweenTrigger(BaseWidgetTweenTrigger copyFrom)
        {
            if (copyFrom == null)
                throw new ArgumentNullException(nameof(copyFrom));

            _addInfluencers = copyFrom._addInfluencers;
            InTime = copyFrom.InTime;
            OutTime = copyFrom.OutTime;
            FullIn = copyFrom.FullIn;
            InEasingFunc = copyFrom.InEasingFunc;
            OutEasingFunc = copyFrom.OutEasingFunc;
            MaxWeight = copyFrom.MaxWeight;
            Clock = copyFrom.Clock;
        }

        protected void StartTween()
        {
            if (_isStarted)
                return;

            // A calculator that is not done keeps its already registered function and resumes
            // fading in from its current weight. A finished or absent one is replaced, and the new
            // one is registered again.
            if (_curWeightFunc != null && !_curWeightFunc.IsDone)
            {
                _curWeightFunc.Restart();
            }
            else
            {
                _curWeightFunc = new WeightFuncCalculator(this);
                _addInfluencers(Widget, _curWeightFunc.WeightFunc);
            }
            _isStarted = true;
        }

        protected void StopTween()
        {
            // Stop throws if called twice, so this guard keeps repeated stops harmless.
            if (!_isStarted)
                return;

            _curWeightFunc.Stop();
            _isStarted = false;
        }

        /// <summary>
        /// _stopTime stays null while the tween runs; Restart needs it set, and Stop needs it
        /// clear.
        /// </summary>
        private class WeightFuncCalculator
        {
            private readonly BaseWidgetTweenTrigger _trigger;

            private Time _startTime;
            private Time? _stopTime;

            public bool IsDone
            {
                get { return !WeightFunc().HasValue; }
            }

            public WeightFuncCalculator(BaseWidgetTweenTrigger trigger)
            {
                _trigger = trigger;
                _startTime = trigger.Clock.Time;
            }

            public void Stop()
            {
                if (_stopTime.HasValue)
                    throw new InvalidOperationException("The tween was already stopped.");

                // For example, start 0, InTime 0.2 and a stop at 0.05 give a stop time of 0.2.
                if (_trigger.FullIn)
                {
                    _stopTime = (Time) Math.Max((float) _trigger.Clock.Time, (float) (_startTime + _trigger.InTime));
                }
                else
                {
                    var now = _trigger.Clock.Time;
                    // During the fade-in, the stop time is backdated so the linear fade-out starts
                    // from the current weight: start 0, both times 0.2 and now 0.05 give w 0.75, a
                    // stop time of -0.1 and a weight of 0.25 on either ramp.
                    if (now < _startTime + _trigger.InTime)
                    {
                        var w = Mathx.InverseLerp((float) (_startTime + _trigger.InTime), (float) _startTime, (float) now);
                        _stopTime = now - (w * _trigger.OutTime);
                    }
                    else
                    {
                        _stopTime = _trigger.Clock.Time;
                    }
                }
            }

            public void Restart()
            {
                if (!_stopTime.HasValue)
                    throw new InvalidOperationException("The tween was either not stopped or already restarted.");

                var now = _trigger.Clock.Time;
                var stopTime = _stopTime.Value;

                _stopTime = null;

                // A stop time still ahead (a deferred FullIn stop) just lets the fade-in carry on.
                // Otherwise the start is backdated to match the fade-out weight: stop 1.0, both
                // times 0.2 and now 1.05 give w 0.75 and a start of 0.9.
                if (now >= stopTime)
                {
                    if (now < stopTime + _trigger.OutTime)
                    {
                        var w = Mathx.InverseLerp((float) (stopTime + _trigger.OutTime), (float) stopTime, (float) now);
                        _startTime = now - (w * _trigger.InTime);
                    }
                    else
                    {
                        _startTime = now;
                    }
                }
            }

            /// <summary>
            /// Returns the rising, held or falling weight, then null once OutTime has passed after
            /// the stop, which is what IsDone tests. Easing functions get a start value, an end
            /// value and the progress, so resumed fades line up with the current weight only when
            /// they are linear.
            /// </summary>
            public float? WeightFunc()
            {
                var now = _trigger.Clock.Time;

                if (!_stopTime.HasValue || now < _stopTime.Value)
                {
                    if (_trigger.Clock.Time < _startTime + _trigger.InTime)
                    {
                        var w = Mathx.InverseLerp((float) _startTime, (float) (_startTime + _trigger.InTime), (float) now);
                        if (_trigger.InEasingFunc != null)
                        {
                            return _trigger.InEasingFunc(0.0f, _trigger.MaxWeight, w);
                        }
                        else
                        {
                            return w * _trigger.MaxWeight;
                        }
                    }
                    else
                    {
                        return _trigger.MaxWeight;
                    }
                }
                else
                {
                    var stopTime = _stopTime.Value;

                    if (_trigger.Clock.Time < stopTime + _trigger.OutTime)
                    {
                        if (_trigger.OutEasingFunc != null)
                        {
                            var w = Mathx.InverseLerp((float) stopTime, (float) (stopTime + _trigger.OutTime), (float) now);
                            return _trigger.OutEasingFunc(_trigger.MaxWeight, 0.0f, w);
                        }
                        else
                        {
                            var w = Mathx.InverseLerp((float) (stopTime + _trigger.OutTime), (float) stopTime, (float) now);
                            return w * _trigger.MaxWeight;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
    }
}
