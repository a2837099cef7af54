/*
 * Holds integer margins for each side of a glyph and uses them to grow or shrink pixel and float
 * rects. Values compare by value. They can be read from object text as a single number, a
 * four-item list, or named fields.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;

namespace Halfling.Graphics.Text
{
	[ReflectiveSerialization(Explicit = true)]
	public partial struct GlyphPadding : Serialization.Base.IBaseContentDeserializable<Serialization.ObjectText.ObjectTextSerializer, IOTNode>
	{
		public static readonly GlyphPadding Zero = new GlyphPadding(0);

		public GlyphPadding(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
		public GlyphPadding(int value)
		{
			Left = value;
			Top = value;
			Right = value;
			Bottom = value;
		}

		/// <summary>
		/// The sides are widened to float for callers deconstructing into float variables.
		/// </summary>
		public void Deconstruct(out float left, out float top, out float right, out float bottom)
		{
			left = Left;
			top = Top;
			right = Right;
			bottom = Bottom;
		}

		/// <summary>
		/// Edges move outward: a span of 10..20 with Left 2 and Right 3 becomes 8..23, and
		/// ShrinkRect reverses this.
		/// </summary>
		public Geometry.IntRect ExtendRect(Geometry.IntRect rect)
		{
			rect.Left -= Left;
			rect.Right += Right;
			rect.Top -= Top;
			rect.Bottom += Bottom;
			return rect;
		}
		public Geometry.IntRect ShrinkRect(Geometry.IntRect rect)
		{
			rect.Left += Left;
			rect.Right -= Right;
			rect.Top += Top;
			rect.Bottom -= Bottom;
			return rect;
		}
		public Geometry.Rect ExtendRect(Geometry.Rect rect)
		{
			rect.Left -= Left;
			rect.Right += Right;
			rect.Top -= Top;
			rect.Bottom += Bottom;
			return rect;
		}
		public Geometry.Rect ShrinkRect(Geometry.Rect rect)
		{
			rect.Left += Left;
			rect.Right -= Right;
			rect.Top += Top;
			rect.Bottom -= Bottom;
			return rect;
		}

		public override bool Equals(object obj) => obj is GlyphPadding b && Equals(b);
		public bool Equals(GlyphPadding b) => Left.Equals(b.Left) && Top.Equals(b.Top) && Right.Equals(b.Right) && Bottom.Equals(b.Bottom);
		/// <summary>
		/// unchecked lets the multiply-add wrap instead of throwing inside a checked context.
		/// </summary>
		public override int GetHashCode()
		{
			var hc = 17;
			hc = unchecked(hc * 23 + Left.GetHashCode());
			hc = unchecked(hc * 23 + Top.GetHashCode());
			hc = unchecked(hc * 23 + Right.GetHashCode());
			hc = unchecked(hc * 23 + Bottom.GetHashCode());
			return hc;
		}
		public override string ToString() => $"{{{nameof(Left)}={Left},{nameof(Top)}={Top},{nameof(Right)}={Right},{nameof(Bottom)}={Bottom}}}";

		/// <summary>
		/// A single value applies to all four sides. A list is read from its first four items in
		/// Left, Top, Right, Bottom order. Any other node reads named fields, each defaulting to 0
		/// when absent.
		/// </summary>
		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker)
		{
			if (source is OTFieldNode f)
			{
				var v = s.Read<int>(f);
				Left = v;
				Top = v;
				Right = v;
				Bottom = v;
			}
			else if (source is OTListNode l)
			{
				Left = s.Read<int>(l[0]);
				Top = s.Read<int>(l[1]);
				Right = s.Read<int>(l[2]);
				Bottom = s.Read<int>(l[3]);
			}
			else
			{
				Left = s.ReadOptionalFromPath(source, nameof(Left), 0);
				Top = s.ReadOptionalFromPath(source, nameof(Top), 0);
				Right = s.ReadOptionalFromPath(source, nameof(Right), 0);
				Bottom = s.ReadOptionalFromPath(source, nameof(Bottom), 0);
			}
		}

		/// <summary>
		/// Operators work side by side; for example, padding 3 plus (1,0,1,0) gives (4,3,4,3).
		/// </summary>
		public static bool operator ==(GlyphPadding b1, GlyphPadding b2) => b1.Left == b2.Left && b1.Top == b2.Top && b1.Right == b2.Right && b1.Bottom == b2.Bottom;
		public static bool operator !=(GlyphPadding b1, GlyphPadding b2) => !(b1.Left == b2.Left && b1.Top == b2.Top && b1.Right == b2.Right && b1.Bottom == b2.Bottom);
		public static GlyphPadding operator +(GlyphPadding b1, GlyphPadding b2)
			=> new GlyphPadding(b1.Left + b2.Left, b1.Top + b2.Top, b1.Right + b2.Right, b1.Bottom + b2.Bottom);
		public static GlyphPadding operator -(GlyphPadding b1, GlyphPadding b2)
			=> new GlyphPadding(b1.Left - b2.Left, b1.Top - b2.Top, b1.Right - b2.Right, b1.Bottom - b2.Bottom);
	}
}
