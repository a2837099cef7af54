/*
 * Streams a sound through one DirectSound secondary buffer, treated as four 44100-byte segments
 * that play as a looping ring. `_loadedPcm` records the stream byte offset each segment was filled
 * from. The constructor and the `Position` setter fill all four segments at once through
 * `LoadInitSegments`. Periodic `Update` calls then refill the segments ahead of the play cursor,
 * and `Position` maps the cursor back to stream time through those offsets. `_syncRoot` serializes
 * state changes, and `CheckStopped` disposes the buffer and leaves the audio group once playback
 * ends.
 */
using System;
using Halfling.Timing;

namespace Halfling.Audio
{
	internal class WDXStreamingSoundInstance : WDXSoundInstance
	{
		private readonly LockObject _syncRoot = new LockObject ();

		private readonly WDXAudioManager _aud;
		private readonly WDXStreamingSound _sound;
		private readonly SharpDX.DirectSound.SoundBufferDescription _desc;
		private SharpDX.DirectSound.SecondarySoundBuffer _buf;
		private bool _stopped;
		private bool _paused;
		/// <summary>
		/// Stream byte offset held by each segment; segment k occupies buffer bytes k*44100 up to
		/// (k+1)*44100.
		/// </summary>
		private readonly int[] _loadedPcm = new int[4];
		/// <summary>
		/// Position last reported to callbacks, so each `InvokeEvents` covers only the interval
		/// since the previous call.
		/// </summary>
		private Time _prevPosition = Time.MinValue;

		internal WDXStreamingSoundInstance (WDXAudioManager aud, WDXStreamingSound sound, float volume, float speed, bool loop,
		                                    WDXAudioGroup audioGroup)
			:base(audioGroup)
		{
			_aud = aud;
			_sound = sound;
			p_volume = volume;
			p_speed = speed;
			p_loop = loop;

			_desc = sound.GetBufDesc();
			_buf = new SharpDX.DirectSound.SecondarySoundBuffer (aud.Device, _desc);
			// Segments must be filled before `UpdateBufferPlaying` starts the buffer, which plays
			// from offset 0.
			LoadInitSegments (0);
			UpdateBufferVolume ();
			UpdateBufferSpeed ();
			UpdateBufferPlaying ();

			audioGroup.AddInstance (this);
		}

		public override Sound Sound
		{
			get { return _sound; }
		}

		public override void Stop ()
		{
			lock (_syncRoot) {
				if (IsStopped)
					throw new InvalidOperationException ("This sound instance has already been stopped and thus may not be stopped again.");
				if ((_buf != null) && !_buf.IsDisposed && !_aud.Device.IsDisposed) {
					_buf.Stop ();
					_buf.Dispose ();
					_buf = null;
				}

				_stopped = true;
				_paused = false;
				AudioGroup.RemoveInstance (this);
			}
		}

		public override bool IsStopped
		{
			get { return _stopped; }
		}

		public override void Pause ()
		{
			lock (_syncRoot) {
				if (IsStopped)
					throw new InvalidOperationException ("This sound instance has been stopped and thus may not be paused.");
				if (IsPaused)
					throw new InvalidOperationException ("This sound instance has already be paused.");
				_paused = true;
				UpdateBufferPlaying ();
			}
		}

		public override void Resume ()
		{
			lock (_syncRoot) {
				if (IsStopped)
					throw new InvalidOperationException ("This sound instance has been stopped and thus may not be resumed.");
				if (!IsPaused)
					throw new InvalidOperationException ("This sound instance has not been paused.");
				_paused = false;
				UpdateBufferPlaying ();
			}
		}

		public override bool IsPaused
		{
			get { return _paused; }
			set
			{
				lock (_syncRoot) {
					if (IsPaused && !value) {
						Resume ();
					}
					else if (!IsPaused && value) {
						Pause ();
					}
				}
			}
		}

		private bool p_loop;
		public override bool Loop
		{
			get { return p_loop; }
			set
			{
				lock (_syncRoot) {
					if (value != p_loop) {
						p_loop = value;
						// Reassigning the position reloads every segment, replacing data queued
						// under the old wrap or silence behaviour.
						Position = Position;
					}
				}
			}
		}

