/*
 * Base for loaded sounds that records the file path and streaming mode it was built from. A sound
 * also serves as its own sound effect with fixed volume and speed of 1.0 and no filter, so it fits
 * anywhere an ISoundEffect is expected. CreationParameters compares by value.
 */
using System;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.IO;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Audio
{
	[TrackMultipleReferences]
	public abstract partial class Sound : IDisposable, ISoundEffect
	{
		/// <summary>Parameters that were passed to the Sound constructor.</summary>
		public partial class CreationParameters
		{
			public CreationParameters(AbsolutePath filePath, StreamingMode streamingMode)
			{
				FilePath = filePath;
				StreamingMode = streamingMode;
			}

			public bool Equals(CreationParameters other)
			{
				if(other == null)
					return false;
				if(ReferenceEquals(this, other))
					return true;

				// The static Equals treats two null paths as equal.
				return Equals(FilePath, other.FilePath) && StreamingMode == other.StreamingMode;
			}

			public override bool Equals(object obj)
			{
				if(obj == null)
					return false;
				if(ReferenceEquals(this, obj))
					return true;
				// The exact type check keeps an instance of a derived type from equaling a base
				// instance.
				if(obj.GetType() != GetType())
					return false;
				return Equals((CreationParameters)obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// Both fields feed the hash, so equal parameters always produce equal hashes.
					return (FilePath?.GetHashCode() ?? 0) * 397 ^ (int)StreamingMode;
				}
			}

			/// <summary>
			/// object.Equals handles null on either side before calling the override.
			/// </summary>
			public static bool operator ==(CreationParameters cp1, CreationParameters cp2) => Equals(cp1, cp2);
			public static bool operator !=(CreationParameters cp1, CreationParameters cp2) => !Equals(cp1, cp2);
		}

		Sound ISoundEffect.Sound => this;
		/// <summary>
		/// Fixed at 1.0, so the effect overloads play the sound unchanged.
		/// </summary>
		Range<float> ISoundEffect.VolumeRange => 1.0f;
		Range<float> ISoundEffect.SpeedRange => 1.0f;
		FilterParams? ISoundEffect.Filter => null;

		protected Sound(CreationParameters createParams)
		{
			if(createParams == null)
				throw new ArgumentNullException(nameof(createParams));

			CreateParams = createParams;
		}

		public void Dispose() => Dispose(true);
		protected virtual void Dispose(bool disposing) { }
	}
}
