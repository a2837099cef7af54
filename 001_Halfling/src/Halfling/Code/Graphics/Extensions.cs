using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection.Emit;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	/// <summary>
	/// Provides common extension methods for graphics operations.
	/// </summary>
	public static class Extensions
	{
		public static Type ToSystemType(this ShaderConstantType sct)
		{
			switch(sct)
			{
				case ShaderConstantType.Bool: return typeof(bool);
				case ShaderConstantType.Int: return typeof(int);
				case ShaderConstantType.Float: return typeof(float);
				case ShaderConstantType.Vector2D: return typeof(Vector2D);
				case ShaderConstantType.Vector3D: return typeof(Vector3D);
				case ShaderConstantType.Vector4D: return typeof(Vector4D);
				case ShaderConstantType.Color: return typeof(Color);
				case ShaderConstantType.Matrix: return typeof(Matrix);
				case ShaderConstantType.Texture: return typeof(Texture);
				default: throw new NotSupportedException(string.Format("Unknown ShaderConstantType '{0}'.", sct));
			}
		}

		public static BitmapLock Lock(this Bitmap bmp, System.Drawing.Imaging.ImageLockMode flags)
		{
			return BitmapLock.LockBitmap(bmp, flags);
		}

		public static void CopyTo(this Bitmap source, Bitmap dest, IntVector2D destLocation = default(IntVector2D))
		{
			using(var srcLock = source.Lock(ImageLockMode.ReadOnly))
			{
				using(var dstLock = dest.Lock(ImageLockMode.WriteOnly))
				{
					srcLock.CopyTo(dstLock, destLocation);
				}
			}
		}

		/// <summary>
		/// Copies the source rectangle region of a Bitmap into at the destination location in another.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="sourceRect">The region of the source to copy into the destination.</param>
		/// <param name="dest">The destination Bitmap.</param>
		/// <param name="destLocation">The location in the destination to copy the source region to.</param>
		public static void CopyTo(this Bitmap source, IntRect sourceRect, Bitmap dest, IntVector2D destLocation)
		{
			using(var srcLock = source.Lock(ImageLockMode.ReadOnly))
			{
				using(var dstLock = dest.Lock(ImageLockMode.WriteOnly))
				{
					srcLock.CopyTo(sourceRect, dstLock, destLocation);
				}
			}
		}

		/// <summary>
		/// Writes a color to a BinaryWriter.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="c">The color.</param>
		public static void Write(this BinaryWriter writer, Color c)
		{
			if(writer == null) throw new ArgumentNullException("writer");

			writer.Write(c.R);
			writer.Write(c.G);
			writer.Write(c.B);
			writer.Write(c.A);
		}

		/// <summary>
		/// Writes a color to a BinaryWriter.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="c">The color.</param>
		public static void Write(this BinaryWriter writer, IntColor c)
		{
			if(writer == null) throw new ArgumentNullException("writer");

			writer.Write(c.R);
			writer.Write(c.G);
			writer.Write(c.B);
			writer.Write(c.A);
		}

		public static Color ReadColor(this BinaryReader reader)
		{
			if(reader == null) throw new ArgumentNullException("reader");

			return new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		}

		public static IntColor ReadIntColor(this BinaryReader reader)
		{
			if(reader == null) throw new ArgumentNullException("reader");

			return new IntColor(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
		}
	}
}
