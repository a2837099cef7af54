namespace Halfling.Timing
{
	public partial struct Time
	{
		private readonly double _seconds;
	}
}
