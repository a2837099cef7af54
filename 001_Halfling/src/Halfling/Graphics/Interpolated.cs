/*
 * Keeps a pair of values, previous and current, so a caller can blend between them with Lerp.
 * Update shifts the current value into Previous before storing the new one. Lerp passes the pair
 * and a factor to GenericMath<T>.Lerp. Implicit conversions let the struct stand in for a plain T,
 * either by reading Current or by wrapping a value in both slots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Halfling.Graphics
{
    public struct Interpolated<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public T Current;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public T Previous;

        /// <summary>
        /// Both slots start equal, so until the first Update there is no differing history to blend
        /// across.
        /// </summary>
        public Interpolated(T value)
        {
            Current = value;
            Previous = value;
        }

        public Interpolated(T current, T previous)
        {
            Current = current;
            Previous = previous;
        }

        /// <summary>
        /// After Update(5) on {Previous:1, Current:3} the pair is {Previous:3, Current:5};
        /// assigning Current first would lose the old value.
        /// </summary>
        public void Update(T current)
        {
            Previous = Current;
            Current = current;
        }

        /// <summary>
        /// Unlike Update, this jumps without a transition, since both slots hold the value
        /// afterwards.
        /// </summary>
        public void Set(T value)
        {
            Current = value;
            Previous = value;
        }

        public void Set(T current, T previous)
        {
            Current = current;
            Previous = previous;
        }

        /// <summary>
        /// Argument order is Previous then Current; swapping them would reverse the blend.
        /// </summary>
        public T Lerp(float t)
        {
            return GenericMath<T>.Lerp(Previous, Current, t);
        }

        #region Object Overrides

        public override string ToString()
        {
            return $"{{Previous:{Previous}, Current:{Current}}}";
        }

        /// <summary>
        /// Two pairs with the same Current but different Previous are unequal.
        /// </summary>
        public bool Equals(Interpolated<T> other)
        {
            return EqualityComparer<T>.Default.Equals(Current, other.Current) 
                && EqualityComparer<T>.Default.Equals(Previous, other.Previous);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Interpolated<T> && Equals((Interpolated<T>) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying Current before the XOR keeps swapped pairs such as (1,2) and (2,1) from
            // hashing alike, and unchecked lets the product wrap instead of throwing.
            return unchecked(EqualityComparer<T>.Default.GetHashCode(Current)*397
                             ^ EqualityComparer<T>.Default.GetHashCode(Previous));
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Yields Current only; Previous is dropped.
        /// </summary>
        public static implicit operator T(Interpolated<T> interpolated)
        {
            return interpolated.Current;
        }

        /// <summary>
        /// Uses the single-value constructor, so assigning a plain T resets the history instead of
        /// shifting it as Update does.
        /// </summary>
        public static implicit operator Interpolated<T>(T value)
        {
            return new Interpolated<T>(value);
        }

        #endregion
    }
}
