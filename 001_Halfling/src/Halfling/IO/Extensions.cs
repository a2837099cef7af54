using System;
using System.IO;
using System.Linq;

namespace Halfling.IO
{
    /// <summary>
    /// Provides methods to extend the capabilities of certain data I/O classes in this library.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Reads a variable length unsigned 32-bit integer from the stream of a <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/> to read the data from.</param>
        /// <returns>The variable length unsigned 32-bit integer read from the stream.</returns>
        public static uint ReadVariableLengthUInt32(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            uint result = reader.ReadByte(); //Read the first byte.
            int count = 1; //Every int32 will be at least one byte.
            bool c2 = (result & 0x01) != 0;
            bool c3 = (result & 0x02) != 0;
            bool c4 = (result & 0x04) != 0;

            if (c2) {
                count++; //There is a 2nd byte.
                if (c3) {
                    count++; //There is a 3rd byte.
                    if (c4) count++; //There is a 4th byte.
                }
            }

            for (int i = 1; i < count; i++) {
                result |= ((uint)reader.ReadByte()) << (i * 8); //Merge all bytes into an uint32.
            }

            return result >> Math.Min(count, 3);
        }

        /// <summary>
        /// Writes a variable length unsigned 32-bit integer to the stream of a <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter"/> to write the data to.</param>
        /// <param name="val">The variable length unsigned 32-bit integer to write.</param>
        /// <exception cref="ArgumentNullException">The <see cref="BinaryWriter"/> is null.</exception>
        /// <exception cref="ArgumentException">The specified value cannot be greater than 0x1FFFFFFF (536870911).</exception>
        public static void WriteVariableLength(this BinaryWriter writer, uint val) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            else if (val > 0x1FFFFFFF) throw new ArgumentException("The specified value cannot be greater than 536870911.", nameof(val));

            int count;
            if (val < 0x80) count = 1;
            else if (val < 0x4000) count = 2;
            else if (val < 0x200000) count = 3;
            else count = 4;

            //Prep this val to be written.
            val <<= Math.Min(count, 3); 
            switch (count) {
                case 2:
                    val |= 0x01;
                    break;
                case 3:
                    val |= 0x03;
                    break;
                case 4:
                    val |= 0x07;
                    break;
            }

            for (int i = 0; i < count; i++) {
                writer.Write((byte)(val >> (i * 8)));
            }
        }

        /// <summary>
        /// Gets the number of bytes required to encode the specified 32-bit integer as a variable length number.
        /// </summary>
        /// <param name="val">The 32-bit integer to check.</param>
        /// <returns>The amount of bytes (1 to 4) required to encode the integer as a variable length number.</returns>
        /// <exception cref="ArgumentException">The specified value cannot be greater than 0x1FFFFFFF (536870911).</exception>
        public static int GetVariableLengthBytes(this uint val) {
            if (val > 0x1FFFFFFF) throw new ArgumentException("The specified value cannot be greater than 536870911.", nameof(val));

            if (val < 0x80) return 1;
            else if (val < 0x4000) return 2;
            else if (val < 0x200000) return 3;
            else return 4;
        }
    }
}
