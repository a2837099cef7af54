/*
 * Range<T> holds an inclusive minimum and maximum, compares ranges by Min and then by Max, and
 * clamps values into the range. It reads and writes itself as ObjectText in several shapes. A
 * single field node means one value used for both ends. A list node holds one or two elements. A
 * group node has either a Value entry or separate Min and Max entries. When written, a range whose
 * ends are equal can stay a single field, and reading that field back sets both ends, so the value
 * survives a round trip. An implicit conversion turns a plain T into a range with equal ends.
 */
using System;
using System.Collections.Generic;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling
{
    /// <summary>
    /// A min and max value.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial struct Range<T>
        : IComparable,
          IBaseContentDeserializable<ObjectTextSerializer, IOTNode>,
          IBaseSerializable<ObjectTextSerializer, IOTNode>
    {
        #region Properties

        /// <summary>
        /// Gets a boolean indicating if the value is ranged.
        /// </summary>
        public bool IsRanged
        {
            // With two arguments this resolves to the static object.Equals, so a range whose ends
            // are both null counts as not ranged.
            get => !Equals(Min, Max);
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="Range{T}"/>.
        /// </summary>
        /// <param name="min">
        /// The smallest value.
        /// </param>
        /// <param name="max">
        /// The largest value.
        /// </param>
        public Range(T min, T max)
            : this()
        {
            // The chained this() zero-initializes the struct first, which is what lets the
            // property setters run inside a struct constructor.
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Initializes a new <see cref="Range{T}"/>.
        /// </summary>
        /// <param name="value">
        /// The value of the range.
        /// </param>
        public Range(T value)
            : this(value, value)
        {
        }

        #endregion
        #region Members

        /// <summary>
        /// Clamps a value to within this range.
        /// </summary>
        /// <param name="value">
        /// The value to clamp.
        /// </param>
        public T Clamp(T value)
        {
            // The value is first raised to at least Min and then lowered to at most Max: with Min
            // 2 and Max 5, 7 gives 5, 1 gives 2 and 3 stays 3.
            return GenericMath<T>.Min(GenericMath<T>.Max(value, Min), Max);
        }

        #endregion
        #region IEquatable<Range<T>> members

        /// <summary>
        /// Determines whether this value is equal to another.
        /// </summary>
        /// <param name="other">
        /// The other value.
        /// </param>
        /// <returns>
        /// True if the values are equal, otherwise false.
        /// </returns>
        public bool Equals(Range<T> other)
        {
            // Each end is compared with the static object.Equals, so null ends match each other.
            return Equals(Min, other.Min) && Equals(Max, other.Max);
        }

        #endregion
        #region System.Object Overrides

        /// <inherit-doc />
        public override bool Equals(object obj)
        {
            return obj is Range<T> && Equals((Range<T>)obj);
        }

        /// <inherit-doc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplication binds tighter than XOR, so this is (minHash * 397) ^ maxHash,
                // with a null end counting as 0.
                return (Min?.GetHashCode() ?? 0) * 397 ^ (Max?.GetHashCode() ?? 0);
            }
        }

        #endregion
        #region IComparable members

        int IComparable.CompareTo(object obj)
        {
            // Unboxing casts the argument directly, so passing null or any object that is not a
            // Range<T> throws instead of returning an order.
            return CompareTo((Range<T>)obj);
        }

        #endregion
        #region IComparable<Range<T>> members

        public int CompareTo(Range<T> other)
        {
            // Min decides first and Max only breaks ties: {1, 5} sorts after {1, 3}, and {0, 9}
            // sorts before both.
            int comp = Comparer<T>.Default.Compare(Min, other.Min);
            if (comp != 0)
                return comp;
            return Comparer<T>.Default.Compare(Max, other.Max);
        }

        #endregion
        #region System.Object Overrides

        /// <inherit-doc />
        public override string ToString()
        {
            // The doubled braces give literal braces, producing text such as "{Min: 1, Max: 5}".
            return String.Format("{{{0}: {1}, {2}: {3}}}", nameof(Min), Min, nameof(Max), Max);
        }

        #endregion
        #region ISerializable members

        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node,
            ProgressTracker progressTracker)
        {
            // A single field can hold only one value, so a range with different ends turns a field
            // node into a group node before writing.
            if (IsRanged)
            {
                if (node is OTFieldNode)
                    node = OTGroupNode.Replace(node);
            }
            // This branch is reached only when Min equals Max, so writing Min alone loses nothing.
            if (node is OTFieldNode)
                s.Write(node, Min);
            else if (node is OTListNode)
            {
                // A list node always receives both ends at index 0 and index 1, even when they are
                // equal.
                s.Write(((OTListNode)node)[0], Min);
                s.Write(((OTListNode)node)[1], Max);
            }
            else
            {
                // Any other node is converted into a group so that Min and Max can be written as
                // named children.
                if (!(node is OTGroupNode))
                    node = OTGroupNode.Replace(node);
                s.WriteToPath(node, nameof(Min), Min);
                s.WriteToPath(node, nameof(Max), Max);
            }
        }

        #endregion
        #region IContentDeserializable members

        void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s,
            IOTNode source, ProgressTracker progressTracker)
        {
            if (source is OTFieldNode)
            {
                Min = s.Read<T>(source);
                // A bare field yields a range whose ends are equal, which mirrors how WriteTo
                // stores such a range.
                Max = Min;
            }
            else if (source is OTListNode)
            {
                var list = (OTListNode)source;
                // A one-element list such as [4] gives {4, 4}. Any count other than 1 or 2 throws.
                if (list.Count == 2)
                {
                    Min = s.Read<T>(list[0]);
                    Max = s.Read<T>(list[1]);
                }
                else if (list.Count == 1)
                {
                    Min = s.Read<T>(list[0]);
                    Max = Min;
                }
                else
                    throw new DeserializeException(String.Format(
                        "List at path \"{0}\" must have either 1 or 2 elements to deserialize a range.",
                        source.PathWithFile));
            }
            else if (source is OTGroupNode)
            {
                // A Value entry takes priority over Min and Max, and both ends take the Value.
                if (((OTGroupNode)source).Contains("Value"))
                {
                    Min = s.ReadFromPath<T>(source, "Value");
                    Max = Min;
                }
                else
                {
                    Min = s.ReadFromPath<T>(source, nameof(Min));
                    Max = s.ReadFromPath<T>(source, nameof(Max));
                }
            }
            else
                throw new DeserializeException(
                    String.Format("Unable to deserialize a Range from ObjectText node at path \"{0}\".",
                        source.PathWithFile));
        }

        #region Operator Overloading

        /// <summary>
        /// Implicitly converts from <see cref="T"/> type to a <see cref="Range{T}"/>.
        /// </summary>
        /// <param name="value">
        /// The value to convert.
        /// </param>
        public static implicit operator Range<T>(T value)
        {
            // For example, assigning 5 gives a range with Min 5 and Max 5, for which IsRanged is
            // false.
            return new Range<T>(value);
        }

        #endregion

        #endregion
    }
}
