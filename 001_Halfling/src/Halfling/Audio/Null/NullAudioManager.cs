/*
 * Implements a silent audio backend that still tracks playback timing, so sound instances advance,
 * loop, stop and fire position callbacks as if audio were playing. Sounds made by the nested
 * factory keep only their stream's duration. Play takes a pooled or new instance, starts it,
 * registers it with its group and adds it to the manager's list. Each HandleEvents call polls the
 * clock and advances every listed instance by the elapsed time, dropping stopped ones, while group
 * speeds multiply down the group tree to give each instance its effective rate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Halfling.Audio;
using Halfling.Collections;
using Halfling.Exceptions;
using Halfling.IO;
using Halfling.Timing;

namespace Halfling.Audio.Null
{
	/// <summary>This audio manager does not output sound. It is used in worker processes or other times
	///   where you don't need audio.
	/// </summary>
	public partial class NullAudioManager : AudioManager
	{
		public override void HandleEvents()
		{
			// Polling first makes DeltaTime cover the time since the previous call before any
			// instance advances.
			_clock.Poll();

			lock(_instancesThreaded)
			{
				for(var i = 0; i < _instancesThreaded.Count; ++ i)
				{
					var si = _instancesThreaded[i];
					si.Update(_clock.DeltaTime);
					if(si.IsStopped)
					{
						// Decrementing i after removal makes the loop revisit the slot the next
						// instance shifted into, so none is skipped.
						_instancesThreaded.RemoveAt(i--);
					}
				}
			}
		}

		private NullSoundInstance AllocNullSoundInstance()
		{
			// Reuses an instance released earlier, since the queue is concurrent, releases need no
			// extra lock.
			if(_unusedSoundInstances.TryDequeue(out NullSoundInstance instance))
			{
				return instance;
			}

			return new NullSoundInstance(this);
		}

		private void ReleaseNullSoundInstance(NullSoundInstance instance)
		{
			_unusedSoundInstances.Enqueue(instance);
		}

		#region AudioManager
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

		public override SoundInstance Play(Sound sound, AudioGroup audioGroup, float volume = 1, float speed = 1, bool loop = false, FilterParams? filter = null)
		{
			// A null sound plays nothing and yields a null instance rather than throwing.
			if(sound == null) { return null; }

			var nullSound = (NullSound)sound;
			// A null group falls back to the manager's default group.
			var inst = nullSound.Play(this, volume, speed, loop, (NullAudioGroup)(audioGroup ?? DefaultAudioGroup), filter);

			lock(_instancesThreaded)
				if(!_instancesThreaded.Contains(inst)) // a pooled instance stopped this frame is still listed
					_instancesThreaded.Add(inst);

			return inst;
		}

		public override void GetAllSoundInstances(IList<SoundInstance> instances)
		{
			if(instances == null) { throw new ArgumentNullException(nameof(instances)); }

			lock(_instancesThreaded)
			{
				foreach(var instance in _instancesThreaded)
				{
					instances.Add(instance);
				}
			}
		}

		public override string GetDebugText()
		{
			var sb = new StringBuilder("");
			sb.Append($"{GetType().Name}\n");
			lock(_instancesThreaded)
				sb.Append($"  Sound Instances: {_instancesThreaded.Count}\n");

			return sb.ToString();
		}
		#endregion

		#region NullSound
		private class NullSound : Sound
		{
			public NullSound(AbsolutePath filepath, StreamingMode streamingMode, float duration)
				: base(new CreationParameters(filepath, streamingMode))
			{
				Duration = duration;
			}

			internal NullSoundInstance Play(NullAudioManager aud, float volume, float speed, bool loop, NullAudioGroup audioGroup, FilterParams? filter)
			{
				var si = aud.AllocNullSoundInstance();
				si.InitAndPlay(this, volume, speed, loop, audioGroup, filter);
				return si;
			}
		}
		#endregion

		#region NullSoundFactory
		public class NullSoundFactory : SoundFactory
		{
			protected override Sound CreateSound(SoundStream stream, bool ownsStream, AbsolutePath filepath, StreamingMode streamingMode)
			{
				// Only the duration is read from the stream, and an owned stream is disposed at
				// once because a silent sound never reads its samples.
				var sound = new NullSound(filepath, streamingMode, (float)stream.Duration);
				if(ownsStream) { stream.Dispose(); }
				return sound;
			}
		}
		#endregion

		#region NullSoundInstance
		private partial class NullSoundInstance : BaseSoundInstance
		{
			public override Sound Sound => _sound;
			public override AudioGroup AudioGroup => _audioGroup;

			public override bool IsStopped => _stopped;

			public override bool Paused
			{
				get { return p_paused; }
				set { lock(_lockObj) p_paused = value; }
			}

			public override bool Loop
			{
				get { return p_loop; }
				set { lock(_lockObj) p_loop = value; }
			}

			public override float Volume
			{
				get { return p_volume; }
				set
				{
					if(value < 0) { throw new ArgumentOutOfRangeException(nameof(value), "Volume must not be less than zero."); }
					p_volume = value;
				}
			}

			public override float Speed
			{
				get { return p_speed; }
				set
				{
					if(value < 0) { throw new ArgumentOutOfRangeException(nameof(value), "Speed must not be less than zero."); }
					lock(_lockObj) p_speed = value;
				}
			}

			public override Time Position
			{
				get { return p_position; }
				// Resetting the previous position together with the position keeps a seek from
				// firing callbacks for the range jumped over.
				set { lock(_lockObj) { p_position = value; _prevPosition = value; } }
			}

			public NullSoundInstance(NullAudioManager aud)
			{
				// A fresh instance counts as stopped until InitAndPlay starts it.
				_stopped = true;
				_prevPosition = Time.MinValue;
				_aud = aud;
			}

			public void InitAndPlay(NullSound sound, float volume, float speed, bool loop, NullAudioGroup audioGroup, FilterParams? filter)
			{
				_sound = sound;
				_stopped = false;
				Paused = false;
				Volume = volume;
				Speed = speed;
				Loop = loop;
				_audioGroup = audioGroup;
				Filter = filter;
				// Going through the Position setter also resets the previous position, so a reused
				// instance starts its callbacks from zero.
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
				// This release just makes it available for more audio playback.
				_sound = null;
				// Clearing the sound and group leaves a pooled instance holding neither while it
				// waits for reuse.
				_audioGroup = null;

				_aud.ReleaseNullSoundInstance(this);
			}

			internal void Update(Time dt)
			{
				lock(_lockObj)
				{
					if(Paused || IsStopped) { return; }

					// Position grows by instance speed times the group's combined speed times
					// elapsed time, so speed 2, group total 0.5 and dt 0.1 move it by 0.1.
					p_position += Speed * _audioGroup.TotalSpeed * (float)dt;
					if(Position > Sound.Duration)
					{
						if(Loop)
						{
							// Looping restarts at zero and discards any overshoot past the end.
							p_position = 0;
						}
						else
						{
							p_position = Sound.Duration;
							// Before stopping, callbacks run over the range from the previous
							// position up to Time.MaxValue, covering the rest of the sound.
							InvokePositionCallbacks(_prevPosition, Time.MaxValue);
							Stop();
						}
					}

					// A stopped instance has already had its final callbacks, so skipping here
					// avoids running them twice.
					if(!IsStopped)
					{
						InvokePositionCallbacks(_prevPosition, Position);
						_prevPosition = Position;
					}
				}
			}
		}
		#endregion

		#region NullAudioGroup
		private partial class NullAudioGroup : AudioGroup
		{
			public override float Speed
			{
				get { return p_speed; }
				set
				{
					if(value < 0) { throw new ArgumentOutOfRangeException(nameof(value), "Speed must not be less than zero."); }
					// Skipping equal values avoids recomputing the whole subgroup tree when
					// nothing changed.
					if(!value.Equals(p_speed))
					{
						p_speed = value;
						UpdateTotalSpeed();
					}
				}
			}

			internal void AddInstance(NullSoundInstance instance)
			{
				base.AddInstance(instance);
			}

			internal void RemoveInstance(NullSoundInstance instance)
			{
				base.RemoveInstance(instance);
			}

			private void UpdateTotalSpeed()
			{
				// Total speed is the group's own speed times the parent's total, so 2 under a
				// parent at 0.5 gives 1. Subgroups are then recomputed so the change reaches every
				// descendant.
				TotalSpeed = Speed;
				if(ParentGroup != null)
					TotalSpeed *= ((NullAudioGroup)ParentGroup).TotalSpeed;
				foreach(var group in SubGroups)
					((NullAudioGroup)group).UpdateTotalSpeed();
			}
		}
		#endregion
	}
}
