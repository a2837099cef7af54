using System;
using System.IO;

namespace Halfling.Geometry {
    /// <summary>
    /// Binary serialization helpers for the geometry types. Each Write overload has a matching Read
    /// method that must consume the same fields in the same order, because the stream carries no
    /// type tags or field names.
    /// </summary>
    public static class Extensions {
        #region Writers

        /// <summary>
        /// Writes X then Y through whatever BinaryWriter overload fits each field's type.
        /// ReadVector2D reads them back with ReadSingle, so the two only line up while these
        /// components go out as 4-byte floats.
        /// </summary>
        public static void Write(this BinaryWriter writer, Vector2D v) {
            if( writer == null ) throw new ArgumentNullException("writer");

            writer.Write(v.X);
            writer.Write(v.Y);
        }

        public static void Write(this BinaryWriter writer, Vector3D v) {
            if( writer == null ) throw new ArgumentNullException("writer");

            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
        }

        public static void Write(this BinaryWriter writer, Vector4D v) {
            if( writer == null ) throw new ArgumentNullException("writer");

            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
            writer.Write(v.W);
        }

        /// <summary>
        /// Angle and Direction are each stored as one float by casting. ReadAngle and ReadDirection
        /// cast that float back to the type.
        /// </summary>
        public static void Write(this BinaryWriter writer, Angle a) {
            if( writer == null ) throw new ArgumentNullException("writer");

            writer.Write((float)a);
        }

        public static void Write(this BinaryWriter writer, Direction d) {
            if( writer == null ) throw new ArgumentNullException("writer");

            writer.Write((float)d);
        }

        /// <summary>
        /// Composite shapes reuse the other overloads: a circle is its center vector followed by
        /// its radius, so ReadCircle must read a Vector2D before the radius.
        /// </summary>
        public static void Write(this BinaryWriter writer, Circle c) {
            if( writer == null ) throw new ArgumentNullException("writer");

            Write(writer, c.Center);
            writer.Write(c.Radius);
        }

        /// <summary>
        /// An arc is two floats, the near-edge direction and then the width angle, in the order
        /// ReadArc reads them.
        /// </summary>
        public static void Write(this BinaryWriter writer, Arc a) {
            if( writer == null ) throw new ArgumentNullException("writer");

            writer.Write((float)a.NearEdge);
            writer.Write((float)a.Width);
        }

        /// <summary>
        /// A sector nests the circle layout followed by the arc layout, so a sector takes five
        /// floats in all.
        /// </summary>
        public static void Write(this BinaryWriter writer, Sector s) {
            if( writer == null ) throw new ArgumentNullException("writer");

            Write(writer, s.Circle);
            Write(writer, s.Arc);
        }

        /// <summary>
        /// Rect and IntRect write X, Y, Width and Height in the same order but are read back
        /// differently: ReadRect uses ReadSingle and ReadIntRect uses ReadInt32. Using the wrong
        /// reader puts every later read out of step.
        /// </summary>
        public static void Write(this BinaryWriter writer, Rect r) {
            if( writer == null ) throw new ArgumentNullException("writer");

            writer.Write(r.X);
            writer.Write(r.Y);
            writer.Write(r.Width);
            writer.Write(r.Height);
        }

        public static void Write(this BinaryWriter writer, IntRect ir) {
            if( writer == null ) throw new ArgumentNullException("writer");

            writer.Write(ir.X);
            writer.Write(ir.Y);
            writer.Write(ir.Width);
            writer.Write(ir.Height);
        }

        /// <summary>
        /// Line, Ray and Segment share one layout of two points. Nothing in the bytes tells them
        /// apart, so the caller must know which of the three comes next.
        /// </summary>
        public static void Write(this BinaryWriter writer, Line l) {
            if( writer == null ) throw new ArgumentNullException("writer");

            Write(writer, l.Point1);
            Write(writer, l.Point2);
        }

        public static void Write(this BinaryWriter writer, Ray r) {
            if( writer == null ) throw new ArgumentNullException("writer");

            Write(writer, r.Point1);
            Write(writer, r.Point2);
        }

        public static void Write(this BinaryWriter writer, Segment s) {
            if( writer == null ) throw new ArgumentNullException("writer");

            Write(writer, s.Point1);
            Write(writer, s.Point2);
        }

