using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Halfling.Graphics
{
	/// <summary>
	/// A 32-bit color with one byte per channel. In memory the channels lie in B, G, R, A order, which is the
	/// layout of a 32bpp ARGB bitmap pixel (and of a BGRA texture texel) on a little-endian machine.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public partial struct IntColor : IEquatable<IntColor>
	{
		#region Static Values

		/// <summary>
		/// Transparent black (all channels 0).
		/// </summary>
		public static readonly IntColor Zero = new IntColor(0, 0, 0, 0);
		/// <summary>
		/// Opaque black.
		/// </summary>
		public static readonly IntColor Black = new IntColor(0, 0, 0, 255);
		/// <summary>
		/// Opaque white.
		/// </summary>
		public static readonly IntColor White = new IntColor(255, 255, 255, 255);

		#endregion

		#region Fields

		/// <summary>
		/// The blue channel.
		/// </summary>
		public byte B;
		/// <summary>
		/// The green channel.
		/// </summary>
		public byte G;
		/// <summary>
		/// The red channel.
		/// </summary>
		public byte R;
		/// <summary>
		/// The alpha channel.
		/// </summary>
		public byte A;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a color from its four channels.
		/// </summary>
		public IntColor(byte r, byte g, byte b, byte a)
		{
			B = b;
			G = g;
			R = r;
			A = a;
		}

		/// <summary>
		/// Creates an opaque color from three channels.
		/// </summary>
		public IntColor(byte r, byte g, byte b)
			: this(r, g, b, 255)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// The color packed as 0xAARRGGBB.
		/// </summary>
		public int ToArgb()
		{
			return (A << 24) | (R << 16) | (G << 8) | B;
		}

		/// <summary>
		/// The color packed as 0xAARRGGBB.
		/// </summary>
		public uint ToUInt32()
		{
			return (uint)ToArgb();
		}

		/// <summary>
		/// Creates a color from a 0xAARRGGBB value.
		/// </summary>
		public static IntColor FromArgb(int argb)
		{
			return new IntColor((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));
		}

		public override bool Equals(object obj)
		{
			return obj is IntColor && Equals((IntColor)obj);
		}

		public bool Equals(IntColor c)
		{
			return R == c.R && G == c.G && B == c.B && A == c.A;
		}

		public override int GetHashCode()
		{
			return ToArgb();
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{{R={0},G={1},B={2},A={3}}}", R, G, B, A);
		}

		#endregion

		#region Operators

		public static bool operator ==(IntColor a, IntColor b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(IntColor a, IntColor b)
		{
			return !a.Equals(b);
		}

		public static implicit operator System.Drawing.Color(IntColor c)
		{
			return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
		}

		public static implicit operator IntColor(System.Drawing.Color c)
		{
			return new IntColor(c.R, c.G, c.B, c.A);
		}

		#endregion
	}
}
