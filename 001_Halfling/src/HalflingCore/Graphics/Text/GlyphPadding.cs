using Halfling.Geometry;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using System;

namespace Halfling.Graphics.Text
{
    /// <summary>
    /// Struct representing the space surrounding a font glyph bitmap.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial struct GlyphPadding
    {

        /// <summary>
        /// Constructs a <see cref="GlyphPadding"/> with specific padding for each side.
        /// </summary>
        /// <param name="left">The left padding.</param>
        /// <param name="top">The top padding.</param>
        /// <param name="right">The right padding.</param>
        /// <param name="bottom">The bottom padding.</param>
        public GlyphPadding(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Constructs a <see cref="GlyphPadding"/> with all sides using the same padding value.
        /// </summary>
        /// <param name="value">The padding value on all sides.</param>
        public GlyphPadding(int value)
        {
            Left = value;
            Top = value;
            Right = value;
            Bottom = value;
        }

        /// <summary>
        /// Deconstructs the padding into individual sides.
        /// </summary>
        /// <param name="left">The left padding.</param>
        /// <param name="top">The top padding.</param>
        /// <param name="right">The right padding.</param>
        /// <param name="bottom">The bottom padding.</param>
        public void Deconstruct(out float left, out float top, out float right, out float bottom)
        {
            left = Left;
            top = Top;
            right = Right;
            bottom = Bottom;
        }

        /// <summary>
        /// Extends a rectangle to cover the specified rectangle plus the padding.
        /// </summary>
        /// <param name="rect">The rectangle to add padding to.</param>
        public IntRect ExtendRect(IntRect rect)
        {
            rect.Left -= Left;
            rect.Right += Right;
            rect.Top -= Top;
            rect.Bottom += Bottom;

            return rect;
        }

        /// <summary>
        /// Removes padding from a rectangle area.
        /// </summary>
        /// <param name="rect">The rectangle to remove the padding from.</param>
        public IntRect ShrinkRect(IntRect rect)
        {
            rect.Left += Left;
            rect.Right -= Right;
            rect.Top += Top;
            rect.Bottom -= Bottom;

            return rect;
        }

        /// <summary>
        /// Includes this padding with the specified rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to bind to the padding.</param>
        public Rect ExtendRect(Rect rect)
        {
            rect.Left -= Left;
            rect.Right += Right;
            rect.Top -= Top;
            rect.Bottom += Bottom;

            return rect;
        }

        /// <summary>
        /// Removes padding from a rectangle area.
        /// </summary>
        /// <param name="rect">The rectangle to remove the padding from.</param>
        public Rect ShrinkRect(Rect rect)
        {
            rect.Left += Left;
            rect.Right -= Right;
            rect.Top += Top;
            rect.Bottom -= Bottom;

            return rect;
        }

        #region System.Object

        /// <summary>
        /// Checks if this object is the same as the specified object.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        public override bool Equals(object? obj)
            => obj is GlyphPadding b && Equals(b);

        /// <summary>
        /// Checks if this padding is the same as the specified padding.
        /// </summary>
        /// <param name="b">The padding to compare to.</param>
        public bool Equals(GlyphPadding b)
        {
            return Left.Equals(b.Left) &&
                Top.Equals(b.Top) &&
                Right.Equals(b.Right) &&
                Bottom.Equals(b.Bottom);
        }

        /// <summary>
        /// Gets the hash code of the padding.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + Left.GetHashCode();
            hash = hash * 23 + Top.GetHashCode();
            hash = hash * 23 + Right.GetHashCode();
            hash = hash * 23 + Bottom.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Gets the string representation of this object.
        /// </summary>
        public override string ToString()
        => $"{{Left={Left},Top={Top},Right={Right},Bottom={Bottom}}}";

        #endregion
        #region IBaseContentDeserializable

        void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker? progressTracker)
        {
            if (source is OTFieldNode field)
            {
                int padding = s.Read<int>(field);
                Left = padding;
                Top = padding;
                Right = padding;
                Bottom = padding;
            }
            else if (source is OTListNode list)
            {
                Left = s.Read<int>(list[0]);
                Top = s.Read<int>(list[1]);
                Right = s.Read<int>(list[2]);
                Bottom = s.Read<int>(list[3]);
            }
            else
            {
                Left = s.ReadOptionalFromPath(source, nameof(Left), 0);
                Top = s.ReadOptionalFromPath(source, nameof(Top), 0);
                Right = s.ReadOptionalFromPath(source, nameof(Right), 0);
                Bottom = s.ReadOptionalFromPath(source, nameof(Bottom), 0);
            }
        }

        #endregion
        #region Operators

        public static bool operator ==(GlyphPadding b1, GlyphPadding b2)
            => b1.Left == b2.Left &&
                b1.Top == b2.Top &&
                b1.Right == b2.Right &&
                b1.Bottom == b2.Bottom;

        public static bool operator !=(GlyphPadding b1, GlyphPadding b2)
            => b1.Left != b2.Left ||
                b1.Top != b2.Top ||
                b1.Right != b2.Right ||
                b1.Bottom != b2.Bottom;

        public static GlyphPadding operator +(GlyphPadding b1, GlyphPadding b2)
            => new GlyphPadding(b1.Left + b2.Left, b1.Top + b2.Top, b1.Right + b2.Right, b1.Bottom + b2.Bottom);

        public static GlyphPadding operator -(GlyphPadding b1, GlyphPadding b2)
            => new GlyphPadding(b1.Left - b2.Left, b1.Top - b2.Top, b1.Right - b2.Right, b1.Bottom - b2.Bottom);

        #endregion

        /// <summary>
        /// A glyph padding without any padding.
        /// </summary>
        public static readonly GlyphPadding Zero = new GlyphPadding(0);
    }
}
