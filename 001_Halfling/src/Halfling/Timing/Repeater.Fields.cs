namespace Halfling.Timing
{
	public partial class Repeater
	{
		#region Fields

		private bool _doReset;
		private bool _initTick;
		private Time _lastTime;

		#endregion

		#region Properties

		/// <summary>The time before the first tick after a reset.</summary>
		public Time InitialInterval { get; set; }

		/// <summary>The time between ticks after the first.</summary>
		public Time RepeatInterval { get; set; }

		#endregion
	}
}
