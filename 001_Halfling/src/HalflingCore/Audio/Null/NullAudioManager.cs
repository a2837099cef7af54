/*
 * A silent audio backend that tracks playback timing without producing sound. Sounds keep only
 * their duration, and playing one takes a pooled instance, initializes it, and registers it with
 * its group and with the manager's active list. Each HandleEvents call polls a clock and advances
 * every active instance by the elapsed time, scaled by its own speed and its group chain's speed.
 * Along the way it fires position callbacks and stops non-looping instances that pass the end.
 * Stopped instances leave the list, and once released to the manager they go into a concurrent
 * queue for reuse.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Halfling.IO;
using Halfling.Timing;

namespace Halfling.Audio.Null
{
	public class NullAudioManager : AudioManager
	{
		#region NullSoundInstance

		private class NullSoundInstance : BaseSoundInstance
		{
			private NullSound _sound;
			private NullAudioGroup _audioGroup;
			private bool _stopped;
			/// <summary>
			/// Position reached at the last update, used as the start of the range passed to
			/// position callbacks. Setting Position resets it too, so a seek does not fire
			/// callbacks for the skipped range.
			/// </summary>
			private Time _prevPosition;
			private readonly NullAudioManager _aud;

			public override Sound Sound { get { return _sound; } }

			public override AudioGroup AudioGroup { get { return _audioGroup; } }

			public override bool IsStopped { get { return _stopped; } }

			public override bool Paused
			{
				get { return p_paused; }
				set { lock (_lockObj) { p_paused = value; } }
			}

			public override bool Loop
			{
				get { return p_loop; }
				set { lock (_lockObj) { p_loop = value; } }
			}

			public override float Volume
			{
				get { return p_volume; }
				set
				{
					if (value < 0.0f) throw new ArgumentOutOfRangeException(nameof(value), "Volume must not be less than zero.");
					p_volume = value;
				}
			}

			public override float Speed
			{
				get { return p_speed; }
				set
				{
					if (value < 0.0f) throw new ArgumentOutOfRangeException(nameof(value), "Speed must not be less than zero.");
					lock (_lockObj) { p_speed = value; }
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
						_prevPosition = value;
					}
				}
			}

			public NullSoundInstance(NullAudioManager aud)
			{
				_stopped = true;
				_prevPosition = Time.MinValue;
				_aud = aud;
			}

			public void InitAndPlay(NullSound sound, float volume, float speed, bool loop, NullAudioGroup audioGroup, FilterParams? filter)
			{
				// Precondition: the instance is either freshly built or was released, which
				// cleared the sound and group.
				System.Diagnostics.Debug.Assert(IsStopped && _sound == null && _audioGroup == null);

				_sound = sound;
				_stopped = false;

				Paused = false;
				Volume = volume;
				Speed = speed;
				Loop = loop;
				_audioGroup = audioGroup;
				Filter = filter;
				// Going through the Position setter also resets _prevPosition to zero, so the
				// first update's callbacks start at the beginning.
				Position = Time.Zero;

				// StopImpl undoes this registration; ReleaseToManagerImpl then clears the
				// references and returns the instance to the pool.
				audioGroup.AddInstance(this);
			}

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

			/// <summary>
			/// The step is Speed times the group's TotalSpeed times dt. For example, speed 2, group
			/// total 0.5 and dt 0.1 advance by 0.1, so a 1.0-long sound at 0.95 reaches 1.05 and
			/// takes the end-of-sound branch.
			/// </summary>
			internal void Update(Time dt)
			{
				lock (_lockObj)
				{
					if (Paused || IsStopped) return;

					p_position += (Time)(Speed * _audioGroup.TotalSpeed * (float)dt);

					if (Position > Sound.Duration)
					{
						if (Loop)
						{
							// Looping wraps to zero and discards the overshoot; the 0.05 in the
							// example above is lost rather than carried into the next pass.
							p_position = (Time)0.0f;
						}
						else
						{
							// When a non-looping sound ends, it is clamped to Duration and
							// callbacks fire from the previous position up to Time.MaxValue, so
							// any marker past the last update still fires before Stop.
							p_position = Sound.Duration;
							InvokePositionCallbacks(_prevPosition, Time.MaxValue);
							Stop();
						}
					}

					// Skipped after a stop because the end-of-sound branch has already fired the
					// remaining callbacks.
					if (!IsStopped)
					{
						InvokePositionCallbacks(_prevPosition, Position);
						_prevPosition = Position;
					}
				}
			}
		}
		#endregion

		#region NullSound
		private class NullSound : Sound
		{
			public override Time Duration { get; }

			public NullSound(AbsolutePath filepath, StreamingMode streamingMode, float duration) : base(new CreationParameters(filepath, streamingMode))
			{
				Duration = (Time)duration;
			}

			internal NullSoundInstance Play(NullAudioManager aud, float volume, float speed, bool loop, NullAudioGroup audioGroup, FilterParams? filter)
			{
				NullSoundInstance inst = aud.AllocNullSoundInstance();
				inst.InitAndPlay(this, volume, speed, loop, audioGroup, filter);
				return inst;
			}
		}
		#endregion

		#region NullSoundFactory
		public class NullSoundFactory : SoundFactory
		{
			protected override Sound CreateSound(SoundStream stream, bool ownsStream, AbsolutePath filepath, StreamingMode streamingMode)
			{
				// Only the duration is read from the stream, and an owned stream is disposed here,
				// so the sound holds no audio data.
				var snd = new NullSound(filepath, streamingMode, (float)stream.Duration);
				if (ownsStream) stream.Dispose();
				return snd;
			}
		}

		#endregion

		#region NullAudioGroup
		private class NullAudioGroup : AudioGroup
		{
			/// <summary>
			/// Product of this group's speed and every ancestor's speed; for example, parent 0.5
			/// and child 2 give 1.0.
			/// </summary>
			public float TotalSpeed { get; private set; }

			public NullAudioGroup(string name, AudioGroup parentGroup) : base(name, parentGroup)
			{
				UpdateTotalSpeed();
			}

			public override float Speed
			{
				get { return p_speed; }
				set
				{
					if (value < 0.0f) throw new ArgumentOutOfRangeException(nameof(value), "Speed must not be less than zero.");
					// An unchanged value skips recomputing this group's subtree.
					if (!value.Equals(p_speed))
					{
						p_speed = value;
						UpdateTotalSpeed();
					}
				}
			}

			public override FilterParams? Filter
			{
				get { return p_filter; }
				set { p_filter = value; }
			}

			internal void AddInstance(NullSoundInstance instance)
			{
				base.AddInstance(instance);
			}

			internal void RemoveInstance(NullSoundInstance instance)
			{
				base.RemoveInstance(instance);
			}

			/// <summary>
			/// Recomputes top-down so each subgroup reads this group's fresh total; the casts
			/// assume every parent and subgroup is a NullAudioGroup.
			/// </summary>
			private void UpdateTotalSpeed()
			{
				TotalSpeed = Speed;

				if (ParentGroup != null)
					TotalSpeed *= ((NullAudioGroup)ParentGroup).TotalSpeed;

				foreach (var subGroup in SubGroups)
					((NullAudioGroup)subGroup).UpdateTotalSpeed();
			}
		}
		#endregion

		private readonly HighResClock _clock;
		private readonly List<NullSoundInstance> _instancesThreaded;
		private readonly ConcurrentQueue<NullSoundInstance> _unusedSoundInstances;

		public override AudioGroup DefaultAudioGroup { get; }

		public override SoundFactory Sounds { get; }

		public override void HandleEvents()
		{
			// Polling once before the loop gives every instance the same DeltaTime in this call.
			_clock.Poll();
			lock (_instancesThreaded)
			{
				for (int i = 0; i < _instancesThreaded.Count; ++i)
				{
					var si = _instancesThreaded[i];
					si.Update(_clock.DeltaTime);
					// Decrementing i keeps the index on the element that shifted into the removed
					// slot.
					if (si.IsStopped) _instancesThreaded.RemoveAt(i--);
				}
			}
		}

		public NullAudioManager()
		{
			_clock = new HighResClock();
			_instancesThreaded = new List<NullSoundInstance>();
			_unusedSoundInstances = new ConcurrentQueue<NullSoundInstance>();

			DefaultAudioGroup = new NullAudioGroup("Default", null);

			Sounds = new NullSoundFactory();
		}

		public override AudioGroup CreateAudioGroup(string name, AudioGroup parentGroup)
		{
			return new NullAudioGroup(name, parentGroup);
		}

		public override SoundInstance Play(Sound sound, AudioGroup audioGroup, float volume = 1.0f, float speed = 1.0f, bool loop = false, FilterParams? filter = null)
		{
			// A null sound yields a null instance rather than an exception.
			if (sound == null) return null;

			var nullSound = (NullSound)sound;
			// A null group falls back to the default group; a sound or group from another backend
			// fails the casts.
			var inst = nullSound.Play(this, volume, speed, loop, (NullAudioGroup)audioGroup ?? (NullAudioGroup)DefaultAudioGroup, filter);

			lock (_instancesThreaded)
				if (!_instancesThreaded.Contains(inst)) // a pooled instance stopped this frame is still listed
					_instancesThreaded.Add(inst);

			return inst;
		}

		public override void GetAllSoundInstances(IList<SoundInstance> instances)
		{
			if (instances == null) throw new ArgumentNullException(nameof(instances));

			lock (_instancesThreaded)
			{
				// Appends the active instances to the caller's list under the lock without
				// clearing it first.
				foreach (var inst in _instancesThreaded)
					instances.Add(inst);
			}
		}

		public override string GetDebugText()
		{
			StringBuilder debugText = new StringBuilder("");

			debugText.Append(GetType().Name + "\n");
			lock (_instancesThreaded)
			{
				debugText.Append(string.Format("  Sound Instances: {0}\n", _instancesThreaded.Count));
			}

			return debugText.ToString();
		}

		private NullSoundInstance AllocNullSoundInstance()
		{
			NullSoundInstance instance;

			// Reuses a released instance when one is queued; otherwise builds a new one tied to
			// this manager.
			if (_unusedSoundInstances.TryDequeue(out instance))
				return instance;

			return new NullSoundInstance(this);   /* create a new NullSoundInstance */
		}

		private void ReleaseNullSoundInstance(NullSoundInstance instance)
		{
			_unusedSoundInstances.Enqueue(instance);
		}
	}
}
