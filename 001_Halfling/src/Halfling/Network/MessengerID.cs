/*
 * A 64-bit messenger identifier wrapped in a struct, with equality, ordering and hashing on the
 * raw value. Generic serialization uses the text form of 16 uppercase hex digits, while the binary
 * and object-bits serializers write the raw ulong. The Extensions methods do the same for a plain
 * BinaryWriter and BinaryReader.
 */
using Halfling.ObjectBits;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;

using System;
using System.Globalization;
using System.IO;

namespace Halfling.Network
{
    public static class Extensions
    {
        public static void Write(this BinaryWriter writer, MessengerID messengerID)
        {
            writer.Write((ulong)messengerID);
        }

        public static MessengerID ReadMessengerID(this BinaryReader reader)
        {
            return (MessengerID)reader.ReadUInt64();
        }
    }

    public partial struct MessengerID : IGenericSerializable, IBinarySerializable, IObjectBitsSerializable
    {
        private MessengerID(ulong id)
        {
            _id = id;
        }

        [GenericConstructor]
        private MessengerID(GenericSerialReader reader)
        {
            var str = reader.Read<string>();
            this = Parse(str);
        }

        [BinaryConstructor, ObjectBitsConstructor]
        private MessengerID(BinaryReader reader)
        {
            _id = reader.ReadUInt64();
        }

        /// <summary>
        /// Draws from CryptoRand until the value is non-zero, so a new random ID never equals Zero.
        /// </summary>
        public static MessengerID NewRandom()
        {
            ulong id;
            do
            {
                id = CryptoRand.Instance.UInt64();
            } while (id == 0);
            return new MessengerID(id);
        }

        /// <summary>
        /// Accepts hex digits without a 0x prefix, in either case and independent of culture; a
        /// value too large for ulong throws. TryParse returns false with a default ID instead.
        /// </summary>
        public static MessengerID Parse(string str)
        {
            return new MessengerID(ulong.Parse(str, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public static bool TryParse(string str, out MessengerID id)
        {
            if (ulong.TryParse(str, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var val))
            {
                id = new MessengerID(val);
                return true;
            }
            id = default;
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            return (obj is MessengerID val) && Equals(val);
        }

        public bool Equals(MessengerID other)
        {
            return _id == other._id;
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public int CompareTo(MessengerID other)
        {
            return _id.CompareTo(other._id);
        }

        /// <summary>
        /// Always 16 zero-padded digits; e.g. 255 becomes 00000000000000FF, which Parse reads back
        /// as 255.
        /// </summary>
        public override string ToString()
        {
            return _id.ToString("X16");
        }

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.Write(ToString());
        }

        /// <summary>
        /// Writes the same 8 raw bytes that the BinaryReader constructor reads back.
        /// </summary>
        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter dest, ProgressTracker progressTracker)
        {
            dest.Write(_id);
        }

        /// <summary>
        /// The object-bits form writes the raw ulong through the node's data writer, and the same
        /// BinaryReader constructor reads it back.
        /// </summary>
        void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode dest, ProgressTracker progressTracker)
        {
            using (var writer = dest.GetDataWriter())
                writer.Write(_id);
        }

        public static bool operator ==(MessengerID left, MessengerID right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(MessengerID left, MessengerID right)
        {
            return !left.Equals(right);
        }

        public static explicit operator ulong (MessengerID mid)
        {
            return mid._id;
        }

        public static explicit operator MessengerID(ulong value)
        {
            return new MessengerID(value);
        }

        /// <summary>
        /// Holds value 0, equal to default(MessengerID).
        /// </summary>
        public static readonly MessengerID Zero = new MessengerID(0);
    }
}
