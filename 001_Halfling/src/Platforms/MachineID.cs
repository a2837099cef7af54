using System;
using Halfling.Parsing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;
using System.Globalization;
using System.IO;
using Halfling.Serialization.Base;

namespace Halfling.Platforms
{
    /// <summary>
    /// Uniquely identifies the local machine.
    /// </summary>
    public partial struct MachineID : IGenericSerializable, IBinarySerializable
    {
        /// <summary>
        /// All bits equal 0.
        /// </summary>
        public static readonly MachineID Zero = new MachineID(0, 0);

        /// <summary>
        /// Creates a machine ID from two UInt64 values.
        /// </summary>
        public MachineID(ulong id1, ulong id2)
        {
            _id1 = id1;
            _id2 = id2;
        }

        /// <summary>
        /// Called during generic deserialization.
        /// </summary>
        [GenericConstructor]
        private MachineID(GenericSerialReader reader)
        {
            this = Parse(reader.Read<string>());
        }

        /// <summary>
        /// Called during binary deserialization.
        /// </summary>
        [BinaryConstructor]
        [ObjectBitsConstructor]
        private MachineID(BinaryReader reader)
        {
            _id1 = reader.ReadUInt64();
            _id2 = reader.ReadUInt64();
        }

        /// <summary>
        /// Creates a new machine ID with random bits.
        /// </summary>
        public static MachineID NewRandom()
        {
            ulong id1, id2;
            do
            {
                id1 = CryptoRand.Instance.UInt64();
                id2 = CryptoRand.Instance.UInt64();
            } while (id1 == 0 && id2 == 0);
            return new MachineID(id1, id2);
        }

        /// <summary>
        /// Parses a machine ID from a string of 32 hexadecimal characters.
        /// </summary>
        public static MachineID Parse(string str)
        {
            if (str.Length != 32)
                throw new ParseException("Expected string to be exactly 32 characters.");
            ulong id1 = ulong.Parse(str.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            ulong id2 = ulong.Parse(str.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new MachineID(id1, id2);
        }

        /// <summary>
        /// Tries to parse a machine ID from a string of 32 hexadecimal characters.
        /// </summary>
        public static bool TryParse(string str, out MachineID id)
        {
            if (str != null
                && str.Length == 32
                && ulong.TryParse(str.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var id1)
                && ulong.TryParse(str.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var id2))
            {
                id = new MachineID(id1, id2);
                return true;
            }
            id = default(MachineID);
            return false;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            return (obj is MachineID id && Equals(id));
        }

        /// <summary>
        /// Tests for equality with another machine ID.
        /// </summary>
        public bool Equals(MachineID other)
        {
            return _id1 == other._id1 && _id2 == other._id2;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return _id1.GetHashCode() * 397 ^ _id2.GetHashCode();
        }

        /// <summary>
        /// Compares with another machine ID.
        /// </summary>
        public int CompareTo(MachineID other)
        {
            int i = _id1.CompareTo(other._id1);
            if (i != 0) return i;
            return _id2.CompareTo(other._id2);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return _id1.ToString("X16")
                + _id2.ToString("X16");
        }

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.Write(ToString());
        }

        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter dest, ProgressTracker progressTracker)
        {
            dest.Write(_id1);
            dest.Write(_id2);
        }

        /// <summary>
        /// Tests two machine IDs for equality.
        /// </summary>
        public static bool operator ==(MachineID left, MachineID right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Tests two machine IDs for inequality.
        /// </summary>
        public static bool operator !=(MachineID left, MachineID right)
        {
            return !left.Equals(right);
        }
    }
}
