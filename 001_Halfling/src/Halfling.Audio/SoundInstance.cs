using System;
using System.Threading.Tasks;
using Halfling.Timing;

namespace Halfling.Audio
{
	/// <summary>
	/// SoundInstances are what is returned when you call the Play method on an AudioManager.
	/// <p/>SoundInstances are how you interact with playing sounds.
	/// </summary>
	public abstract partial class SoundInstance
	{
		/// <summary>
		/// Invoked when this SoundInstance is stopped.
		/// </summary>
		public abstract event EventHandler<EventArgs> Stopped;

		/// <summary>
		/// Stops the sound, and releases it back to the AudioManager that created it.
		/// </summary>
		public abstract void Stop();
		/// <summary>
		/// Retains this SoundInstance until Release is called, or until the instance is stopped.
		/// </summary>
		public abstract void Retain();
		// Release is called when we are done with it, and can let it be freed back into the manager.
		// A Sound is released when it is stopped, and is not retained by anything.
		/// <summary>
		/// Releases this SoundInstance from retainment.
		/// </summary>
		public abstract void Release();

		/// <summary>
		/// Creates a task that will complete once the sound is stopped.
		/// </summary>
		public abstract Task UntilStopped();

		/// <summary>
		/// Creates a task that will complete once the sound passes the specified position.
		/// </summary>
		/// <param name="pos">The position to wait until.</param>
		public abstract Task UntilPosition(Time pos);

		public abstract void AddPositionCallback(Time pos, EventHandler<EventArgs> callback, bool fireOnce = false);
	}
}
