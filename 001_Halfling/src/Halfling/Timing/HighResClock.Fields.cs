using System;
using System.Diagnostics;
using Halfling.Performance;

namespace Halfling.Timing
{
	public partial class HighResClock
	{
		#region Fields

		private readonly LockObject _lockObj;
		private readonly Stopwatch _stopwatch;
		private TimeSpan _lastStopwatchTime;
		private Time _time;
		private Time _deltaTime;
		private Time _realDeltaTime;
		private bool _disposed;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the largest delta time a poll reports; longer pauses are clamped to it.
		/// </summary>
		public Time MaxDeltaTime { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Starts a new clock at time zero.
		/// </summary>
		public HighResClock()
		{
			_lockObj = new LockObject();
			MaxDeltaTime = new Time(0.25f);
			_stopwatch = Stopwatch.StartNew();
			_lastStopwatchTime = _stopwatch.Elapsed;
		}

		#endregion
	}
}
