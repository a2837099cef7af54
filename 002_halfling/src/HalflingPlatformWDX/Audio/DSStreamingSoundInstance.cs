/*
 * Plays a long sound through one looping DirectSound buffer of four 44100-byte segments, refilling
 * them from the stream as playback advances. The constructor fills all four segments and starts
 * the buffer looping. Update is called repeatedly to refill the segments ahead of the play cursor,
 * and it stops the instance once a non-looping stream runs out. _loadedPcm links each segment to
 * its stream offset, so Position can translate the buffer cursor into stream time. All state
 * changes run under _syncRoot, and Stop, Pause and Resume throw when called in the wrong state.
 */
using System;
using SharpDX.DirectSound;
using Halfling.Timing;

namespace Halfling.Audio
{
	internal class DSStreamingSoundInstance : DSSoundInstance
	{
		/*
		 * A streaming sound uses a circular buffer split into four segments of 44100 bytes each,
		 * instead of having DirectSound read from one buffer holding all of the PCM data.
		 * The segments following the one that's currently playing are refilled ahead of the play cursor.
		 */
		private readonly DSSquawker _squawker;
		private readonly DSStreamingSound _sound;

		private readonly SoundBufferDescription _desc;
		private readonly LockObject _syncRoot = new LockObject();
		/// <summary>
		/// Stream byte offset copied into the start of each segment. For a non-looping sound, a
		/// value equal to the stream size marks a segment holding only silence.
		/// </summary>
		private readonly int[] _loadedPcm = new int[4];
		private SecondarySoundBuffer _buf;

		private bool _stopped;
		private bool _paused;

		internal DSStreamingSoundInstance(DSSquawker squawker, DSStreamingSound sound, float volume, float speed, bool loop)
		{
			_squawker = squawker;
			_sound = sound;
			p_volume = volume;
			p_speed = speed;
			p_loop = loop;

			_desc = sound.GetBufDesc();
			_buf = new SecondarySoundBuffer(squawker.Device, _desc)
			{
				Volume = DSSound.GetAttenuation(volume),
				Frequency = (int)(sound.GetNormalFrequency() * speed)
			};

			LoadInitSegments(0);

			_buf.Play(0, PlayFlags.Looping);
		}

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

