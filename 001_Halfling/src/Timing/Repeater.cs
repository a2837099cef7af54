namespace Halfling.Timing
{
    /// <summary>
    /// Repeats something at a fixed interval.
    /// </summary>
    public partial class Repeater
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Repeater"/> class.
        /// </summary>
        /// <param name="initInterval">The amount of time before the first tick.</param>
        /// <param name="repeatInterval">The amount of time after the first tick.</param>
        public Repeater(Time initInterval, Time repeatInterval)
        {
            _doReset = true;
            _initTick = true;
            InitialInterval = initInterval;
            RepeatInterval = repeatInterval;
        }

        /// <summary>
        /// Ticks the repeater at a time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>True if the repeater should be triggered at that time; otherwise, false.</returns>
        public bool Tick(Time time)
        {
            if (_doReset)
            {
                _lastTime = time;
                _doReset = false;
                return false;
            }
            else if (_initTick)
            {
                if (time >= _lastTime + InitialInterval)
                {
                    _lastTime = time;
                    _initTick = false;
                    return true;
                }
                return false;
            }
            else
            {
                if (time >= _lastTime + RepeatInterval)
                {
                    _lastTime = time;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            _doReset = true;
            _initTick = true;
            _lastTime = Time.Zero;
        }
    }
}
