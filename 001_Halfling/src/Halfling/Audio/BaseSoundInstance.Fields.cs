/*
 * Holds the shared state of a sound instance: a lock object, pause and loop flags, volume, speed
 * and position, a retain count, a counting task manager for stopped tasks, and a list of position
 * callbacks. Subclasses supply device stopping and the hand-back to the manager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Async;
using Halfling.Performance;
using Halfling.Timing;

namespace Halfling.Audio
{
	public abstract partial class BaseSoundInstance
	{
		#region Fields

		protected readonly LockObject _lockObj;
		protected bool p_paused;
		protected bool p_loop;
		/// <summary>
		/// Volume and speed start at 1.0, the neutral factor, so a new instance plays at full
		/// volume and normal speed.
		/// </summary>
		protected float p_volume = 1.0f;
		protected float p_speed = 1.0f;
		protected Time p_position;
		private int _retainCount;
		private CountingIntTaskManager<object> _stoppedTasks;
		private List<PosCallback> _posCallbacks;

		#endregion

		#region Abstract Methods

		/// <summary>Stops the sound on the device.</summary>
		protected abstract void StopImpl();

		/// <summary>Gives the stopped, released instance back to its manager for reuse.</summary>
		protected abstract void ReleaseToManagerImpl();

		#endregion

		private partial struct PosCallback : IComparable<PosCallback>
		{
			/// <summary>
			/// An entry can carry an event handler, a completion source or both. PosCallback
			/// implements IComparable, so the entries can be ordered.
			/// </summary>
			public Time Position;
			public EventHandler<EventArgs> Callback;
			public TaskCompletionSource<object> CompletionSource;
			public bool RemoveAfterCalled;
		}
	}
}
