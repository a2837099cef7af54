/*
 * Stores game time as a double count of seconds in a value type. Implicit conversions to and from
 * float, double and TimeSpan let plain numbers mix freely with Time. Arithmetic, comparison,
 * hashing, formatting and parsing all go to the underlying double, so NaN and the infinities
 * behave as they do for double.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Serialization;

namespace Halfling.Timing
{
	[ReflectiveSerialization( Explicit = true )]
	public partial struct Time : IEquatable<Time>, IFormattable
	{
		/// <summary>
		/// This is the smallest positive double, far too small to use as a tolerance between times.
		/// </summary>
		public static readonly Time Epsilon = double.Epsilon;
		public static readonly Time MaxValue = double.MaxValue;
		public static readonly Time MinValue = double.MinValue;
		public static readonly Time Zero = 0f;
		public static readonly Time NaN = double.NaN;
		public static readonly Time NegativeInfinity = double.NegativeInfinity;
		public static readonly Time PositiveInfinity = double.PositiveInfinity;

		/// <summary>
		/// 86400 seconds per day, so 43200 seconds gives 0.5.
		/// </summary>
		public double Days
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return Seconds / (double) 86400; }
		}

		public double Hours
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return Seconds / (double) 3600; }
		}

		public double Minutes
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return Seconds / (double) 60; }
		}

		public double Seconds
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return _seconds; }
		}

		public double Milliseconds
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return Seconds * 1000; }
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Time( double seconds )
		{
			_seconds = seconds;
		}

		public override bool Equals( object obj )
		{
			// A boxed Time compares by value; any other type, or null, gives false.
			return (obj is Time) && Equals( (Time) obj );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool Equals( Time time )
		{
			// double.Equals treats NaN as equal to NaN, unlike the == operator below.
			return _seconds.Equals( time._seconds );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public override int GetHashCode()
		{
			return _seconds.GetHashCode();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public int CompareTo( Time time )
		{
			// double.CompareTo orders NaN before every other value.
			return _seconds.CompareTo( time._seconds );
		}

		public override string ToString()
		{
			// double.ToString without a provider formats with the current culture.
			return _seconds.ToString();
		}

		public string ToString( string format )
		{
			return _seconds.ToString( format );
		}

		public string ToString( IFormatProvider provider )
		{
			return _seconds.ToString( provider );
		}

		public string ToString( string format, IFormatProvider provider )
		{
			return _seconds.ToString( format, provider );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time FromDays( double days )
		{
			// Example: FromDays(1.5) gives 129600 seconds, through the implicit conversion from
			// double.
			return days * 86400;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time FromHours( double hours )
		{
			return hours * 3600;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time FromMinutes( double minutes )
		{
			return minutes * 60;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time FromSeconds( double seconds )
		{
			return seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time FromMilliseconds( double ms )
		{
			// Example: FromMilliseconds(250) gives 0.25 seconds.
			return ms / 1000;
		}

		public static Time Parse( string s )
		{
			// The text is read as seconds with the current culture; double.Parse throws on text it
			// cannot read.
			return double.Parse( s );
		}

		public static Time Parse( string s, System.Globalization.NumberStyles style )
		{
			return double.Parse( s, style );
		}

		public static Time Parse( string s, IFormatProvider provider )
		{
			return double.Parse( s, provider );
		}

		public static Time Parse( string s, System.Globalization.NumberStyles style, IFormatProvider provider )
		{
			return double.Parse( s, style, provider );
		}

		public static bool TryParse( string s, out Time result )
		{
			// On failure double.TryParse sets f to 0, so the result is Zero.
			bool r = double.TryParse( s, out var f );
			result = f;
			return r;
		}

		public static bool TryParse( string s, System.Globalization.NumberStyles style, IFormatProvider provider, out Time result )
		{
			bool r = double.TryParse( s, style, provider, out var f );
			result = f;
			return r;
		}

		public static bool IsInfinity( Time time )
		{
			return double.IsInfinity( time._seconds );
		}

		public static bool IsPositiveInfinity( Time time )
		{
			return double.IsPositiveInfinity( time._seconds );
		}

		public static bool IsNegativeInfinity( Time time )
		{
			return double.IsNegativeInfinity( time._seconds );
		}

		public static bool IsNaN( Time time )
		{
			return double.IsNaN( time._seconds );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static implicit operator float( Time time )
		{
			// This conversion is implicit but drops precision: float keeps about seven significant
			// digits, so large second counts lose their fractions.
			return (float)time._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static implicit operator double( Time time )
		{
			return time._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static implicit operator Time( float seconds )
		{
			return new Time( seconds );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static implicit operator Time( double seconds )
		{
			return new Time( seconds );
		}

		public static implicit operator TimeSpan( Time time )
		{
			// TimeSpan counts 10,000,000 ticks per second, and the cast truncates toward zero:
			// 1.23456789 seconds becomes 12345678 ticks.
			long ticks = (long)( time._seconds * 10000000L );
			return new TimeSpan( ticks );
		}

		public static implicit operator Time( TimeSpan ts )
		{
			// Dividing by the same factor maps one tick back to 0.0000001 seconds.
			return ts.Ticks / (double) 10000000L;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time operator -( Time time )
		{
			return -time._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time operator +( Time time )
		{
			return time;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time operator -( Time time1, Time time2 )
		{
			return time1._seconds - time2._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time operator +( Time time1, Time time2 )
		{
			return time1._seconds + time2._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static float operator /( Time numer, Time denom )
		{
			// The result is a plain float ratio: 3 seconds / 2 seconds gives 1.5. A zero
			// denominator gives an infinity or NaN, as for double.
			return (float)(numer._seconds / denom._seconds);
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static Time operator %( Time numer, Time denom )
		{
			// The result takes the numerator's sign: -5 % 2 gives -1.
			return numer._seconds % denom._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator ==( Time time1, Time time2 )
		{
			// IEEE comparison makes NaN unequal to itself here, while Equals treats two NaNs as
			// equal.
			return time1._seconds == time2._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator !=( Time time1, Time time2 )
		{
			return time1._seconds != time2._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator <( Time time1, Time time2 )
		{
			return time1._seconds < time2._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator <=( Time time1, Time time2 )
		{
			return time1._seconds <= time2._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator >( Time time1, Time time2 )
		{
			return time1._seconds > time2._seconds;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool operator >=( Time time1, Time time2 )
		{
			return time1._seconds >= time2._seconds;
		}
	}
}
