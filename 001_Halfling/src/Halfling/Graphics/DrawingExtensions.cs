using System.IO;
using Halfling.Geometry;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;

namespace Halfling.Graphics
{
	public static partial class Extensions
	{
		/// <summary>
		/// Writes a <see cref="Color"/> to this stream and advances the current position of the stream by sixteen bytes.
		/// </summary>
		/// <param name="writer">The binary writer.</param>
		/// <param name="c">The <see cref="Color"/> to write.</param>
		public static void Write(this BinaryWriter writer, Color c)
		{
			if (writer == null)
				throw new System.ArgumentNullException(nameof(writer));

			writer.Write(c.R);
			writer.Write(c.G);
			writer.Write(c.B);
			writer.Write(c.A);
		}

		/// <summary>
		/// Writes an <see cref="IntColor"/> to this stream and advances the current position of the stream by four bytes.
		/// </summary>
		/// <param name="writer">The binary writer.</param>
		/// <param name="c">The <see cref="IntColor"/> to write.</param>
		public static void Write(this BinaryWriter writer, IntColor c)
		{
			if (writer == null)
				throw new System.ArgumentNullException(nameof(writer));

			writer.Write(c.R);
			writer.Write(c.G);
			writer.Write(c.B);
			writer.Write(c.A);
		}

		/// <summary>
		/// Reads a <see cref="Color"/> from this stream and advances the current position of the stream by sixteen bytes.
		/// </summary>
		/// <param name="reader">The binary reader.</param>
		/// <returns>
		/// A <see cref="Color"/>.
		/// </returns>
		public static Color ReadColor(this BinaryReader reader)
		{
			if (reader == null)
				throw new System.ArgumentNullException(nameof(reader));

			return new Color(
				reader.ReadSingle(),
				reader.ReadSingle(),
				reader.ReadSingle(),
				reader.ReadSingle()
			);
		}

		/// <summary>
		/// Reads a <see cref="IntColor"/> from this stream and advances the current position of the stream by four bytes.
		/// </summary>
		/// <param name="reader">The binary reader.</param>
		/// <returns>
		/// An <see cref="IntColor"/>.
		/// </returns>
		public static IntColor ReadIntColor(this BinaryReader reader)
		{
			if (reader == null)
				throw new System.ArgumentNullException(nameof(reader));

			return new IntColor(
				reader.ReadByte(),
				reader.ReadByte(),
				reader.ReadByte(),
				reader.ReadByte()
			);
		}
	}
}
