using System;

namespace Halfling.Graphics.Text
{
	/// <summary>Identifies a caret location between two text characters.</summary>
	public partial struct CaretLocation
	{
		/// <summary>Which character to the caret directly points towards.</summary>
		public CharSide Side { get; }
		/// <summary>The index of the character that the caret is next to. Depending on which side this 
		/// is, this may point to the character before, after, or directly to the caret.</summary>
		public int Index { get; }

		/// <summary>The index of the character directly after the caret. Equal to <see cref="Index"/>
		/// if <see cref="Side"/> is <see cref="CharSide.Left"/> and <c><see cref="Index"/> + 1</c> if
		/// <see cref="Side"/> is <see cref="CharSide.Right"/>.</summary>
		public int NextCharIndex
		{
			get
			{
				switch (Side)
				{
					case CharSide.Left: return Index;
					case CharSide.Right: return Index + 1;
					default: throw new NotSupportedException($"Unknown {nameof(CharSide)} '{Side}'.");
				}
			}
		}
		/// <summary>The index of the character directly before the caret. Equal to <c><see cref="Index"/> - 1</c>
		/// if <see cref="Side"/> is <see cref="CharSide.Left"/> and <see cref="Index"/> if <see cref="Side"/> is
		/// <see cref="CharSide.Right"/>.</summary>
		public int PrevCharIndex
		{
			get
			{
				switch (Side)
				{
					case CharSide.Left: return Index - 1;
					case CharSide.Right: return Index;
					default: throw new NotSupportedException($"Unknown {nameof(CharSide)} '{Side}'.");
				}
			}
		}

		public CaretLocation(int index, CharSide side)
		{
			Index = index;
			Side = side;
		}

		public override bool Equals(object obj)
		{
			return obj is CaretLocation cl && Equals(cl);
		}
		public bool Equals(CaretLocation other) { return Index == other.Index && Side == other.Side; }
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				hash = hash * 23 + Index.GetHashCode();
				hash = hash * 23 + Side.GetHashCode();
				return hash;
			}
		}
		/// <summary>Compares by the character's index first, then by side, both in reverse order.</summary>
		public int CompareTo(CaretLocation other)
		{
			int indexDiff = other.Index - Index;
			if (indexDiff != 0) return indexDiff;

			return (int)other.Side - (int)Side;
		}
		public override string ToString() => $"{{{Index} {Side}}}";
		public static bool operator ==(CaretLocation cl1, CaretLocation cl2) => cl1.Equals(cl2);
		public static bool operator !=(CaretLocation cl1, CaretLocation cl2) => !cl1.Equals(cl2);
	}
}
