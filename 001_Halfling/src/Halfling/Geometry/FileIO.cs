using System;
using System.IO;

namespace Halfling.Geometry {
    /// <summary>
    /// Extra methods for utility and File IO with BinaryReader/BinaryWriter.
    /// </summary>
    public static class Extensions {
        /// <summary>
        /// Writes the provided Vector2D to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Vector2D v) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write(v.X);
            writer.Write(v.Y);
        }

        /// <summary>
        /// Writes the provided Vector3D to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Vector3D v) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
        }

        /// <summary>
        /// Writes the provided Vector4D to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Vector4D v) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
            writer.Write(v.W);
        }

        /// <summary>
        /// Writes the provided IntVector2D to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, IntVector2D v) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write(v.X);
            writer.Write(v.Y);
        }

        /// <summary>
        /// Writes the provided IntVector3D to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, IntVector3D v) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
        }

        /// <summary>
        /// Writes the provided IntVector4D to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, IntVector4D v) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
            writer.Write(v.W);
        }

        /// <summary>
        /// Writes the provided Angle to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Angle a) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write((float)a);
        }

        /// <summary>
        /// Writes the provided Direction to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Direction d) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write((float)d);
        }

        /// <summary>
        /// Writes the provided Circle to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Circle c) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            Write(writer, c.Center);
            writer.Write(c.Radius);
        }

        /// <summary>
        /// Writes the provided Arc to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Arc a) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write((float)a.NearEdge);
            writer.Write((float)a.Width);
        }

        /// <summary>
        /// Writes the provided Sector to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Sector s) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            Write(writer, s.Circle);
            Write(writer, s.Arc);
        }

        /// <summary>
        /// Writes the provided Rect to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Rect r) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write(r.X);
            writer.Write(r.Y);
            writer.Write(r.Width);
            writer.Write(r.Height);
        }

        /// <summary>
        /// Writes the provided IntRect to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, IntRect ir) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.Write(ir.X);
            writer.Write(ir.Y);
            writer.Write(ir.Width);
            writer.Write(ir.Height);
        }

        /// <summary>
        /// Writes the provided line to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Line l) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            Write(writer, l.Point1);
            Write(writer, l.Point2);
        }

        /// <summary>
        /// Writes the provided Ray to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Ray r) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            Write(writer, r.Point1);
            Write(writer, r.Point2);
        }

        /// <summary>
        /// Writes the provided Segment to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Segment s) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            Write(writer, s.Point1);
            Write(writer, s.Point2);
        }

        /// <summary>
        /// Writes the provided Matrix to the given writer.
        /// </summary>
        public static void Write(this BinaryWriter writer, Matrix m) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            for (int i = 0; i < 4; i++) {
                for (int j = 0; j < 4; j++) writer.Write(m[i, j]);
            }
        }



        /// <summary>
        /// Reads a new Vector2D from the given reader.
        /// </summary>
        public static Vector2D ReadVector2D(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Vector2D v;
            v.X = reader.ReadSingle();
            v.Y = reader.ReadSingle();
            return v;
        }

        /// <summary>
        /// Reads a new Vector3D from the given reader.
        /// </summary>
        public static Vector3D ReadVector3D(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Vector3D v;
            v.X = reader.ReadSingle();
            v.Y = reader.ReadSingle();
            v.Z = reader.ReadSingle();
            return v;
        }

        /// <summary>
        /// Reads a new Vector4D from the given reader.
        /// </summary>
        public static Vector4D ReadVector4D(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Vector4D v;
            v.X = reader.ReadSingle();
            v.Y = reader.ReadSingle();
            v.Z = reader.ReadSingle();
            v.W = reader.ReadSingle();
            return v;
        }

        /// <summary>
        /// Reads a new IntVector2D from the given reader.
        /// </summary>
        public static IntVector2D ReadIntVector2D(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            IntVector2D v;
            v.X = reader.ReadInt32();
            v.Y = reader.ReadInt32();
            return v;
        }

        /// <summary>
        /// Reads a new IntVector3D from the given reader.
        /// </summary>
        public static IntVector3D ReadIntVector3D(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            IntVector3D v;
            v.X = reader.ReadInt32();
            v.Y = reader.ReadInt32();
            v.Z = reader.ReadInt32();
            return v;
        }

        /// <summary>
        /// Reads a new IntVector4D from the given reader.
        /// </summary>
        public static IntVector4D ReadIntVector4D(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            IntVector4D v;
            v.X = reader.ReadInt32();
            v.Y = reader.ReadInt32();
            v.Z = reader.ReadInt32();
            v.W = reader.ReadInt32();
            return v;
        }

        /// <summary>
        /// Reads a new Angle from the given reader.
        /// </summary>
        public static Angle ReadAngle(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            return (Angle)reader.ReadSingle();
        }

        /// <summary>
        /// Reads a new Direction from the given reader.
        /// </summary>
        public static Direction ReadDirection(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            return (Direction)reader.ReadSingle();
        }

        /// <summary>
        /// Reads a new Circle from the given reader.
        /// </summary>
        public static Circle ReadCircle(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Circle c;
            c.Center = reader.ReadVector2D();
            c.Radius = reader.ReadSingle();
            return c;
        }

        /// <summary>
        /// Reads a new Arc from the given reader.
        /// </summary>
        public static Arc ReadArc(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Arc a;
            a.NearEdge = reader.ReadDirection();
            a.Width = reader.ReadAngle();
            return a;
        }

        /// <summary>
        /// Reads a new Sector from the given reader.
        /// </summary>
        public static Sector ReadSector(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Sector s;
            s.Circle = reader.ReadCircle();
            s.Arc = reader.ReadArc();
            return s;
        }

        /// <summary>
        /// Reads a new Rect from the given reader.
        /// </summary>
        public static Rect ReadRect(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Rect r;
            r.X = reader.ReadSingle();
            r.Y = reader.ReadSingle();
            r.Width = reader.ReadSingle();
            r.Height = reader.ReadSingle();
            return r;
        }

        /// <summary>
        /// Reads a new IntRect from the given reader.
        /// </summary>
        public static IntRect ReadIntRect(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            IntRect r;
            r.X = reader.ReadInt32();
            r.Y = reader.ReadInt32();
            r.Width = reader.ReadInt32();
            r.Height = reader.ReadInt32();
            return r;
        }

        /// <summary>
        /// Reads a new Line from the given reader.
        /// </summary>
        public static Line ReadLine(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Line l;
            l.Point1 = reader.ReadVector2D();
            l.Point2 = reader.ReadVector2D();
            return l;
        }

        /// <summary>
        /// Reads a new Ray from the given reader.
        /// </summary>
        public static Ray ReadRay(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Ray r;
            r.Point1 = reader.ReadVector2D();
            r.Point2 = reader.ReadVector2D();
            return r;
        }

        /// <summary>
        /// Reads a new Segment from the given reader.
        /// </summary>
        public static Segment ReadSegment(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            Segment s;
            s.Point1 = reader.ReadVector2D();
            s.Point2 = reader.ReadVector2D();
            return s;
        }

        /// <summary>
        /// Reads a new Matrix from the given reader.
        /// </summary>
        public static Matrix ReadMatrix(this BinaryReader reader) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            var m = new Matrix();
            for (int i = 0; i < 4; i++) {
                for (int j = 0; j < 4; j++) m[i, j] = reader.ReadSingle();
            }
            return m;
        }
    }

}
