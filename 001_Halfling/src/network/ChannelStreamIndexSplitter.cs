/*
 * Splits a base channel into sub-channels keyed by each message's StreamIndex byte instead of a
 * written header, so the identifier takes zero bytes. Sending stores the sub-channel ID in the
 * stream index, which must start at 0, and new IDs come from an incrementing byte counter.
 */
using System;
using System.IO;

namespace Halfling.Network
{
    public partial class ChannelStreamIndexSplitter : ChannelSplitter<byte>
    {
        public ChannelStreamIndexSplitter( IChannel baseChannel, int initialChannels = 0 )
            : base( baseChannel, initialChannels )
        {
        }

        protected override byte GetNextChannelID() => _nextChannelID++;

        protected override byte ReadIdentifier( System.IO.BinaryReader reader, Message msg )
        {
            return msg.StreamIndex;
        }

        protected override void WriteIdentifier( System.IO.BinaryWriter writer, byte id, ref byte streamIndex )
        {
            if( streamIndex != 0 )
                throw new ArgumentException( "Cannot send a message through a ChannelStreamIndexSplitter using a stream index other than 0.", nameof( streamIndex ) );
            streamIndex = id;
        }

        protected override int GetIdentifierSize() => 0;
    }
}
