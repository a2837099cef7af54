using System.IO;
using Halfling.Timing;
using Halfling.Network;

namespace Halfling.Scene.Dim2.Networking
{
	public abstract partial class SceneStateNetworker<TState> : NetworkedSceneComponent
	{
		protected override void OnNetworkedComponentActivated()
		{
			// Reset all time values and the state buffer.
			_bufferedStateCount = 0;
			_totalOurTime = (Time)0f;
			_totalTheirTime = (Time)0f;
			_remoteState = GetCurrentState();
		}

		/*
		 * The owner writes the state it's currently in to the query.
		 */
		protected override void WriteState(BinaryWriter writer)
		{
			// Send current time, in order to determine packet lag.
			writer.Write((float)RootNode.Messenger.ClockTime);
			WriteStateTo(GetCurrentState(), writer);
		}

		/*
		 * The receiver reads the states off the queue, replacing the current
		 * state with the ones gotten from the queue.  If the queue has no
		 * states more recent then the one the receiver already has, the
		 * receiver may use it to predict future states.
		 */
		protected override void ReadState(BinaryReader reader)
		{
			// Parse packet to construct the object that goes in the buffer.
			var state = new TimedState()
			{
				// We store both our time and their time for this state. This allows us to figure out the lag of this packet.
				TheirTime = (Time)reader.ReadSingle(),
				OurTime = RootNode.Messenger.ClockTime,
				State = ReadStateFrom(reader)
			};
			PushState(ref state);
		}

		private void PushState(ref TimedState state)
		{
			// If the buffer is full, update stats before throwing last state away
			if (_bufferedStateCount >= _bufferedStates.Length)
			{
				int lastIndex = _bufferedStateCount - 1;
				_totalOurTime -= _bufferedStates[lastIndex].OurTime;
				_totalTheirTime -= _bufferedStates[lastIndex].TheirTime;
			}
			
			// Push things back and update stats.
			for (int i = Mathx.Min(_bufferedStateCount, _bufferedStates.Length - 1); i >= 1; i--)
			{
				_bufferedStates[i] = _bufferedStates[i - 1];
			}
			_bufferedStates[0] = state;
			
			// Update stats.
			_bufferedStateCount = Mathx.Min(_bufferedStateCount + 1, _bufferedStates.Length);
			_totalOurTime += state.OurTime;
			_totalTheirTime += state.TheirTime;
		}

		protected virtual void UpdateState(float deltaTime)
		{
			// If we own this object, or we have never received any state updates,
			// we just set the interpolated state to the current state, and call it a day.
			if (IsOwned || _bufferedStateCount == 0)
			{
				_bufferedStateCount = 0;
				_totalOurTime = (Time)0f;
				_totalTheirTime = (Time)0f;
				_remoteState = GetCurrentState();
			}
			// If we don't own this object, we must figure out a new _remoteState.
			else
			{
				var curState = GetCurrentState(); // The state to be updated.
				var interpTime = GetCurrentTheirTime() - InterpolationDelay; // The time we want to be showing remote things in.
				var prevRemoteState = _remoteState; // The interpolated remote state of the previous frame

				bool wasExtrapolating = true;
				if (_bufferedStates[0].TheirTime > interpTime)
				{
					// If we have a packet to even slightly interpolate towards, use it
					UpdateByInterpolation(interpTime, ref curState);
					if (_wasExtrapolating)
					{
						// If we decide to stop extrapolating, don't remove the momentum,
						// let our current remote state carry over to the next frame.
						_wasExtrapolating = false;
						wasExtrapolating = false;
					}
				}
				else
				{
					// If we can no longer interpolate towards existing packets, extrapolate.
					UpdateByExtrapolation((Time)Mathx.Min(
						(float)(interpTime - _bufferedStates[0].TheirTime),
						(float)ExtrapolationLimit));
					_wasExtrapolating = true;
				}

				// If we just stopped extrapolating, reconcile (smooth) the prediction error.
				if (wasExtrapolating)
				{
					var remoteStateDelta = DiffStates(_remoteState, prevRemoteState);
					curState = ReconcileStateTowards(curState, _remoteState, remoteStateDelta);
				}

				// Smooth our predictive errors when remotely controlled.
				float interpolation = Mathx.SmoothDamp((Time)deltaTime, CorrectionFactor);
				curState = LerpStates(curState, _remoteState, interpolation);
				SetCurrentState(curState);
			}
		}

		/*
		 * Update the remote state via linear interpolation between two packets.
		 * This is the cleanest way of updating remote state.
		 */
		private void UpdateByInterpolation(Time interpolationTime, ref TState curState)
		{
			for (int i = 0; i < _bufferedStateCount; i++)
			{
				if (_bufferedStates[i].TheirTime <= interpolationTime || i == _bufferedStateCount - 1)
				{
					TimedState target = _bufferedStates[i];
					TimedState prev = _bufferedStates[Mathx.Max(i - 1, 0)];
					var t = Mathx.InverseLerp((float)target.TheirTime, (float)prev.TheirTime, (float)interpolationTime);
					_remoteState = LerpStates(target.State, prev.State, t);
					return;
				}
			}
		}

		/*
		 * Assumed time difference between the latest packet we have and the packet before that. The "actual" difference is
		 * subject to jitter, but since this is a prediction of future state, this is the best we can do.
		 */
		private void UpdateByExtrapolation(Time extrapolationTime)
		{
			if (_bufferedStateCount > 0)
			{
				TimedState latest = _bufferedStates[0];
				TimedState prev = _bufferedStateCount > 1 ? _bufferedStates[1] : latest;
				Time diff = latest.TheirTime - prev.TheirTime;
				_remoteState = ExtrapolateState(latest.State, prev.State, extrapolationTime, diff);
			}
		}

		/*
		 * The owner's current clock time that it should be sending to the
		 * observers, such that they can interpolate between states.
		 */
		private Time GetCurrentTheirTime()
		{
			Time avgTheirTime = (Time)(_totalTheirTime / (Time)(float)_bufferedStateCount);
			Time avgOurTime = (Time)(_totalOurTime / (Time)(float)_bufferedStateCount);
			// Diff = actualNow - ourNow
			Time diff = RootNode.Messenger.ClockTime - avgOurTime;
			return avgTheirTime + diff;
		}

		/*=====================================================================*/
		protected virtual TState ExtrapolateState(TState latestState,
			TState prevState, Time extrapolationTime, Time stateTimeDifference)
			=> latestState;
	}
}
