/*
 * Each group owns an XAudio2 submix voice that sends to its parent group's submix voice or, for a
 * root group, to the mastering voice, so groups form a mixing tree. Volume and Filter go straight
 * to the submix voice. Speed is not applied to the voice: it is multiplied down the parent chain
 * into TotalSpeed, which is pushed to every instance and subgroup below. The group registers
 * itself with the manager through a weak reference and removes that entry on dispose.
 */
using System;
using SharpDX.XAudio2;

namespace Halfling.Audio.XA2
{
	internal class XA2AudioGroup : AudioGroup
	{
		private readonly XA2AudioManager _aud;
		/// <summary>
		/// XAudio2 processes lower stages first; a child uses its parent's stage minus one, so a
		/// child's output is mixed before the parent that receives it.
		/// </summary>
		private readonly int _processingStage;
		private readonly WeakReference<IDisposable> _weakReference;

		internal SubmixVoice SubmixVoice { get; }

		private float p_volume = 1.0f;

		public override float Volume
		{
			get { return p_volume; }
			set
			{
				// p_volume keeps the unclamped value, so the getter returns what was set even when
				// the voice gets at most 16777216.
				if (value < 0.0f) throw new ArgumentOutOfRangeException("value", "Volume must not be less than zero.");
				if (!value.Equals(p_volume))
				{
					p_volume = value;
					SubmixVoice.SetVolume(Mathx.Min(value, 16777216.0f), 0);
				}
			}
		}

		private float p_speed = 1.0f;

		public override float Speed
		{
			get { return p_speed; }
			set
			{
				if (value < 0.0f) throw new ArgumentOutOfRangeException("value", "Speed must not be less than zero.");
				if (!value.Equals(p_speed))
				{
					p_speed = value;
					UpdateTotalSpeed();
				}
			}
		}

		internal float TotalSpeed { get; private set; } = 1.0f;

		private FilterParams? p_filter;

		public override FilterParams? Filter
		{
			get { return p_filter; }
			set
			{
				// Comparing before updating skips the filter conversion and the voice call when
				// the value has not changed.
				if (value != p_filter)
				{
					p_filter = value;
					var filter = value.ToXAudio2(SubmixVoice.VoiceDetails.InputSampleRate);
					SubmixVoice.SetFilterParameters(filter);
				}
			}
		}

		public XA2AudioGroup(XA2AudioManager aud, string name, AudioGroup parent) : base(name, parent)
		{
			_aud = aud;
			var xa2Parent = (XA2AudioGroup)parent;
			_processingStage = xa2Parent != null ? xa2Parent._processingStage - 1 : int.MaxValue;
			SubmixVoice = new SubmixVoice(aud.Device, aud.MasteringVoice.VoiceDetails.InputChannelCount,
				aud.MasteringVoice.VoiceDetails.InputSampleRate, SubmixVoiceFlags.UseFilter, _processingStage);
			if (parent != null)
			{
				SubmixVoice.SetOutputVoices(new VoiceSendDescriptor(((XA2AudioGroup)parent).SubmixVoice));
				// Speed is still 1.0 here, so a new group starts with its parent's TotalSpeed.
				TotalSpeed = Speed * ((XA2AudioGroup)parent).TotalSpeed;
			}
			else
			{
				SubmixVoice.SetOutputVoices(new VoiceSendDescriptor(aud.MasteringVoice));
			}
			// The manager holds only a weak reference, so this registration alone does not keep
			// the group alive.
			_weakReference = new WeakReference<IDisposable>(this);
			_aud.AddOwnedDisposable(_weakReference);
		}

		~XA2AudioGroup()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			// The voice is destroyed only on explicit disposal; the finalizer path only
			// unregisters.
			if (disposing)
			{
				GC.SuppressFinalize(this);
				SubmixVoice.DestroyVoice();
				SubmixVoice.Dispose();
			}
			_aud.RemoveOwnedDisposable(_weakReference);
			base.Dispose(disposing);
		}

		internal void AddInstance(XA2BaseSoundInstance instance)
		{
			base.AddInstance(instance);
		}

		internal void RemoveInstance(XA2BaseSoundInstance instance)
		{
			base.RemoveInstance(instance);
		}

		/// <summary>
		/// Recomputes this group's product and recurses into subgroups, so a change reaches the
		/// whole subtree; for example, a parent TotalSpeed of 2 and Speed 0.5 give 1.0, and every
		/// instance is told to update its voice.
		/// </summary>
		private void UpdateTotalSpeed()
		{
			TotalSpeed = Speed;
			if (ParentGroup != null)
			{
				TotalSpeed *= ((XA2AudioGroup)ParentGroup).TotalSpeed;
			}
			foreach (var inst in Instances)
			{
				((XA2BaseSoundInstance)inst).UpdateVoiceSpeed(true);
			}
			foreach (var group in SubGroups)
			{
				((XA2AudioGroup)group).UpdateTotalSpeed();
			}
		}
	}
}
