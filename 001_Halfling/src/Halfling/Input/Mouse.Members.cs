using Halfling.Geometry;

namespace Halfling.Input
{
	public abstract partial class Mouse
	{
		private readonly InputManager _im;

		/// <summary>Moves the cursor to the given location in the window.</summary>
		public abstract void SetLocation(IntVector2D loc);

		/// <summary>Keeps the cursor inside the window.</summary>
		public abstract void Trap();

		/// <summary>Keeps the cursor inside the given area of the window.</summary>
		public abstract void Trap(IntRect area);

		/// <summary>Lets the cursor leave the window again.</summary>
		public abstract void Untrap();
	}
}

namespace Halfling.Input
{
	public abstract partial class Mouse
	{
		#region Disabling

		private int _disabledCount;

		/// <summary>Gets whether the mouse is disabled (see <see cref="Disable"/>).</summary>
		public bool IsDisabled => _disabledCount > 0;

		/// <summary>
		/// Disables the mouse until <see cref="Enable"/> is called as many times; disposing the returned object calls it.
		/// </summary>
		public MouseEnabler Disable()
		{
			_disabledCount++;
			return new MouseEnabler(this);
		}

		/// <summary>Undoes one call of <see cref="Disable"/>.</summary>
		public void Enable()
		{
			if (_disabledCount <= 0)
				throw new System.InvalidOperationException("The mouse is not disabled.");
			_disabledCount--;
		}

		/// <summary>Enables the mouse when disposed, for use with using-statements.</summary>
		public sealed class MouseEnabler : System.IDisposable
		{
			private Mouse _mouse;

			public MouseEnabler(Mouse mouse)
			{
				_mouse = mouse ?? throw new System.ArgumentNullException(nameof(mouse));
			}

			public void Dispose()
			{
				_mouse?.Enable();
				_mouse = null;
			}
		}

		#endregion

		#region Buttons

		/// <summary>Gets whether the button is down.</summary>
		public bool ButtonIsDown(MouseButton b) => this[b].IsDown;

		/// <summary>Gets whether the button was down at the poll before.</summary>
		public bool ButtonWasDown(MouseButton b) => this[b].WasDown;

		/// <summary>Gets whether the button went down at the last poll.</summary>
		public bool ButtonWasPressed(MouseButton b) => this[b].WasPressed;

		/// <summary>Gets whether the button went up at the last poll.</summary>
		public bool ButtonWasReleased(MouseButton b) => this[b].WasReleased;

		#endregion
	}
}
