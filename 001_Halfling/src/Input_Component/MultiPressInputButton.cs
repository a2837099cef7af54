using System;
using Halfling.Geometry;

namespace Halfling.Input
{
	/// <summary>
	/// An input button which invokes pressed events when the button has been pressed N times (N = PressesRequired).
	/// </summary>
	public partial class MultiPressInputButton : InputButton
	{
		/// <summary>
		/// Gets a value indicating whether this input is currently pressed down.
		/// </summary>
		public override bool IsDown { get { return (_input.IsDown && !(_pressCount < PressesRequired)); } }

		/// <summary>
		/// Gets a value indicating whether this input was down when it was last checked.
		/// </summary>
		public override bool WasDown { get { return (_input.WasDown && !(_pressCount < PressesRequired)); } }

		/// <summary>
		/// Resets the number of times the input has been pressed.
		/// </summary>
		public void ResetPresses()
		{
			_pressCount = 0;
		}
		
		// helper callback for input's pressed event that updates the presses logic
		private void OnInputPressed(object sender, EventArgs e)
		{
			if (_clock.Time <= _lastPressTime + MaxPressInterval && GetMouseLocationDelta() <= MaxMouseLocationDelta) 
				_pressCount++;
			else
				_pressCount = 1;
			_lastPressTime = _clock.Time;
			if (_mouseLocation != null)
				_lastMouseLoc = new IntVector2D(_mouseLocation.X.Value, _mouseLocation.Y.Value);
		}

		private float GetMouseLocationDelta()
		{
			if (_mouseLocation != null)
				return new Vector2D(_mouseLocation.X.Value, _mouseLocation.Y.Value).DistanceTo((Vector2D)_lastMouseLoc);
			else
				return Single.MinValue;
		}

		protected override InputManager GetInputManager()
		{
			return _im;
		}
	}
}
