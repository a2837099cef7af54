/*
 * Tracks sounds through weak references, which do not keep them alive, and leaves creating a sound
 * from a stream to subclasses.
 */
using System;
using System.Collections.Generic;
using Halfling.IO;

namespace Halfling.Audio
{
	public abstract partial class SoundFactory
	{
		private readonly List<WeakReference<Sound>> _sounds;

		/// <summary>Creates a sound from a sound stream.</summary>
		protected abstract Sound CreateSound(SoundStream stream, bool ownsStream, AbsolutePath filepath, StreamingMode streamingMode);
	}
}
