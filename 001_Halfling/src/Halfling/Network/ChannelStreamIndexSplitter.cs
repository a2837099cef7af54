/*
 * Splits one IChannel into sub-channels told apart by each message's StreamIndex instead of a
 * prefix in the payload, so the identifier takes 0 bytes. Channel IDs are handed out by counting
 * up from 0.
 */
namespace Halfling.Network
{
    public partial class ChannelStreamIndexSplitter : ChannelSplitter<byte>
    {
        public ChannelStreamIndexSplitter(IChannel baseChannel, int initialChannels = 0) : base(baseChannel, initialChannels)
        {
            _nextChannelID = 0;
        }

        protected override byte GetNextChannelID()
        {
            return _nextChannelID++;
        }

        protected override byte ReadIdentifier(System.IO.BinaryReader reader, Message msg)
        {
            return msg.StreamIndex;
        }

        protected override void WriteIdentifier(System.IO.BinaryWriter writer, byte id, ref byte streamIndex)
        {
            // Callers must send with stream index 0, because the splitter overwrites it with the
            // channel ID.
            if (streamIndex != 0)
                throw new System.ArgumentException("Cannot send a message through a ChannelStreamIndexSplitter using a stream index other than 0.", "streamIndex");
            streamIndex = id;
        }

        protected override int GetIdentifierSize()
        {
            return 0;
        }
    }
}
