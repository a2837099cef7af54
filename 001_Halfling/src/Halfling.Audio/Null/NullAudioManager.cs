/*
 * Stands in for a real audio backend: it produces no sound but simulates playback timing so
 * instances advance, fire position callbacks and stop as real ones would. A high-resolution clock
 * is polled on each HandleEvents call, and its delta is passed to every listed instance. Play adds
 * instances to a list shared with HandleEvents under a lock, and HandleEvents removes them once
 * stopped. Instances are recycled through a concurrent queue, where AllocNullSoundInstance reuses
 * a released instance or creates a new one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Halfling.IO;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Audio.Null
{
	public partial class NullAudioManager : AudioManager
	{
		public NullAudioManager()
		{
			_clock = new HighResClock();

			_instancesThreaded = new List<NullSoundInstance>();
			_unusedSoundInstances = new ConcurrentQueue<NullSoundInstance>();

			DefaultAudioGroup = new NullAudioGroup("Default", null);
		}

		#region Event handling (runs in a backgroud thread)
		public override void HandleEvents()
		{
			// Polls once per call so every instance in this pass advances by the same delta.
			_clock.Poll();

			lock (_instancesThreaded)
			{
				for (int i = 0; i < _instancesThreaded.Count; i++)
				{
					var sndInst = _instancesThreaded[i];
					sndInst.Update(_clock.DeltaTime);
					if (sndInst.IsStopped)
						_instancesThreaded.RemoveAt(i--);
				}
			}
		}
		#endregion

		#region Playing / Creating
		public override Sound CreateSound(string filename, StreamingMode streamingMode = StreamingMode.Auto)
		{
			if (filename == null)
				return null;

			// The file is opened only to read its duration, and the stream is disposed before
			// returning.
			using (SoundStream stream = SoundStream.FromFile(filename))
			{
				return new NullSound(new AbsolutePath(filename), streamingMode, stream.Duration);
			}
		}

		public override Sound CreateSound(SoundStream stream, bool ownsStream, StreamingMode streamingMode = StreamingMode.Auto)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			if (ownsStream)
				stream.Dispose();

			// Only the duration is kept, so the sound keeps no data and no path.
			return new NullSound(null, streamingMode, stream.Duration);
		}

		public override AudioGroup CreateAudioGroup(string name, AudioGroup parentGroup)
		{
			return new NullAudioGroup(name, parentGroup);
		}

		public override SoundInstance Play(Sound sound, AudioGroup audioGroup, float volume = 1.0f, float speed = 1.0f, bool loop = false)
		{
			if (sound == null)
				return null;

			NullSound snd = (NullSound)sound;
			// A null group falls back to DefaultAudioGroup, and a non-null sound or group must be
			// of the Null types or the casts throw.
			var inst = snd.Play(this, volume, speed, loop, (NullAudioGroup)(audioGroup ?? DefaultAudioGroup));
			lock (_instancesThreaded)
			{
				if (!_instancesThreaded.Contains(inst)) // a pooled instance stopped this frame is still listed
					_instancesThreaded.Add(inst);
			}
			return inst;
		}
		#endregion
		
		public override string GetDebugText()
		{
			StringBuilder sb = new StringBuilder("");
			sb.Append(string.Format("{0}\n", GetType().Name));
			sb.Append(string.Format("  Sound Instances: {0}\n", _instancesThreaded.Count));
			return sb.ToString();
		}
		
		internal NullSoundInstance AllocNullSoundInstance()
		{
			NullSoundInstance inst;
			// ConcurrentQueue lets instances be released and allocated from different threads
			// without an extra lock.
			if (_unusedSoundInstances.TryDequeue(out inst))
				return inst;
			return new NullSoundInstance(this);
		}

		internal void ReleaseNullSoundInstance(NullSoundInstance instance)
		{
			_unusedSoundInstances.Enqueue(instance);
		}
	}
}
