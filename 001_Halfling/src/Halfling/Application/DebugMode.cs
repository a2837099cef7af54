/*
 * Names four debug display levels, from none through frame-rate readouts to full.
 */
namespace Halfling.Application
{
	public enum DebugMode
	{
		None,
		FpsInCorner,
		FpsFollowsCursor,
		Full
	}
}
