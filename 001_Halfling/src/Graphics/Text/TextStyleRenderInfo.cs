using System;
using System.Drawing;

using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Collections;

namespace Halfling.Graphics.Text
{
    /// <summary>
    /// Represents the location of a caret relative to a character within text.
    /// </summary>
    public partial struct CaretLocation
    {
        /// <summary>
        /// The index of the character to the right of this caret, or the length of the text if this caret is at the end of the text.
        /// </summary>
        public int NextCharIndex
        {
            get
            {
                switch (this.Side)
                {
                    case CharSide.Left:
                        return Index;
                    case CharSide.Right:
                        return Index + 1;
                    default:
                        throw new NotSupportedException(string.Format("Unknown {0} '{1}'.", nameof(CharSide), this.Side));
                }
            }
        }
        /// <summary>
        /// The index of the character to the left of this caret, or -1 if this caret is at the beginning.
        /// </summary>
        public int PrevCharIndex
        {
            get
            {
                switch (this.Side)
                {
                    case CharSide.Left:
                        return Index - 1;
                    case CharSide.Right:
                        return Index;
                    default:
                        throw new NotSupportedException(string.Format("Unknown {0} '{1}'.", nameof(CharSide), this.Side));
                }
            }
        }
        /// <summary>
        /// Creates a new instance of CaretLocation.
        /// </summary>
        /// <param name="index">Specifies the index of the character relative to the caret.</param>
        /// <param name="side">Specifies the side of the character the caret is on.</param>
        public CaretLocation(int index, CharSide side)
        {
            this.Index = index;
            this.Side = side;
        }
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is CaretLocation && Equals((CaretLocation)obj);
        }
        /// <inheritdoc />
        public bool Equals(CaretLocation other)
        {
            return this.Index == other.Index &&
                   this.Side == other.Side;
        }
        /// <inheritdoc />
        public override int GetHashCode()
        {
            int result = 17;
            result = result * 23 + Index.GetHashCode();
            result = result * 23 + ((int)Side).GetHashCode();
            return result;
        }
        /// <summary>
        /// Compares to CaretLocations so that carets are arranged in descending order rather than ascending order.
        /// </summary>
        /// <param name="other">The CaretLocation to compare this CaretLocation to.</param>
        /// <returns>A positive value if <paramref name="other"/> comes before this caret, a negative value if <paramref name="other"/> comes after this caret, or <c>0</c> if they are equal.</returns>
        public int CompareTo(CaretLocation other)
        {
            var result = other.Index - Index;
            if (result != 0)
                return result;
            return (int)other.Side - (int)this.Side;
        }
        /// <inheritdoc />
        public override string ToString()
        {
            return $"{{{Index} {Side}}}";
        }
        /// <summary>
        /// Compares two CaretLocations for equality.
        /// </summary>
        /// <param name="cl1">The first CaretLocation to compare.</param>
        /// <param name="cl2">The second CaretLocation to compare.</param>
        /// <returns><c>true</c> if the indexes and sides of both CaretLocations are equal; <c>false</c> if otherwise.</returns>
        public static bool operator ==(CaretLocation cl1, CaretLocation cl2)
        {
            return cl1.Equals(cl2);
        }
        /// <summary>
        /// Compares two CaretLocations for inequality.
        /// </summary>
        /// <param name="cl1">The first CaretLocation to compare.</param>
        /// <param name="cl2">The second CaretLocation to compare.</param>
        /// <returns><c>false</c> if the indexes and sides of both CaretLocations are equal; <c>true</c> if otherwise.</returns>
        public static bool operator !=(CaretLocation cl1, CaretLocation cl2)
        {
            return !cl1.Equals(cl2);
        }
    }
}
