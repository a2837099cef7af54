/*
 * Describes a screen mode by width, height and color depth. The three public fields are marked for
 * reflective serialization and portable hashing, and they alone decide equality, hash code and
 * ordering. Size is a view over Width and Height. Ordering compares width first, then height, then
 * depth.
 */
using System;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.Geometry;

namespace Halfling.Windows {

    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    public struct DisplayMode : IComparable<DisplayMode> {

        #region Constructors

        public DisplayMode(int width, int height, int colorDepth) {
            Width = width;
            Height = height;
            ColorDepth = colorDepth;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get the size of the display mode.
        /// </summary>
        public IntVector2D Size {
            get {
                return new IntVector2D(Width, Height);
            }
            // Writes Width and Height and leaves ColorDepth unchanged.
            set {
                Width = value.X;
                Height = value.Y;
            }
        }

        #endregion

        #region Fields

        [Serial, PortableHash]
        public int Width;

        [Serial, PortableHash]
        public int Height;

        [Serial, PortableHash]
        public int ColorDepth;

        #endregion

        #region Methods

        public override string ToString() {
            return string.Format("{0} x {1} x {2}", Width, Height, ColorDepth);
        }

        public override bool Equals(Object obj) {
            // Null or a boxed value of another type gives false instead of throwing.
            return obj is DisplayMode ? Equals((DisplayMode)obj) : false;
        }

        public bool Equals(DisplayMode mode) {
            return Width == mode.Width && Height == mode.Height && ColorDepth == mode.ColorDepth;
        }

        public override int GetHashCode() {
            // Folds each field in with seed 17 and multiplier 23. For example, 2, 3, 4 gives
            // 17*23+2=393, then 393*23+3=9042, then 9042*23+4=207970. Large values wrap in the
            // default unchecked context.
            int result = 17;
            result = (result * 23) + Width.GetHashCode();
            result = (result * 23) + Height.GetHashCode();
            result = (result * 23) + ColorDepth.GetHashCode();
            return result;
        }

        #endregion

        #region Operators

        public static bool operator ==(DisplayMode mode1, DisplayMode mode2) {
            return mode1.Equals(mode2);
        }

        public static bool operator !=(DisplayMode mode1, DisplayMode mode2) {
            return !mode1.Equals(mode2);
        }

        /// <summary>
        /// The comparison is lexicographic. For example, 1024x768x16 is greater than 800x1200x32
        /// because width decides before height or depth are looked at.
        /// </summary>
        public int CompareTo(DisplayMode sm) {
            if (Width > sm.Width) return 1;
            if (Width < sm.Width) return -1;
            if (Height > sm.Height) return 1;
            if (Height < sm.Height) return -1;
            if (ColorDepth > sm.ColorDepth) return 1;
            if (ColorDepth < sm.ColorDepth) return -1;
            return 0;
        }

        /// <summary>
        /// All four relational operators go through CompareTo, so they stay consistent with it and
        /// with Equals.
        /// </summary>
        public static bool operator >(DisplayMode mode1, DisplayMode mode2) {
            return mode1.CompareTo(mode2) > 0;
        }

        public static bool operator <(DisplayMode mode1, DisplayMode mode2) {
            return mode1.CompareTo(mode2) < 0;
        }

        public static bool operator >=(DisplayMode mode1, DisplayMode mode2) {
            return mode1.CompareTo(mode2) >= 0;
        }

        public static bool operator <=(DisplayMode mode1, DisplayMode mode2) {
            return mode1.CompareTo(mode2) <= 0;
        }

        #endregion

        #region Static Members

        /// <summary>
        /// All zeros, which equals new DisplayMode() because struct fields default to zero.
        /// </summary>
        public static readonly DisplayMode Default = new DisplayMode(0, 0, 0);

        #endregion
    }
}
