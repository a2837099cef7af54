using Halfling.Mathematics;
using Halfling.Performance;
using System;
using System.Diagnostics;
using System.Linq;

namespace Halfling.Timing
{
    /// <summary>
    /// A clock that can keep track of high precision time. This clock should be used
    /// by graphical applications for its precision and thread safety.
    /// </summary>
    public partial class HighResClock : Clock
    {
        /// <summary>
        /// Gets the current time.
        /// </summary>
        public override Time Time { get => _time;
            set => _time = value;
        }

        /// <summary>
        /// Gets the amount of time that has elapsed since the last call to Poll.
        /// </summary>
        public override Time DeltaTime => _deltaTime;

        /// <summary>
        /// Gets the amount of time that has elapsed since the last poll, regardless
        /// of the max delta time.
        /// </summary>
        public Time RealDeltaTime => _realDeltaTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="HighResClock"/> class.
        /// </summary>
        public HighResClock()
        {
            _lockObj = new LockObject();
            MaxDeltaTime = (Time)0.25f;
            _stopwatch = Stopwatch.StartNew();
            Poll();
        }

        protected override void Dispose(bool disposing)
        {
            lock (_lockObj)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        _stopwatch.Stop();
                    }
                    _disposed = true;
                }
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Resets this frame elapsed time.
        /// </summary>
        public void ResetThisFrameElapsedTime()
        {
            _lastStopwatchTime = _stopwatch.Elapsed;
        }

        /// <summary>
        /// Gets a debug text string describing the current state of the clock.
        /// </summary>
        /// <returns>A debug text string describing the current state of the clock.</returns>
        public override string GetDebugText()
        {
            return $"{GetType().Name}\n" +
                $"  time: {Time}\n";
        }

        /// <summary>
        /// Called to poll the clock for the time.
        /// </summary>
        protected override void DoPoll()
        {
            lock (_lockObj)
            {
                TimeSpan stopwatchTime = _stopwatch.Elapsed;
                _realDeltaTime = (Time)(stopwatchTime - _lastStopwatchTime);
                _deltaTime = (Time)Mathx.Min((float)_realDeltaTime, (float)MaxDeltaTime);
                _time += _deltaTime;
                _lastStopwatchTime = stopwatchTime;
            }
        }
    }
}
