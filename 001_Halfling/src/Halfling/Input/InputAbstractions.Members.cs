/*
 * Declares the abstract state that every input kind supplies. A button reports whether it is down
 * this poll and the poll before. An axis reports its current and previous value. A two-dimensional
 * axis is built from X and Y component axes. Each class keeps private event-handler fields and
 * asks its subclass for the InputManager that polls it.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Input
{
	public abstract partial class InputButton : IInputButton, IInputEventSource
	{
		private EventHandler<EventArgs> e_pressed;
		private EventHandler<EventArgs> e_released;

		/// <summary>Gets whether the button is down this poll.</summary>
		public abstract bool IsDown { get; }

		/// <summary>Gets whether the button was down the poll before.</summary>
		public abstract bool WasDown { get; }

		/// <summary>Gets the input manager that polls the button.</summary>
		protected abstract InputManager GetInputManager();
	}

	public abstract partial class InputAxis : IInputAxis<float>, IInputEventSource
	{
		private EventHandler<EventArgs> e_changed;

		public abstract float Value { get; }

		public abstract float PrevValue { get; }

		/// <summary>
		/// Subclasses in this document return App.Input or a delegate's result, and that delegate
		/// may give null.
		/// </summary>
		protected abstract InputManager GetInputManager();
	}

	public abstract partial class InputIntAxis : IInputAxis<int>, IInputAxis<float>, IInputEventSource
	{
		private EventHandler<EventArgs> e_changed;

		public abstract int Value { get; }

		public abstract int PrevValue { get; }

		protected abstract InputManager GetInputManager();
	}

	public abstract partial class Input2Axis : IInput2Axis<float>, IInputAxis<Vector2D>, IInputEventSource
	{
		private EventHandler<EventArgs> e_changed;

		/// <summary>
		/// Each component is a full InputAxis, so it carries its own current and previous value.
		/// </summary>
		public abstract InputAxis X { get; }

		public abstract InputAxis Y { get; }

		protected abstract InputManager GetInputManager();
	}

	public abstract partial class InputInt2Axis : IInput2Axis<int>, IInput2Axis<float>, IInputAxis<Vector2D>, IInputEventSource
	{
		private EventHandler<EventArgs> e_changed;

		public abstract InputIntAxis X { get; }

		public abstract InputIntAxis Y { get; }

		protected abstract InputManager GetInputManager();
	}
}
