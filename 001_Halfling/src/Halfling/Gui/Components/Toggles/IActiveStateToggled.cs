/*
 * Describes a component whose active state can be both read and switched.
 */
namespace Halfling.Gui.Components.Toggles
{
	public interface IActiveStateToggled
	{
		bool Active
		{
			get;
			set;
		}
	}
}
