using Halfling.Serialization.Binary;
using System;
using System.Collections.Generic;
using System.IO;

namespace Halfling.Network
{
  /// <summary>
  /// An alias manager for use in a <see cref="Rpc"/>. Supports up to 2^32 - 1 aliased objects, using 8 bytes to introduce
  /// new entries and 4 bytes for each existing entry. Will send the unaliased data in a reliable message to ensure client gets it.
  /// </summary>
  public partial class AliasManager32<TData> : AliasManager<TData>
  {
    #region Static Methods

    #endregion

    #region Properties

    /// <summary>
    /// The number of bytes that will be used when writing an alias.
    /// </summary>
    public override int AliasByteLength
    {
      get { return 4; }
    }

    #endregion

    #region Private Class AliasInfo

    private class AliasInfo
    {
      /// <summary>
      /// Maps our aliases to bytes for transport
      /// </summary>
      private Dictionary<uint, TData> _remoteAliases;

      /// <summary>
      /// Maps data values to their aliases (but also stores the LRU information about them).
      /// </summary>
      private Dictionary<TData, LinkedListNode<KeyValuePair<uint, TData>>> _localAliases;

      /// <summary>
      /// Holds the LRU list. Each node in here in turn references a node in _localAliases, but that list is indexed
      /// by combined data and _localAliases KeyValuePair which lets us add extra info. So the LinkedListNode nodes that
      /// _localLRU has are shared with the nodes referenced by _localAliases.
      /// </summary>
      private LinkedList<KeyValuePair<uint, TData>> _localLRU;

      public AliasInfo()
      {
        _remoteAliases = new Dictionary<uint, TData>();
        _localAliases = new Dictionary<TData, LinkedListNode<KeyValuePair<uint, TData>>>();
        _localLRU = new LinkedList<KeyValuePair<uint, TData>>();
      }

      public TData ReadData(BinaryReader reader, AliasManager32<TData> manager)
      {
        uint alias = reader.ReadUInt32();
        if (alias != 0xffffffff)
        {
          // This is an aliased value.
          TData val = _remoteAliases[alias];
          return val;
        }

        // This is a new assignment.
        uint assignedAlias = reader.ReadUInt32();
        TData ret = manager._readData(reader);
        _remoteAliases[assignedAlias] = ret;
        return ret;
      }

      public void WriteData(BinaryWriter writer, TData data, ref TransmitMode mode, AliasManager32<TData> manager)
      {
        LinkedListNode<KeyValuePair<uint, TData>> node;
        if (_localAliases.TryGetValue(data, out node))
        {
          writer.Write(node.Value.Key); // alias
          _localLRU.Remove(node);         // since we hit it...
          _localLRU.AddFirst(node);       // push to head, for most-recently-hit.
        }
        else
        {
          uint alias;
          if ((uint)_localAliases.Count < uint.MaxValue)
          {
            // We don't have to evict anything, we can still use a new alias.
            alias = (uint)_localAliases.Count;
          }
          else
          {
            // We're at the cap for the number of aliases we can use, choose an alias that has hit the oldest and reuse it.
            LinkedListNode<KeyValuePair<uint, TData>> lastNode = _localLRU.Last;
            _localLRU.RemoveLast(); // get rid of it, for now...
            alias = lastNode.Value.Key;
            _localAliases.Remove(lastNode.Value.Value); // also get rid of it from the other data structure and we're set to re-add it below.
          }
          node = _localLRU.AddFirst(new KeyValuePair<uint, TData>(alias, data));
          _localAliases.Add(data, node);
          writer.Write(uint.MaxValue);
          writer.Write(alias);
          manager._writeData(writer, data);

          // Upgrade to reliable since the other side doesn't have the alias.
          mode = TransmitMode.Reliable;
        }
      }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs the alias manager.
    /// </summary>
    public AliasManager32(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
    {
      _connections = new Dictionary<MessengerID, AliasInfo>();

      if (writeData == null)
        throw new ArgumentNullException("writeData");
      if (readData == null)
        throw new ArgumentNullException("readData");

      _writeData = writeData;
      _readData = readData;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads in data with the aliasing.
    /// </summary>
    /// <param name="reader">The reader to use for reading.</param>
    /// <param name="messengerID">The messenger we're reading data from. Each messenger has its own set of aliases.</param>
    /// <returns>The unaliased data.</returns>
    public override TData Read(BinaryReader reader, MessengerID messengerID)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      AliasInfo info;
      if (!_connections.TryGetValue(messengerID, out info))
        _connections.Add(messengerID, info = new AliasInfo());
      return info.ReadData(reader, this);
    }

    /// <summary>
    /// Writes a value with the aliasing.
    /// </summary>
    /// <param name="writer">The writer to use for writing.</param>
    /// <param name="data">The data to alias, registering if it doesn't exist already.</param>
    /// <param name="messengerID">The messenger we're writing data to. Each messenger has its own set of aliases.</param>
    /// <param name="mode">The transmit mode used in messenger.SendMessageTo. Upgraded to TransmitMode.Reliable whenever the
    /// full data has to be sent, to ensure the client has the aliased data.</param>
    public override void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      AliasInfo info;
      if (!_connections.TryGetValue(messengerID, out info))
        _connections.Add(messengerID, info = new AliasInfo());
      info.WriteData(writer, data, ref mode, this);
    }

    #endregion
  }
}
