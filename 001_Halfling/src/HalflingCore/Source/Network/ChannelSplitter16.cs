/*
 * Gives the channel splitter 16-bit channel identifiers, handed out one after another from
 * Int16.MinValue and read and written as two-byte shorts.
 */
using Halfling.Collections;
using Halfling.IO;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Halfling.Network
{
  public partial class ChannelSplitter16 : ChannelSplitter<short>
  {
    /// <summary>
    /// Simply constructs a ChannelSplitter instance.
    /// </summary>
    public ChannelSplitter16(IChannel baseChannel, int initialChannels = 0) : base(baseChannel, initialChannels) =>
      _nextChannelID = Int16.MinValue;

    protected override short GetNextChannelID()
    {
      // Because counting starts at -32768, the full short range yields 65536 distinct IDs, from
      // -32768 up to 32767.
      return _nextChannelID++;
    }

    protected override short ReadIdentifier(BinaryReader reader, Message msg)
    {
      return reader.ReadInt16();
    }

    protected override void WriteIdentifier(BinaryWriter writer, short id, ref byte streamIndex)
    {
      // The short overload of BinaryWriter.Write emits exactly two bytes, matching
      // GetIdentifierSize and ReadInt16.
      writer.Write(id);
    }

    protected override int GetIdentifierSize()
    {
      return sizeof(short);
    }
  }
}
