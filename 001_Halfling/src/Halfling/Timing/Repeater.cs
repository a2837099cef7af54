/*
 * Key-repeat timer. The first Tick after construction or Reset only records the time. It then
 * fires once after InitialInterval, and after that every RepeatInterval, measured from the last
 * firing.
 */
namespace Halfling.Timing
{
	public partial class Repeater
	{
		public Repeater( Time initInterval, Time repeatInterval )
		{
			_doReset = true;
			_initTick = true;
			InitialInterval = initInterval;
			RepeatInterval = repeatInterval;
		}

		// initialize the Repeater and then return false
		// return true whenever interval is met
		public bool Tick( Time time )
		{
			if ( _doReset )
			{
				_lastTime = time;
				_doReset = false;
				return false;
			}
			else if ( _initTick )
			{
				// Example: initial 0.5 and repeat 0.1, ticks at 0, 0.5, 0.6 give false, true,
				// true.
				if ( time >= _lastTime + InitialInterval )
				{
					_lastTime = time;
					_initTick = false;
					return true;
				}
				else
				{
					return false;
				}
			}
			else if ( time >= _lastTime + RepeatInterval )
			{
				_lastTime = time;
				return true;
			}
			else
			{
				return false;
			}
		}

		public void Reset()
		{
			_doReset = true;
			_initTick = true;
			_lastTime = Time.Zero;
		}
	}
}
