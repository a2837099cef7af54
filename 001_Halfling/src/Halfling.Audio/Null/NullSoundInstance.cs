/*
 * Simulates a playing sound without audio output by moving a time position forward on each Update,
 * scaled by its own speed and its group's total speed. It is pooled: InitAndPlay loads a sound and
 * group and registers with that group, StopImpl marks it stopped and unregisters, and
 * ReleaseToManagerImpl clears its references and returns it to the manager's queue. Position
 * callbacks fire for the span between the previous and current position, and most state changes
 * take _lockObj, since Update runs on the manager's event thread.
 */
using Halfling.Async;
using Halfling.Math;
using Halfling.Performance;
using Halfling.Timing;
using System;

namespace Halfling.Audio.Null
{
	internal partial class NullSoundInstance : BaseSoundInstance
	{
		#region Constructor
		public NullSoundInstance(NullAudioManager aud)
		{
			// A new instance is stopped until InitAndPlay, so Update ignores it while it sits in
			// the pool.
			_stopped = true;
			_prevPosition = Time.MinValue;

			_aud = aud;
		}
		#endregion

		#region Properties
		public override Sound Sound { get { return _sound; } }
		public override AudioGroup AudioGroup { get { return _audioGroup; } }
		/// <summary>
		/// True if the sound is stopped playing, false otherwise.
		/// </summary>
		public override bool IsStopped { get { return _stopped; } }
		public override bool Paused
		{
			get { return p_paused; }
			set
			{
				lock (_lockObj)
				{
					p_paused = value;
				}
			}
		}
		public override bool Loop
		{
			get { return p_loop; }
			set
			{
				lock (_lockObj)
				{
					p_loop = value;
				}
			}
		}
		public override float Volume
		{
			get { return p_volume; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value", "Volume must not be less than zero.");
				p_volume = value;
			}
		}
		/// <summary>
		/// The speed multiplier applied to this sound. Default is 1.0f.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">If the speed is less than zero</exception>
		public override float Speed
		{
			get { return p_speed; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value", "Speed must not be less than zero.");
				lock (_lockObj)
				{
					p_speed = value;
				}
			}
		}
		public override Time Position
		{
			get { return p_position; }
			set
			{
				lock (_lockObj)
				{
					p_position = value;
					// Also moving the previous position means a seek fires no callbacks for the
					// range that was skipped.
					_prevPosition = value;
				}
			}
		}
		#endregion


		#region InitAndPlay
		public void InitAndPlay(NullSound sound, float volume, float speed, bool loop, NullAudioGroup audioGroup)
		{
			_sound = sound;
			_stopped = false;
			Paused = false;
			// These use the property setters, so a negative volume or speed throws here.
			Volume = volume;
			Speed = speed;
			Loop = loop;
			_audioGroup = audioGroup;
			audioGroup.AddInstance(this);
		}
		#endregion

		#region StopImpl / ReleaseToManagerImpl
		protected override void StopImpl()
		{
			_stopped = true;
			_audioGroup.RemoveInstance(this);
		}

		protected override void ReleaseToManagerImpl()
		{
			_sound = null;
			_audioGroup = null;
			_aud.ReleaseNullSoundInstance(this);
		}
		#endregion

		#region Update
		internal void Update(Time dt)
		{
			lock (_lockObj)
			{
				if (Paused || IsStopped)
					return;

				// For example Speed 2, group TotalSpeed 0.5 and dt 0.1 s advance the position by
				// 0.1 s.
				p_position += Speed * _audioGroup.TotalSpeed * dt;
				if (Position > Sound.Duration)
				{
					if (Loop)
					{
						// A loop restarts at zero, and any overshoot past the end is dropped.
						p_position = 0;
					}
					else
					{
						p_position = Sound.Duration;
						// Passing Time.MaxValue lets every callback after the previous position
						// fire before the instance stops.
						InvokePositionCallbacks(_prevPosition, Time.MaxValue);
						Stop();
					}
				}
				// This block is skipped once the instance stops, so the end-of-sound callbacks
				// above are not repeated.
				if (!IsStopped)
				{
					InvokePositionCallbacks(_prevPosition, Position);
					_prevPosition = Position;
				}
			}
		}
		#endregion
	}
}
