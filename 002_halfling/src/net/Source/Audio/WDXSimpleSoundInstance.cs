/*
 * Plays one simple sound through its own DirectSound SoundBuffer. Loop, volume, speed and pause
 * are held in fields and pushed to the buffer by UpdateBufferVolume, UpdateBufferSpeed and
 * UpdateBufferPlaying. The constructor applies all three and then registers the instance with its
 * audio group. Setters, Stop, Pause and Resume take _syncRoot, and the setters do nothing once the
 * buffer is gone. CheckStopped notices a buffer that has run out, disposes it and leaves the
 * group, after which InvokeEvents fires the remaining position callbacks and the finished event.
 */
using System;
using System.Linq;
using Halfling.Timing;
using SharpDX.DirectSound;
using SharpDX.Multimedia;
using Math2 = Halfling.Mathx;
using SysMath = System.Math;
using SysObjectDisposedException = System.ObjectDisposedException;

namespace Halfling.Audio
{
	internal class WDXSimpleSoundInstance : WDXSoundInstance
	{
		private readonly WDXAudioManager _aud;

		private readonly WDXSimpleSound _sound;

		private readonly SoundBufferDescription _desc;

		private SoundBuffer _buf;

		private readonly LockObject _syncRoot = new LockObject();

		private bool _stopped;

		private bool _paused;

		private bool p_loop;

		private float p_volume;

		private float p_speed;

		/// <summary>
		/// Starting at Time.MinValue makes the first InvokeEvents call cover callbacks from the
		/// very start up to the current position.
		/// </summary>
		private Time _prevPosition = Time.MinValue;

		public override Sound Sound
		{
			get
			{
				return _sound;
			}
		}

		public override bool IsStopped
		{
			get
			{
				return _stopped;
			}
		}

		public override bool IsPaused
		{
			get
			{
				return _paused;
			}
			set
			{
				lock (_syncRoot)
				{
					// Pause or Resume is called only on a real change, so setting the current
					// value again does not hit their "already paused" or "not paused" exceptions.
					if (IsPaused && !value)
					{
						Resume();
					}
					else if (!IsPaused && value)
					{
						Pause();
					}
				}
			}
		}

		public override bool Loop
		{
			get
			{
				return p_loop;
			}
			set
			{
				lock (_syncRoot)
				{
					if (_buf != null && value != p_loop)
					{
						p_loop = value;
						// The buffer is stopped first so that UpdateBufferPlaying issues Play
						// again with the new looping flag, or leaves it stopped if paused or at
						// zero speed.
						_buf.Stop();
						UpdateBufferPlaying();
					}
				}
			}
		}

		public override float Volume
		{
			get
			{
				return p_volume;
			}
			set
			{
				if (value < 0f || value > 1f)
				{
					throw new ArgumentOutOfRangeException("value", "Volume must not be less than 0 or greater than 1.");
				}
				lock (_syncRoot)
				{
					if (_buf != null && value != p_volume)
					{
						p_volume = value;
						// While stopped only the stored value changes and the buffer is left
						// alone.
						if (!IsStopped)
						{
							UpdateBufferVolume();
						}
					}
				}
			}
		}

		public override float Speed
		{
			get
			{
				return p_speed;
			}
			set
			{
				if (value < 0f)
				{
					throw new ArgumentOutOfRangeException("value", "Speed must not be less than zero.");
				}
				lock (_syncRoot)
				{
					if (_buf != null && value != p_speed)
					{
						p_speed = value;
						if (!IsStopped)
						{
							UpdateBufferSpeed();
						}
					}
				}
			}
		}

		public override Time Position
		{
			get
			{
				lock (_syncRoot)
				{
					if (_buf != null)
					{
						SoundBuffer buf = _buf;
						int startOfPlayPos;
						int startOfWritePos;
						buf.GetCurrentPosition(out startOfPlayPos, out startOfWritePos);
						// A play cursor of zero is either the start or the spot a non-looping
						// buffer drops back to once it runs out. It counts as a real position only
						// when paused, at zero speed, or while status bit 1 (playing) is set;
						// otherwise the sound is treated as finished.
						if (startOfPlayPos > 0 || _paused || !(Speed > 0f) || (buf.Status & 1) == 1)
						{
							// Byte offset over byte rate gives seconds, e.g. 88200 / 176400 = 0.5.
							return (Time)((float)startOfPlayPos / (float)_desc.Format.AverageBytesPerSecond);
						}
						return Sound.Duration;
					}
					return Sound.Duration;
				}
			}
			set
			{
				if (value < (Time)0f)
				{
					throw new ArgumentOutOfRangeException("value", "Position must not be less than zero.");
				}
				value = (Time)SysMath.Min((float)value, (float)Sound.Duration);
				lock (_syncRoot)
				{
					if (_buf != null)
					{
						int streamSize = _desc.BufferBytes;
						// Seconds become bytes rounded down to a whole block, e.g. 0.3 s at 44100
						// bytes/s with BlockAlign 4: 13230 / 4 * 4 = 13228.
						int desiredPos = (int)(float)(value * _desc.Format.AverageBytesPerSecond) / _desc.Format.BlockAlign * _desc.Format.BlockAlign;
						// Capped at the start of the last block so that a value equal to Duration
						// still lands inside the buffer.
						_buf.CurrentPosition = SysMath.Min(desiredPos, streamSize - _desc.Format.BlockAlign);
					}
				}
			}
		}

