using System;
using Halfling.Performance;

namespace Halfling.Timing
{
    /// <summary>
    /// A high performance clock that never overflows.
    /// </summary>
    public partial class HighResClock : Clock
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HighResClock()
        {
            _lockObj = new LockObject();
            MaxDeltaTime = new Time( 0.25f );

            _stopwatch = System.Diagnostics.Stopwatch.StartNew();

            Poll();
        }

        /// <summary>
        /// Disposes this clock object
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            lock( _lockObj )
            {
                if( !_disposed )
                {
                    // if disposing, i.e. not called from finalizer
                    if( disposing )
                    {
                        _stopwatch.Stop();
                    }

                    // flag object as disposed
                    _disposed = true;
                }
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Gets debug text about this clock.
        /// </summary>
        /// <returns></returns>
        public override string GetDebugText()
        {
            return
                string.Format( "{0}\n", GetType().Name ) +
                string.Format( "  time: {0}\n", Time );
        }

        /// <summary>
        /// The total ellapsed time of this clock's session.
        /// </summary>
        public override Time Time
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <summary>
        /// The delta time of the last poll.
        /// 
        /// This will be clamped based on MaxDeltaTime.
        /// </summary>
        public override Time DeltaTime
        {
            get { return _deltaTime; }
        }

        /// <summary>
        /// The true delta time of the last poll.
        /// </summary>
        public Time RealDeltaTime
        {
            get { return _realDeltaTime; }
        }

        /// <summary>
        /// Performs a poll.
        /// </summary>
        protected override void DoPoll()
        {
            lock( _lockObj )
            {
                // get stopwatch time as a time interval
                var stopwatchTime = _stopwatch.Elapsed;

                // get stopwatch delta time
                _realDeltaTime = stopwatchTime - _lastStopwatchTime;

                // clamp delta time
                _deltaTime = Math.Min( _realDeltaTime, MaxDeltaTime );

                // increment time
                _time += _deltaTime;

                // save state
                _lastStopwatchTime = stopwatchTime;
            }
        }
    }
}
