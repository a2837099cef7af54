/*
 * Gives the channel splitter 32-bit channel identifiers, handed out one after another from
 * Int32.MinValue and read and written as plain four-byte integers.
 */
using Halfling.Collections;
using Halfling.IO;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Halfling.Network
{
  public partial class ChannelSplitter32 : ChannelSplitter<int>
  {
    /// <summary>
    /// Simply constructs a ChannelSplitter instance.
    /// </summary>
    public ChannelSplitter32(IChannel baseChannel, int initialChannels = 0) : base(baseChannel, initialChannels) =>
      _nextChannelID = Int32.MinValue;

    protected override int GetNextChannelID()
    {
      // Post-increment returns the current value, so the first ID is -2147483648 and the second is
      // -2147483647.
      return _nextChannelID++;
    }

    protected override int ReadIdentifier(BinaryReader reader, Message msg)
    {
      return reader.ReadInt32();
    }

    protected override void WriteIdentifier(BinaryWriter writer, int id, ref byte streamIndex)
    {
      // streamIndex is left unchanged; only the four ID bytes are written.
      writer.Write(id);
    }

    protected override int GetIdentifierSize()
    {
      return sizeof(int);
    }
  }
}
