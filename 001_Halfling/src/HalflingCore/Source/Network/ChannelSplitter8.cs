/*
 * Gives the channel splitter single-byte channel identifiers, handed out one after another from
 * zero and written as one raw byte.
 */
using System.IO;

namespace Halfling.Network
{
  public partial class ChannelSplitter8 : ChannelSplitter<byte>
  {
    /// <summary>
    /// Simply constructs a ChannelSplitter instance.
    /// </summary>
    public ChannelSplitter8(IChannel baseChannel, int initialChannels = 0) : base(baseChannel, initialChannels) =>
      _nextChannelID = 0;

    protected override byte GetNextChannelID()
    {
      // IDs run 0, 1, 2 and so on, giving 256 distinct values up to 255.
      return _nextChannelID++;
    }

    protected override byte ReadIdentifier(BinaryReader reader, Message msg)
    {
      return reader.ReadByte();
    }

    protected override void WriteIdentifier(BinaryWriter writer, byte id, ref byte streamIndex)
    {
      writer.Write(id);
    }

    protected override int GetIdentifierSize()
    {
      return sizeof(byte);
    }
  }
}
