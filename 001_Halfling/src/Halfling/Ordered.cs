using System;
using System.Collections.Generic;

namespace Halfling
{
    /// <summary>
    /// A value paired with an order.
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of the value.
    /// </typeparam>
    /// <typeparam name="TOrder">
    /// The type of the order.
    /// </typeparam>
    [Serialization.SerializeContent(Explicit = true)]
    public struct Ordered<TValue, TOrder> : IEquatable<Ordered<TValue, TOrder>>, IComparable<Ordered<TValue, TOrder>>
    {
        #region Properties


        [Serialization.Serialize]
        public TValue Value { get; set; }

        [Serialization.Serialize]
        public TOrder Order { get; set; }

        #endregion
        #region Constructors


        /// <summary>
        /// Initializes a new <see cref="Ordered{TValue,TOrder}"/>.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="order">
        /// The order.
        /// </param>
        public Ordered(TValue value, TOrder order)
            : this()
        {
            Value = value;
            Order = order;
        }

        #endregion
        #region IEquatable<Ordered<TValue,TOrder>> members

        /// <summary>
        /// Determines whether another value is equal to this one.
        /// </summary>
        /// <param name="other">
        /// The other value.
        /// </param>
        /// <returns>
        /// True if the values are equal, otherwise false.
        /// </returns>
        public bool Equals(Ordered<TValue, TOrder> other)
        {
            return EqualityComparer<TValue>.Default.Equals(Value, other.Value) &&
                EqualityComparer<TOrder>.Default.Equals(Order, other.Order);
        }

        #endregion
        #region System.Object Overrides

        /// <inherit-doc />
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            return obj is Ordered<TValue, TOrder> && Equals((Ordered<TValue, TOrder>)obj);
        }

        /// <inherit-doc />
        public override int GetHashCode()
        {
            unchecked
            {
                return (EqualityComparer<TValue>.Default.GetHashCode(Value) * 397) ^
                    EqualityComparer<TOrder>.Default.GetHashCode(Order);
            }
        }

        /// <inherit-doc />
        public int CompareTo(Ordered<TValue, TOrder> other)
        {
            return Comparer<TOrder>.Default.Compare(Order, other.Order);
        }

        /// <inherit-doc />
        public override string ToString()
        {
            return String.Format("{0}: {1}, {2}: {3}", nameof(Value), Value, nameof(Order), Order);
        }

        #endregion
    }
}
