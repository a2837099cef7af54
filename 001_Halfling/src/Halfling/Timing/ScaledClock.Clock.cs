using System;

namespace Halfling.Timing
{
    /// <summary>
    /// A clock that gives scaled/controlled access to another clock.
    /// 
    /// Allows changing time scale, pausing, and limiting the max delta time.
    /// </summary>
    public partial class ScaledClock : Clock
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="internalClock">The internal clock to bind to.</param>
        /// <param name="autoPoll">Whether or not to automatically poll the internal clock.</param>
        public ScaledClock( Clock internalClock, bool autoPoll )
        {
            if (internalClock == null)
                throw new ArgumentNullException(nameof (internalClock));
            InternalClock = internalClock;
            _autoPoll = autoPoll;

            MaxDeltaTime = float.PositiveInfinity;
            ScaleFactor = 1.0f;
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
        /// The delta time in seconds of the previous frame.
        /// </summary>
        public override Time DeltaTime
        {
            get { return _deltaTime; }
        }

        /// <summary>
        /// Performs a poll.
        /// </summary>
        protected override void DoPoll()
        {
            if( _autoPoll )
            {
                InternalClock.Poll();
            }

            _deltaTime = Paused ? 0.0f : InternalClock.DeltaTime * ScaleFactor;
            _deltaTime = Math.Min( _deltaTime, MaxDeltaTime );

            _time += _deltaTime;
        }
    }
}