		private bool p_loop;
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
					p_loop = value;
					// Reloads all segments from the current position, so data already preloaded
					// under the old loop setting is replaced.
					Position = Position;
				}
			}
		}

		private float p_volume;
		public override float Volume
		{
			get
			{
				return p_volume;
			}
			set
			{
				lock (_syncRoot)
				{
					p_volume = value;

					if (_buf != null)
					{
						// Converts linear volume to hundredths of a decibel, for example 0.5 gives
						// 2000 × -0.301 ≈ -602. Values at or below 0.0001 clamp to -8000.
						_buf.Volume = (int)(2000.0 * Math.Log10(Math.Max(value, 0.0001)));
					}
				}
			}
		}

		private float p_speed;
		public override float Speed
		{
			get
			{
				return p_speed;
			}
			set
			{
				lock (_syncRoot)
				{
					p_speed = value;

					if (_buf != null)
					{
						_buf.Frequency = (int)(_sound.GetNormalFrequency() * value);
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
						int playCursor, writeCursor;
						_buf.GetCurrentPosition(out playCursor, out writeCursor);
						// Example: cursor 100000 lies in segment 2 at 11800 bytes in, so the
						// stream position is _loadedPcm[2] + 11800.
						int playSeg = playCursor / 44100;
						int segPcm = _loadedPcm[playSeg];

						int segCursor = playCursor % 44100;
						int pcmPos = segPcm + segCursor;

						return (Time)(pcmPos / (float)_desc.Format.AverageBytesPerSecond);
					}
					else
					{
						return Time.Zero;
					}
				}
			}
			set
			{
				lock (_syncRoot)
				{
					if (_buf != null)
					{
						bool wasPaused = IsPaused;

						int pcmPos = (int)(float)(value * _desc.Format.AverageBytesPerSecond);
						// Rounds down to a whole sample frame, for example 1001 with BlockAlign 4
						// becomes 1000.
						pcmPos -= pcmPos % _desc.Format.BlockAlign;

						_buf.Stop();
						_buf.CurrentPosition = 0;

						// The buffer is stopped and rewound first, so segment 0 now holds pcmPos
						// and all four segments are rewritten before playback restarts. A paused
						// instance stays paused.
						LoadInitSegments(pcmPos);

						if (!wasPaused)
						{
							_buf.Play(0, PlayFlags.Looping);
						}
					}
				}
			}
		}

		public override void Stop()
		{
			lock (_syncRoot)
			{
				if (IsStopped)
				{
					throw new InvalidOperationException("This sound instance has already been stopped and thus may not be stopped again.");
				}

				// The buffer is released only while it and the device are both still undisposed.
				// The instance is marked stopped either way.
				if (_buf != null && !_buf.IsDisposed && !_squawker.Device.IsDisposed)
				{
					_buf.Stop();
					_buf.Dispose();
					_buf = null;
				}

				_stopped = true;
				_paused = false;
			}
		}

		public override void Pause()
		{
			lock (_syncRoot)
			{
				if (IsStopped)
				{
					throw new InvalidOperationException("This sound instance has been stopped and thus may not be paused.");
				}
				else if (IsPaused)
				{
					throw new InvalidOperationException("This sound instance has already be paused.");
				}
				else
				{
					_buf.Stop();
					_paused = true;
				}
			}
		}

		public override void Resume()
		{
			lock (_syncRoot)
			{
				if (IsStopped)
				{
					throw new InvalidOperationException("This sound instance has been stopped and thus may not be resumed.");
				}
				else if (!IsPaused)
				{
					throw new InvalidOperationException("This sound instance has not been paused.");
				}
				else
				{
					_buf.Play(0, PlayFlags.Looping);
					_paused = false;
				}
			}
		}

		internal override void Update()
		{
			lock (_syncRoot)
			{
				bool fireCompleteAfterUpdate = false;
				if (!IsStopped) //DON'T do anything if we're stopped!
				{
					int streamSize = _sound.GetStreamSize();

					int playCursor, writeCursor;
					_buf.GetCurrentPosition(out playCursor, out writeCursor);
					int playSeg = playCursor / 44100;
					// Segment playSeg itself is not rewritten here. Each step makes sure the
					// segment after playSeg, playSeg+1 or playSeg+2 holds the data that follows
					// its predecessor.
					for (int i = 0; i < 3; i++) //We preload the data we'll need in the next three segments
					{
						int segIndex = (playSeg + i) % 4;
						int nextSegIndex = (segIndex + 1) % 4;
						int currentSegPcm = _loadedPcm[segIndex];
						// Example: a 100000-byte looping stream with this segment at 88200 gives a
						// next offset of 132300 % 100000 = 32300. Without looping, the offset
						// clamps to 100000.
						int nextSegPcm = currentSegPcm + 44100;
						if (Loop)
						{
							nextSegPcm %= streamSize;
						}
						else
						{
							nextSegPcm = Math.Min(nextSegPcm, streamSize);
						}
						int nextLoadedPcm = _loadedPcm[nextSegIndex];

						if (nextSegPcm != nextLoadedPcm) //Segment needs filling...
						{
							_loadedPcm[nextSegIndex] = nextSegPcm;

							int remaining = 44100;
							int dataReadOffset = nextSegPcm;
							// The first pass always runs. When looping, further passes wrap back
							// to offset 0 until the segment is full.
							for (int loopTry = 0; loopTry == 0 || remaining > 0 && Loop; loopTry++)
							{
								int dataSizeToRead = Math.Min(remaining, _sound.GetStreamSize() - dataReadOffset);

								// The write starts at the segment's end minus the bytes still
								// needed. For segment 1 with 14100 bytes left, that is 88200 -
								// 14100 = 74100.
								int segmentWriteTo = ((nextSegIndex + 1) * 44100) - remaining; //Fill forwards
								_sound.FillWithData(dataReadOffset, _buf, segmentWriteTo, dataSizeToRead);

								remaining -= dataSizeToRead;
								dataReadOffset += dataSizeToRead;
								if (Loop)
								{
									dataReadOffset %= streamSize;
								}
								else
								{
									dataReadOffset = Math.Min(dataReadOffset, streamSize);
								}
							}

							if (remaining > 0) //If there's any place left at the tail end of the segment, write in silence
							{
								int segmentWriteTo = ((nextSegIndex + 1) * 44100) - remaining;
								_sound.FillWithSilence(_buf, segmentWriteTo, remaining);
							}
						}

						// The segment now playing holds only silence, because its offset has
						// reached the end of the stream.
						if (i == 0 && !Loop && currentSegPcm == streamSize)
						{
							//We've reached the end of the stream
							fireCompleteAfterUpdate = true;
						}
					}
				}

				if (fireCompleteAfterUpdate) //Stop if required
				{
					// Stop takes _syncRoot again on the same thread, which the lock statement
					// allows.
					Stop();
				}
			}
		}

		internal override bool CheckStopped()
		{
			lock (_syncRoot)
			{
				if (_buf != null)
				{
					// An unpaused buffer that is no longer playing counts as finished, and it is
					// released.
					_stopped = !_paused && (_buf.Status & BufferStatus.Playing) != BufferStatus.Playing;
					if (_stopped) //We've reached the end
					{
						_buf.Dispose();
						_buf = null;
					}
					return _stopped;
				}
				else
				{
					_stopped = true;
					_paused = false;
					return true;
				}
			}
		}

		private void LoadInitSegments(int pcmStart)
		{
			int streamSize = _sound.GetStreamSize();

			int pcm = pcmStart;
			for (int i = 0; i < 4; i++)
			{
				_loadedPcm[i] = pcm;

				int remaining = 44100;
				// Same fill rule as Update: one pass without looping, and wrapping passes when
				// looping. Without looping, the tail of the stream is padded with silence.
				for (int loopTry = 0; loopTry == 0 || remaining > 0 && Loop; loopTry++)
				{
					int dataSizeToRead = Math.Min(remaining, streamSize - pcm);

					int segWriteTo = (((i + 1) * 44100)) - remaining; //Fill forwards
					_sound.FillWithData(pcm, _buf, segWriteTo, dataSizeToRead);

					remaining -= dataSizeToRead;
					pcm += dataSizeToRead;
					if (Loop)
					{
						pcm %= streamSize;
					}
					else
					{
						pcm = Math.Min(pcm, streamSize);
					}
				}

				if (remaining > 0)
				{
					int segWriteTo = (((i + 1) * 44100)) - remaining; //Fill forwards
					_sound.FillWithSilence(_buf, segWriteTo, remaining);
				}
			}
		}
	}
}
