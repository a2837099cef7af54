using Halfling.Mathematics;
using System;
using System.Linq;

namespace Halfling.Timing
{
    /// <summary>
    /// A clock that is a multiple of an existing clock.
    /// </summary>
    /// <seealso cref="Clock" />
    public partial class ScaledClock : Clock
    {
        /// <summary>
        /// Gets or sets the current time.
        /// </summary>
        public override Time Time { get => _time;
            set => _time = value;
        }

        /// <summary>
        /// Gets the amount of time that has passed since the last time the clock was polled.
        /// </summary>
        public override Time DeltaTime => _deltaTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaledClock"/> class.
        /// </summary>
        /// <param name="internalClock">The internal clock.</param>
        /// <param name="autoPoll">If set to <c>true</c>, the internal clock is polled whenever this clock is polled.</param>
        /// <exception cref="System.ArgumentNullException">internalClock</exception>
        public ScaledClock(Clock internalClock, bool autoPoll)
        {
            if (internalClock == null)
                throw new ArgumentNullException(nameof(internalClock));
            InternalClock = internalClock;
            _autoPoll = autoPoll;
            MaxDeltaTime = (Time)float.PositiveInfinity;
            ScaleFactor = 1.0f;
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
            if (_autoPoll)
            {
                InternalClock.Poll();
            }

            _deltaTime = (Time)(Paused ? 0f : (float)InternalClock.DeltaTime * ScaleFactor);
            _deltaTime = (Time)Mathx.Min((float)_deltaTime, (float)MaxDeltaTime);
            _time += _deltaTime;
        }
    }
}
