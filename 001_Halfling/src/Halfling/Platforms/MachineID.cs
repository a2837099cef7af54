using System;
using System.Globalization;
using System.IO;
using Halfling.Parsing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;

namespace Halfling.Platforms
{
	/// <summary>
	/// Represents a unique identifier for a machine.
	/// </summary>
	public partial struct MachineID : IGenericSerializable, IBinarySerializable
	{
		/// <summary>
		/// Represents a MachineID of all zeroes.
		/// </summary>
		public static readonly MachineID Zero = new MachineID(0, 0);

		/// <summary>
		/// Initializes a new MachineID with the given ID components.
		/// All zeroes is the same as <see cref="Zero"/>.
		/// </summary>
		/// <param name="id1">The first component of the ID.</param>
		/// <param name="id2">The second component of the ID.</param>
		public MachineID(ulong id1, ulong id2)
		{
			_id1 = id1;
			_id2 = id2;
		}

		/// <summary>
		/// Generic serialization constructor for MachineID.
		/// </summary>
		/// <param name="reader">The generic serial reader to use.</param>
		[GenericConstructor]
		private MachineID(GenericSerialReader reader)
		{
			string str = reader.Read<string>();
			this = Parse(str);
		}

		/// <summary>
		/// ObjectBits serialization constructor for MachineID.
		/// </summary>
		/// <param name="reader">The BinaryReader to use.</param>
		[BinaryConstructor]
		[ObjectBitsConstructor]
		private MachineID(BinaryReader reader)
		{
			_id1 = reader.ReadUInt64();
			_id2 = reader.ReadUInt64();
		}

		/// <summary>
		/// Generates a new cryptographically secure random MachineID which is not Zero.
		/// </summary>
		/// <returns>Returns the machine ID.</returns>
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
		/// Parses the given string into a MachineID.
		/// </summary>
		/// <param name="str">The string to parse.</param>
		/// <returns>Returns the parsed MachineID.</returns>
		/// <exception cref="ParseException">Thrown if the string isn't a valid machine ID.</exception>
		/// <exception cref="ArgumentNullException">Thrown if the string is null.</exception>
		public static MachineID Parse(string str)
		{
			if (str.Length != 32)
				throw new ParseException("Expected string to be exactly 32 characters.");

			if (!ulong.TryParse(str.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong id1) ||
			    !ulong.TryParse(str.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong id2))
				throw new ParseException("Expected string to contain only hexadecimal characters.");
			return new MachineID(id1, id2);
		}

		/// <summary>
		/// Attempts to parse the given string into a MachineID.
		/// </summary>
		/// <param name="str">The string to parse.</param>
		/// <param name="id">Receives the parsed MachineID.</param>
		/// <returns>Returns true on success, false if parsing fails.</returns>
		/// <exception cref="ArgumentNullException">Thrown if the string is null.</exception>
		public static bool TryParse(string str, out MachineID id)
		{
			if (str.Length == 32 &&
			    ulong.TryParse(str.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong id1) &&
			    ulong.TryParse(str.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong id2))
			{
				id = new MachineID(id1, id2);
				return true;
			}
			
			id = default(MachineID);
			return false;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (obj is MachineID)
			{
				MachineID asMachineId = (MachineID)obj;
				return Equals(asMachineId);
			}

			return false;
		}

		/// <inheritdoc />
		public bool Equals(MachineID other)
		{
			return _id1 == other._id1 && _id2 == other._id2;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			unchecked
			{
				return (_id1.GetHashCode()*397) ^ _id2.GetHashCode();
			}
		}

		/// <inheritdoc />
		public int CompareTo(MachineID other)
		{
			int cmp = _id1.CompareTo(other._id1);
			if (cmp != 0)
				return cmp;
			return _id2.CompareTo(other._id2);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return _id1.ToString("X16") + _id2.ToString("X16");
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
		/// Equality operator for MachineID.
		/// </summary>
		/// <param name="left">The left side object.</param>
		/// <param name="right">The right side object.</param>
		/// <returns>Returns true if the two objects are considered equal, false otherwise.</returns>
		public static bool operator ==(MachineID left, MachineID right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Inequality operator for MachineID.
		/// </summary>
		/// <param name="left">The left side object.</param>
		/// <param name="right">The right side object.</param>
		/// <returns>Returns true if the two objects are considered inequal, false otherwise.</returns>
		public static bool operator !=(MachineID left, MachineID right)
		{
			return !left.Equals(right);
		}
	}
}
