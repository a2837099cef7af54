using Halfling.IO;
using Halfling.ObjectBits;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using System;
using System.IO;

namespace Halfling.Network
{
  /// <summary>
  /// Represents a network message.
  /// </summary>
  public partial class MessageData : ReferenceCounted, IBinarySerializable, IBaseSerializable<BinarySerializer, BinaryWriter>, IBinaryContentDeserializable, IBaseContentDeserializable<BinarySerializer, BinaryReader>
  {
    #region Properties

    /// <summary>
    /// Gets the message length.
    /// </summary>
    public int Length
    {
      get { return (int)_stream.Length; }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageData"/> class.
    /// </summary>
    private MessageData()
    {
      _stream = new System.IO.MemoryStream();
    }

    /// <summary>
    /// Retrieves a backing stream for the data in this message. Data can be serialized to and from
    /// using <see cref="BinaryReader"/> and <see cref="BinaryWriter"/> classes accessed through the stream.
    /// </summary>
    /// <param name="resetPosition">If true, will reset the data position to the start (otherwise, it's not modified).</param>
    /// <returns>The backing stream.</returns>
    public System.IO.MemoryStream GetStream(bool resetPosition = true)
    {
      if (resetPosition)
        _stream.Position = 0;
      return _stream;
    }

    /// <summary>
    /// Retrieves a backing reader for the stream retrieved from <see cref="GetStream"/>. Subsequent calls will
    /// return the same reader so there's no extra overhead.
    /// </summary>
    /// <param name="resetPosition">If true, will reset the data position to the start (otherwise, it's not modified).</param>
    /// <returns>The backing reader.</returns>
    public System.IO.BinaryReader GetReader(bool resetPosition = true)
    {
      if (resetPosition)
        _stream.Position = 0;
      if (_reader == null)
        _reader = new System.IO.BinaryReader(_stream);
      return _reader;
    }

    /// <summary>
    /// Retrieves a backing writer for the stream retrieved from <see cref="GetStream"/>. Subsequent calls will
    /// return the same writer so there's no extra overhead.
    /// </summary>
    /// <param name="resetPosition">If true, will reset the data position to the start (otherwise, it's not modified).</param>
    /// <returns>The backing writer.</returns>
    public System.IO.BinaryWriter GetWriter(bool resetPosition = true)
    {
      if (resetPosition)
        _stream.Position = 0;
      if (_writer == null)
        _writer = new System.IO.BinaryWriter(_stream);
      return _writer;
    }

    /// <summary>
    /// Converts the backing stream data to a byte array. If callers to <see cref="Alloc"/> provided a larger
    /// copyFrom array than was actually needed, this will return an array with a length only as big as what's needed.
    /// </summary>
    /// <returns>The data as a byte array.</returns>
    public byte[] ToBytes()
    {
      byte[] ret = new byte[_stream.Length];
      Array.Copy(_stream.GetBuffer(), ret, _stream.Length);
      return ret;
    }

    /// <summary>
    /// Overrides ToString to interpret every byte of the data as a character.
    /// </summary>
    /// <returns>The data value, cast as a string.</returns>
    public override string ToString()
    {
      int blen = this.Length;
      byte[] b = _stream.GetBuffer();

      char[] c = new char[blen];
      for (int i = 0; i < blen; i++)
        c[i] = (char)b[i];

      return new string(c);
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Writes the message data to a binary writer.
    /// </summary>
    /// <param name="writer">The object to write to.</param>
    /// <param name="writeLength">If true, writes the data length along with the value (written as
    /// variable-length int).</param>
    public void WriteTo(BinaryWriter writer, bool writeLength)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      int blen = (int)_stream.Length;
      if (writeLength)
        writer.WriteVariableLength((uint)blen);
      writer.Write(_stream.GetBuffer(), 0, blen);
    }

    void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
    {
      this.WriteTo(writer, /*writeLength =*/ true);
    }

    void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
    {
      using (BinaryWriter writer = node.GetDataWriter())
        this.WriteTo(writer, /*writeLength =*/ false);
    }

    void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker)
    {
      int blen = ReadLengthPrefix(source);

      _stream.SetLength(blen);
      _stream.Position = 0;

      int read = 0, n;
      while (read < blen && (n = source.Read(_stream.GetBuffer(), read, blen - read)) > 0)
        read += n;
      if (read != blen)
        throw new EndOfStreamException(string.Format("Expected to read {0} bytes but actually read {1} bytes.", blen, read));
    }
    void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker)
    {
      int blen = source.Data.Length;
      _stream.SetLength(blen);
      _stream.Position = 0;

      Array.Copy(source.Data, _stream.GetBuffer(), source.Data.Length);
    }

    #endregion

    #region ObjectPool

