using System;
using System.Globalization;

namespace Halfling.Graphics
{
	/// <summary>
	/// A color with a float per channel, nominally in [0, 1].
	/// </summary>
	public partial struct Color : IEquatable<Color>
	{
		#region Static Values

		/// <summary>
		/// Transparent black (all channels 0).
		/// </summary>
		public static readonly Color Zero = new Color(0f, 0f, 0f, 0f);
		/// <summary>
		/// Transparent black.
		/// </summary>
		public static readonly Color Transparent = new Color(0f, 0f, 0f, 0f);
		/// <summary>
		/// White with zero alpha.
		/// </summary>
		public static readonly Color TransparentWhite = new Color(1f, 1f, 1f, 0f);
		public static readonly Color White = new Color(1f, 1f, 1f, 1f);
		public static readonly Color Black = new Color(0f, 0f, 0f, 1f);
		public static readonly Color Gray = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static readonly Color Red = new Color(1f, 0f, 0f, 1f);
		public static readonly Color Green = new Color(0f, 1f, 0f, 1f);
		public static readonly Color Blue = new Color(0f, 0f, 1f, 1f);
		public static readonly Color Yellow = new Color(1f, 1f, 0f, 1f);
		public static readonly Color Cyan = new Color(0f, 1f, 1f, 1f);
		public static readonly Color Magenta = new Color(1f, 0f, 1f, 1f);

		#endregion

		#region Fields

		/// <summary>
		/// The red channel.
		/// </summary>
		public float R;
		/// <summary>
		/// The green channel.
		/// </summary>
		public float G;
		/// <summary>
		/// The blue channel.
		/// </summary>
		public float B;
		/// <summary>
		/// The alpha channel.
		/// </summary>
		public float A;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a color from its four channels.
		/// </summary>
		public Color(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// Creates an opaque color from three channels.
		/// </summary>
		public Color(float r, float g, float b)
			: this(r, g, b, 1f)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// The color packed as 0xAARRGGBB (channels clamped to [0, 1]).
		/// </summary>
		public int ToArgb()
		{
			return ((IntColor)this).ToArgb();
		}

		/// <summary>
		/// The color as a <see cref="System.Drawing.Color"/>.
		/// </summary>
		public System.Drawing.Color ToSystemColor()
		{
			return (System.Drawing.Color)this;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && Equals((Color)obj);
		}

		public bool Equals(Color c)
		{
			return R == c.R && G == c.G && B == c.B && A == c.A;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int h = R.GetHashCode();
				h = (h * 397) ^ G.GetHashCode();
				h = (h * 397) ^ B.GetHashCode();
				return (h * 397) ^ A.GetHashCode();
			}
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{{R={0},G={1},B={2},A={3}}}", R, G, B, A);
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Interpolates linearly between two colors; <paramref name="t"/> is clamped to [0, 1].
		/// </summary>
		public static Color Lerp(Color from, Color to, float t)
		{
			t = t < 0f ? 0f : (t > 1f ? 1f : t);
			return new Color(
				from.R + (to.R - from.R) * t,
				from.G + (to.G - from.G) * t,
				from.B + (to.B - from.B) * t,
				from.A + (to.A - from.A) * t);
		}

		/// <summary>
		/// Creates an opaque color from 0..255 channel values.
		/// </summary>
		public static Color FromArgb(int r, int g, int b)
		{
			return FromArgb(255, r, g, b);
		}

		/// <summary>
		/// Creates a color from 0..255 channel values.
		/// </summary>
		public static Color FromArgb(int a, int r, int g, int b)
		{
			return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		}

		/// <summary>
		/// Creates a color from hue (degrees, wrapped to [0, 360)), saturation, value and alpha (each in [0, 1]).
		/// </summary>
		public static Color FromHSVA(float hue, float saturation, float value, float alpha)
		{
			hue = Mathx.Wrap(hue, 0f, 360f);
			float c = value * saturation;
			float h = hue / 60f;
			float x = c * (1f - Math.Abs(h % 2f - 1f));
			float r, g, b;
			if (h < 1f) { r = c; g = x; b = 0f; }
			else if (h < 2f) { r = x; g = c; b = 0f; }
			else if (h < 3f) { r = 0f; g = c; b = x; }
			else if (h < 4f) { r = 0f; g = x; b = c; }
			else if (h < 5f) { r = x; g = 0f; b = c; }
			else { r = c; g = 0f; b = x; }
			float m = value - c;
			return new Color(r + m, g + m, b + m, alpha);
		}

		#endregion

		#region Operators

		public static bool operator ==(Color a, Color b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Color a, Color b)
		{
			return !a.Equals(b);
		}

		public static Color operator *(Color a, Color b)
		{
			return new Color(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
		}

		public static Color operator *(Color c, float f)
		{
			return new Color(c.R * f, c.G * f, c.B * f, c.A * f);
		}

		public static Color operator *(float f, Color c)
		{
			return new Color(c.R * f, c.G * f, c.B * f, c.A * f);
		}

		public static Color operator /(Color c, float f)
		{
			return new Color(c.R / f, c.G / f, c.B / f, c.A / f);
		}

		public static Color operator +(Color a, Color b)
		{
			return new Color(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);
		}

		public static Color operator -(Color a, Color b)
		{
			return new Color(a.R - b.R, a.G - b.G, a.B - b.B, a.A - b.A);
		}

		public static implicit operator Color(IntColor c)
		{
			return new Color(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
		}

		public static explicit operator IntColor(Color c)
		{
			return new IntColor(ToByte(c.R), ToByte(c.G), ToByte(c.B), ToByte(c.A));
		}

		public static explicit operator System.Drawing.Color(Color c)
		{
			return System.Drawing.Color.FromArgb(ToByte(c.A), ToByte(c.R), ToByte(c.G), ToByte(c.B));
		}

		public static implicit operator Color(System.Drawing.Color c)
		{
			return new Color(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
		}

		private static byte ToByte(float v)
		{
			if (v <= 0f)
				return 0;
			if (v >= 1f)
				return 255;
			return (byte)(v * 255f + 0.5f);
		}

		#endregion
	}
}
