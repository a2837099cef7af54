using Halfling.Gui.Animation;
using Halfling.Timing;
using System;

namespace Halfling.Gui.Triggers.TweenTriggers
{
	public abstract partial class BaseWidgetTweenTrigger : BaseWidgetTrigger
	{
		private partial class WeightFuncCalculator
		{
			public bool IsDone { get => WeightFunc() == null; }


			public WeightFuncCalculator(BaseWidgetTweenTrigger trigger)
			{
				_trigger = trigger;
				_startTime = trigger.Clock.Time + trigger.InDelay;
			}

			public void Stop()
			{
				if (_stopTime != null)
					throw new InvalidOperationException("The tween was already stopped.");

				if (_needReAddInfluencers)
				{
					_trigger._addInfluencers(_trigger.Widget, WeightFunc);
					_needReAddInfluencers = false;
				}

				if (_trigger.FullIn)
				{
					// Calculate at what absolute time it should end
					_stopTime = _trigger.OutDelay + Mathx.Max(_trigger.Clock.Time, _startTime + _trigger.InTime);
				}
				else
				{
					Time relativeTime = _trigger.Clock.Time;

					if (relativeTime < _startTime + _trigger.InTime)
					{
						// Look at where in we are, projected on the OutTime
						float inWeight = Mathx.InverseLerp(
							_startTime + _trigger.InTime,
							_startTime,
							relativeTime
						);

						// Then set out time so that the out anim is "continued from that point"
						_stopTime = relativeTime - inWeight * _trigger.OutTime;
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
					throw new InvalidOperationException("The tween was either not stopped or already restarted.");

				if (_needReAddInfluencers)
				{
					_trigger._addInfluencers(_trigger.Widget, WeightFunc);
					_needReAddInfluencers = false;
				}

				Time time = _trigger.Clock.Time;
				Time stopTime = _stopTime.Value;
				_stopTime = null;

				if (time >= stopTime) // If we need to continue the tween we do nothing
				{
					if (time < stopTime + _trigger.OutTime)
					{
						// Look at where in we are projected on the out phase
						float outWeight = Mathx.InverseLerp(
							stopTime + _trigger.OutTime,
							stopTime,
							time
						);

						// Then set the start time so that the in anim is "continued from that point"
						_startTime = time - outWeight * _trigger.InTime;
					}
					else
					{
						_startTime = time + _trigger.InDelay;
					}
				}
			}

			public float? WeightFunc()
			{
				Time time = _trigger.Clock.Time;

				if (_stopTime == null || time < _stopTime.Value)
				{
					// If we are in the in phase
					if (time < _startTime + _trigger.InTime)
					{
						float projectedTime = Mathx.InverseLerp(_startTime, _startTime + _trigger.InTime, time);

						if (_trigger.InEasingFunc != null)
							return _trigger.InEasingFunc(0, _trigger.MaxWeight, projectedTime);
						else
							return projectedTime * _trigger.MaxWeight;
					}
					// Else we are beyond the in phase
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
					Time stopTime = _stopTime.Value;

					// If we are in the out phase
					if (time < stopTime + _trigger.OutTime)
					{
						if (_trigger.OutEasingFunc != null)
						{
							float projectedTime = Mathx.InverseLerp(stopTime, stopTime + _trigger.OutTime, time);
							return _trigger.OutEasingFunc(_trigger.MaxWeight, 0, projectedTime);
						}
						else
						{
							float projectedTime = Mathx.InverseLerp(stopTime + _trigger.OutTime, stopTime, time);
							return projectedTime * _trigger.MaxWeight;
						}
					}
					// Else we have finished the out phase
					else
					{
						return null;
					}
				}
			}
		}


		public Clock Clock {
			get => p_clock;
			set => p_clock = value ?? throw new ArgumentNullException("value");
		}


		protected void StartTween()
		{
			if (_isStarted)
				return;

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
				return;

			_curWeightFunc.Stop();
			_isStarted = false;
		}
	}
}
