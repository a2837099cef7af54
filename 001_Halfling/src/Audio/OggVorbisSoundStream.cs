namespace Halfling.Audio;

using System;
using System.IO;

/// <summary>
/// A sound stream that gets data from an Ogg Vorbis filter.
/// </summary>
/// <remarks>
/// Ogg Vorbis is a free and open lossy compression scheme that is generally of excellent quality. It is a more
/// modern codec than Mp3.
/// </remarks>
public sealed class OggVorbisSoundStream : SoundStream
{
    #region Fields

    /// <summary>
    /// The vorbis file.
    /// </summary>
    private readonly CSVorbis.VorbisFile _vf;

    /// <summary>
    /// The stream that is passed to <see cref="_vf"/> to provide raw Vorbis data.
    /// </summary>
    private readonly Stream _internalStream;

    /// <summary>
    /// The channels.
    /// </summary>
    private int _channels;

    /// <summary>
    /// The frequency.
    /// </summary>
    private int _frequency;

    /// <summary>
    /// True if the object has been disposed.
    /// </summary>
    private bool _disposed;

    #endregion Fields


    #region Properties

    /// <summary>
    /// The length of the sound stream, in octets.
    /// </summary>
    /// <exception cref="ObjectDisposedException">The sound stream has been disposed.</exception>
    public override long Length
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(this.GetType().FullName);
            return _vf.pcm_total(0) * this.BytesPerBlock;
        }
    }


    /// <summary>
    /// The current position within the sound stream.
    /// </summary>
    /// <exception cref="ObjectDisposedException">The sound stream has been disposed.</exception>
    public override long Position
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(this.GetType().FullName);
            return _vf.pcm_tell() * this.BytesPerBlock;
        }
        set
        {
            if (_disposed) throw new ObjectDisposedException(this.GetType().FullName);
            if (value < 0 || value > this.Length)
                throw new ArgumentException("The specified position is not within the stream.", "value");

            if (value != this.Position)
                _vf.pcm_seek(value / this.BytesPerBlock);
        }
    }


    /// <summary>
    /// The number of channels in the sound.
    /// </summary>
    /// <exception cref="ObjectDisposedException">The sound stream has been disposed.</exception>
    public override int ChannelCount
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(this.GetType().FullName);
            return _channels;
        }
    }


    /// <summary>
    /// The frequency of the sound.
    /// </summary>
    /// <exception cref="ObjectDisposedException">The sound stream has been disposed.</exception>
    public override int Frequency
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(this.GetType().FullName);
            return _frequency;
        }
    }


    /// <summary>
    /// Gets the number of octets per sample on a single channel; values are either eight or sixteen.
    /// </summary>
    /// <exception cref="ObjectDisposedException">The sound stream has been disposed.</exception>
    public override int BytesPerSample
    {
        get
        {
            if (_disposed) throw new ObjectDisposedException(this.GetType().FullName);
            return sizeof(Int16);
        }
    }

    #endregion Properties


    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="OggVorbisSoundStream"/> class.
    /// </summary>
    /// <param name="stream">The stream containing Ogg Vorbis encoded data.</param>
    /// <exception cref="ArgumentNullException">The stream is null.</exception>
    public OggVorbisSoundStream(Stream stream)
    {
        if (stream == null) throw new ArgumentNullException("stream");
        _internalStream = stream;

        _vf = new CSVorbis.VorbisFile(_internalStream, null, 0);

        DoPostConstruction();
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="OggVorbisSoundStream"/> class.
    /// </summary>
    /// <param name="path">The path of the file containing Ogg Vorbis encoded data.</param>
    /// <exception cref="ArgumentNullException">The path is null.</exception>
    public OggVorbisSoundStream(string path)
    {
        if (path == null) throw new ArgumentNullException("path");
        _internalStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        _vf = new CSVorbis.VorbisFile(_internalStream, null, 0);

        DoPostConstruction();
    }


    /// <summary>
    /// Does post-constructor operations.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The internal stream was non-seekable which is necessary for Ogg sound data.
    /// </exception>
    private void DoPostConstruction()
    {
        if (!_vf.seekable())
            throw new InvalidOperationException("OggVorbisSoundStream stream does not support seeking");

        CSVorbis.Info info = _vf.getInfo(0);

        _channels = info.channels;
        _frequency = info.rate;
    }

    #endregion Construction
    #region Methods

    /// <summary>
    /// Disposes of unmanaged resources (and managed ones, if <paramref name="disposing" /> is true).
    /// </summary>
    /// <param name="disposing">If true, managed resources are also disposed.</param>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _internalStream?.Close();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// Reads a block of bytes from the stream and advances the position within the stream by
    /// the number of bytes read.
    /// </summary>
    /// <param name="buffer">The buffer.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    /// <returns>The number of octets read from the stream.</returns>
    /// <exception cref="IOException">
    /// There was an error reading data from the underlying Ogg Vorbis data.
    /// </exception>
    /// <exception cref="ObjectDisposedException">The sound stream has been disposed.</exception>
    public override int Read(byte[] buffer, int offset, int count)
    {
        if (_disposed) throw new ObjectDisposedException(this.GetType().FullName);
        // Trim the count to fit into the current length of the stream.
        count = Math.Min(count, (int)(this.Length - this.Position));
        count = Math.Max(count, 0);
        int ret = _vf.read(buffer, offset, count, 0, sizeof(Int16), 1, null);
        if (ret < 0)
        {
            throw new IOException("Error reading data from Ogg Vorbis sound stream.");
        }
        else return ret;
    }

    #endregion Methods
}