		internal WDXSimpleSoundInstance(WDXAudioManager aud, WDXSimpleSound sound, SoundBufferDescription desc, SoundBuffer buf, float volume, float speed, bool loop, WDXAudioGroup audioGroup)
			: base(audioGroup)
		{
			_aud = aud;
			_sound = sound;
			_desc = desc;
			_buf = buf;
			p_volume = volume;
			p_speed = speed;
			p_loop = loop;
			// UpdateBufferSpeed calls UpdateBufferPlaying itself, so the frequency is set before
			// Play is issued.
			UpdateBufferVolume();
			UpdateBufferSpeed();
			UpdateBufferPlaying();
			audioGroup.AddInstance(this);
		}

		public override void Stop()
		{
			lock (this._syncRoot)
			{
				if (IsStopped)
				{
					throw new System.InvalidOperationException("This sound instance has already been stopped and thus may not be stopped again.");
				}
				// If the buffer or device is already disposed, the buffer is left as is, but the
				// instance is still marked stopped and removed from its group.
				if (_buf != null && !_buf.IsDisposed && !_aud.Device.IsDisposed)
				{
					_buf.Stop();
					_buf.Dispose();
					_buf = null;
				}
				_stopped = true;
				_paused = false;
				((WDXAudioGroup)AudioGroup).RemoveInstance(this);
			}
		}

		public override void Pause()
		{
			lock (_syncRoot)
			{
				if (IsStopped)
				{
					throw new System.InvalidOperationException("This sound instance has been stopped and thus may not be paused.");
				}
				if (IsPaused)
				{
					throw new System.InvalidOperationException("This sound instance has already be paused.");
				}
				_paused = true;
				UpdateBufferPlaying();
			}
		}

		public override void Resume()
		{
			lock (_syncRoot)
			{
				if (IsStopped)
				{
					throw new System.InvalidOperationException("This sound instance has been stopped and thus may not be resumed.");
				}
				if (!IsPaused)
				{
					throw new System.InvalidOperationException("This sound instance has not been paused.");
				}
				_paused = false;
				UpdateBufferPlaying();
			}
		}

		internal override void UpdateBufferVolume()
		{
			// Instance volume times group volume, converted to attenuation, e.g. 0.5 * 1.0 gives
			// about -602.
			this._buf.Volume = WDXSound.GetAttenuation(Volume * (float)AudioGroup.TotalVolume);
		}

		internal override void UpdateBufferSpeed()
		{
			// Source rate times instance speed times group speed, clamped to 100..200000 Hz, e.g.
			// 44100 * 0.5 * 1 = 22050. Playing is re-evaluated because a speed of zero must halt
			// the buffer.
			_buf.Frequency = Math2.Clamp((int)((float)_sound.GetNormalFrequency() * Speed * (float)AudioGroup.TotalSpeed), 100, 200000);
			UpdateBufferPlaying();
		}

		private void UpdateBufferPlaying()
		{
			// Zero speed stops the buffer outright, since the frequency clamp would otherwise keep
			// it running at 100 Hz.
			if (!_paused && Speed > 0f)
			{
				_buf.Play(0, p_loop ? PlayFlags.Looping : PlayFlags.None);
			}
			else
			{
				_buf.Stop();
			}
		}

		internal override bool CheckStopped()
		{
			lock (_syncRoot)
			{
				if (_buf != null)
				{
					if (!_stopped)
					{
						// The instance counts as finished only when it should be playing (not
						// paused, speed above zero) yet the buffer reports it is not.
						_stopped = !_paused && Speed > 0f && !((_buf.Status & 1) == 1);
					}
					if (_stopped)
					{
						_buf.Dispose();
						_buf = null;
						((WDXAudioGroup)AudioGroup).RemoveInstance(this);
					}
					return _stopped;
				}
				// With no buffer left, from Stop or an earlier check, the instance counts as
				// stopped.
				_stopped = true;
				_paused = false;
				return true;
			}
		}

		internal override void InvokeEvents()
		{
			if (IsStopped)
			{
				// After stopping, callbacks from the last polled position through Time.MaxValue
				// fire so that none past the last poll are skipped, then Finished is raised.
				InvokePositionCallbacks(_prevPosition, Time.MaxValue);
				InvokeFinished();
				return;
			}
			Time curPosition = Position;
			InvokePositionCallbacks(_prevPosition, curPosition);
			_prevPosition = curPosition;
		}
	}
}
