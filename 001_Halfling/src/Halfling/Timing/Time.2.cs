using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Serialization;

namespace Halfling.Timing
{
    /// <summary>
    /// Represents a point in time or an amount of elapsed time.
    /// </summary>
    [ReflectiveSerializable( Explicit = true )]
    [SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public partial struct Time : IEditable, IFormattable
    {
        /// <summary>
        /// An constant that represents the smallest number greater than zero that can are used to represent time.
        /// </summary>
        public static readonly Time Epsilon;
        /// <summary>
        /// An constant that represents the maximum number that can are used to represent time.
        /// </summary>
        public static readonly Time MaxValue;
        /// <summary>
        /// An constant that represents the minimum number that can are used to represent time.
        /// </summary>
        public static readonly Time MinValue;
        /// <summary>
        /// An constant that represents the number zero.
        /// </summary>
        public static readonly Time Zero;
        /// <summary>
        /// An constant that represents the Not-A-Number (NaN) value of a Time structure.
        /// </summary>
        public static readonly Time NaN;
        /// <summary>
        /// An constant that represents negative infinity.
        /// </summary>
        public static readonly Time NegativeInfinity;
        /// <summary>
        /// An constant that represents positive infinity. This field is constant.
        /// </summary>
        public static readonly Time PositiveInfinity;

        /// <summary>
        /// Static constructor
        /// </summary>
        static Time()
        {
            Epsilon = double.Epsilon;
            MaxValue = double.MaxValue;
            MinValue = double.MinValue;
            Zero = 0.0f;
            NaN = double.NaN;
            NegativeInfinity = double.NegativeInfinity;
            PositiveInfinity = double.PositiveInfinity;
        }

        /// <summary>
        /// Converts this number of days to seconds.
        /// </summary>
        public double Days
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get { return Seconds/86_400.0; }
        }

        /// <summary>
        /// Converts this number of hours to seconds.
        /// </summary>
        public double Hours
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get { return Seconds/3_600.0; }
        }

