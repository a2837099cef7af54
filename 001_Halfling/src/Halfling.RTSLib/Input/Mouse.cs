/*
 * Abstract base for mouse devices that wraps button, location, velocity and wheel state in generic
 * button and analog objects. Each wrapper is made on first request and seeded with the current
 * state. UpdateGenericDevices then refreshes only the wrappers made so far, from ButtonIsDown,
 * Location, Velocity and WheelVelocity. A disable counter and a shared MouseEnabler let callers
 * suspend the mouse and undo it by disposing.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Input
{
	/// <summary>
	/// Base class for mice.
	/// </summary>
	public abstract partial class Mouse : IDisposable, IGenericInputDevice
	{
		public GenericAnalog2D GenericLocation
		{
			get
			{
				// Made lazily and seeded at once, so the first read already holds a real location
				// rather than a default.
				if (_genericLoc == null)
				{
					_genericLoc = new GenericAnalog2D("Mouse Location");
					_genericLoc.UpdateState(Location);
				}

				return _genericLoc;
			}
		}

		public GenericAnalog2D GenericVelocity
		{
			get
			{
				if (_genericVelocity == null)
				{
					_genericVelocity = new GenericAnalog2D("Mouse Velocity");
					_genericVelocity.UpdateState(Velocity);
				}

				return _genericVelocity;
			}
		}

		public GenericAnalog GenericWheelVelocity
		{
			get
			{
				if (_genericWheelPos == null)
				{
					_genericWheelPos = new GenericAnalog("Mouse RelativeWheelPos");
					_genericWheelPos.UpdateState(WheelVelocity);
				}

				return _genericWheelPos;
			}
		}

		/// <summary>
		/// This is a counter, not a flag, so every Disable needs its own Enable: after two Disable
		/// calls and one Enable the mouse is still disabled.
		/// </summary>
		public bool IsDisabled { get { return _disabledCount > 0; } }

		protected Mouse()
		{
			_genericButtons = new Dictionary<MouseButton, GenericButton>();
			_enabler = new MouseEnabler(this);
		}

		#region IDevice Members

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) { }

		#endregion

		#region Methods

		public bool ButtonWasPressed(MouseButton b)
		{
			// A press is down now but up at the last poll: down then up gives false here, and a
			// button held across both polls also gives false.
			return ButtonIsDown(b) && !ButtonWasDown(b);
		}

		public bool ButtonWasReleased(MouseButton b)
		{
			return !ButtonIsDown(b) && ButtonWasDown(b);
		}

		public GenericButton GetGenericButton(MouseButton b)
		{
			GenericButton btn;
			if (!_genericButtons.TryGetValue(b, out btn))
			{
				btn = new GenericButton(string.Format("Mouse {0}", b));
				// Previous state goes in before current, so the new button receives both polls in
				// the order they happened.
				btn.UpdateState(ButtonWasDown(b));
				btn.UpdateState(ButtonIsDown(b));
				_genericButtons.Add(b, btn);
			}

			return btn;
		}

		public MouseEnabler Disable()
		{
			// The same enabler instance is handed out every time; each Dispose of it undoes
			// exactly one Disable.
			++_disabledCount;
			return _enabler;
		}

		public void Enable()
		{
			--_disabledCount;
		}

		protected void UpdateGenericDevices()
		{
			foreach (KeyValuePair<MouseButton, GenericButton> kv in _genericButtons)
			{
				MouseButton mb = kv.Key;
				GenericButton b = kv.Value;
				b.UpdateState(ButtonIsDown(mb));
			}

			// Null-conditional calls skip wrappers that nobody has requested yet.
			_genericLoc?.UpdateState(Location);
			_genericVelocity?.UpdateState(Velocity);
			_genericWheelPos?.UpdateState(WheelVelocity);
		}

		#region IGenericInputDevice Members

		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
		{
			// Enumerating creates any missing wrappers, and from then on UpdateGenericDevices
			// refreshes them.
			yield return GetGenericButton(MouseButton.Left);
			yield return GetGenericButton(MouseButton.Right);
			yield return GetGenericButton(MouseButton.Middle);
			foreach (GenericButton b in ((IGenericInputDevice)GenericLocation).GetGenericButtons())
				yield return b;
			foreach (GenericButton b in ((IGenericInputDevice)GenericVelocity).GetGenericButtons())
				yield return b;
			foreach (GenericButton b in ((IGenericInputDevice)GenericWheelVelocity).GetGenericButtons())
				yield return b;
		}

		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
		{
			yield return GenericWheelVelocity;
			foreach (GenericAnalog a in ((IGenericInputDevice)GenericLocation).GetGenericAnalogs())
				yield return a;
			foreach (GenericAnalog a in ((IGenericInputDevice)GenericVelocity).GetGenericAnalogs())
				yield return a;
		}

		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds()
		{
			yield return GenericLocation;
			yield return GenericVelocity;
		}

		#endregion
		#endregion

		public partial class MouseEnabler : IDisposable
		{
			public MouseEnabler(Mouse mouse)
			{
				if (mouse == null) throw new ArgumentNullException("mouse");

				_mouse = mouse;
			}

			public void Dispose()
			{
				_mouse.Enable();
			}
		}
	}
}
