/*
 * Represents a caret position as a character index plus the side of that character the caret sits
 * on. Next/previous character indices are derived from these two values, and equality, hashing and
 * comparison also use only them.
 */
namespace Halfling.Graphics.Text
{
    public partial struct CaretLocation
    {

        /// <summary>
        /// For {3 Left} this is 3 and for {3 Right} it is 4. So {3 Right} and {4 Left} refer to the
        /// same gap between characters, yet they compare unequal.
        /// </summary>
        public int NextCharIndex
        {
            get
            {
                switch (Side)
                {
                    case CharSide.Left:
                        return Index;
                    case CharSide.Right:
                        return Index + 1;
                    default:
                        // Side values other than Left and Right throw instead of falling back to a
                        // default.
                        throw new System.NotSupportedException($"Unknown {nameof(CharSide)} '{Side}'.");
                }
            }
        }

        public int PrevCharIndex
        {
            get
            {
                switch (Side)
                {
                    case CharSide.Left:
                        // At {0 Left} this yields -1, so callers must range-check the result
                        // before indexing text.
                        return Index - 1;
                    case CharSide.Right:
                        return Index;
                    default:
                        throw new System.NotSupportedException($"Unknown {nameof(CharSide)} '{Side}'.");
                }
            }
        }


        public CaretLocation(int index, CharSide side)
        {
            Index = index;
            Side = side;
        }

        #region System.Object

        public override bool Equals(object? obj) 
            =>  obj is CaretLocation cl && Equals(cl);

        public bool Equals(CaretLocation other)
        {
            return Index == other.Index && 
                Side == other.Side;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + Index.GetHashCode();
            hash = hash * 23 + Side.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Compares by index first, then by the numeric value of Side. The result is other minus
        /// this, so this index 2 against other index 5 returns 3, a positive value.
        /// </summary>
        public int CompareTo(CaretLocation other)
        {
            int comp = other.Index - Index;
            if (comp != 0)
                return comp;

            return (int)other.Side - (int)Side;
        }

        public override string ToString()
            => $"{{{Index} {Side}}}";

        #endregion
        #region Operator

        public static bool operator ==(CaretLocation cl1, CaretLocation cl2)
            => cl1.Equals(cl2);

        public static bool operator !=(CaretLocation cl1, CaretLocation cl2)
            => !cl1.Equals(cl2);

        #endregion

    }
}