        /// <summary>
        /// Converts this number of minutes to seconds.
        /// </summary>
        public double Minutes
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get { return Seconds/60.0; }
        }

        /// <summary>
        /// This time as a number of seconds.
        /// </summary>
        public double Seconds
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get { return _seconds; }
        }

        /// <summary>
        /// Converts this number of seconds to milliseconds.
        /// </summary>
        public double Milliseconds
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get { return Seconds*1000; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="seconds"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Time(double seconds)
        {
            _seconds = seconds;
        }

        /// <summary>
        /// Determines equality with another object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return obj is Time && Equals((Time)obj);
        }

        /// <summary>
        /// Determines equality with another time instance.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool Equals( Time time )
        {
            return _seconds == time._seconds;
        }

        /// <summary>
        /// Gets the hash code of this time.
        /// </summary>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public override int GetHashCode()
        {
            return _seconds.GetHashCode();
        }

        /// <summary>
        /// Compares this time to another.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public int CompareTo( Time time )
        {
            return _seconds.CompareTo( time._seconds );
        }

        /// <summary>
        /// Gets this time as a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return _seconds.ToString();
        }

        /// <summary>
        /// Gets this time as a string.
        /// </summary>
        /// <returns></returns>
        public string ToString(string format)
        {
            return _seconds.ToString(format);
        }

        /// <summary>
        /// Gets this time as a string.
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public string ToString(IFormatProvider provider)
        {
            return _seconds.ToString(provider);
        }

        /// <summary>
        /// Gets this time as a string.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider provider)
        {
            return _seconds.ToString(format, provider);
        }

        /// <summary>
        /// Creates a new time from a number of days.
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time FromDays( double days )
        {
            return new Time( days*86_400.0 );
        }

        /// <summary>
        /// Creates a new time from a number of hours.
        /// </summary>
        /// <param name="hours"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time FromHours( double hours )
        {
            return new Time( hours*3_600.0 );
        }

        /// <summary>
        /// Creates a new time from a number of minutes.
        /// </summary>
        /// <param name="minutes"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time FromMinutes( double minutes )
        {
            return new Time( minutes*60.0 );
        }

        /// <summary>
        /// Creates a new time from a number of seconds.
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time FromSeconds( double seconds )
        {
            return new Time( seconds );
        }

        /// <summary>
        /// Creates a new time from a number of milliseconds
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time FromMilliseconds( double ms )
        {
            return new Time( ms/1_000.0 );
        }

        /// <summary>
        /// Parses a string as a time interval
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Time Parse( string s )
        {
            return double.Parse( s );
        }

        /// <summary>
        /// Parses a string as a time interval
        /// </summary>
        /// <param name="s"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        public static Time Parse( string s, NumberStyles style )
        {
            return double.Parse( s, style );
        }

        /// <summary>
        /// Parses a string as a time interval
        /// </summary>
        /// <param name="s"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public static Time Parse( string s, IFormatProvider provider )
        {
            return double.Parse( s, provider );
        }
        
        /// <summary>
        /// Parses a string as a time interval
        /// </summary>
        /// <param name="s"></param>
        /// <param name="style"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public static Time Parse( string s, NumberStyles style, IFormatProvider provider )
        {
            return double.Parse( s, style, provider );
        }

        /// <summary>
        /// Parses a string as a time interval
        /// </summary>
        /// <param name="s"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryParse( string s, out Time result )
        {
            double timeInterval;
            bool success = double.TryParse( s, out timeInterval );
            result = timeInterval;
            return success;
        }

        /// <summary>
        /// Parses a string as a time interval
        /// </summary>
        /// <param name="s"></param>
        /// <param name="style"></param>
        /// <param name="provider"></param>
        /// <param name="result"></param>
        /// <returns></returns>        
        public static bool TryParse( string s, NumberStyles style, IFormatProvider provider, out Time result )
        {
            double timeInterval;
            bool success = double.TryParse( s, style, provider, out timeInterval );
            result = timeInterval;
            return success;
        }

        /// <summary>
        /// Converts a time to a float.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static implicit operator float( Time time )
        {
            return (float)time._seconds;
        }

        /// <summary>
        /// Converts a time to a double.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static implicit operator double( Time time )
        {
            return time._seconds;
        }

        /// <summary>
        /// Converts a float into a new time interval.
        /// </summary>
        /// <param name="seconds">A number of seconds.</param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static implicit operator Time( float seconds )
        {
            return new Time( seconds );
        }

        /// <summary>
        /// Converts a double into a new time interval.
        /// </summary>
        /// <param name="seconds">A number of seconds.</param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static implicit operator Time( double seconds )
        {
            return new Time( seconds );
        }
        
        /// <summary>
        /// Converts a <see cref="Time"/> instance to a <see cref="TimeSpan"/>
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static implicit operator TimeSpan( Time time )
        {
            long ticks = (long)(time._seconds*10_000_000); // 1e9 nanos*second/1e2 nanos*tick
            return new TimeSpan( ticks );
        }

        /// <summary>
        /// Converts a <see cref="TimeSpan"/> instance into a <see cref="Time"/>
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public static implicit operator Time( TimeSpan ts )
        {
            return ts.Ticks/10_000_000.0;
        }

        /// <summary>
        /// Negates a time value.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time operator -( Time time )
        {
            return new Time( -time._seconds );
        }

        /// <summary>
        /// Returns a time value unchanged.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time operator +( Time time )
        {
            return time;
        }

        /// <summary>
        /// Subtracts two time values.
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time operator -( Time time1, Time time2 )
        {
            return new Time( time1._seconds - time2._seconds );
        }

        /// <summary>
        /// Adds two time values.
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time operator +( Time time1, Time time2 )
        {
            return new Time( time1._seconds + time2._seconds );
        }

        /// <summary>
        /// Divides two time values as a float.
        /// </summary>
        /// <param name="numer"></param>
        /// <param name="denom"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static float operator /( Time numer, Time denom )
        {
            return (float)( numer._seconds/denom._seconds );
        }

        /// <summary>
        /// Performs the modulo operation on two time values.
        /// </summary>
        /// <param name="numer"></param>
        /// <param name="denom"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Time operator %( Time numer, Time denom )
        {
            return new Time( numer._seconds%denom._seconds );
        }

        /// <summary>
        /// Determines if two time values are equal.
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool operator ==( Time time1, Time time2 )
        {
            return time1._seconds == time2._seconds;
        }
        
        /// <summary>
        /// Determines if two time values are not equal.
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool operator !=( Time time1, Time time2 )
        {
            return !( time1._seconds == time2._seconds );
        }

        /// <summary>
        /// Determines if a time is in proper less-than relation to another time.
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool operator <( Time time1, Time time2 )
        {
            return time1._seconds < time2._seconds;
        }
        
        /// <summary>
        /// Determines if a time is in proper less-than-or-equal-to relation to another time.
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool operator <=( Time time1, Time time2 )
        {
            return time1._seconds <= time2._seconds;
        }


        /// <summary>
        /// Determines if a time is in proper greater-than relation to another time.
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool operator >( Time time1, Time time2 )
        {
            return time1._seconds > time2._seconds;
        }

        /// <summary>
        /// Determines if a time is in proper greater-than-or-equal-to relation to another time.
        /// </summary>
        /// <param name="time1"></param>
        /// <param name="time2"></param>
        /// <returns></returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool operator >=( Time time1, Time time2 )
        {
            return time1._seconds >= time2._seconds;
        }

        EditorFormFactor IEditable.GetEditorFormFactor( EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags )
        {
            return EditorFormFactor.Inline;
        }

        object IEditable.OnEditorGui( QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags )
        {
            return (Time)gui.DoubleEditField( this, EditorHelpers.ReadOnly( flags ) );
        }
    }
}
