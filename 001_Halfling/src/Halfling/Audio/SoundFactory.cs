using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Halfling.Audio
{
	/// <summary>
	/// A factory for producing <see cref="Sound"/> instances.
	/// This factory exaranges the 'templates' for <see cref="SoundInstance">SoundInstances</see>, and is the primary
	/// way of loading audio from various sources.
	/// </summary>
	public abstract partial class SoundFactory : IEnumerable<Sound>, IBaseSerializer<ObjectTextSerializer, IOTNode>
	{
		#region Public Interface

		/// <summary>
		/// Loads audio from a file at the specified path.
		/// If <paramref name="useExisting"/> is false, then no existing <see cref="Sound"/> instance is used.
		/// Otherwise, a previous instance is searched for that represents the exact same file the same way (okay to pass relative paths).
		/// </summary>
		public Sound Load(string filepath, StreamingMode streamingMode = StreamingMode.Auto, bool useExisting = true)
		{
			if (!Enum.IsDefined(typeof(StreamingMode), streamingMode))
			{
				throw new InvalidEnumArgumentException(nameof(streamingMode), (int)streamingMode, typeof(StreamingMode));
			}

			if (string.IsNullOrEmpty(filepath))
			{
				return null;
			}


			if (useExisting)
			{
				Sound existing = this.FirstOrDefault(s => (string)(Path)s.CreateParams.FilePath == filepath && s.CreateParams.StreamingMode == streamingMode);
				if (existing != null)
				{
					return existing;
				}
			}

			SoundStream stream = SoundStream.FromFile(filepath);
			Sound sound = CreateSound(stream, true, new AbsolutePath(filepath), streamingMode);
			lock(_sounds)
			{
				_sounds.Add(new WeakReference<Sound>(sound));
			}
			return sound;
		}


		/// <summary>
		/// Loads audio from an existing stream.
		/// <paramref name="ownsStream"/> indicates whether or not this instance owns the stream.
		/// If true, the passed stream will be disposed when this instance is disposed.
		/// </summary>
		public Sound Create(SoundStream stream, bool ownsStream, StreamingMode streamingMode = StreamingMode.Auto)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}
			if (!Enum.IsDefined(typeof(StreamingMode), streamingMode))
			{
				throw new InvalidEnumArgumentException(nameof(streamingMode), (int)streamingMode, typeof(StreamingMode));
			}


			Sound sound = CreateSound(stream, ownsStream, null, streamingMode);
			lock (_sounds)
			{
				_sounds.Add(new WeakReference<Sound>(sound));
			}
			return sound;
		}
		#endregion


		protected SoundFactory()
		{
			_sounds = new List<WeakReference<Sound>>();
		}


		#region Serialization

		#region Enumerator

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		public IEnumerator<Sound> GetEnumerator()
		{
			lock (_sounds)
			{
				for (int i = 0; i < _sounds.Count; ++i)
				{
					if (_sounds[i].TryGetTarget(out Sound sound))
					{
						yield return sound;
					}
					else
					{
						_sounds.RemoveAt(i--);
					}
				}
			}
		}
		#endregion

		bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
		{
			return typeof(Sound).IsAssignableFrom(type);
		}
		void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node,
																  object obj, Type type,
																  ProgressTracker progressTracker)
		{
			if (s == null)
			{
				throw new ArgumentNullException(nameof(s));
			}
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}


			Sound sound = (Sound)obj;
			string path = sound != null ? (string)(Path)sound.CreateParams.FilePath : "";
			if (path == null)
			{
				throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");
			}

			if (node is OTFieldNode &&
				(sound == null || sound.CreateParams.StreamingMode == StreamingMode.Auto))
			{
				s.Write(node, (Path)path);
			}
			else
			{
				var group = node as OTGroupNode ?? OTGroupNode.Replace(node);
				if (path != "" || group.Contains("File"))
				{
					s.WriteToPath(group, "File", (Path)path);
				}
				if (sound != null && (sound.CreateParams.StreamingMode != StreamingMode.Auto ||
									  group.Contains("StreamingMode")))
				{
					s.WriteToPath(group, "StreamingMode", sound.CreateParams.StreamingMode);
				}
			}
		}

		bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type) { return type == typeof(Sound); }
		object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node,
																	 Type type, ProgressTracker progressTracker)
		{
			if (s == null)
			{
				throw new ArgumentNullException(nameof(s));
			}
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}


			AbsolutePath file = null;
			StreamingMode streamingMode = StreamingMode.Auto;

			if (node is OTFieldNode otField)
			{
				string path = s.Read<string>(otField);
				if (path != "")
				{
					file = s.Read<AbsolutePath>(otField);
				}
			}
			else
			{
				var otGroup = (OTGroupNode)node;
				if (otGroup.Contains("File"))
				{
					string path = s.Read<string>(otGroup["File"]);
					if (path != "")
					{
						file = s.Read<AbsolutePath>(otGroup["File"]);
					}
				}

				if (otGroup.Contains("StreamingMode"))
				{
					streamingMode = s.Read<StreamingMode>(otGroup["StreamingMode"]);
				}
			}

			return Load((string)(Path)file, streamingMode);
		}
		#endregion
	}
}