    static MessageData()
    {
      ObjectPool<MessageData>.Allocator = () => new MessageData();
      ObjectPool<MessageData>.NewBatchCount = 32;
    }

    /// <summary>
    /// Retrieves a new message from the object pool with room in it for at least the requested number of bytes.
    /// </summary>
    /// <param name="minCapacity">The minimum capacity of the message.</param>
    /// <returns>The allocated message.</returns>
    public static MessageData Alloc(int minCapacity = 0)
    {
      MessageData ret = ObjectPool<MessageData>.Alloc();
      ret._refCount = 1;
      ret._stream.Capacity = Math.Max(ret._stream.Capacity, minCapacity);
      return ret;
    }

    /// <summary>
    /// Retrieves a new message from the object pool with ample room in it for the bytes requested (though
    /// perhaps not always exactly that much room) and copies the given bytes into it.
    /// </summary>
    /// <param name="bytes">The bytes to copy into this message.</param>
    /// <returns>The allocated message.</returns>
    public static MessageData Alloc(byte[] bytes)
    {
      MessageData ret = Alloc(bytes.Length);
      ret._stream.Write(bytes, 0, bytes.Length);
      ret._stream.Position = 0;

      return ret;
    }

    public static MessageData Alloc(byte[] bytes, int offset, int length)
    {
      MessageData ret = Alloc(bytes.Length);
      ret._stream.Write(bytes, offset, length);
      ret._stream.Position = 0;

      return ret;
    }

    /// <summary>
    /// Retrieves a new message from the object pool with ample room in it to copy the data from the given message.
    /// Provides no guarantee that the underlying byte array is the same or an equivalent length, just that all of the data
    /// in the given message is equal to all of the data in the new message.
    /// </summary>
    /// <param name="copyFrom">The message to copy into this message.</param>
    /// <returns>The allocated message.</returns>
    public static MessageData Alloc(MessageData copyFrom)
    {
      MessageData ret = Alloc(copyFrom.Length);
      ret._stream.Write(copyFrom._stream.GetBuffer(), 0, (int)copyFrom._stream.Length);
      ret._stream.Position = 0;

      return ret;
    }

    public static MessageData Alloc(MessageData copyFrom, int offset, int length)
    {
      MessageData ret = Alloc(length);
      ret._stream.Write(copyFrom._stream.GetBuffer(), offset, length);
      ret._stream.Position = 0;

      return ret;
    }

    /// <summary>
    /// Retrieves a new message from the object pool with ample room in it to read the specified number of bytes
    /// from the given stream. 
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <param name="bytes">The number of bytes to read. An exception will be thrown if this many bytes cannot be read.</param>
    /// <returns>The allocated message.</returns>
    public static MessageData Alloc(System.IO.Stream stream, int bytes)
    {
      MessageData ret = Alloc(bytes);
      ret._stream.SetLength(bytes);
      int read = stream.Read(ret._stream.GetBuffer(), 0, bytes);
      if (read != bytes)
        throw new System.IO.EndOfStreamException(string.Format("Expected to read {0} bytes but actually read {1} bytes.", bytes, read));
      ret._stream.Position = 0;

      return ret;
    }

    /// <summary>
    /// Retrieves a new message from the object pool with ample room in it to read the specified number of bytes
    /// from the given reader. 
    /// </summary>
    /// <param name="reader">The reader to read from.</param>
    /// <param name="bytes">The number of bytes to read. An exception will be thrown if this many bytes cannot be read.</param>
    /// <returns>The allocated message.</returns>
    public static MessageData Alloc(System.IO.BinaryReader reader, int bytes)
    {
      MessageData ret = Alloc(bytes);
      ret._stream.SetLength(bytes);
      int read = reader.Read(ret._stream.GetBuffer(), 0, bytes);
      if (read != bytes)
        throw new System.IO.EndOfStreamException(string.Format("Expected to read {0} bytes but actually read {1} bytes.", bytes, read));
      ret._stream.Position = 0;

      return ret;
    }

    [BinaryConstructor, ObjectBitsConstructor]
    public static MessageData Alloc(System.IO.BinaryReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");
      int strLen = ReadLengthPrefix(reader);
      return Alloc(reader, strLen);
    }

    private static int ReadLengthPrefix(BinaryReader reader)
    {
      uint len = reader.ReadVariableLengthUInt32();
      Stream stream = reader.BaseStream;
      if (len > int.MaxValue || (stream.CanSeek && len > stream.Length - stream.Position))
        throw new EndOfStreamException(string.Format("Length prefix of {0} bytes exceeds the available data.", len));
      return (int)len;
    }

    protected override void Destroy()
    {
      _stream.Position = 0;
      _stream.SetLength(0);
      ObjectPool<MessageData>.Recycle(this);
    }

    #endregion
  }
}
