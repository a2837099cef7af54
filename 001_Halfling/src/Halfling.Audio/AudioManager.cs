/*
 * Base for audio backends. It turns sound effects into plain play calls and stores sounds by their
 * source file. Both Play(ISoundEffect) overloads pick a volume and a speed, either fixed or drawn
 * from the effect's ranges with a shared FastRand, and then pass them to the Play overload that
 * takes an AudioGroup, which derived managers implement. The serializer and deserializer members
 * write and read a Sound as its file path plus its StreamingMode. Reading rebuilds the sound
 * through CreateSound, so a sound only round-trips if it was created from a file.
 */
using System;
using Halfling.Factories;
using Halfling.IO;
using Halfling.Math;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;

namespace Halfling.Audio
{
	public abstract partial class AudioManager : ISoundFactory, IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer, IDisposable
	{
		protected AudioManager()
		{
			// The only random source the effect-based Play overloads draw from.
			_rand = new FastRand();
		}

		/// <summary>
		/// Disposes of the AudioManager.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Called when the AudioManager is disposed or finalized.
		/// <p/>Should be overridden by inheriting classes.
		/// </summary>
		/// <param name="disposing">Whether the AudioManager is being disposed.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// The factory interface is served by the same CreateSound that deserialization uses.
		/// </summary>
		Sound ISoundFactory.Create(string filename, StreamingMode streamingMode)
		{
			return CreateSound(filename, streamingMode);
		}

		public SoundInstance Play(Sound sound, float volume = 1.0f, float speed = 1.0f, bool loop = false)
		{
			return Play(sound, DefaultAudioGroup, volume, speed, loop);
		}

		public SoundInstance Play(ISoundEffect soundEffect, bool loop = false)
		{
			if (soundEffect == null)
				return null;
			// A non-ranged range plays at its Min. A Sound used as its own effect reports
			// Range(1.0f), so it plays at volume 1 and speed 1.
			float volume = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
			float speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;
			return Play(soundEffect.Sound, volume, speed, loop);
		}

		public SoundInstance Play(ISoundEffect soundEffect, AudioGroup audioGroup, bool loop = false)
		{
			if (soundEffect == null)
				return null;
			float volume = soundEffect.VolumeRange.IsRanged ? _rand.Single(soundEffect.VolumeRange) : soundEffect.VolumeRange.Min;
			float speed = soundEffect.SpeedRange.IsRanged ? _rand.Single(soundEffect.SpeedRange) : soundEffect.SpeedRange.Min;
			return Play(soundEffect.Sound, audioGroup, volume, speed, loop);
		}

		#region Serializing / deserializing
		bool IGenericSerializer.CanWrite(Type type)
		{
			return typeof(Sound).IsAssignableFrom(type);
		}
		bool IObjectTextSerializer.CanWrite(Type type)
		{
			return typeof(Sound).IsAssignableFrom(type);
		}

		void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			#region Parameter check
			if (writer == null)
				throw new ArgumentNullException("writer");
			#endregion

			Sound snd = (Sound)obj;
			// A null sound becomes an empty path. A sound with no FilePath gives null, which is
			// rejected below because it could not be recreated on read.
			string name = snd != null ? (string)snd.CreateParams.FilePath : "";
			if (name == null)
				throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");
			if (name == "")
			{
				writer.Write("File", (Path)name);
			}
			else
			{
				writer.Write("File", (Path)name);
			}
			// StreamingMode is written only for a real file, and the generic reader skips it when
			// File is empty.
			if (name != "")
				writer.Write("StreamingMode", snd.CreateParams.StreamingMode);
		}

		void IObjectTextSerializer.Write(ObjectTextSerializer s, Halfling.ObjectText.INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			#region Parameter check
			if (s == null)
				throw new ArgumentNullException("s");
			if (node == null)
				throw new ArgumentNullException("node");
			#endregion

			Sound snd = (Sound)obj;
			string name = snd != null ? (string)snd.CreateParams.FilePath : "";
			if (name == null)
				throw new SerializeException("Cannot serialize the path of a sound that was not originally created from a file.");
			// Shorthand is used only when the node is a Field and there is nothing beyond the path
			// to record: the sound is null or its mode is Auto.
			if (node is Halfling.ObjectText.Field) // shorthand form {filename, streamingMode}=<filepath {streamingMode}>
			{
				if (snd == null || snd.CreateParams.StreamingMode == StreamingMode.Auto)
				{
					s.Write(node, (Path)name);
					return;
				}
			}
			// long form {
			//	File = <filepath>
			//	StreamingMode = {streamingMode}
			// }
			Halfling.ObjectText.Group group = node as Halfling.ObjectText.Group ?? Halfling.ObjectText.Group.Replace(node);
			// An existing File entry is overwritten even when the name is empty, so an old path is
			// not left in the group.
			if (name != "" || group.Contains("File"))
				s.Write(group, "File", (Path)name);
			if (snd != null)
			{
				// As with File, a StreamingMode entry already in the group is refreshed even when
				// the mode is back to Auto.
				if (snd.CreateParams.StreamingMode != StreamingMode.Auto || group.Contains("StreamingMode"))
					s.Write(group, "StreamingMode", snd.CreateParams.StreamingMode);
			}
		}

		bool IGenericDeserializer.CanRead(Type type)
		{
			return (type == typeof(Sound));
		}
		bool IObjectTextDeserializer.CanRead(Type type)
		{
			return (type == typeof(Sound));
		}

		object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			#region Parameter check
			if (reader == null)
				throw new ArgumentNullException("reader");
			#endregion

			string filename = reader.Read<string>("File");
			// A null or empty name skips reading StreamingMode, matching the writer, which omits
			// it in that case.
			if (!string.IsNullOrEmpty(filename))
			{
				StreamingMode streamingMode = reader.Read<StreamingMode>("StreamingMode");
				return CreateSound(filename, streamingMode);
			}
			else
			{
				return CreateSound(filename, StreamingMode.Auto);
			}
		}

		object IObjectTextDeserializer.Read(ObjectTextSerializer s, Halfling.ObjectText.INode node, Type type, ProgressTracker progressTracker)
		{
			#region Parameter check
			if (s == null)
				throw new ArgumentNullException("s");
			if (node == null)
				throw new ArgumentNullException("node");
			#endregion

			AbsolutePath filename = null;
			StreamingMode streamingMode = StreamingMode.Auto;
			// An empty string in shorthand leaves filename null, so CreateSound receives null and
			// Auto.
			if (node is Halfling.ObjectText.Field) // shorthand form: {filename}
			{
				string f = s.Read<string>(node);
				if (f != "")
				{
					filename = s.Read<AbsolutePath>(node);
				}
			}
			else
			{
				// long form:
				// {
				//    File = <filename>
				//    StreamingMode = {streamingMode}
				// }
				Halfling.ObjectText.Group group = (Halfling.ObjectText.Group)node;

				if (group.Contains("File"))
				{
					string f = s.Read<string>(group["File"]);
					// Reading as string first lets a null File entry stay null instead of being
					// converted to an AbsolutePath.
					if (f != null)
						filename = s.Read<AbsolutePath>(group["File"]);
				}

				if (group.Contains("StreamingMode"))
				{
					streamingMode = s.Read<StreamingMode>(group["StreamingMode"]);
				}
			}
			return CreateSound(filename, streamingMode);
		}
		#endregion
	}
}
