/*
 * Chooses how a sound plays and builds the matching XA2 sound, passing the chosen mode in its
 * creation parameters together with stream ownership.
 */
using System;
using Halfling.IO;
using Halfling.Timing;

namespace Halfling.Audio.XA2
{
	internal class XA2SoundFactory : SoundFactory
	{
		private static readonly Time MAX_SIMPLE_SOUND_DURATION = (Time)10.0f;

		protected override Sound CreateSound(SoundStream stream, bool ownsStream, AbsolutePath filepath,
			StreamingMode streamingMode)
		{
			if (streamingMode == StreamingMode.Automatic)
			{
				// Automatic becomes Simple below ten seconds; exactly ten seconds is not less than
				// the limit, so it streams.
				if (stream.Duration < MAX_SIMPLE_SOUND_DURATION)
				{
					streamingMode = StreamingMode.Simple;
				}
				else
				{
					streamingMode = StreamingMode.Streaming;
				}
			}
			Sound.CreationParameters creationParams = new Sound.CreationParameters(filepath, streamingMode);
			switch (streamingMode)
			{
				case StreamingMode.Simple:
					return new XA2SimpleSound(stream, creationParams, ownsStream);
				case StreamingMode.Streaming:
					return new XA2StreamingSound(stream, creationParams, ownsStream);
				// Reached only if the caller passed a mode other than Automatic, Simple or
				// Streaming.
				default:
					throw new Exception("Internal error.");
			}
		}
	}
}