		private float p_volume;
		public override float Volume
		{
			get { return p_volume; }
			set
			{
				if ((value < 0) || (value > 1))
					throw new ArgumentOutOfRangeException("value", "Volume must not be less than 0 or greater than 1.");
				lock (_syncRoot) {
					if (value != p_volume) {
						p_volume = value;
						if (_buf != null)
							UpdateBufferVolume ();
					}
				}
			}
		}

		private float p_speed;
		public override float Speed
		{
			get { return p_speed; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value", "Speed must not be less than zero.");
				lock (_syncRoot) {
					if (value != p_speed) {
						p_speed = value;
						if (_buf != null)
							UpdateBufferSpeed ();
					}
				}
			}
		}

		public override Time Position
		{
			get
			{
				lock (_syncRoot) {
					if (_buf != null) {
						int pos, _;
						_buf.GetCurrentPosition (out pos, out _);
						// A cursor at 0 while the buffer should be playing but is not is taken as
						// finished playback, so `Duration` is returned instead. Example: a cursor
						// of 100000 is in segment 2 at offset 11800, giving
						// (_loadedPcm[2]+11800)/AverageBytesPerSecond seconds.
						if (pos > 0 || _paused || !(Speed > 0) || (_buf.Status & SharpDX.DirectSound.BufferStatus.Playing) == SharpDX.DirectSound.BufferStatus.Playing) {
							int segInd = pos / 44100;
							int segStart = _loadedPcm[segInd];
							int segOffset = pos % 44100;
							int totalSize = segStart + segOffset;
							return (Time) ((float) totalSize / _desc.Format.AverageBytesPerSecond);
						}

						return Sound.Duration;
					}

					return Sound.Duration;
				}
			}
			set
			{
				if (value < (Time) 0)
					throw new ArgumentOutOfRangeException("value", "Position must not be less than zero.");
				value = (Time) Math.Min ((float) value, (float) Sound.Duration);
				lock (_syncRoot) {
					if (_buf != null) {
						// Converts seconds to a byte offset rounded down to a whole block, so
						// copying never starts mid-frame.
						int startIndex = (int) ((float) value * _desc.Format.AverageBytesPerSecond) / _desc.Format.BlockAlign * _desc.Format.BlockAlign;
						_buf.Stop ();
						_buf.CurrentPosition = 0;
						LoadInitSegments (startIndex);
						UpdateBufferPlaying ();
					}
				}
			}
		}

		internal override void UpdateBufferVolume ()
		{
			_buf.Volume = WDXSound.GetAttenuation (Volume * AudioGroup.TotalVolume);
		}

		internal override void UpdateBufferSpeed ()
		{
			// The resulting frequency is clamped to 100–200000 Hz.
			_buf.Frequency = Mathx.Clamp ((int) (_sound.GetNormalFrequency () * Speed * AudioGroup.TotalSpeed), 100, 200000);
			UpdateBufferPlaying ();
		}

		private void UpdateBufferPlaying ()
		{
			// Always plays looping, since segments are rewritten in place rather than the buffer
			// being replaced.
			if (!_paused && Speed > 0)
				_buf.Play (0, SharpDX.DirectSound.PlayFlags.Looping);
			else
				_buf.Stop ();
		}

