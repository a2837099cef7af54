namespace Halfling.Gui
{
	/// <summary>
	/// A component that reads keys which an input filter would otherwise block: while
	/// <see cref="SuppressInputFiltering"/> is true the filter lets every key through.
	/// </summary>
	public interface IInputFilterSuppressor
	{
		bool SuppressInputFiltering { get; }
	}
}
