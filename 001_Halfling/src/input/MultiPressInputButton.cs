/*
 * Button that reports down only after the wrapped button has been pressed a set number of times in
 * quick succession. OnInputPressed counts the presses, and IsDown and WasDown gate the wrapped
 * state on that count.
 */
using System;

using Halfling.Geometry;

namespace Halfling.Input
{
	public partial class MultiPressInputButton : InputButton
	{
		public override bool IsDown { get { return _input.IsDown && _pressCount >= PressesRequired; } }
		public override bool WasDown { get { return _input.WasDown && _pressCount >= PressesRequired; } }


		public void ResetPresses() { _pressCount = 0; }


		private void OnInputPressed( object sender, EventArgs e )
		{
			// Without a mouse location the delta is float.MinValue, so only the time window
			// decides. For example, with PressesRequired 2, two presses close enough in time reach
			// a count of 2.
			if( _clock.Time <= _lastPressTime + MaxPressInterval && GetMouseLocationDelta() <= MaxMouseLocationDelta )
				_pressCount++;
			else
				_pressCount = 1;
			_lastPressTime = _clock.Time;
			if( _mouseLocation != null )
				_lastMouseLoc = new IntVector2D( _mouseLocation.X.Value, _mouseLocation.Y.Value );
		}

		private float GetMouseLocationDelta()
		{
			if( _mouseLocation != null )
				return new Vector2D( _mouseLocation.X.Value, _mouseLocation.Y.Value ).DistanceTo( _lastMouseLoc );
			else
				return float.MinValue;
		}

		protected override InputManager GetInputManager() { return _im; }

		private void RemovePressedHandler( EventHandler<EventArgs> eh ) { _input.Pressed -= eh; }
	}
}
