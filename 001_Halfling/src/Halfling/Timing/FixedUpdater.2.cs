using System;
using Halfling.Async;

namespace Halfling.Timing
{
    /// <summary>
    /// A class to manage fixed-update based logic.
    /// </summary>
    public partial class FixedUpdater
    {
        public FixedUpdater( Time interval )
        {
            _fixedUpdateTasks = new CountingIntTaskManager<object>();

            Interval = interval;
            ResetTimeThreshold = new Time( 1.0f );
        }

        /// <summary>
        /// An event fired whenever this updater ticks.
        /// </summary>
        public event EventHandler<EventArgs> FixedUpdate;

        /// <summary>
        /// Updates logical time according to an app's clock.
        /// 
        /// Note: Do not use this if you need to update imperative components (e.g. sprites) afterwards.
        /// </summary>
        /// <param name="action">An optional function to call for each fixed update.</param>
        /// <returns>The number of fixed updates that occurred.</returns>
        public int Update( Action action = null )
        {
            return Update( App.Clock.DeltaTime, action );
        }

        /// <summary>
        /// Updates logical time according to an input delta time.
        /// 
        /// Note: Do not use this if you need to update imperative components (e.g. sprites) afterwards.
        /// </summary>
        /// <param name="deltaTime"></param>
        /// <param name="action">An optional function to call for each fixed update.</param>
        /// <returns></returns>
        public int Update( Time deltaTime, Action action = null )
        {
            AccumulatedTime += deltaTime;

            if( deltaTime >= ResetTimeThreshold )
            {
                Reset();
            }

            int n = 0;

            while( NextLogicalTime <= AccumulatedTime )
            {
                LogicalTime += Interval;

                if( action != null )
                {
                    action();
                }

                _fixedUpdateTasks.Increment();

                // notify listeners
                if( FixedUpdate != null )
                {
                    FixedUpdate( this, EventArgs.Empty );
                }

                n++;
                FixedUpdateCount++;
            }

            return n;
        }

        /// <summary>
        /// Resets logical time, which could be used if the target update machinery is not
        /// currently relying on the logical time of this updater. (e.g. fixed-framerate renderer
        /// with variable-framerate simulation).
        /// </summary>
        public void Reset()
        {
            LogicalTime = AccumulatedTime;
        }

        /// <summary>
        /// The next logical time of this updater.
        /// </summary>
        public Time NextLogicalTime => LogicalTime + Interval;

        /// <summary>
        /// Returns a Task that returns when a certain amount of fixed updates have passed.
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task UntilFixedUpdate( int count = 1 )
        {
            return _fixedUpdateTasks.CreateTask( count );
        }
    }
}
