using System;
using Halfling.Async;

namespace Halfling.Timing
{
	public partial class FixedUpdater
	{
		#region Fields

		private readonly UntilValueTaskQueue<int> _fixedUpdateTasks;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the time between two fixed updates.
		/// </summary>
		public Time Interval { get; set; }

		/// <summary>
		/// Gets the time up to which fixed updates have been run.
		/// </summary>
		public Time LogicalTime { get; private set; }

		/// <summary>
		/// Gets the time fed to the updater so far.
		/// </summary>
		public Time AccumulatedTime { get; private set; }

		/// <summary>
		/// Gets or sets the delta time at or above which the updater skips ahead instead of catching up.
		/// </summary>
		public Time ResetTimeThreshold { get; set; }

		/// <summary>
		/// Gets or sets a filter that decides whether a due fixed update runs.
		/// </summary>
		public Func<FixedUpdater, bool> UpdateFilter { get; set; }

		/// <summary>
		/// Gets the number of fixed updates run so far.
		/// </summary>
		public int FixedUpdateCount { get; private set; }

		#endregion
	}
}
