/*
 * Extension methods that write a MessengerID to a BinaryWriter as its raw 64-bit unsigned value
 * and read it back with ReadUInt64, eight bytes each way.
 */
using System.IO;
using BinaryWriter = System.IO.BinaryWriter;

namespace Halfling.Network
{
    public static class Extensions
    {
        public static void Write( this BinaryWriter writer, MessengerID messengerID )
        {
            writer.Write( ( ulong ) messengerID );
        }

        public static MessengerID ReadMessengerID( this BinaryReader reader )
        {
            return ( MessengerID ) reader.ReadUInt64();
        }
    }
}
