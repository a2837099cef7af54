/*
 * Exposes whether an indicator shows, with an event raised when that changes.
 */
namespace ZennoVik.Ships.Parts.Graphics
{
	interface IIndicatorSource
	{
		event System.EventHandler<System.EventArgs> ShowIndicatorChanged;

		bool ShowIndicator { get; }
	}
}
