/*
 * Turns variable frame times into whole fixed steps. Each delta adds to AccumulatedTime, and every
 * Interval boundary that is crossed advances LogicalTime and runs one step: the action, the
 * awaited tasks and FixedUpdate. TValue gives the position between the last step and the next, for
 * interpolation.
 */
using System;
using System.Threading.Tasks;
using Halfling.Async;
using Halfling.Serialization;

namespace Halfling.Timing
{
	// simpler (and more efficient) than having ScaledClocks
	public partial class FixedUpdater
	{
		public event EventHandler<EventArgs> FixedUpdate;

		public Time NextLogicalTime { get { return LogicalTime + Interval; } }

		public float TValue
		{
			get { return Mathx.InverseLerp( LogicalTime, NextLogicalTime, AccumulatedTime ); }
		}

		public FixedUpdater( Time interval )
		{
			_fixedUpdateTasks = new UntilValueTaskQueue<int>();
			Interval = interval;
			ResetTimeThreshold = 1.0f;
		}

		public int Update( Action action = null )
		{
			return Update( App.Clock.DeltaTime, action );
		}

		public int Update( Time deltaTime, Action action = null  )
		{
			AccumulatedTime += deltaTime;

			// reset if it looks like something happened
			// like a loading screen or whatever
			if ( deltaTime >= ResetTimeThreshold )
				Reset();

			// Example: Interval 0.02, accumulated 0 to 0.05: steps at 0.02 and 0.04 return 2,
			// leaving TValue 0.5.
			int fixedUpdateCount = 0;
			while ( NextLogicalTime <= AccumulatedTime )
			{
				LogicalTime += Interval;
				// Filtered steps still advance LogicalTime but are not run or counted.
				if ( UpdateFilter == null || UpdateFilter( this ) )
				{
					if (action != null)
						action();
					_fixedUpdateTasks.Value++;
					FixedUpdate?.Invoke( this, EventArgs.Empty );
					fixedUpdateCount++;
					FixedUpdateCount++;
				}
			}
			return fixedUpdateCount;
		}

		public void Reset()
		{
			LogicalTime = AccumulatedTime;
		}

		public Task UntilFixedUpdate( int count = 1 )
		{
			return _fixedUpdateTasks.UntilDelta( count );
		}
	}
}
