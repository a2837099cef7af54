using System;
using System.IO;
using Halfling.Network;
using Halfling.Timing;


namespace Halfling.Scene.Dim2 {
    /// <summary> An interface for networking simple state for objects. </summary>
    /// <typeparam name="TState"> The type of state that is being transmitted. </typeparam>
    public abstract class StateNetworker<TState> : NetworkedComponent {
        private struct TimedState {
            public Time TheirTime;
            public Time OurTime;
            public TState State;
        }
        private readonly TimedState[] _bufferedStates = new TimedState[20];
        private int _bufferedStateCount;
        private Time _totalTheirTime;
        private Time _totalOurTime;
        private TState _remoteState;
        private bool _wasExtrapolating;

        /// <summary> Obtains the latest state of this networked component, ensure that it reflects local care. </summary>
        protected abstract TState GetCurrentState();
        /// <summary> Sets the current game state to the given value, ensuring that it retains the local state of care. </summary>
        protected abstract void SetCurrentState(TState state);
        /// <summary> Serializes the given state to a binary writer. </summary>
        protected abstract void WriteStateTo(TState state, BinaryWriter writer);
        /// <summary> Deserializes a state from a binary reader. </summary>
        protected abstract TState ReadStateFrom(BinaryReader reader);
        /// <summary> Performs linear interpolation between the given game states: Returns <paramref name="fromState"/> when t is 0, <paramref name="toState"/> when t is 1, or an interpolated state between 0 and 1 exclusive, such as the midpoint when t is 0.5. Note: The return value may be (and often is) the same object as <paramref name="fromState"/>! </summary>
        protected abstract TState LerpStates(TState fromState, TState toState, float t);
        /// <summary> Calculates a game state that represents the <i>change between</i> the two given game states. Treat the output as a difference (like subtraction). </summary>
        protected abstract TState DiffStates(TState leftState, TState rightState);
        /// <summary> Reconciles the given "from" state toward the given "to" state by the given "delta" state. This is 
        /// used for reconciling the local prediction with the remote state, and the local delta-state is obtained by 
        /// calling DiffStates on the remote state and the last predicted local state. </summary>
        protected abstract TState ReconcileStateTowards(TState fromState, TState toState, TState delta);

        /// <summary> Gets or sets the amount of time by which interpolation of the remote simulated behind local reality. Default interpolation time is 0.1f— equal to about 3 updates @30 ticks per second. </summary>
        public Time InterpolationDelay { get; set; }
        /// <summary> Gets or sets the time limit on extrapolation, beyond which the object is considered stuck and it transitions to a halted state. Default extrapolation limit is 1.0f. </summary>
        public Time ExtrapolationLimit { get; set; }
        /// <summary> Gets or sets the amount of softness to each correction step; higher correction factors mean a slower, smoother reconciliation. Assign closer to zero for an immediate value, which may show up as jittery. Assign closer to one for a slower, smoother change from simulation to interepolation, which may be slightly less accurate. </summary>
        public float CorrectionFactor { get; set; }

        /// <summary> Initializes a StateNetworker. </summary>
        protected StateNetworker(int ownerID, int? objectIndex) : base(ownerID, objectIndex) {
            InterpolationDelay = 0.1f;
            ExtrapolationLimit = 1f;
            CorrectionFactor = 0.99f;
        }

        /// <summary> Triggered when this component is activated in the scene. </summary>
        protected override void OnNetworkedComponentActivated() {
            _bufferedStateCount = 0;
            _totalOurTime = 0f;
            _totalTheirTime = 0f;
            _remoteState = GetCurrentState();
        }
        /// <summary> Writes the current state of this object to the given binary writer. </summary>
        protected override void WriteState(BinaryWriter writer) {
            writer.Write((float)RootNode.Messenger.ClockTime);
            WriteStateTo(GetCurrentState(), writer);
        }
        /// <summary> Reads the state of this object from the given binary reader. </summary>
        protected override void ReadState(BinaryReader reader) {
            TimedState state = new TimedState() {
                TheirTime = reader.ReadSingle(),
                OurTime = RootNode.Messenger.ClockTime,
                State = ReadStateFrom(reader)
            };
            PushState(ref state);
        }


