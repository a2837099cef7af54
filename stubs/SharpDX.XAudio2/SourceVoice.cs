// Stand-in for SharpDX.XAudio2 4.0.1 (SourceVoice, AudioBuffer, VoiceState), which no registry serves.
// The voice is silent: while started, every queued buffer that does not loop forever counts as played at once.
using System;
using System.Collections.Generic;
using SharpDX.Multimedia;

namespace SharpDX.XAudio2
{
	[Flags]
	public enum BufferFlags
	{
		None = 0,
		EndOfStream = 64,
	}

	public class AudioBuffer
	{
		public const int LoopInfinite = 255;

		public BufferFlags Flags;
		public int AudioBytes;
		public IntPtr AudioDataPointer;
		public int PlayBegin;
		public int PlayLength;
		public int LoopBegin;
		public int LoopLength;
		public int LoopCount;
		public IntPtr Context;
	}

	public struct VoiceState
	{
		public IntPtr Context;
		public int BuffersQueued;
		public long SamplesPlayed;
	}

	public class SourceVoice : Voice
	{
		private readonly object _lock = new object();
		private readonly Queue<AudioBuffer> _queued = new Queue<AudioBuffer>();
		private readonly WaveFormat _format;
		private long _samplesPlayed;
		private bool _started;

		public event Action<IntPtr> BufferEnd;

		public float FrequencyRatio { get; private set; } = 1.0f;

		public SourceVoice(XAudio2 device, WaveFormat sourceFormat, VoiceFlags flags, float maxFrequencyRatio)
			: base(device, sourceFormat.Channels, sourceFormat.SampleRate, flags)
		{
			_format = sourceFormat;
		}

		public VoiceState State
		{
			get
			{
				PlayQueued();
				lock (_lock)
				{
					return new VoiceState
					{
						BuffersQueued = _queued.Count,
						SamplesPlayed = _samplesPlayed,
						Context = _queued.Count > 0 ? _queued.Peek().Context : IntPtr.Zero,
					};
				}
			}
		}

		public void Start()
		{
			_started = true;
			PlayQueued();
		}

		public void Stop()
		{
			_started = false;
		}

		public void FlushSourceBuffers()
		{
			lock (_lock)
			{
				_queued.Clear();
			}
		}

		public void SubmitSourceBuffer(AudioBuffer buffer, uint[] decodedXMWAPacketInfo)
		{
			// The caller reuses its AudioBuffer object, so keep a copy like XAudio2 does.
			var copy = new AudioBuffer
			{
				Flags = buffer.Flags,
				AudioBytes = buffer.AudioBytes,
				AudioDataPointer = buffer.AudioDataPointer,
				PlayBegin = buffer.PlayBegin,
				PlayLength = buffer.PlayLength,
				LoopBegin = buffer.LoopBegin,
				LoopLength = buffer.LoopLength,
				LoopCount = buffer.LoopCount,
				Context = buffer.Context,
			};
			lock (_lock)
			{
				_queued.Enqueue(copy);
			}
			PlayQueued();
		}

		public void SetFrequencyRatio(float ratio, int operationSet = 0)
		{
			FrequencyRatio = ratio;
		}

		private void PlayQueued()
		{
			if (!_started)
				return;

			var ended = new List<IntPtr>();
			lock (_lock)
			{
				while (_queued.Count > 0 && _queued.Peek().LoopCount != AudioBuffer.LoopInfinite)
				{
					var buf = _queued.Dequeue();
					int blockAlign = Math.Max(1, _format.BlockAlign);
					// Counts AudioBytes / BlockAlign - PlayBegin sample frames, never below 0, and
					// ignores PlayLength and loops. For example, 4096 bytes at BlockAlign 4 add
					// 1024.
					_samplesPlayed += Math.Max(0, buf.AudioBytes / blockAlign - buf.PlayBegin);
					ended.Add(buf.Context);
				}
			}
			// BufferEnd fires synchronously on the thread that called Start, SubmitSourceBuffer or
			// State, after the lock is released. XAudio2 raises it from its own audio thread.
			foreach (var context in ended)
				BufferEnd?.Invoke(context);
		}
	}
}
