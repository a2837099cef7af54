/*
 * Derives its time from InternalClock: each poll takes that clock's delta, scales it, uses zero
 * while Paused, caps it at MaxDeltaTime and adds it.
 */
using Halfling.Gui.Quick;

namespace Halfling.Timing
{
	public partial class ScaledClock : Clock
	{
		public override Time Time { get { return _time; } set { _time = value; } }

		public override Time DeltaTime { get { return _deltaTime; } }

		public override string GetDebugText()
		{
			return $"{GetType().Name}\n" +
					$"  time: {Time}\n";
		}

		protected override void DoPoll()
		{
			// Without _autoPoll, the inner clock must be polled elsewhere, or its previous delta
			// is reused.
			if ( _autoPoll )
				InternalClock.Poll();

			_deltaTime = Paused ? 0 : InternalClock.DeltaTime * ScaleFactor;
			_deltaTime = Mathx.Min( _deltaTime, MaxDeltaTime );
			_time += _deltaTime;
		}
	}
}
