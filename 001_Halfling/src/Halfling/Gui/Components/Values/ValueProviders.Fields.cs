namespace Halfling.Gui.Components.Values
{
	// State of the value providers whose members are in Code/Gui/Components/Values/*.cs.

	public partial class SimpleValueProvider<TValue>
	{
		private TValue _value;
		private readonly object _sender;
	}

	public partial class TwoFloatProvider
	{
		private readonly IValueProvider<float> _x;
		private readonly IValueProvider<float> _y;
	}

	public partial class NegativeFloatProvider
	{
		private readonly IValueProvider<float> _valProvider;
	}
}