		internal override void Update ()
		{
			lock (_syncRoot) {
				bool lastLoaded = false;
				if (!IsStopped) {
					int size = _sound.GetStreamSize ();
					int curReadPos, _;
					_buf.GetCurrentPosition (out curReadPos, out _);
					int curSegInd = curReadPos / 44100;

					// Checks the segment holding the cursor and the next two. If a following
					// segment does not start where its predecessor ends, it is refilled. The
					// segment under the cursor is never written here.
					for (int i = 0; i < 3; i++) {
						int segInd = (curSegInd + i) % 4;
						int nextSegInd = (segInd + 1) % 4;
						int prevStart = _loadedPcm [segInd];
						int nextStart = prevStart + 44100;
						// Looping wraps the next start back into the stream. Otherwise it is
						// clamped at `size`, so segments past the end begin at `size` and hold
						// only silence.
						if (Loop)
							nextStart %= size;
						else
							nextStart = Math.Min (nextStart, size);
						int wantedStart = _loadedPcm [nextSegInd];
						if (nextStart != wantedStart) {
							_loadedPcm [nextSegInd] = nextStart;
							int remain = 44100;
							int start = nextStart;
							// Runs once without looping. With looping it keeps copying from the
							// wrapped start until the segment is full, which covers streams
							// shorter than 44100 bytes.
							for (int j = 0; (j == 0) || ((remain > 0) && Loop); j++) {
								int copySize = Math.Min (remain, _sound.GetStreamSize () - start);
								// Destination within the segment. For segment 1 with 14100 bytes
								// left, this is 88200-14100 = 74100.
								int byteOffset = (nextSegInd + 1) * 44100 - remain;
								_sound.FillWithData (start, _buf, byteOffset, copySize);
								remain -= copySize;
								start += copySize;
								if (Loop) {
									start %= size;
								} else {
									start = Math.Min (start, size);
								}
							}
							// Any part that stream data did not fill is padded with silence rather
							// than left holding stale audio.
							if (remain > 0) {
								int byteOffset = (nextSegInd + 1) * 44100 - remain;
								_sound.FillWithSilence (_buf, byteOffset, remain);
							}
						}

						// The cursor's own segment starts at the stream end without looping, so
						// all real data has been played and the instance stops.
						if (i == 0 && !Loop && prevStart == size) {
							lastLoaded = true;
						}
					}
				}

				if (lastLoaded) {
					Stop ();
				}
			}
		}

		internal override bool CheckStopped ()
		{
			lock (_syncRoot) {
				if (_buf != null) {
					if (!_stopped) {
						// Counts as stopped only when it should be playing but DirectSound reports
						// the buffer is not.
						_stopped = !_paused && Speed > 0 && (_buf.Status & SharpDX.DirectSound.BufferStatus.Playing) != SharpDX.DirectSound.BufferStatus.Playing;
					}
					if (_stopped) {
						_buf.Dispose ();
						_buf = null;
						AudioGroup.RemoveInstance (this);
					}
					return _stopped;
				}
				// A null buffer means `Stop` already released it.
				_stopped = true;
				_paused = false;
				return true;
			}
		}

		internal override void InvokeEvents ()
		{
			if (IsStopped) {
				// After a stop, callbacks run up to `MaxValue` so every remaining position mark
				// fires before `Finished`.
				InvokePositionCallbacks (_prevPosition, Time.MaxValue);
				InvokeFinished ();
			}
			else {
				Time newPos = Position;
				InvokePositionCallbacks (_prevPosition, newPos);
				_prevPosition = newPos;
			}
		}

		/// <summary>
		/// Fills all four segments in order from `pcmStart`, recording each segment's start. It
		/// uses the same wrap, clamp and silence rules as `Update`.
		/// </summary>
		private void LoadInitSegments (int pcmStart)
		{
			int size = _sound.GetStreamSize ();
			int curStart = pcmStart;
			for (int segInd = 0; segInd < 4; segInd++) {
				_loadedPcm [segInd] = curStart;
				int remain = 44100;
				for (int j = 0; (j == 0) || ((remain > 0) && Loop); j++) {
					int copySize = Math.Min (remain, size - curStart);
					int byteOffset = (segInd + 1) * 44100 - remain;
					_sound.FillWithData (curStart, _buf, byteOffset, copySize);
					remain -= copySize;
					curStart += copySize;
					if (Loop) {
						curStart %= size;
					} else {
						curStart = Math.Min (curStart, size);
					}
				}
				if (remain > 0) {
					int byteOffset = (segInd + 1) * 44100 - remain;
					_sound.FillWithSilence (_buf, byteOffset, remain);
				}
			}
		}
	}
}
