namespace Halfling.Timing
{
	public partial class ScaledClock
	{
		#region Fields

		private readonly bool _autoPoll;
		private Time _time;
		private Time _deltaTime;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the clock this clock follows.
		/// </summary>
		public Clock InternalClock { get; private set; }

		/// <summary>
		/// Gets or sets the factor the internal clock's delta time is multiplied by.
		/// </summary>
		public float ScaleFactor { get; set; }

		/// <summary>
		/// Gets or sets whether the clock stands still.
		/// </summary>
		public bool Paused { get; set; }

		/// <summary>
		/// Gets or sets the largest delta time a poll reports.
		/// </summary>
		public Time MaxDeltaTime { get; set; }

		#endregion
	}
}