        /// <summary>
        /// Writes 16 elements row by row through the two-index indexer: m[0,0] to m[0,3], then
        /// m[1,0], and so on. ReadMatrix fills them in the same nested-loop order.
        /// </summary>
        public static void Write(this BinaryWriter writer, Matrix m) {
            if( writer == null ) throw new ArgumentNullException("writer");

            for( var i = 0 ; i < 4 ; i++ ) {
                for( var j = 0 ; j < 4 ; j++ ) {
                    writer.Write(m[i, j]);
                }
            }
        }

        #endregion

        #region Readers

        /// <summary>
        /// Each reader starts from a default-constructed value and assigns its fields in the
        /// writer's order. If the stream ends early, the BinaryReader call throws partway through
        /// and no value is returned.
        /// </summary>
        public static Vector2D ReadVector2D(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Vector2D();

            ret.X = reader.ReadSingle();
            ret.Y = reader.ReadSingle();

            return ret;
        }

        public static Vector3D ReadVector3D(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Vector3D();

            ret.X = reader.ReadSingle();
            ret.Y = reader.ReadSingle();
            ret.Z = reader.ReadSingle();

            return ret;
        }

        public static Vector4D ReadVector4D(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Vector4D();

            ret.X = reader.ReadSingle();
            ret.Y = reader.ReadSingle();
            ret.Z = reader.ReadSingle();
            ret.W = reader.ReadSingle();

            return ret;
        }

        /// <summary>
        /// Reads back the single float written by the Angle overload.
        /// </summary>
        public static Angle ReadAngle(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            return (Angle)reader.ReadSingle();
        }

        public static Direction ReadDirection(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            return (Direction)reader.ReadSingle();
        }

        public static Circle ReadCircle(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            // Reads the center first, through ReadVector2D, and then the radius, matching the
            // Circle writer.
            var ret = new Circle();

            ret.Center = reader.ReadVector2D();
            ret.Radius = reader.ReadSingle();

            return ret;
        }

        public static Arc ReadArc(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Arc();

            ret.NearEdge = reader.ReadDirection();
            ret.Width    = reader.ReadAngle();

            return ret;
        }

        /// <summary>
        /// Reads the circle fields first and then the arc fields, because the Sector writer emits
        /// them in that order.
        /// </summary>
        public static Sector ReadSector(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Sector();

            ret.Circle = reader.ReadCircle();
            ret.Arc    = reader.ReadArc();

            return ret;
        }

        public static Rect ReadRect(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Rect();

            ret.X      = reader.ReadSingle();
            ret.Y      = reader.ReadSingle();
            ret.Width  = reader.ReadSingle();
            ret.Height = reader.ReadSingle();

            return ret;
        }

        /// <summary>
        /// Reads four 32-bit integers, the counterpart to the Rect reader's four floats.
        /// </summary>
        public static IntRect ReadIntRect(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new IntRect();

            ret.X      = reader.ReadInt32();
            ret.Y      = reader.ReadInt32();
            ret.Width  = reader.ReadInt32();
            ret.Height = reader.ReadInt32();

            return ret;
        }

        public static Line ReadLine(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Line();

            ret.Point1 = reader.ReadVector2D();
            ret.Point2 = reader.ReadVector2D();

            return ret;
        }

        public static Ray ReadRay(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Ray();

            ret.Point1 = reader.ReadVector2D();
            ret.Point2 = reader.ReadVector2D();

            return ret;
        }

        /// <summary>
        /// Uses the same two-point layout as ReadLine and ReadRay. Only the returned type differs.
        /// </summary>
        public static Segment ReadSegment(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Segment();

            ret.Point1 = reader.ReadVector2D();
            ret.Point2 = reader.ReadVector2D();

            return ret;
        }

        /// <summary>
        /// Row index i is the outer loop, so element order matches Write(Matrix) exactly.
        /// </summary>
        public static Matrix ReadMatrix(this BinaryReader reader) {
            if( reader == null ) throw new ArgumentNullException("reader");

            var ret = new Matrix();

            for( var i = 0 ; i < 4 ; i++ ) {
                for( var j = 0 ; j < 4 ; j++ ) {
                    ret[i, j] = reader.ReadSingle();
                }
            }

            return ret;
        }

        #endregion
    }
}