        /// <summary> Pushes a state into the circular buffer, deleting the last element if it is full. </summary>
        private void PushState(ref TimedState state) {
            if (_bufferedStateCount >= _bufferedStates.Length) {
                int lastIndex = _bufferedStateCount - 1;
                _totalOurTime -= _bufferedStates[lastIndex].OurTime;
                _totalTheirTime -= _bufferedStates[lastIndex].TheirTime;
            }//if
            // Shift elements right by 1, overwriting the oldest element
            for (int i = Math.Min(_bufferedStateCount, _bufferedStates.Length - 1); i >= 1; i--) {
                _bufferedStates[i] = _bufferedStates[i - 1];
            }//for

            // Write the new element
            _bufferedStates[0] = state;
            _bufferedStateCount = Math.Min(_bufferedStateCount + 1, _bufferedStates.Length);

            // Update time totals
            _totalOurTime += state.OurTime;
            _totalTheirTime += state.TheirTime;
        }
        /// <summary> Updates the state of this object according to interpolation and extrapolation schemes. </summary>
        protected virtual void UpdateState(float deltaTime) {
            if (IsOwned || _bufferedStateCount == 0) {
                // If the component is owned, or if there are no buffered states, then keep updating the remote state 
                // as the current state.
                _bufferedStateCount = 0;
                _totalOurTime = 0f;
                _totalTheirTime = 0f;
                _remoteState = GetCurrentState();
            }//if
            else {
                TState curState = GetCurrentState();

                // Keep track of the time to interpolate to. This value grows smaller and smaller the more
                // remote updates are received, making the reconciliation effect smoother and smoother.
                Time interpolationTime = GetCurrentTheirTime() - InterpolationDelay;

                TState oldRemoteState = _remoteState;
                bool isReconciling = true;
                if (_bufferedStates[0].TheirTime > interpolationTime) {
                    // If the newest buffered remote state is later than the desired interpolation time, then we 
                    // can interpolate between two buffered remote states. Reconciliation is only skipped right 
                    // after extrapolating.
                    UpdateByInterpolation(interpolationTime, ref curState);
                    if (_wasExtrapolating) {
                        // We were extrapolating until now, so the remote state jumped; skip reconciling this step.
                        _wasExtrapolating = false;
                        isReconciling = false;
                    }//if
                }//if
                else {
                    // We don't have a state buffered late enough in time, so we need to extrapolate.
                    UpdateByExtrapolation(Math.Min((float)(interpolationTime - _bufferedStates[0].TheirTime), (float)ExtrapolationLimit));
                    _wasExtrapolating = true;
                }//else

                if (isReconciling) {
                    // Reconcile the current local state with the new remote simulated state.
                    TState localDiffState = DiffStates(_remoteState, oldRemoteState);
                    curState = ReconcileStateTowards(curState, _remoteState, localDiffState);
                }

                // Get a correction factor, taking into account the time so that we reconcile towards the target 
                // position in the "CorrectionFactor" time.
                float correctionFactor = Mathx.SmoothDamp(deltaTime, CorrectionFactor);
                curState = LerpStates(curState, _remoteState, correctionFactor);
                SetCurrentState(curState);
            }//else
        }
        /// <summary> Updates the simulated remote state by interpolating between two buffered states at the given interpolation time. </summary>
        private void UpdateByInterpolation(Time interpolationTime, ref TState curState) {
            for (int i1 = 0; i1 < _bufferedStateCount; i1++) {
                if (_bufferedStates[i1].TheirTime <= interpolationTime || i1 == _bufferedStateCount - 1) {
                    TimedState rhs = _bufferedStates[i1];
                    TimedState lhs = _bufferedStates[Math.Max(i1 - 1, 0)];
                    float t = Mathx.InverseLerp(rhs.TheirTime, lhs.TheirTime, interpolationTime);
                    _remoteState = LerpStates(rhs.State, lhs.State, t);
                    return;
                }//if
            }//for
        }
        /// <summary> Updates the simulated remote state by extrapolating based on the last buffered state's velocity, and the given extrapolation time. </summary>
        private void UpdateByExtrapolation(Time extrapolationTime) {
            if (_bufferedStateCount > 0) {
                // We can extrapolate from the most recent state because it gives us our most accurate information about where 
                // their simulation is going in the next number of seconds.
                TimedState latestState = _bufferedStates[0];
                TimedState earlierState = _bufferedStateCount > 1 ? _bufferedStates[1] : latestState;
                Time timeDifference = latestState.TheirTime - earlierState.TheirTime;

                _remoteState = ExtrapolateState(latestState.State, earlierState.State, extrapolationTime, timeDifference);
            }//if
        }
        /// <summary> Gets the current estimated local counterpart for the remote simulation time. </summary>
        private Time GetCurrentTheirTime() {
            Time averageTheirTime = _totalTheirTime / _bufferedStateCount;
            Time averageOurTime = _totalOurTime / _bufferedStateCount;
            Time timeCorrection = RootNode.Messenger.ClockTime - averageOurTime;
            return averageTheirTime + timeCorrection;
        }

        /// <summary> Performs a state extrapolation of the given extrapolation time, using the given buffered simulation states to glean information about the state's history. </summary>
        /// <param name="latestState"> The state that is buffered last (it has an equal or higher their-time than any other buffered state). </param>
        /// <param name="prevState"> The state buffered just prior to the latest state, used to identify previous velocity information. This can be equal to the value of latestState. </param>
        /// <param name="extrapolationTime"> The amount of time to propagate the extrapolation.</param>
        /// <param name="stateTimeDifference"> The difference between the first and second state's their-time. This can be explicitly indicated if recorded, or is zero by default and should be taken into account. </param>
        protected virtual TState ExtrapolateState(TState latestState, TState prevState, Time extrapolationTime, Time stateTimeDifference) {
            return latestState;
        }
    }
}
