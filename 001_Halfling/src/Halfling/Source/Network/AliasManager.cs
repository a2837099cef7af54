using Halfling.Serialization.Binary;
using System;
using System.IO;

namespace Halfling.Network
{
  /// <summary>
  /// Provides support for organizing data over a <see cref="Messenger"/> connection using compressed aliases
  /// for strings or objects, instead of sending them in their entirety every time. Most useful when
  /// redundantly referencing the same data over and over again.
  /// </summary>
  /// <typeparam name="TData">The type of data to write.</typeparam>
  public abstract class AliasManager<TData>
  {
    #region Static Methods

    /// <summary>
    /// Creates an alias manager.
    /// </summary>
    /// <param name="aliasSize">The size of the aliasing values. Smaller aliasing values will use less
    /// bandwidth, but limit the amount of aliases that can be stored.</param>
    /// <param name="writeData">The function to use to write the full data value to a stream.</param>
    /// <param name="readData">The function to use to read the full data value from a stream.</param>
    public static AliasManager<TData> Create(AliasSize aliasSize, Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
    {
      switch (aliasSize)
      {
        case AliasSize.None:
          return new AliasManager0<TData>(writeData, readData);
        case AliasSize.Bits8:
          return new AliasManager8<TData>(writeData, readData);
        case AliasSize.Bits16:
          return new AliasManager16<TData>(writeData, readData);
        case AliasSize.Bits32:
          return new AliasManager32<TData>(writeData, readData);
        default:
          throw new NotSupportedException(string.Format("The specified alias size {0} is not supported.", aliasSize));
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Returns the number of bytes that are used to transmit an alias.
    /// </summary>
    public abstract int AliasByteLength
    {
      get;
    }

    #endregion

    /// <summary>
    /// Reads in a value with the aliasing.
    /// </summary>
    /// <param name="reader">The reader to use for reading.</param>
    /// <param name="messengerID">The messenger we're reading data from. Each messenger has its own set of aliases.</param>
    /// <returns>The unaliased data.</returns>
    public abstract TData Read(BinaryReader reader, MessengerID messengerID);

    /// <summary>
    /// Writes a value with the aliasing.
    /// </summary>
    /// <param name="writer">The writer to use for writing.</param>
    /// <param name="data">The data to alias, registering if it doesn't exist already.</param>
    /// <param name="messengerID">The messenger we're writing data to. Each messenger has its own set of aliases.</param>
    /// <param name="mode">The transmit mode used in messenger.SendMessageTo. Upgraded to TransmitMode.Reliable whenever the
    /// full data has to be sent, to ensure the client has the aliased data.</param>
    public abstract void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode);
  }

  /// <summary>
  /// An alias manager that doesn't do any aliasing. Just writes and reads the provided data whenever
  /// Read/Write is called.
  /// </summary>
  public partial class AliasManager0<TData> : AliasManager<TData>
  {
    #region Properties

    /// <summary>
    /// The number of bytes that will be used to write a new alias name. 0 since alias is ignored.
    /// </summary>
    public override int AliasByteLength
    {
      get { return 0; }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs the alias manager.
    /// </summary>
    public AliasManager0(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
    {
      if (writeData == null)
        throw new ArgumentNullException("writeData");
      if (readData == null)
        throw new ArgumentNullException("readData");

      _writeData = writeData;
      _readData = readData;
    }

    #endregion

    #region Methods

    public override TData Read(BinaryReader reader, MessengerID messengerID)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      return _readData(reader);
    }

    public override void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      _writeData(writer, data);
    }

    #endregion
  }
}
