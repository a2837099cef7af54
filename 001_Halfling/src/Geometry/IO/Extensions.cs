using System;
using System.IO;

namespace Halfling.IO
{
	/// <summary>
	/// Represents IO extensions.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Reads a variable length UInt32 from the stream.
		/// This operation advances the stream by 1 to 4 bytes.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns>A value of variable length read from the reader.</returns>
		public static uint ReadVariableLengthUInt32(this BinaryReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");
			uint val = reader.ReadByte();
			int bytes = 1;
			if (val.Bitfield(1u)) // At least 8 bits required
			{
				bytes++;
				if (val.Bitfield(2u)) // at least 16 bits required
				{
					bytes++;
					if (val.Bitfield(4u)) // at least 24 bits required
					{
						bytes++;
					}
				}
			}
			for (int i = 1; i < bytes; i++)
			{
				// LSB first.
				val |= ((uint)reader.ReadByte()) << (i * 8);
			}
			return val >> Mathx.Min(bytes, 3);
		}
		/// <summary>
		/// Writes a value of variable length to the stream.
		/// This operation advances the stream by 1 to 4 bytes.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="val">The value.</param>
		public static void WriteVariableLength(this BinaryWriter writer, uint val)
		{
			if (writer == null) throw new ArgumentNullException("writer");
			if (val > 0x1FFFFFFF) throw new ArgumentException(
				"The specified value cannot be greater than 536870911.",
				"val");
			int bytes;
			if (val < (1u << 7))
				bytes = 1;
			else if (val < (1u << 14))
				bytes = 2;
			else if (val < (1u << 21))
				bytes = 3;
			else
				bytes = 4;

			val <<= Mathx.Min(bytes, 3);
			switch (bytes)
			{
				case 2:
					val |= 1;
					break;
				case 3:
					val |= 3;
					break;
				case 4:
					val |= 7;
					break;
			}
			for (int i = 0; i < bytes; i++)
			{
				writer.Write((byte)(val >> (i * 8)));
			}
			return;
		}
		/// <summary>
		/// Gets the number of bytes that the specified value needs
		/// to be serialized within a variable length value.
		/// </summary>
		/// <param name="val">The value.</param>
		/// <returns>
		/// In [1, 4].
		/// </returns>
		public static int GetVariableLengthBytes(this uint val)
		{
			if (val > 0x1FFFFFFF) throw new ArgumentException(
				"The specified value cannot be greater than 536870911.",
				"val");
			if (val < (1u << 7))
				return 1;
			else if (val < (1u << 14))
				return 2;
			else if (val < (1u << 21))
				return 3;
			else
				return 4;
		}
	}
}
