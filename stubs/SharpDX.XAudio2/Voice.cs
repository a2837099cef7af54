// Stand-in for SharpDX.XAudio2 4.0.1 (Voice, SubmixVoice and their descriptions), which no registry serves.
using System;

namespace SharpDX.XAudio2
{
	[Flags]
	public enum VoiceFlags
	{
		None = 0,
		NoPitch = 2,
		NoSampleRateConversion = 4,
		UseFilter = 8,
	}

	[Flags]
	public enum SubmixVoiceFlags
	{
		None = 0,
		UseFilter = 8,
	}

	public struct VoiceDetails
	{
		public VoiceFlags CreationFlags;
		public int InputChannelCount;
		public int InputSampleRate;
	}

	public struct VoiceSendDescriptor
	{
		public int Flags;
		public Voice OutputVoice;

		public VoiceSendDescriptor(Voice outputVoice)
		{
			Flags = 0;
			OutputVoice = outputVoice;
		}
	}

	public abstract class Voice : IDisposable
	{
		private VoiceDetails _details;

		public XAudio2 Device { get; }

		public VoiceDetails VoiceDetails => _details;

		public float Volume { get; private set; } = 1.0f;

		public FilterParameters FilterParameters { get; private set; }

		public VoiceSendDescriptor[] OutputVoices { get; private set; } = new VoiceSendDescriptor[0];

		public bool IsDestroyed { get; private set; }

		protected Voice(XAudio2 device, int inputChannels, int inputSampleRate, VoiceFlags flags)
		{
			Device = device ?? throw new ArgumentNullException(nameof(device));
			_details.InputChannelCount = inputChannels;
			_details.InputSampleRate = inputSampleRate;
			_details.CreationFlags = flags;
		}

		public void SetVolume(float volume, int operationSet = 0)
		{
			// The setters in this stub only store their values. XAudio2 applies them to the
			// voice's audio.
			Volume = volume;
		}

		public void SetFilterParameters(FilterParameters filterParameters, int operationSet = 0)
		{
			FilterParameters = filterParameters;
		}

		public void SetOutputVoices(params VoiceSendDescriptor[] outputVoices)
		{
			OutputVoices = outputVoices ?? new VoiceSendDescriptor[0];
		}

		public void DestroyVoice()
		{
			// Only marks the voice as destroyed and clears its sends. XAudio2 releases the native
			// voice.
			IsDestroyed = true;
			OutputVoices = new VoiceSendDescriptor[0];
		}

		public virtual void Dispose()
		{
		}
	}

	public class SubmixVoice : Voice
	{
		public int ProcessingStage { get; }

		public SubmixVoice(XAudio2 device, int inputChannels, int inputSampleRate, SubmixVoiceFlags flags, int processingStage)
			: base(device, inputChannels, inputSampleRate, (VoiceFlags)flags)
		{
			ProcessingStage = processingStage;
		}
	}
}
