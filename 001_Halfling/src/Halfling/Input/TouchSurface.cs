/*
 * Abstract base for touch input sources. It exposes the current touches as generic analog inputs
 * and raises start, move and end events through protected helpers that subclasses call. Disabling
 * is counted: each Disable call raises a counter and returns a shared enabler whose Dispose lowers
 * it, so nested using blocks re-enable the surface only when all of them have ended.
 */
namespace Halfling.Input
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public abstract class TouchSurface : IDisposable, IGenericInputDevice
	{
		public class TouchSurfaceEnabler : IDisposable
		{
			private readonly TouchSurface _ts;

			public TouchSurfaceEnabler(TouchSurface ts)
			{
				if (ts == null)
				{
					throw new ArgumentNullException(nameof(ts));
				}
				_ts = ts;
				
			}
			public void Dispose()
			{
				_ts.Enable();
			}
		}

		/// <summary>
		/// Counts Disable calls not yet matched by Enable, and the surface reads as disabled while
		/// it is above zero. For example, two Disable calls and one Enable leave it at 1.
		/// </summary>
		private int _disabledCount;
		/// <summary>
		/// A single enabler per surface, created in the constructor and returned by every Disable
		/// call.
		/// </summary>
		private readonly TouchSurfaceEnabler _enabler;

		#region " Events "
		public event EventHandler<TouchEventArgs> TouchStarted;
		public event EventHandler<TouchEventArgs> TouchMoved;
		public event EventHandler<TouchEventArgs> TouchEnded;

		public IEnumerable<GenericAnalog2D> GenericTouchLocations =>
			this.Touches.Select(touch => touch.GenericLocation);

		public IEnumerable<GenericAnalog2D> GenericTouchVelocities =>
			this.Touches.Select(touch => touch.GenericVelocity);
		#endregion

		public bool IsDisabled => this._disabledCount > 0;

		protected TouchSurface()
		{
			this._enabler = new TouchSurfaceEnabler(this);
		}

		#region " Interface Implementation "
		public void Dispose()
		{
			this.Dispose(true);
		}
		protected virtual void Dispose(bool disposing) { }

		public TouchSurfaceEnabler Disable()
		{
			this._disabledCount++;
            return _enabler;
		}

		public void Enable()
		{
			this._disabledCount--;
		}

		public abstract IEnumerable<Touch> Touches { get; }
		public abstract int TouchCount { get; }

		public abstract void Poll();
		public abstract string GetDebugText();

		/// <summary>
		/// Touch surfaces expose no buttons, so this yields an empty sequence.
		/// </summary>
		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
		{
			yield break;
		}

		/// <summary>
		/// Flattens each touch's own generic analogs into one sequence, read lazily from the
		/// current Touches.
		/// </summary>
		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
		{
            return this.Touches.SelectMany(touch => ((IGenericInputDevice)touch).GetGenericAnalogs());
        }

		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds()
		{
			return this.Touches.SelectMany(touch => ((IGenericInputDevice)touch).GetGenericAnalog2Ds());
		}
		#endregion //Interface Implementation

		protected void InvokeTouchStarted(Touch touch)
		{
			this.TouchStarted?.Invoke(this, new TouchEventArgs(touch));
		}
		protected void InvokeTouchMoved(Touch touch)
		{
			this.TouchMoved?.Invoke(this, new TouchEventArgs(touch));
		}
		protected void InvokeTouchEnded(Touch touch)
		{
			this.TouchEnded?.Invoke(this, new TouchEventArgs(touch));
		}
	}
}
