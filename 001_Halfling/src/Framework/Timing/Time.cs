/*
 * Wraps a single float count of seconds as an immutable duration. Implicit conversions to and from
 * float and TimeSpan let it mix freely with plain numbers and return float expressions directly.
 * Unit properties and From factories scale by fixed factors, and the arithmetic and comparison
 * operators act on the raw float. Parsing and formatting defer to float's own routines. The
 * serialization and hashing attributes expose only the seconds field, and the editor hooks show it
 * as one inline number field.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Halfling.Developer;
using Halfling.Developer.Editing;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Gui;
using Halfling.Gui.Quick;

namespace Halfling.Timing
{
    /// <summary>
    /// Represents a duration, in Seconds.
    ///
    /// This structure is immutable.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    public struct Time : IComparable<Time>, IEquatable<Time>, IEditable, IFormattable
    {
        /// <summary>
        /// The smallest positive Time greater than zero.
        /// </summary>
        public static readonly Time Epsilon = 1e-45f;

        /// <summary>
        /// The maximum possible value for a time.
        /// </summary>
        public static readonly Time MaxValue = float.MaxValue;

        /// <summary>
        /// The minimum possible value for a time.
        /// </summary>
        public static readonly Time MinValue = float.MinValue;


        /// <summary>
        /// Zero-length duration.
        /// </summary>
        public static readonly Time Zero = 0f;


        /// <summary>
        /// Indicates that a time is not a number.
        /// </summary>
        public static readonly Time NaN = float.NaN;

        /// <summary>
        /// Indicates negative infinity.
        /// </summary>
        public static readonly Time NegativeInfinity = float.NegativeInfinity;

        /// <summary>
        /// Indicates positive infinity.
        /// </summary>
        public static readonly Time PositiveInfinity = float.PositiveInfinity;


        /// <summary>
        /// A time in seconds.
        /// </summary>
        [Serial(Alias = "")]
        [PortableHash]
        private readonly float _seconds;

        /// <summary>
        /// Example: 43200 seconds gives 0.5 days; the result is a fraction, not a whole count.
        /// </summary>
        public float Days
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Seconds / 86400f; }
        }

        public float Hours
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Seconds / 3600f; }
        }

        public float Minutes
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Seconds / 60f; }
        }

        public float Seconds
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _seconds; }
        }

        /// <summary>
        /// Example: 1.5 seconds gives 1500 milliseconds.
        /// </summary>
        public float Milliseconds
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Seconds * 1e3f; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Time(float seconds)
        {
            _seconds = seconds;
        }

        /// <summary>
        /// Only a boxed Time matches, so a boxed float with the same value compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Time && Equals((Time)obj);
        }

        /// <summary>
        /// This uses float ==, so a NaN Time never equals itself, and 0 equals -0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Time time)
        {
            return _seconds == time._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            return _seconds.GetHashCode();
        }

        /// <summary>
        /// float.CompareTo places NaN below every other value, giving a total order for sorting
        /// even though the &lt; and &gt; operators return false whenever NaN is involved.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(Time time)
        {
            return _seconds.CompareTo(time._seconds);
        }

        /// <summary>
        /// The output is the bare seconds value in the current culture, with no unit suffix.
        /// </summary>
        public override string ToString()
        {
            return this._seconds.ToString();
        }

        public string ToString(string format)
        {
            return this._seconds.ToString(format);
        }

        public string ToString(IFormatProvider provider)
        {
            return this._seconds.ToString(provider);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return this._seconds.ToString(format, provider);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time FromDays(float days)
        {
            // Example: 0.5 days becomes 43200 seconds. Large inputs lose precision because the
            // product is a float.
            return days * 86400f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time FromHours(float hours)
        {
            return hours * 3600f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time FromMinutes(float minutes)
        {
            return minutes * 60f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time FromSeconds(float seconds)
        {
            return seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time FromMilliseconds(float ms)
        {
            // Example: 1500 ms becomes 1.5 seconds.
            return ms / 1000f;
        }

        /// <summary>
        /// The text is read as seconds, and float.Parse exceptions for bad or null input propagate
        /// unchanged.
        /// </summary>
        public static Time Parse(string s)
        {
            return float.Parse(s);
        }

        public static Time Parse(string s, System.Globalization.NumberStyles style)
        {
            return float.Parse(s, style);
        }

        public static Time Parse(string s, IFormatProvider provider)
        {
            return float.Parse(s, provider);
        }

        public static Time Parse(string s, System.Globalization.NumberStyles style, IFormatProvider provider)
        {
            return float.Parse(s, style, provider);
        }

        public static bool TryParse(string s, out Time result)
        {
            float res;
            // When parsing fails, float.TryParse sets res to 0, so result becomes Zero alongside
            // the false return.
            var ret = float.TryParse(s, out res);
            result = res;
            return ret;
        }

        public static bool TryParse(string s, System.Globalization.NumberStyles style, IFormatProvider provider, out Time result)
        {
            float res;
            var ret = float.TryParse(s, style, provider, out res);
            result = res;
            return ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator float(Time time)
        {
            return time._seconds;
        }

        /// <summary>
        /// This conversion is what lets the static fields, factories and operators return plain
        /// float expressions as Time values.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator Time(float seconds)
        {
            return new Time(seconds);
        }

        /// <summary>
        /// A TimeSpan tick is 100 ns, so one second is 1e7 ticks. The product is computed in float
        /// and truncated toward zero. Example: 1.5 s gives 15,000,000 ticks.
        /// </summary>
        public static implicit operator TimeSpan(Time time)
        {
            var ticks = time._seconds * 1e7f;
            return new TimeSpan((long)ticks);
        }

        public static implicit operator Time(TimeSpan ts)
        {
            // Ticks are converted to float before dividing, so long spans keep only float
            // precision. Example: 25,000,000 ticks gives 2.5 s.
            return ts.Ticks / 1e7f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator -(Time time)
        {
            return -time._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator +(Time time)
        {
            return time;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator -(Time time1, Time time2)
        {
            return time1._seconds - time2._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator +(Time time1, Time time2)
        {
            return time1._seconds + time2._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator *(Time time, float factor)
        {
            return time._seconds * factor;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator *(Time time, int factor)
        {
            // The int factor is converted to float before multiplying.
            return time._seconds * factor;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator *(float factor, Time time)
        {
            return factor * time._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator *(int factor, Time time)
        {
            return factor * time._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator /(Time numer, float denom)
        {
            return numer._seconds / denom;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator /(Time numer, int denom)
        {
            return numer._seconds / denom;
        }

        /// <summary>
        /// Dividing one Time by another gives a unitless ratio rather than a Time. Example: 3 s /
        /// 1.5 s = 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float operator /(Time numer, Time denom)
        {
            return numer._seconds / denom._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Time operator %(Time numer, Time denom)
        {
            // The float remainder takes the sign of the dividend. Example: 7.5 % 2 = 1.5, and -7.5
            // % 2 = -1.5.
            return numer._seconds % denom._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Time time1, Time time2)
        {
            return time1._seconds == time2._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Time time1, Time time2)
        {
            return time1._seconds != time2._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <(Time time1, Time time2)
        {
            return time1._seconds < time2._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator <=(Time time1, Time time2)
        {
            return time1._seconds <= time2._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >(Time time1, Time time2)
        {
            return time1._seconds > time2._seconds;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator >=(Time time1, Time time2)
        {
            return time1._seconds >= time2._seconds;
        }

        // ------------------- Editing --------------------

        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            // The form factor is inline regardless of the member, path or flags.
            return EditorFormFactor.Inline;
        }

        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            // The seconds are edited as a single float field, read-only when the flags say so. The
            // edited value is returned boxed as a new Time, since this struct cannot change
            // itself.
            Time res = gui.SingleEditField((float)this, EditorHelpers.ReadOnly(flags));
            return res;
        }
    }
}
