/*
 * Drives a widget's tween weight from a Clock. Each start creates or resumes a
 * WeightFuncCalculator, whose WeightFunc is handed to the _addInfluencers callback, and each stop
 * schedules a fade-out. The calculator keeps a start time and an optional stop time. WeightFunc
 * ramps from 0 to MaxWeight over InTime after InDelay, holds there, then ramps back to 0 over
 * OutTime once stopped, and returns null when there is nothing left to apply. Stop and Restart
 * shift these times so an interrupted linear ramp carries on from the current weight instead of
 * jumping, and StartTween and StopTween use _isStarted to ignore repeated starts or stops.
 */
using System;
using Halfling.Timing;
using Halfling.Gui.Components.Triggers;
using Halfling.Gui.Screens.Transforms;
using Halfling.Gui.Widgets;
using Halfling.Gui.Animation;

namespace Halfling.Gui.Triggers.TweenTriggers
{
    public abstract partial class BaseWidgetTweenTrigger : BaseWidgetTrigger
    {
        private partial class WeightFuncCalculator
        {
            /// <summary>
            /// Reading this calls WeightFunc, so it can also set _needReAddInfluencers when
            /// DontAnimateAtFull is set and the weight is full.
            /// </summary>
            public bool IsDone => !WeightFunc().HasValue;

            public WeightFuncCalculator(BaseWidgetTweenTrigger trigger)
            {
                _trigger = trigger;

                // The fade-in begins after InDelay; a clock time of 10 with InDelay 0.5 gives
                // _startTime 10.5.
                _startTime = trigger.Clock.Time + trigger.InDelay;
            }

            public void Stop()
            {
                if (_stopTime != null)
                {
                    throw new InvalidOperationException("The tween was already stopped.");
                }

                // WeightFunc returned null at full weight earlier, so the callback is registered
                // again before the fade-out has to be animated.
                if (_needReAddInfluencers)
                {
                    _trigger._addInfluencers(_trigger.Widget, WeightFunc);
                    _needReAddInfluencers = false;
                }

                if (_trigger.FullIn)
                {
                    // With FullIn the fade-in finishes first: with _startTime 0, InTime 1 and
                    // OutDelay 0.2, a stop at 0.4 gives _stopTime max(0.4, 1) + 0.2 = 1.2.
                    _stopTime = _trigger.OutDelay + Mathx.Max(_trigger.Clock.Time, _startTime + _trigger.InTime);
                }
                else
                {
                    Time t = _trigger.Clock.Time;
                    // Stopping mid-fade-in skips OutDelay and moves _stopTime back so the linear
                    // fade-out starts at the current weight. With _startTime 0, InTime 1, OutTime
                    // 2 and t 0.25, k is the remaining fraction 0.75 and _stopTime is -1.25, which
                    // the fade-out maps back to 0.25 of MaxWeight.
                    if (t < _startTime + _trigger.InTime)
                    {
                        float k = Mathx.InverseLerp(_startTime + _trigger.InTime, _startTime, t);
                        _stopTime = t - (float)k * _trigger.OutTime;
                    }
                    else
                    {
                        _stopTime = _trigger.Clock.Time + _trigger.OutDelay;
                    }
                }
            }

            public void Restart()
            {
                if (_stopTime == null)
                {
                    throw new InvalidOperationException("The tween was either not stopped or already restarted.");
                }

                if (_needReAddInfluencers)
                {
                    _trigger._addInfluencers(_trigger.Widget, WeightFunc);
                    _needReAddInfluencers = false;
                }

                Time t = _trigger.Clock.Time;
                Time stopTime = _stopTime.Value;
                _stopTime = null;

                // The fade-out has not begun yet, so clearing _stopTime is enough to continue the
                // fade-in or the hold.
                if (t < stopTime)
                {
                    return;
                }

                // Mid-fade-out, _startTime is moved back so the fade-in resumes at the current
                // weight: with stopTime 0, OutTime 2, InTime 1 and t 0.5, k is 0.75 and _startTime
                // is -0.25.
                if (t < stopTime + _trigger.OutTime)
                {
                    float k = Mathx.InverseLerp(stopTime + _trigger.OutTime, stopTime, t);
                    _startTime = t - (float)k * _trigger.InTime;
                }
                else
                {
                    // The fade-out has already ended, so a fresh fade-in starts after InDelay.
                    _startTime = t + _trigger.InDelay;
                }
            }

            /// <summary>
            /// Returns the weight at the clock's current time, or null once there is nothing to
            /// apply: after the fade-out ends, or at full weight while still running if
            /// DontAnimateAtFull is set.
            /// </summary>
            public float? WeightFunc()
            {
                Time t = _trigger.Clock.Time;
                if (_stopTime == null || t < _stopTime.Value)
                {
                    if (t < _startTime + _trigger.InTime)
                    {
                        float k = Mathx.InverseLerp(_startTime, _startTime + _trigger.InTime, t);
                        // Easing functions receive the start value, the end value and the elapsed
                        // fraction; without one the ramp is linear.
                        if (_trigger.InEasingFunc != null)
                        {
                            return _trigger.InEasingFunc(0f, _trigger.MaxWeight, k);
                        }
                        else
                        {
                            return k * _trigger.MaxWeight;
                        }
                    }
                    else
                    {
                        if (_trigger.DontAnimateAtFull && _stopTime == null)
                        {
                            _needReAddInfluencers = true;
                            return null;
                        }
                        else
                        {
                            return _trigger.MaxWeight;
                        }
                    }
                }
                else
                {
                    Time st = _stopTime.Value;
                    if (t < st + _trigger.OutTime)
                    {
                        // The eased path uses the elapsed fraction and the linear path uses the
                        // remaining fraction; both go from MaxWeight down to 0.
                        if (_trigger.OutEasingFunc != null)
                        {
                            float k = Mathx.InverseLerp(st, st + _trigger.OutTime, t);
                            return _trigger.OutEasingFunc(_trigger.MaxWeight, 0f, k);
                        }
                        else
                        {
                            float k = Mathx.InverseLerp(st + _trigger.OutTime, st, t);
                            return k * _trigger.MaxWeight;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public Clock Clock
        {
            get => p_clock;
            set => p_clock = value ?? throw new ArgumentNullException(nameof(value));
        }

        protected void StartTween()
        {
            if (_isStarted)
            {
                return;
            }

            // A calculator that still produces weight, for example one mid-fade-out, is resumed so
            // it continues from its current weight; otherwise a new calculator is created and its
            // WeightFunc is registered.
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
            if (!_isStarted)
            {
                return;
            }

            // Stop throws if it is called twice; the _isStarted guard keeps this path from doing
            // so.
            _curWeightFunc.Stop();

            _isStarted = false;
        }
    }
}
