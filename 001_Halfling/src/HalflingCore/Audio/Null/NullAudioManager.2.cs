/*
 * Simulates audio playback without producing sound: each playing instance only advances a position
 * from a polled clock and fires position callbacks. Play takes an instance from a pool,
 * initializes it, joins it to its group and adds it to the active list; HandleEvents advances
 * every listed instance and drops the ones that stopped. Released instances return to the pool for
 * reuse. Group speeds multiply down the hierarchy into TotalSpeed, which scales playback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Halfling.Collections;
using Halfling.Developer;
using Halfling.Memory;
using Halfling.Threading;
using Halfling.Timing;
using Halfling.Utility;

namespace Halfling.Audio.Null
{
	public partial class NullAudioManager : AudioManager
	{
		/// <summary>
		/// Polled once per HandleEvents; its DeltaTime drives every active instance's advance.
		/// </summary>
		private readonly Timing.HighResClock _clock;

		private readonly List<NullSoundInstance> _instancesThreaded; // Only contains NON-stopped NullSoundInstances.
		/// <summary>
		/// Pool of released instances; a concurrent queue, so allocation and release need no list
		/// lock.
		/// </summary>
		private readonly ConcurrentQueue<NullSoundInstance> _unusedSoundInstances;

		public NullAudioManager()
		{
			_clock = new Timing.HighResClock();
			_instancesThreaded = new List<NullSoundInstance>();
			_unusedSoundInstances = new ConcurrentQueue<NullSoundInstance>();

			// Root group with no parent; Play falls back to it when no group is given.
			DefaultAudioGroup = new NullAudioGroup("Default", null);

			Sounds = new NullSoundFactory();
		}

		public override void HandleEvents()
		{
			_clock.Poll();

			lock(_instancesThreaded)
			{
				// RemoveAt(i--) steps back so the element shifted into slot i is not skipped.
				for(int i = 0; i < _instancesThreaded.Count; i++)
				{
					NullSoundInstance inst = _instancesThreaded[i];
					inst.Update(_clock.DeltaTime);
					if(inst.IsStopped)
						_instancesThreaded.RemoveAt(i--);
				}
			}
		}


		public override AudioGroup CreateAudioGroup(string name, AudioGroup parentGroup) => new NullAudioGroup(name, parentGroup);

		public override SoundInstance Play(Sound sound, AudioGroup audioGroup, float volume = 1.0f, float speed = 1.0f, bool loop = false, FilterParams? filter = null)
		{
			// A null sound yields null without drawing from the pool.
			if(sound == null)
				return null;

			// The cast requires sounds made by NullSoundFactory; any other Sound subclass throws
			// InvalidCastException.
			NullSound nullSound = (NullSound)sound;
			NullSoundInstance inst = nullSound.Play(this, volume, speed, loop, (NullAudioGroup)(audioGroup ?? DefaultAudioGroup), filter);

			lock(_instancesThreaded)
				if(!_instancesThreaded.Contains(inst)) // a pooled instance stopped this frame is still listed
					_instancesThreaded.Add(inst);

			return inst;
		}

		public override void GetAllSoundInstances(IList<SoundInstance> instances)
		{
			if(instances == null)
				throw new ArgumentNullException(nameof(instances));

			// Appends to the caller's list without clearing it.
			lock(_instancesThreaded)
			{
				foreach(NullSoundInstance inst in _instancesThreaded)
					instances.Add(inst);
			}
		}

		public override string GetDebugText()
		{
			StringBuilder text = new StringBuilder(@"");
			text.Append($"{GetType().Name}\n");

			lock(_instancesThreaded)
				text.Append($"  Sound Instances: {_instancesThreaded.Count}\n");

			return text.ToString();
		}

		private NullSoundInstance AllocNullSoundInstance()
		{
			// Reuses a released instance when available, else creates one bound to this manager.
			if(_unusedSoundInstances.TryDequeue(out NullSoundInstance inst))
				return inst;
			return new NullSoundInstance(this);
		}

		private void ReleaseNullSoundInstance(NullSoundInstance instance) => _unusedSoundInstances.Enqueue(instance);

		private class NullSound : Sound
		{
			public NullSound(AbsolutePath filepath, StreamingMode streamingMode, float duration) : base(new CreationParameters(filepath, streamingMode))
			{
				Duration = duration;
			}

			internal NullSoundInstance Play(NullAudioManager aud, float volume, float speed, bool loop, NullAudioGroup audioGroup, FilterParams? filter)
			{
				NullSoundInstance inst = aud.AllocNullSoundInstance();
				inst.InitAndPlay(this, volume, speed, loop, audioGroup, filter);
				return inst;
			}
		}


		public class NullSoundFactory : SoundFactory
		{
			protected override Sound CreateSound(SoundStream stream, bool ownsStream, AbsolutePath filepath, StreamingMode streamingMode)
			{
				// Only the stream's duration is kept, so an owned stream can be disposed right
				// away.
				var nullSound = new NullSound(filepath, streamingMode, (float)stream.Duration);

				if(ownsStream)
					stream.Dispose();

				return nullSound;
			}
		}

		private partial class NullSoundInstance : BaseSoundInstance
		{
			public override Sound Sound => _sound;
			public override AudioGroup AudioGroup => _audioGroup;
			public override bool IsStopped => _stopped;

			public override bool Paused
			{
				get => p_paused;
				set
				{
					lock(_lockObj)
						p_paused = value;
				}
			}

			public override bool Loop
			{
				get => p_loop;
				set
				{
					lock(_lockObj)
						p_loop = value;
				}
			}

			public override float Volume
			{
				get => p_volume;
				set
				{
					if(value < 0)
						throw new ArgumentOutOfRangeException(nameof(value), $"{nameof(Volume)} must not be less than zero.");

					p_volume = value;
				}
			}

			public override float Speed
			{
				get => p_speed;
				set
				{
					if(value < 0)
						throw new ArgumentOutOfRangeException(nameof(value), $"{nameof(Speed)} must not be less than zero.");

					lock(_lockObj)
						p_speed = value;
				}
			}

			public override Time Position
			{
				get => p_position;
				set
				{
					lock(_lockObj)
					{
						p_position = value;
						// Moving _prevPosition with the seek keeps the next Update from firing
						// callbacks for the skipped range.
						_prevPosition = value;
					}
				}
			}

			public NullSoundInstance(NullAudioManager aud)
			{
				// Starts stopped with no sound or group, so InitAndPlay's assertion holds for a
				// fresh instance.
				_stopped = true;
				_prevPosition = Time.MinValue;
				_aud = aud;
			}

			public void InitAndPlay(NullSound sound, float volume, float speed, bool loop, NullAudioGroup audioGroup, FilterParams? filter)
			{
				Debug.Assert(IsStopped && _sound == null && _audioGroup == null);

				_sound = sound;

				_stopped = false;
				Paused = false;
				// Volume and Speed throw ArgumentOutOfRangeException for negative values, so Play
				// rejects them here.
				Volume = volume;
				Speed = speed;
				Loop = loop;
				_audioGroup = audioGroup;
				Filter = filter;

				// Setting Position also resets _prevPosition, so callbacks start from zero rather
				// than a pooled instance's old position.
				Position = Time.Zero;

				audioGroup.AddInstance(this);
			}

			protected override void StopImpl()
			{
				_stopped = true;
				_audioGroup.RemoveInstance(this);
			}

			protected override void ReleaseToManagerImpl()
			{
				// Clearing these restores the state InitAndPlay asserts before the instance goes
				// back to the pool.
				_sound = null;
				_audioGroup = null;
				_aud.ReleaseNullSoundInstance(this);
			}

			internal void Update(Time dt)
			{
				lock(_lockObj)
				{
					if(Paused || IsStopped)
						return;

					// Advance scales by instance speed, group TotalSpeed and frame time, e.g. 2 ×
					// 0.5 × 0.1 = 0.1.
					p_position += (Time)(Speed * _audioGroup.TotalSpeed * dt);
					if(Position > Sound.Duration)
					{
						if(Loop)
						{
							p_position = 0; // _prevPosition stays, so the callbacks up to the end still fire
						}
						else
						{
							p_position = Sound.Duration;
							// Reports everything from the last position onward, so callbacks at or
							// past the end fire before stopping; the IsStopped check below then
							// skips the regular report.
							InvokePositionCallbacks(_prevPosition, Time.MaxValue);
							Stop();
						}
					}

					if(!IsStopped)
					{
						InvokePositionCallbacks(_prevPosition, Position);
						_prevPosition = Position;
					}
				}
			}
		}

		private partial class NullAudioGroup : AudioGroup
		{
			public override float Speed
			{
				get => p_speed;

				set
				{
					if(value < 0)
						throw new ArgumentOutOfRangeException(nameof(value), $"{nameof(Speed)} must not be less than zero.");

					// An unchanged speed skips recomputing the subtree.
					if(!value.Equals(p_speed))
					{
						p_speed = value;
						UpdateTotalSpeed();
					}
				}
			}

			public override FilterParams? Filter { get; set; }

			internal void AddInstance(NullSoundInstance instance) => base.AddInstance(instance);

			internal void RemoveInstance(NullSoundInstance instance) => base.RemoveInstance(instance);

			private void UpdateTotalSpeed()
			{
				// TotalSpeed is this speed times the parent's total, recomputed through all
				// subgroups; parent total 0.5 and speed 2 give 1.0.
				TotalSpeed = Speed;

				if(ParentGroup != null)
					TotalSpeed *= ((NullAudioGroup)ParentGroup).TotalSpeed;

				foreach(NullAudioGroup child in SubGroups)
					child.UpdateTotalSpeed();
			}
		}
	}
}
