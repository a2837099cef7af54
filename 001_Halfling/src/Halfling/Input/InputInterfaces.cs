using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// Something that raises input events when the input manager polls.
	/// </summary>
	public interface IInputEventSource
	{
		void InvokeEvents();
	}

	/// <summary>
	/// A button: its state this poll and the poll before.
	/// </summary>
	public interface IInputButton
	{
		bool IsDown { get; }

		bool WasDown { get; }
	}

	/// <summary>
	/// An axis: its value this poll and the poll before.
	/// </summary>
	public interface IInputAxis<T>
	{
		T Value { get; }

		T PrevValue { get; }
	}

	/// <summary>
	/// Two axes that make one two-dimensional input.
	/// </summary>
	public interface IInput2Axis<T>
	{
		IInputAxis<T> X { get; }

		IInputAxis<T> Y { get; }
	}
}
