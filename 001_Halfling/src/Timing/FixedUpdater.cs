using Halfling.Async;
using System;
using System.Threading.Tasks;

namespace Halfling.Timing
{
    /// <summary>
    /// A utility that allows code to be executed at a fixed interval.
    /// </summary>
    public partial class FixedUpdater
    {
        /// <summary>
        /// Called every time a fixed update occurs.
        /// </summary>
        public event EventHandler<EventArgs> FixedUpdate;

        /// <summary>
        /// Gets the next logical time a fixed update will occur. To find out how
        /// many updates will be performed, using the following while statement:
        /// <example>
        ///   int count = 0;
        ///   Time beforeTime = LogicalTime;
        ///   while (NextLogicalTime <= accumulatedTime)
        ///   {
        ///       LogicalTime = NextLogicalTime;
        ///       count++;
        ///   }
        ///   LogicalTime = beforeTime;
        /// </example>
        /// </summary>
        public Time NextLogicalTime => LogicalTime + Interval;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedUpdater"/> class.
        /// </summary>
        /// <param name="interval">The amount of time between updates.</param>
        public FixedUpdater(Time interval)
        {
            _fixedUpdateTasks = new CountingIntTaskManager<object>();
            Interval = interval;
            ResetTimeThreshold = (Time)1.0f;
        }

        /// <summary>
        /// Updates the fixed updater, invoking the <see cref="FixedUpdate" /> event as many
        /// times as necessary.
        /// </summary>
        /// <param name="action">The action to execute at every fixed update.</param>
        /// <returns>The number of times the <see cref="FixedUpdate" /> event was invoked.</returns>
        public int Update(Action action = null)
        {
            return Update(App.Clock.DeltaTime, action);
        }

        /// <summary>
        /// Updates the fixed updater, invoking the <see cref="FixedUpdate" /> event as many
        /// times as necessary.
        /// </summary>
        /// <param name="deltaTime">The amount of time that has passed since the last frame.</param>
        /// <param name="action">The action to execute at every fixed update.</param>
        /// <returns>The number of times the <see cref="FixedUpdate" /> event was invoked.</returns>
        public int Update(Time deltaTime, Action action = null)
        {
            AccumulatedTime += deltaTime;

            if (deltaTime >= ResetTimeThreshold)
            {
                Reset();
            }

            int updateCount = 0;
            while (NextLogicalTime <= AccumulatedTime)
            {
                LogicalTime += Interval;
                action?.Invoke();
                _fixedUpdateTasks.Increment();
                FixedUpdate?.Invoke(this, EventArgs.Empty);
                updateCount++;
                ++FixedUpdateCount;
            }
            
            return updateCount;
        }

        /// <summary>
        /// Reset the fixed updater to the current time.
        /// </summary>
        public void Reset()
        {
            LogicalTime = AccumulatedTime;
        }

        /// <summary>
        /// Returns a task that will be completed once a number of fixed updates have been performed.
        /// </summary>
        /// <param name="count">The number of fixed updates to perform. Defaults to 1.</param>
        /// <returns>A task that will be completed when the number of fixed updates has been performed.</returns>
        public Task UntilFixedUpdate(int count = 1)
        {
            return _fixedUpdateTasks.CreateTask(count);
        }
    }
}
