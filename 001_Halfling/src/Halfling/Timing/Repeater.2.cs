namespace Halfling.Timing
{
    /// <summary>
    /// Handles Tick logic for a repeating time-based loop.
    /// </summary>
    public partial class Repeater
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="initInterval">
        /// The initial interval between ticking.
        /// 
        /// Afterwards, the repeat interval is used.
        /// </param>
        /// <param name="repeatInterval">The repeat interval.</param>
        public Repeater( Time initInterval, Time repeatInterval )
        {
            _doReset = true;
            _initTick = true;

            InitialInterval = initInterval;
            RepeatInterval = repeatInterval;
        }

        /// <summary>
        /// Updates the Repeater.
        /// </summary>
        /// <param name="time">The main timer.</param>
        /// <returns>Whether or not to the tick event should be triggered.</returns>
        public bool Tick( Time time )
        {
            // initialize if necessary
            if( _doReset )
            {
                _lastTime = time;
                _doReset = false;
                return false;
            }

            // tick using initial interval
            if( _initTick )
            {
                // check if enough time has passed
                if( time >= _lastTime + InitialInterval )
                {
                    // record last frame
                    _lastTime = time;

                    // no longer in init-tick
                    _initTick = false;

                    return true;
                }

                // not time yet, do nothing
                return false;
            }

            // tick using repeat interval
            if( time >= _lastTime + RepeatInterval )
            {
                // record new time
                _lastTime = time;
                return true;
            }

            // not time yet, do nothing
            return false;
        }

        /// <summary>
        /// Resets this repeater to the beginning state.
        /// </summary>
        public void Reset()
        {
            _doReset = true;
            _initTick = true;
            _lastTime = Time.Zero;
        }
    }
}
