// Stand-in for SharpDX.XAudio2 4.0.1 (XAudio2 device, mastering voice and constants), which no registry serves.
// A silent device: voices take buffers and count them as played when started. Only members 002_halfling calls.
using System;

namespace SharpDX.XAudio2
{
	public enum XAudio2Flags
	{
		None = 0,
		DebugEngine = 1,
	}

	public enum ProcessorSpecifier
	{
		AnyProcessor = -1,
		Processor1 = 1,
		Processor2 = 2,
		DefaultProcessor = Processor1,
	}

	public class XAudio2 : IDisposable
	{
		public const int MaximumBufferCount = 64;
		public const float MaximumVolumeLevel = 16777216.0f;
		public const float MinimumFrequencyRatio = 1.0f / 1024.0f;
		public const float MaximumFrequencyRatio = 1024.0f;

		public XAudio2Flags Flags { get; }

		public ProcessorSpecifier Processor { get; }

		public bool IsEngineRunning { get; private set; } = true;

		public IntPtr NativePointer => IntPtr.Zero;

		public XAudio2(XAudio2Flags flags, ProcessorSpecifier processorSpecifier)
		{
			Flags = flags;
			Processor = processorSpecifier;
		}

		public void StopEngine()
		{
			IsEngineRunning = false;
		}

		public void Dispose()
		{
			IsEngineRunning = false;
		}
	}

	public class MasteringVoice : Voice
	{
		public MasteringVoice(XAudio2 device, int inputChannels = 2, int inputSampleRate = 44100)
			: base(device, inputChannels, inputSampleRate, 0)
		{
		}
	}
}
