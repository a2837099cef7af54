using System;
using Halfling.Geometry;
using Halfling.Serialization;

namespace Halfling.Windows
{
	/// <summary>
	/// Describes a screen modes video output resolution, and refresh rate.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial struct ScreenMode : IComparable<ScreenMode>, IEquatable<ScreenMode>
	{
		#region Properties

		/// <summary>
		/// Gets or sets the <see cref="IntVector2D"/> of this <see cref="ScreenMode"/>, a combination of
		/// the <see cref="Width"/> and <see cref="Height"/> values. 
		/// </summary>
		public IntVector2D Resolution
		{
			get{return new IntVector2D(Width, Height);}
			set
			{
				this.Width = value.X;
				this.Height = value.Y;
			}
		}

		#endregion

		#region Constructor

		static ScreenMode()
		{
			Default = default(ScreenMode);
		}

		/// <summary>
		/// Creates a new <see cref="ScreenMode"/> instance.
		/// </summary>
		/// <param name="width">The width, in pixels, of this <see cref="ScreenMode"/>.</param>
		/// <param name="height">The height, in pixels, of this <see cref="ScreenMode"/>.</param>
		/// <param name="refreshRate">The refresh rate, in hertz, of this <see cref="ScreenMode"/>.</param>
		public ScreenMode(int width, int height, int refreshRate)
		{
			this.Width = width;
			this.Height = height;
			this.RefreshRate = refreshRate;
		}

		/// <summary>
		/// Creates a new <see cref="ScreenMode"/> instance.
		/// </summary>
		/// <param name="resolution">The resolution (width and height) of this <see cref="ScreenMode"/>.</param>
		/// <param name="refreshRate">The refresh rate, in hertz, of this <see cref="ScreenMode"/>.</param>
		public ScreenMode(IntVector2D resolution, int refreshRate)
		{
			this.Width = resolution.X;
			this.Height = resolution.Y;
			this.RefreshRate = refreshRate;
		}

		#endregion

		#region IEquatable Implementation

		/// <summary>
		/// Checks to see if this <see cref="ScreenMode"/> is logically equal to another <see cref="ScreenMode"/> instance.
		/// </summary>
		/// <param name="other">The value to compare against.</param>
		public bool Equals(ScreenMode other)
		{
			return this.Width == other.Width && this.Height == other.Height && this.RefreshRate == other.RefreshRate;
		}

		#endregion

		#region Overridden From Object

		/// <summary>
		/// Checks to see if this <see cref="ScreenMode"/> is equal to another instance of an object.
		/// </summary>
		/// <param name="obj">The value to compare against.</param>
		public override bool Equals(object obj)
		{
			if (!(obj is ScreenMode)) return false;

			var other = (ScreenMode) obj;

			return Equals(other);
		}

		/// <summary>
		/// Gets the hash code of this <see cref="ScreenMode"/> instance.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = this.Width;
				hashCode = (hashCode * 397) ^ this.Height;
				hashCode = (hashCode * 397) ^ this.RefreshRate;
				return hashCode;
			}
		}

		#endregion

		#region IComparable Implementation

		public int CompareTo(ScreenMode other)
		{
			var result = Width.CompareTo(other.Width);
			if (result != 0)
				return result;

			result = Height.CompareTo(other.Height);
			if (result != 0)
				return result;

			return RefreshRate.CompareTo(other.RefreshRate);
		}

		#endregion

		#region Member Functopms

		/// <summary>
		/// Returns a human-readable string representation of this <see cref="ScreenMode"/> instance value.
		/// </summary>
		public override string ToString()
		{
			return $"{Width} x {Height} @ {RefreshRate}hz";
		}

		#endregion

		#region Operator Overloads

		/// <summary>
		/// Checks to see if the values of the left hand side parameter and the right hand side parameter are logically equal.
		/// </summary>
		/// <param name="left">The left hand side parameter.</param>
		/// <param name="right">The right hand side parameter.</param>
		public static bool operator ==(ScreenMode left, ScreenMode right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Checks to see if the values of the left hand side parameter and the right hand side parameter are logically not equal.
		/// </summary>
		/// <param name="left">The left hand side parameter.</param>
		/// <param name="right">The right hand side parameter.</param>
		public static bool operator !=(ScreenMode left, ScreenMode right)
		{
			return !left.Equals(right);
		}

		#endregion
	}
}
