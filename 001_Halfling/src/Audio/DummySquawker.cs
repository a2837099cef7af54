namespace Halfling.Audio;

using System;
using System.Collections.Generic;

/// <summary>
/// A squawker that resides in memory but performs no useful function.
/// </summary>
/// <remarks>
/// This squawker is intended for testing purposes only. It performs no work and thus is useful for simulating
/// squawker performance impacts on a program. As the squawker is allocated to system memory, it can be used
/// on optimized test builds that wouldn't ever be interested in sound.
/// </remarks>
public class DummySquawker : Squawker
{
    #region Fields

    /// <summary>
    /// True if the object has been disposed.
    /// </summary>
    private bool _disposed;

    #endregion Fields


    #region Properties

    /// <summary>
    /// An enumeration over all the sound instances in the squawker.
    /// </summary>
    /// <remarks>
    /// As the dummy squawker does not actually play sounds, trying to enumerate over it always produces an empty
    /// collection.
    /// </remarks>
    public override IEnumerable<SoundInstance> Instances
    {
        get
        {
            yield break;
        }
    }

    #endregion Properties


    #region Methods

    /// <summary>
    /// Disposes of resources used, including unmanaged resources if <paramref name="disposing"/> is true.
    /// </summary>
    /// <param name="disposing">True to clean-up, false otherwise.</param>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            _disposed = true;
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// Handles squawker events to commit changes that support streaming media and important asynchronous functions.
    /// </summary>
    /// <exception cref="ObjectDisposedException">The squawker object has been disposed.</exception>
    public override void HandleEvents()
    {
        if (_disposed) throw new ObjectDisposedException(GetType().FullName);
        // This squawker does nothing.
    }


    /// <summary>
    /// Attempts to load a sound from a file.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <returns>The named sound object.</returns>
    /// <exception cref="System.ObjectDisposedException">The squawker object has been disposed.</exception>
    public override Sound CreateSound(string filename)
    {
        if (_disposed) throw new ObjectDisposedException(GetType().FullName);
        SoundStream stream = SoundStream.FromFile(filename);
        return new DummySound(stream, new AbsolutePath(filename), true);
    }


    /// <summary>
    /// Attempts to load a sound from data within the specified stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns>The sound object.</returns>
    /// <remarks>
    /// Specifying a non-seekable stream will prevent some squawker implementations from working and is generally
    /// not advised. To load sound right from a file, which would otherwise cause the file to remain open, use
    /// <see cref="Squawker.CreateSound(string)"/> instead.
    /// </remarks>
    /// <exception cref="System.ArgumentNullException">
    /// The specified stream was null.
    /// </exception>
    /// <exception cref="System.ObjectDisposedException">The squawker object has been disposed.</exception>
    public override Sound CreateSound(SoundStream stream)
    {
        if (stream == null) throw new ArgumentNullException("stream");
        if (_disposed) throw new ObjectDisposedException(GetType().FullName);

        return new DummySound(stream, null, false);
    }


    /// <summary>
    /// Plays a sound concurrently with the last with the specified volume level, speed, and in a looped context.
    /// </summary>
    /// <param name="sound">The sound.</param>
    /// <param name="volume">The volume.</param>
    /// <param name="speed">The speed.</param>
    /// <param name="loop">if set to <c>true</c> the sound will be played in a continuous loop.</param>
    /// <exception cref="System.ObjectDisposedException">The squawker object has been disposed.</exception>
    public override SoundInstance Play(Sound sound, float volume = 1.0f, float speed = 1.0f, bool loop = false)
    {
        if (_disposed) throw new ObjectDisposedException(GetType().FullName);
        return null;
    }


    /// <summary>
    /// Gets the human-readable debugging text of a squawker object instance.
    /// </summary>
    /// <returns>Debugging text.</returns>
    public override string GetDebugText()
    {
        return GetType().Name;
    }

    #endregion Methods
}
