using System;
using Halfling.Geometry;
using Halfling.Mathematics;
using Halfling.Serialization;

namespace Halfling.Windows
{
    /// <summary>
    /// Encapsulates the screen resolution and refresh rate.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial struct ScreenMode : IEquatable<ScreenMode>, IComparable<ScreenMode>
    {
        /// <summary>
        /// The width and height portions of the mode, together represented as an <see cref="IntVector2D">IntVector2D</see>.
        /// The vector parameters are named X and Y, rather than width and height to aid in
        /// converting it to a vector.
        /// </summary>
        public IntVector2D Resolution
        {
            get { return new IntVector2D(Width, Height); }
            set
            {
                Width = value.X;
                Height = value.Y;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ScreenMode structure.
        /// </summary>
        /// <param name="width">The horizontal resolution of the mode.</param>
        /// <param name="height">The vertical resolution of the mode.</param>
        /// <param name="refreshRate">The refresh rate of the mode.</param>
        public ScreenMode(int width, int height, int refreshRate) : this()
        {
            Width = width;
            Height = height;
            RefreshRate = refreshRate;
        }

        /// <summary>
        /// Initializes a new instance of the ScreenMode structure.
        /// </summary>
        /// <param name="resolution">The resolution of the mode.</param>
        /// <param name="refreshRate">The refresh rate of the mode.</param>
        public ScreenMode(IntVector2D resolution, int refreshRate) : this()
        {
            Width = resolution.X;
            Height = resolution.Y;
            RefreshRate = refreshRate;
        }

        /// <summary>
        /// Checks if this mode is equal to another mode.
        /// </summary>
        /// <param name="other">The other mode.</param>
        /// <returns>True if the modes are the same; otherwise, false.</returns>
        public bool Equals(ScreenMode other)
        {
            return Width == other.Width && Height == other.Height && RefreshRate == other.RefreshRate;
        }

        /// <summary>
        /// Checks if this mode is equal to an object.
        /// </summary>
        /// <param name="obj">The other object to check.</param>
        /// <returns>True if the object is a mode and it is equal to this mode.</returns>
        public override bool Equals(object obj)
        {
            return (obj is ScreenMode && Equals((ScreenMode)obj));
        }

        /// <summary>
        /// Gets the hash code for this mode.
        /// </summary>
        /// <returns>The hash code for this mode.</returns>
        public override int GetHashCode()
        {
            int hash = Width;
            hash = hash * 397 ^ Height;
            hash = hash * 397 ^ RefreshRate;
            return hash;
        }

        /// <summary>
        /// Compares this mode to another mode.
        /// </summary>
        /// <param name="other">
        /// The mode to compare to.
        /// </param>
        /// <returns>
        /// An integer detirming the relationship between this mode and the other mode. Returns less than zero if this mode is considered smaller than the other mode,
        /// returns zero if it is considered equal to the other mode, and returns an integer greter than zero if it is considered greater than the other mode.
        /// </returns>
        public int CompareTo(ScreenMode other)
        {
            int result = Width.CompareTo(other.Width);
            if (result != 0)
                return result;
            result = Height.CompareTo(other.Height);
            if (result != 0)
                return result;
            return RefreshRate.CompareTo(other.RefreshRate);
        }

        /// <summary>
        /// Creates a string representation of this mode.
        /// </summary>
        /// <returns>A string representing the mode.</returns>
        public override string ToString()
        {
            return $"{Width} x {Height} @ {RefreshRate}hz";
        }

        /// <summary>
        /// Checks if two modes are equal.
        /// </summary>
        /// <param name="left">The left-hand operand.</param>
        /// <param name="right">The right-hand operand.</param>
        /// <returns>True if the modes are the equal; false otherwise.</returns>
        public static bool operator ==(ScreenMode left, ScreenMode right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Checks if two modes are not equal.
        /// </summary>
        /// <param name="left">The left-hand operand.</param>
        /// <param name="right">The right-hand operand.</param>
        /// <returns>True if the modes are not the equal; false otherwise.</returns>
        public static bool operator !=(ScreenMode left, ScreenMode right)
        {
            return !left.Equals(right);
        }
    }
}
