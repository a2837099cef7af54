using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
	/// <summary>
	/// Two values held together; equal when both values are equal (usable as a dictionary key).
	/// </summary>
	public struct Pair<TFirst, TSecond> : IEquatable<Pair<TFirst, TSecond>>
	{
		/// <summary>
		/// The first value.
		/// </summary>
		public TFirst First;
		/// <summary>
		/// The second value.
		/// </summary>
		public TSecond Second;

		public Pair(TFirst first, TSecond second)
		{
			First = first;
			Second = second;
		}

		public override bool Equals(object obj)
		{
			return obj is Pair<TFirst, TSecond> && Equals((Pair<TFirst, TSecond>)obj);
		}

		public bool Equals(Pair<TFirst, TSecond> other)
		{
			return EqualityComparer<TFirst>.Default.Equals(First, other.First)
				&& EqualityComparer<TSecond>.Default.Equals(Second, other.Second);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (EqualityComparer<TFirst>.Default.GetHashCode(First) * 397)
					^ EqualityComparer<TSecond>.Default.GetHashCode(Second);
			}
		}

		public override string ToString()
		{
			return "(" + First + ", " + Second + ")";
		}

		public static bool operator ==(Pair<TFirst, TSecond> a, Pair<TFirst, TSecond> b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Pair<TFirst, TSecond> a, Pair<TFirst, TSecond> b)
		{
			return !a.Equals(b);
		}
	}
}
