/*
 * Extends the value provider so that its Value can also be set.
 */
namespace Halfling.Gui.Components.Values
{
	public interface IModifiableValueProvider<TValue> : IValueProvider<TValue>
	{
		new TValue Value
		{
			get;
			set;
		}
	}
}
