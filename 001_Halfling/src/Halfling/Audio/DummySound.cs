namespace Halfling.Audio;

using Halfling.IO;
using Halfling.Timing;
using System;
using System.Collections.Generic;

/// <summary>
/// Provides a simple dummy implementation of a sound used by dummy squawkers.
/// </summary>
internal class DummySound : Sound
{
    #region Properties

    /// <summary>
    /// The number of playing instances of the sound.
    /// </summary>
    /// <remarks>
    /// For the <see cref="DummySound"/> implementation this always returns zero.
    /// </remarks>
    public int InstanceCount => 0;

    /// <summary>
    /// An enumeration of the current instances of this sound playing.
    /// </summary>
    /// <remarks>
    /// For the <see cref="DummySound"/> implementation this enumeration is always empty.
    /// </remarks>
    public IEnumerable<SoundInstance> Instances
    {
        get
        {
            yield break;
        }
    }

    /// <summary>
    /// The duration of the sound.
    /// </summary>
    public override Time Duration { get; }

    #endregion Properties


    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="DummySound"/> class.
    /// </summary>
    /// <param name="stream">The sound stream to use to load the sound.</param>
    /// <param name="filepath">The filepath of the sound. Useful for determining when sounds are equal.</param>
    /// <param name="ownsStream">
    /// If true, the specified sound stream is closed when this sound object is destructed.
    /// </param>
    internal DummySound(SoundStream stream, AbsolutePath filepath, bool ownsStream)
        : base(new CreationParameters(filepath, StreamingMode.Simple))
    {
        if (filepath != null && !System.IO.File.Exists((string)(Path)filepath))
            throw new System.IO.FileNotFoundException(String.Format("Sound file '{0}' not found.", filepath));

        this.Duration = stream.Duration;

        if (ownsStream)
            stream.Close();
    }

    #endregion Construction
}
