using System;
using System.Diagnostics;
using Halfling.Logging;

namespace Halfling.Timing
{
	public partial class HighResClock : Clock
	{
		public override Time Time
		{
			get
			{
				Debug.Assert( !_disposed );
				return _time;
			}
			set
			{
				Debug.Assert( !_disposed );
				_time = value;
			}
		}
		public override Time DeltaTime
		{
			get
			{
				Debug.Assert( !_disposed );
				return _deltaTime;
			}
		}
		public Time RealDeltaTime
		{
			get
			{
				Debug.Assert( !_disposed );
				return _realDeltaTime;
			}
		}

		protected override void Dispose( bool disposing )
		{
			lock ( _lockObj )
			{
				if ( !_disposed )
				{
					if ( disposing )
					{
						_stopwatch.Stop();
					}

					_disposed = true;
				}
			}

			base.Dispose( disposing );
		}

		public void ResetThisFrameElapsedTime()
		{
			_lastStopwatchTime = _stopwatch.Elapsed;
		}

		public override string GetDebugText()
		{
			Debug.Assert( !_disposed );
			return $"{GetType().Name}\n" +
					$"  time: {Time}\n";
		}

		protected override void DoPoll()
		{
			lock ( _lockObj )
			{
				Debug.Assert( !_disposed );
				TimeSpan stopwatchTime = _stopwatch.Elapsed;
				_realDeltaTime = stopwatchTime - _lastStopwatchTime;

				// If difference between our time stamps is zero then we must wait for resolution to change
				// (which will be next processor 'tick'). We can keep calling until difference is
				// NOT zero, since we know at the outside, *something* had to have changed since last call.
				// Yes, this is a blocking spin loop, but at least we know it will not be blocked for
				// long. When resolution is at system clock tick level (typically 15ms), we will only
				// go through this inner loop ONCE (because the clock will not change until next
				// system clock tick - which is at least 15 ms away).
				// When timer resolution is high (i.e. us level) we will go through this inner loop
				// (very quickly) MULTIPLE times until we see a different number on next call.

				while ( _realDeltaTime <= 0 )
				{
					stopwatchTime = _stopwatch.Elapsed;
					_realDeltaTime = stopwatchTime - _lastStopwatchTime;
				}

				_deltaTime = Mathx.Min( _realDeltaTime, MaxDeltaTime );

				if ( _deltaTime <= 0 )
				{
					Logger.Log( "stopwatchTime: " + _stopwatch.Elapsed );
					Logger.Log( "_lastStopwatchTime: " + _lastStopwatchTime );

					throw new Exception( "Delta time is " + _deltaTime );
				}

				_time += _deltaTime;
				_lastStopwatchTime = stopwatchTime;
			}
		}
	}
}
