/*
 * Reads and writes unsigned integers of up to 29 bits as 1 to 4 little-endian bytes, with the byte
 * count held in the lowest bits of the first byte. GetVariableLengthBytes gives that count before
 * writing.
 */
using System;
using System.IO;

namespace Halfling.IO
{
	public static class Extensions
	{
		#region Public members

		public static uint ReadVariableLengthUInt32(this BinaryReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			uint val = reader.ReadByte();
			int count = 1;
			// The flag bits chain. Bit 0 set means at least two bytes, bit 1 means three, and bit
			// 2 means four. For example, a first byte of 0x21 has only bit 0 set, so two bytes are
			// read.
			if ((val & 0x01) != 0)
			{
				count++;
				if ((val & 0x02) != 0)
				{
					count++;
					if ((val & 0x04) != 0)
						count++;
				}
			}
			for (int i = 1; i < count; i++)
				val |= (uint)reader.ReadByte() << (i * 8);
			return val >> Mathx.Min(count, 3);
		}

		public static void WriteVariableLength(this BinaryWriter writer, uint val)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (val > 0x1FFFFFFF)
				throw new ArgumentException("The specified value cannot be greater than 536870911.", "val");

			int count;
			if (val < 0x80)
				count = 1;
			else if (val < 0x4000)
				count = 2;
			else if (val < 0x200000)
				count = 3;
			else
				count = 4;

			// The value is shifted by 1, 2, 3 or 3 bits to make room for the flags. For example,
			// 200 becomes 0x320, is ORed with 0x01, and is written as 0x21 0x03.
			val <<= Mathx.Min(count, 3);
			switch (count)
			{
				case 2: val |= 0x01; break;
				case 3: val |= 0x03; break;
				case 4: val |= 0x07; break;
			}
			for (int i = 0; i < count; i++)
				writer.Write((byte)(val >> (i * 8)));
		}

		public static int GetVariableLengthBytes(this uint val)
		{
			if (val > 0x1FFFFFFF)
				throw new ArgumentException("The specified value cannot be greater than 536870911.", "val");

			if (val < 0x80)
				return 1;
			if (val < 0x4000)
				return 2;
			if (val < 0x200000)
				return 3;
			return 4;
		}

		#endregion
	}
}
