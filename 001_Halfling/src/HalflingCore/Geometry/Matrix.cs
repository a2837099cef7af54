/*
 * Defines a 4 by 4 float matrix value type and uses it to map points and 2D shapes through affine
 * and projective transforms. Its sixteen elements are named by row letter, then column letter.
 * Points are treated as column vectors: Transform dots each row with the point, and a product m1 *
 * m2 applies m2 first, so generator helpers such as Transformation2D list translation leftmost and
 * scaling rightmost. The shape overloads all come down to the Vector2D transform of a few defining
 * points, with an optional divide by the computed w, and then rebuild the shape from the results.
 * The indexer, the array constructors and conversions, ToString and the binary and list-form
 * serializers all use the same row-by-row element order, so a change to that order must be made in
 * all of them together.
 */
using Halfling.Core;
using Halfling.Geometry.Shapes;
using Halfling.Graphics;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Encrypt;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
    /// <summary>
    /// Three dimensional matrices in column-major order.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial struct Matrix :
        IFormattable,
        IBinarySerializable,
        IBinaryContentDeserializable
    {
        /// <summary>
        /// Sets up the shared static instances once, before the type is first used. Zero is the
        /// all-zero default value and Identity leaves every point unchanged. YFlip negates only the
        /// y component, so (3, 4, 5) becomes (3, -4, 5).
        /// </summary>
        static Matrix()
        {
            Zero = default(Matrix);
            Identity = new Matrix(
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1);
            YFlip = Scaling(1, -1, 1);
        }

        /// <summary>
        /// Each row property reads the four elements that share a first letter, which is the row
        /// Transform dots with the input point. For example, RowX of Translation(3, 4, 5) is (1, 0,
        /// 0, 3).
        /// </summary>
        public Vector4D RowX
        {
            get => new Vector4D(XX, XY, XZ, XW);
        }

        public Vector4D RowY
        {
            get => new Vector4D(YX, YY, YZ, YW);
        }

        public Vector4D RowZ
        {
            get => new Vector4D(ZX, ZY, ZZ, ZW);
        }

        public Vector4D RowW
        {
            get => new Vector4D(WX, WY, WZ, WW);
        }

        /// <summary>
        /// Each column property reads the elements that share a second letter. ColumnW holds the
        /// translation part, so ColumnW of Translation(3, 4, 5) is (3, 4, 5, 1).
        /// </summary>
        public Vector4D ColumnX
        {
            get => new Vector4D(XX, YX, ZX, WX);
        }

        public Vector4D ColumnY
        {
            get => new Vector4D(XY, YY, ZY, WY);
        }

        public Vector4D ColumnZ
        {
            get => new Vector4D(XZ, YZ, ZZ, WZ);
        }

        public Vector4D ColumnW
        {
            get => new Vector4D(XW, YW, ZW, WW);
        }

        /// <summary>
        /// The first index picks the row (X, Y, Z, W for 0 to 3) and the second picks the column,
        /// matching ToArray and the array constructors, so this[0, 3] is XW, the x translation. An
        /// index outside 0 to 3 throws ArgumentOutOfRangeException naming that parameter. When both
        /// indices are bad, i is the one reported.
        /// </summary>
        public float this[int i, int j]
        {
            get
            {
                switch (i)
                {
                    case 0:
                        switch (j)
                        {
                            case 0: return XX;
                            case 1: return XY;
                            case 2: return XZ;
                            case 3: return XW;
                            default: throw new ArgumentOutOfRangeException(nameof(j));
                        };
                    case 1:
                        switch (j)
                        {
                            case 0: return YX;
                            case 1: return YY;
                            case 2: return YZ;
                            case 3: return YW;
                            default: throw new ArgumentOutOfRangeException(nameof(j));
                        };
                    case 2:
                        switch (j)
                        {
                            case 0: return ZX;
                            case 1: return ZY;
                            case 2: return ZZ;
                            case 3: return ZW;
                            default: throw new ArgumentOutOfRangeException(nameof(j));
                        };
                    case 3:
                        switch (j)
                        {
                            case 0: return WX;
                            case 1: return WY;
                            case 2: return WZ;
                            case 3: return WW;
                            default: throw new ArgumentOutOfRangeException(nameof(j));
                        };
                    default: throw new ArgumentOutOfRangeException(nameof(i));
                }
            }
            // The setter uses the same mapping as the getter. Because Matrix is a struct, writing
            // through the indexer changes only the variable it is called on.
            set
            {
                switch (i)
                {
                    case 0:
                        switch (j)
                        {
                            case 0: XX = value; return;
                            case 1: XY = value; return;
                            case 2: XZ = value; return;
                            case 3: XW = value; return;
                            default: throw new ArgumentOutOfRangeException(nameof(j));
                        };
                    case 1:
                        switch (j)
                        {
                            case 0: YX = value; return;
                            case 1: YY = value; return;
                            case 2: YZ = value; return;
                            case 3: YW = value; return;
                            default: throw new ArgumentOutOfRangeException(nameof(j));
                        };
                    case 2:
                        switch (j)
                        {
                            case 0: ZX = value; return;
                            case 1: ZY = value; return;
                            case 2: ZZ = value; return;
                            case 3: ZW = value; return;
                            default: throw new ArgumentOutOfRangeException(nameof(j));
                        };
                    case 3:
                        switch (j)
                        {
                            case 0: WX = value; return;
                            case 1: WY = value; return;
                            case 2: WZ = value; return;
                            case 3: WW = value; return;
                            default: throw new ArgumentOutOfRangeException(nameof(j));
                        };
                    default: throw new ArgumentOutOfRangeException(nameof(i));
                }
            }
        }

        /// <summary>
        /// Arguments are given row by row, so the fourth argument is XW. The last four arguments
        /// form the row whose dot product becomes the w that Transform divides by.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix(
            float xx, float xy, float xz, float xw,
            float yx, float yy, float yz, float yw,
            float zx, float zy, float zz, float zw,
            float wx, float wy, float wz, float ww)
        {
            XX = xx;
            XY = xy;
            XZ = xz;
            XW = xw;
            YX = yx;
            YY = yy;
            YZ = yz;
            YW = yw;
            ZX = zx;
            ZY = zy;
            ZZ = zz;
            ZW = zw;
            WX = wx;
            WY = wy;
            WZ = wz;
            WW = ww;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix(float[,] array)
        {
            // A null array throws ArgumentNullException, and any shape other than 4 by 4 throws
            // ArgumentException before any element is read. Elements are read as array[row,
            // column], the same layout ToArray produces, so new Matrix(m.ToArray()) equals m.
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            if (array.GetLength(0) != 4 || array.GetLength(1) != 4)
                throw new ArgumentException("Width and height of array must both be 4.", nameof(array));
            XX = array[0, 0];
            XY = array[0, 1];
            XZ = array[0, 2];
            XW = array[0, 3];
            YX = array[1, 0];
            YY = array[1, 1];
            YZ = array[1, 2];
            YW = array[1, 3];
            ZX = array[2, 0];
            ZY = array[2, 1];
            ZZ = array[2, 2];
            ZW = array[2, 3];
            WX = array[3, 0];
            WY = array[3, 1];
            WZ = array[3, 2];
            WW = array[3, 3];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix(Fast2DArray<float> array)
        {
            // Applies the same checks, using Width and Height for the size test, and reads the
            // same index pairs as the float[,] constructor. ToFast2DArray writes the elements back
            // to these same pairs.
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            if (array.Width != 4 || array.Height != 4)
                throw new ArgumentException("Width and height of array must both be 4.", nameof(array));
            XX = array[0, 0];
            XY = array[0, 1];
            XZ = array[0, 2];
            XW = array[0, 3];
            YX = array[1, 0];
            YY = array[1, 1];
            YZ = array[1, 2];
            YW = array[1, 3];
            ZX = array[2, 0];
            ZY = array[2, 1];
            ZZ = array[2, 2];
            ZW = array[2, 3];
            WX = array[3, 0];
            WY = array[3, 1];
            WZ = array[3, 2];
            WW = array[3, 3];
        }

        // Deconstruct

        public void Deconstruct(
            out float xx, out float xy, out float xz, out float xw,
            out float yx, out float yy, out float yz, out float yw,
            out float zx, out float zy, out float zz, out float zw,
            out float wx, out float wy, out float wz, out float ww)
        {
            // Returns the sixteen elements in constructor argument order, so passing the values
            // straight back to the sixteen-float constructor rebuilds the matrix.
            xx = XX;
            xy = XY;
            xz = XZ;
            xw = XW;
            yx = YX;
            yy = YY;
            yz = YZ;
            yw = YW;
            zx = ZX;
            zy = ZY;
            zz = ZZ;
            zw = ZW;
            wx = WX;
            wy = WY;
            wz = WZ;
            ww = WW;
        }

        public void Deconstruct(out Vector4D rowX, out Vector4D rowY, out Vector4D rowZ, out Vector4D rowW)
        {
            // The row-wise form returns four Vector4D rows, each built fresh from the fields by
            // the Row properties.
            rowX = RowX;
            rowY = RowY;
            rowZ = RowZ;
            rowW = RowW;
        }

        // Equals

        public override bool Equals(object obj) =>
            obj is Matrix mat && Equals(mat);

        /// <summary>
        /// Compares the matrices element by element with float.Equals and stops at the first
        /// mismatch. float.Equals treats NaN as equal to NaN, so a matrix holding NaN is Equals to
        /// itself, though == says it is not. Both Equals and == treat 0 and -0 as equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Matrix m) =>
            XX.Equals(m.XX) &&
            XY.Equals(m.XY) &&
            XZ.Equals(m.XZ) &&
            XW.Equals(m.XW) &&
            YX.Equals(m.YX) &&
            YY.Equals(m.YY) &&
            YZ.Equals(m.YZ) &&
            YW.Equals(m.YW) &&
            ZX.Equals(m.ZX) &&
            ZY.Equals(m.ZY) &&
            ZZ.Equals(m.ZZ) &&
            ZW.Equals(m.ZW) &&
            WX.Equals(m.WX) &&
            WY.Equals(m.WY) &&
            WZ.Equals(m.WZ) &&
            WW.Equals(m.WW);

        // GetHashCode

        public override int GetHashCode()
        {
            // Folds each element's hash into a running total, starting from 17 and multiplying by
            // 23 at each step in row order. Because of this, matrices holding the same values in
            // different slots usually hash differently. In the default unchecked context the int
            // arithmetic wraps on overflow rather than throwing.
            int hash = 17;
            hash = hash * 23 + XX.GetHashCode();
            hash = hash * 23 + XY.GetHashCode();
            hash = hash * 23 + XZ.GetHashCode();
            hash = hash * 23 + XW.GetHashCode();
            hash = hash * 23 + YX.GetHashCode();
            hash = hash * 23 + YY.GetHashCode();
            hash = hash * 23 + YZ.GetHashCode();
            hash = hash * 23 + YW.GetHashCode();
            hash = hash * 23 + ZX.GetHashCode();
            hash = hash * 23 + ZY.GetHashCode();
            hash = hash * 23 + ZZ.GetHashCode();
            hash = hash * 23 + ZW.GetHashCode();
            hash = hash * 23 + WX.GetHashCode();
            hash = hash * 23 + WY.GetHashCode();
            hash = hash * 23 + WZ.GetHashCode();
            hash = hash * 23 + WW.GetHashCode();
            return hash;
        }

        // Transforms

        public IShape Transform(IShape shape)
        {
            // Picks the overload that matches the runtime type and returns its result as IShape. A
            // null shape leaves the switch through break and, like any type not listed, ends in
            // NotSupportedException. Polygon has no overload of its own: each of its points is
            // transformed and a new Polygon is built from the results.
            switch (shape)
            {
                case null:
                    break;
                case Vector2D t: return Transform(t);
                case Vector3D t: return Transform(t);
                case Vector4D t: return Transform(t);
                case Segment t: return Transform(t);
                case Ray t: return Transform(t);
                case Line t: return Transform(t);
                case Circle t: return Transform(t);
                case Sector t: return Transform(t);
                case Rect t: return Transform(t);
                case RotRect t: return Transform(t);
                // this is copied into the local m because a lambda inside a struct instance method
                // cannot capture this. The copy is taken once, before Select runs lazily inside
                // ToArray.
                case Polygon t: Matrix m = this; return new Polygon(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(t.Points, p => m.Transform(p))));
            }
            throw new NotSupportedException("Transform type not supported.");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector4D Transform(Vector4D point, bool perspectiveDivide = true)
        {
            // Multiplies the full 4 by 4 matrix by the point as a column vector: each output
            // component is one row dotted with (X, Y, Z, W).
            Vector4D returnVal = new Vector4D(
                   (XX * point.X) + (XY * point.Y) + (XZ * point.Z) + (XW * point.W),
                   (YX * point.X) + (YY * point.Y) + (YZ * point.Z) + (YW * point.W),
                   (ZX * point.X) + (ZY * point.Y) + (ZZ * point.Z) + (ZW * point.W),
                   (WX * point.X) + (WY * point.Y) + (WZ * point.Z) + (WW * point.W));

            // With the divide on, all four components are divided by the new W, which leaves W at
            // 1. For example, Identity applied to (2, 4, 6, 2) gives (1, 2, 3, 1).
            if (perspectiveDivide)
            {
                returnVal /= returnVal.W;
            }

            return returnVal;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector3D Transform(Vector3D point, bool perspectiveDivide = true)
        {
            // The point is treated as (X, Y, Z, 1), so the W column XW, YW, ZW is added as
            // translation. For example, Translation(1, 2, 3) moves (0, 0, 0) to (1, 2, 3).
            Vector3D returnVal = new Vector3D(
                   (XX * point.X) + (XY * point.Y) + (XZ * point.Z) + (XW),
                   (YX * point.X) + (YY * point.Y) + (YZ * point.Z) + (YW),
                   (ZX * point.X) + (ZY * point.Y) + (ZZ * point.Z) + (ZW));

            // The implied w is only computed when dividing. With perspectiveDivide false the
            // bottom row is never used, so the two results agree only when that row gives w = 1,
            // as it does for translation, scaling and rotation matrices.
            if (perspectiveDivide)
            {
                float d = (WX * point.X) + (WY * point.Y) + (WZ * point.Z) + (WW);
                returnVal /= d;
            }

            return returnVal;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector2D Transform(Vector2D point, bool perspectiveDivide = true)
        {
            // A 2D point is treated as (X, Y, 0, 1), so XZ, YZ, WZ and the whole Z row never
            // affect the result.
            Vector2D returnVal = new Vector2D(
                   (XX * point.X) + (XY * point.Y) + (XW),
                   (YX * point.X) + (YY * point.Y) + (YW));

            // For the affine matrices built by the 2D generators the implied w is 1 and the divide
            // changes nothing. A projective matrix still gets its perspective effect here.
            if (perspectiveDivide)
            {
                float d = (WX * point.X) + (WY * point.Y) + (WW);
                returnVal /= d;
            }

            return returnVal;
        }

        /// <summary>
        /// Segment, Ray and Line are each rebuilt from their two defining points, transformed by
        /// the point overloads with the default divide. Translation, rotation and scaling therefore
        /// carry over point for point.
        /// </summary>
        public Segment Transform(Segment seg) =>
            new Segment(
                Transform(seg.Point1),
                Transform(seg.Point2));

        public Ray Transform(Ray ray) =>
            new Ray(
                Transform(ray.Point1),
                Transform(ray.Point2));

        public Line Transform(Line line) =>
            new Line(
                Transform(line.Point1),
                Transform(line.Point2));

        public Circle Transform(Circle circle)
        {
            // A circle is rebuilt from two points: the transformed centre and the transformed
            // point one radius along +x. The new radius is the distance between them, so only the
            // x direction is measured. Under Scaling(2, 3), a unit circle at the origin becomes a
            // circle of radius 2 and stays a circle.
            Vector2D circleCenter = Transform(circle.Center);
            Vector2D circleEdge = Transform(circle.Center + new Vector2D(circle.Radius, 0));
            float circleRadius = circleEdge.DistanceTo(circleCenter);
            return new Circle(circleCenter, circleRadius);
        }

        /// <summary>
        /// A sector is its circle plus its arc, and each is transformed separately by the Circle
        /// and Arc overloads.
        /// </summary>
        public Sector Transform(Sector sector) =>
            new Sector(
                Transform(sector.Circle),
                Transform(sector.Arc));

        public Rect Transform(Rect rect)
        {
            // The four corners are transformed independently, and Rect.BoundPoints returns the
            // axis-aligned box around them, so rotation grows the box. For example, a unit square
            // rotated a quarter of a half turn about its corner at the origin ends up with corners
            // spanning about 1.414 in both width and height.
            Vector2D tl = Transform(rect.TopLeftCorner);
            Vector2D tr = Transform(rect.TopRightCorner);
            Vector2D bl = Transform(rect.BottomLeftCorner);
            Vector2D br = Transform(rect.BottomRightCorner);
            return Rect.BoundPoints(tl, tr, bl, br);
        }

        public RotRect Transform(RotRect rr)
        {
            // Only three corners are used. Corner1 becomes the new position, the distance to
            // Corner2 becomes the width, the distance to Corner3 becomes the height, and the
            // direction from Corner1 to Corner2 becomes the rotation. Any shear the matrix applies
            // is dropped, since only two lengths and one direction are kept.
            Vector2D c1 = Transform(rr.Corner1);
            Vector2D c2 = Transform(rr.Corner2);
            Vector2D c3 = Transform(rr.Corner3);
            float w = c1.DistanceTo(c2);
            float h = c1.DistanceTo(c3);
            Direction r = c1.DirectionTo(c2);
            return new RotRect(c1.X, c1.Y, w, h, r);
        }

        public Direction Transform(Direction dir)
        {
            // A direction is transformed by mapping the origin and the unit vector at that angle,
            // then taking the direction between the two results. Translation moves both points
            // equally and cancels out, so only rotation, scaling and mirroring act on the
            // direction.
            Vector2D p1 = Transform(Vector2D.Zero);
            Vector2D p2 = Transform(Vector2D.FromAngle((float)dir));
            return p1.DirectionTo(p2);
        }

        /// <summary>
        /// The arc's near edge is transformed by the Direction overload, while its Width is carried
        /// over unchanged.
        /// </summary>
        public Arc Transform(Arc arc) =>
            new Arc(Transform(arc.NearEdge), arc.Width);

        // Conversions

        public float[,] ToArray() => new float[4, 4]
        {
            { XX, XY, XZ, XW },
            { YX, YY, YZ, YW },
            { ZX, ZY, ZZ, ZW },
            { WX, WY, WZ, WW },
        };

        /// <summary>
        /// Builds a fresh 4 by 4 Fast2DArray with the same [row, column] layout ToArray uses, so
        /// the Fast2DArray constructor reads it back into an equal matrix.
        /// </summary>
        public Fast2DArray<float> ToFast2DArray()
        {
            var arr = new Fast2DArray<float>(4, 4);
            arr[0, 0] = XX;
            arr[0, 1] = XY;
            arr[0, 2] = XZ;
            arr[0, 3] = XW;
            arr[1, 0] = YX;
            arr[1, 1] = YY;
            arr[1, 2] = YZ;
            arr[1, 3] = YW;
            arr[2, 0] = ZX;
            arr[2, 1] = ZY;
            arr[2, 2] = ZZ;
            arr[2, 3] = ZW;
            arr[3, 0] = WX;
            arr[3, 1] = WY;
            arr[3, 2] = WZ;
            arr[3, 3] = WW;
            return arr;
        }

        // Functions

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Matrix Transpose()
        {
            // Swaps rows and columns, so element XY of the result is YX of this matrix. For the
            // matrices built by RotationX, RotationY and RotationZ, the transpose equals the
            // inverse and is cheaper to compute than Invert.
            return new Matrix(
                XX, YX, ZX, WX,
                XY, YY, ZY, WY,
                XZ, YZ, ZZ, WZ,
                XW, YW, ZW, WW);
        }

        public Matrix Invert()
        {
            // a0 to a5 are the six 2 by 2 minors of the top two rows (X and Y), and b0 to b5 are
            // the six minors of the bottom two rows (Z and W), one per pair of columns. Pairing
            // each a minor with the b minor over the complementary columns gives the determinant
            // by Laplace expansion. The same twelve values are reused for every cofactor below.
            float a0 = XX * YY - XY * YX;
            float a1 = XX * YZ - XZ * YX;
            float a2 = XX * YW - XW * YX;
            float a3 = XY * YZ - XZ * YY;
            float a4 = XY * YW - XW * YY;
            float a5 = XZ * YW - XW * YZ;
            float b0 = ZX * WY - ZY * WX;
            float b1 = ZX * WZ - ZZ * WX;
            float b2 = ZX * WW - ZW * WX;
            float b3 = ZY * WZ - ZZ * WY;
            float b4 = ZY * WW - ZW * WY;
            float b5 = ZZ * WW - ZW * WZ;
            float det = a0 * b5 - a1 * b4 + a2 * b3 + a3 * b2 - a4 * b1 + a5 * b0;
            // No singularity check is made: when det is 0, idet becomes an infinity, and the
            // result fills with infinities and NaN instead of throwing. For example, Scaling(2, 4,
            // 1) has det 8 and inverts to Scaling(0.5, 0.25, 1).
            float idet = 1 / det;

            // Each entry is a cofactor built from the minors above, already placed in its
            // transposed (adjugate) position and multiplied by 1 / det.
            return new Matrix(
			        (YY * b5 - YZ * b4 + YW * b3) * idet,
                    (-XY * b5 + XZ * b4 - XW * b3) * idet,
			        (WY * a5 - WZ * a4 + WW * a3) * idet,
			        (-ZY * a5 + ZZ * a4 - ZW * a3) * idet,
			        (-YX * b5 + YZ * b2 - YW * b1) * idet,
                    (XX * b5 - XZ * b2 + XW * b1) * idet,
			        (-WX * a5 + WZ * a2 - WW * a1) * idet,
			        (ZX * a5 - ZZ * a2 + ZW * a1) * idet,
			        (YX * b4 - YY * b2 + YW * b0) * idet,
			        (-XX * b4 + XY * b2 - XW * b0) * idet,
                    (WX * a4 - WY * a2 + WW * a0) * idet,
                    (-ZX * a4 + ZY * a2 - ZW * a0) * idet,
                    (-YX * b3 + YY * b1 - YZ * b0) * idet,
			        (XX * b3 - XY * b1 + XZ * b0) * idet,
			        (-WX * a3 + WY * a1 - WZ * a0) * idet,
			        (ZX * a3 - ZY * a1 + ZZ * a0) * idet);
        }

        public float GetDeterminant()
        {
            // Reuses the bottom-row minors from Invert and expands along the top row. Each bracket
            // is the 3 by 3 cofactor of XX, XY, XZ and XW in turn, with alternating signs.
            // Identity gives 1 and Zero gives 0.
            float b0 = ZX * WY - ZY * WX;
            float b1 = ZX * WZ - ZZ * WX;
            float b2 = ZX * WW - ZW * WX;
            float b3 = ZY * WZ - ZZ * WY;
            float b4 = ZY * WW - ZW * WY;
            float b5 = ZZ * WW - ZW * WZ;
            return
                XX * (YY * b5 - YZ * b4 + YW * b3) -
                XY * (YX * b5 - YZ * b2 + YW * b1) +
                XZ * (YX * b4 - YY * b2 + YW * b0) -
                XW * (YX * b3 - YY * b1 + YZ * b0);
        }

        // ToString

        public override string ToString() =>
            $"{XX}, {XY}, {XZ}, {XW},\n" +
            $"{YX}, {YY}, {YZ}, {YW},\n" +
            $"{ZX}, {ZY}, {ZZ}, {ZW},\n" +
            $"{WX}, {WY}, {WZ}, {WW}";

        /// <summary>
        /// These overloads lay the matrix out like the parameterless ToString, as four
        /// comma-separated rows joined by \n, but pass format, provider or both to every element.
        /// The parameterless and format-only forms use the current culture, so the decimal
        /// separator follows the thread's culture.
        /// </summary>
        public string ToString(string format) =>
            $"{XX.ToString(format)}, {XY.ToString(format)}, {XZ.ToString(format)}, {XW.ToString(format)},\n" +
            $"{YX.ToString(format)}, {YY.ToString(format)}, {YZ.ToString(format)}, {YW.ToString(format)},\n" +
            $"{ZX.ToString(format)}, {ZY.ToString(format)}, {ZZ.ToString(format)}, {ZW.ToString(format)},\n" +
            $"{WX.ToString(format)}, {WY.ToString(format)}, {WZ.ToString(format)}, {WW.ToString(format)}";

        public string ToString(IFormatProvider provider) =>
            $"{XX.ToString(provider)}, {XY.ToString(provider)}, {XZ.ToString(provider)}, {XW.ToString(provider)},\n" +
            $"{YX.ToString(provider)}, {YY.ToString(provider)}, {YZ.ToString(provider)}, {YW.ToString(provider)},\n" +
            $"{ZX.ToString(provider)}, {ZY.ToString(provider)}, {ZZ.ToString(provider)}, {ZW.ToString(provider)},\n" +
            $"{WX.ToString(provider)}, {WY.ToString(provider)}, {WZ.ToString(provider)}, {WW.ToString(provider)}";

        public string ToString(string format, IFormatProvider provider) =>
            $"{XX.ToString(format, provider)}, {XY.ToString(format, provider)}, {XZ.ToString(format, provider)}, {XW.ToString(format, provider)},\n" +
            $"{YX.ToString(format, provider)}, {YY.ToString(format, provider)}, {YZ.ToString(format, provider)}, {YW.ToString(format, provider)},\n" +
            $"{ZX.ToString(format, provider)}, {ZY.ToString(format, provider)}, {ZZ.ToString(format, provider)}, {ZW.ToString(format, provider)},\n" +
            $"{WX.ToString(format, provider)}, {WY.ToString(format, provider)}, {WZ.ToString(format, provider)}, {WW.ToString(format, provider)}";

        // Serialization

        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            // A list node receives the matrix as the 4 by 4 float array built by ToArray. Any
            // other node goes through the serializer's general write with
            // WriteFlags.SkipSelfSerializer. ReadContentFrom for this serializer splits on the
            // same node type, so the two methods must stay in step.
            if (node is OTListNode)
            {
                s.Write(node, ToArray());
            }
            else
            {
                s.Write(node, this, WriteFlags.SkipSelfSerializer);
            }
        }

        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
        {
            // Writes the sixteen elements row by row as four-byte floats: 64 bytes with no header
            // or length. The binary ReadContentFrom reads them in exactly this order, so
            // reordering one side without the other swaps elements.
            writer.Write(XX);
            writer.Write(XY);
            writer.Write(XZ);
            writer.Write(XW);
            writer.Write(YX);
            writer.Write(YY);
            writer.Write(YZ);
            writer.Write(YW);
            writer.Write(ZX);
            writer.Write(ZY);
            writer.Write(ZZ);
            writer.Write(ZW);
            writer.Write(WX);
            writer.Write(WY);
            writer.Write(WZ);
            writer.Write(WW);
        }

        void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
        {
            // Uses the same row-order layout as the binary format, but writes into the node's own
            // data writer, which the using block disposes after all sixteen values are written.
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write(XX);
                writer.Write(XY);
                writer.Write(XZ);
                writer.Write(XW);
                writer.Write(YX);
                writer.Write(YY);
                writer.Write(YZ);
                writer.Write(YW);
                writer.Write(ZX);
                writer.Write(ZY);
                writer.Write(ZZ);
                writer.Write(ZW);
                writer.Write(WX);
                writer.Write(WY);
                writer.Write(WZ);
                writer.Write(WW);
            }
        }

        void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker)
        {
            if (source is OTListNode)
            {
                // The list form must be exactly 4 by 4. Otherwise a DeserializeException naming
                // the node's path is thrown before any field changes, so the matrix keeps its
                // previous values.
                float[,] srcFlat = s.Read<float[,]>(source);
                if (srcFlat.GetLength(0) != 4 || srcFlat.GetLength(1) != 4)
                    throw new DeserializeException($"Cannot deserialize a Matrix from node at path '{source.PathWithFile}' because its width or height is not length 4.");
                XX = srcFlat[0, 0];
                XY = srcFlat[0, 1];
                XZ = srcFlat[0, 2];
                XW = srcFlat[0, 3];
                YX = srcFlat[1, 0];
                YY = srcFlat[1, 1];
                YZ = srcFlat[1, 2];
                YW = srcFlat[1, 3];
                ZX = srcFlat[2, 0];
                ZY = srcFlat[2, 1];
                ZZ = srcFlat[2, 2];
                ZW = srcFlat[2, 3];
                WX = srcFlat[3, 0];
                WY = srcFlat[3, 1];
                WZ = srcFlat[3, 2];
                WW = srcFlat[3, 3];
            }
            else
            {
                // Reflective reading needs an object to fill, and passing the struct directly
                // would box a throwaway copy. Instead the struct is boxed once into boxed,
                // ReflectiveRead writes into that box, and unboxing into this carries the read
                // values back.
                object boxed = this;
                s.ReflectiveRead(source, boxed);
                this = (Matrix)boxed;
            }
        }

        void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker)
        {
            // Reads sixteen four-byte floats in the order the binary WriteTo wrote them. If the
            // stream ends early, ReadSingle throws EndOfStreamException, and any fields read
            // before that point are already assigned.
            XX = source.ReadSingle();
            XY = source.ReadSingle();
            XZ = source.ReadSingle();
            XW = source.ReadSingle();
            YX = source.ReadSingle();
            YY = source.ReadSingle();
            YZ = source.ReadSingle();
            YW = source.ReadSingle();
            ZX = source.ReadSingle();
            ZY = source.ReadSingle();
            ZZ = source.ReadSingle();
            ZW = source.ReadSingle();
            WX = source.ReadSingle();
            WY = source.ReadSingle();
            WZ = source.ReadSingle();
            WW = source.ReadSingle();
        }

        void IBaseContentDeserializable<ObjectBitsSerializer, OBNode>.ReadContentFrom(ObjectBitsSerializer s, OBNode source, ProgressTracker progressTracker)
        {
            // Matches the ObjectBits WriteTo: the node's data reader is read in the same
            // sixteen-value row order and then disposed by the using block.
            using (BinaryReader reader = source.GetDataReader())
            {
                XX = reader.ReadSingle();
                XY = reader.ReadSingle();
                XZ = reader.ReadSingle();
                XW = reader.ReadSingle();
                YX = reader.ReadSingle();
                YY = reader.ReadSingle();
                YZ = reader.ReadSingle();
                YW = reader.ReadSingle();
                ZX = reader.ReadSingle();
                ZY = reader.ReadSingle();
                ZZ = reader.ReadSingle();
                ZW = reader.ReadSingle();
                WX = reader.ReadSingle();
                WY = reader.ReadSingle();
                WZ = reader.ReadSingle();
                WW = reader.ReadSingle();
            }
        }

        // Lerp

        public static Matrix Lerp(Matrix from, Matrix to, float t)
        {
            // t is clamped to the range 0 to 1, so t = 1.5 returns to exactly and t = -1 returns
            // from. Each element then moves linearly by itself: XX going from 2 to 4 at t = 0.25
            // gives 2 + 2 * 0.25 = 2.5. Blending Identity with a half turn about z at t = 0.5
            // gives XX and YY of 0, which flattens x and y.
            float tClamped = t;
            tClamped = Mathx.Min(Mathx.Max(tClamped, 0f), 1f);
            return new Matrix(
                from.XX + (to.XX - from.XX) * tClamped,
                from.XY + (to.XY - from.XY) * tClamped,
                from.XZ + (to.XZ - from.XZ) * tClamped,
                from.XW + (to.XW - from.XW) * tClamped,
                from.YX + (to.YX - from.YX) * tClamped,
                from.YY + (to.YY - from.YY) * tClamped,
                from.YZ + (to.YZ - from.YZ) * tClamped,
                from.YW + (to.YW - from.YW) * tClamped,
                from.ZX + (to.ZX - from.ZX) * tClamped,
                from.ZY + (to.ZY - from.ZY) * tClamped,
                from.ZZ + (to.ZZ - from.ZZ) * tClamped,
                from.ZW + (to.ZW - from.ZW) * tClamped,
                from.WX + (to.WX - from.WX) * tClamped,
                from.WY + (to.WY - from.WY) * tClamped,
                from.WZ + (to.WZ - from.WZ) * tClamped,
                from.WW + (to.WW - from.WW) * tClamped);
        }

        public static Matrix EaseIn(Matrix from, Matrix to, float t)
        {
            // Each element goes through Mathx.EaseIn separately with the same t. t is not clamped
            // here, so out-of-range values get whatever Mathx.EaseIn does with them.
            return new Matrix(
                Mathx.EaseIn(from.XX, to.XX, t),
                Mathx.EaseIn(from.XY, to.XY, t),
                Mathx.EaseIn(from.XZ, to.XZ, t),
                Mathx.EaseIn(from.XW, to.XW, t),
                Mathx.EaseIn(from.YX, to.YX, t),
                Mathx.EaseIn(from.YY, to.YY, t),
                Mathx.EaseIn(from.YZ, to.YZ, t),
                Mathx.EaseIn(from.YW, to.YW, t),
                Mathx.EaseIn(from.ZX, to.ZX, t),
                Mathx.EaseIn(from.ZY, to.ZY, t),
                Mathx.EaseIn(from.ZZ, to.ZZ, t),
                Mathx.EaseIn(from.ZW, to.ZW, t),
                Mathx.EaseIn(from.WX, to.WX, t),
                Mathx.EaseIn(from.WY, to.WY, t),
                Mathx.EaseIn(from.WZ, to.WZ, t),
                Mathx.EaseIn(from.WW, to.WW, t));
        }

        public static Matrix EaseOut(Matrix from, Matrix to, float t)
        {
            // Works element by element like EaseIn, easing every element with Mathx.EaseOut and
            // the same unclamped t.
            return new Matrix(
                Mathx.EaseOut(from.XX, to.XX, t),
                Mathx.EaseOut(from.XY, to.XY, t),
                Mathx.EaseOut(from.XZ, to.XZ, t),
                Mathx.EaseOut(from.XW, to.XW, t),
                Mathx.EaseOut(from.YX, to.YX, t),
                Mathx.EaseOut(from.YY, to.YY, t),
                Mathx.EaseOut(from.YZ, to.YZ, t),
                Mathx.EaseOut(from.YW, to.YW, t),
                Mathx.EaseOut(from.ZX, to.ZX, t),
                Mathx.EaseOut(from.ZY, to.ZY, t),
                Mathx.EaseOut(from.ZZ, to.ZZ, t),
                Mathx.EaseOut(from.ZW, to.ZW, t),
                Mathx.EaseOut(from.WX, to.WX, t),
                Mathx.EaseOut(from.WY, to.WY, t),
                Mathx.EaseOut(from.WZ, to.WZ, t),
                Mathx.EaseOut(from.WW, to.WW, t));
        }

        public static Matrix EaseInOut(Matrix from, Matrix to, float t)
        {
            // Works element by element like EaseIn, easing every element with Mathx.EaseInOut and
            // the same unclamped t.
            return new Matrix(
                Mathx.EaseInOut(from.XX, to.XX, t),
                Mathx.EaseInOut(from.XY, to.XY, t),
                Mathx.EaseInOut(from.XZ, to.XZ, t),
                Mathx.EaseInOut(from.XW, to.XW, t),
                Mathx.EaseInOut(from.YX, to.YX, t),
                Mathx.EaseInOut(from.YY, to.YY, t),
                Mathx.EaseInOut(from.YZ, to.YZ, t),
                Mathx.EaseInOut(from.YW, to.YW, t),
                Mathx.EaseInOut(from.ZX, to.ZX, t),
                Mathx.EaseInOut(from.ZY, to.ZY, t),
                Mathx.EaseInOut(from.ZZ, to.ZZ, t),
                Mathx.EaseInOut(from.ZW, to.ZW, t),
                Mathx.EaseInOut(from.WX, to.WX, t),
                Mathx.EaseInOut(from.WY, to.WY, t),
                Mathx.EaseInOut(from.WZ, to.WZ, t),
                Mathx.EaseInOut(from.WW, to.WW, t));
        }

        // Matrix Generators

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Translation(float x, float y, float z)
        {
            // The translation sits in the W column, which Transform adds because points carry w =
            // 1. For example, Translation(3, 4, 0) maps (1, 1) to (4, 5).
            return new Matrix(
                1, 0, 0, x,
                0, 1, 0, y,
                0, 0, 1, z,
                0, 0, 0, 1);
        }

        /// <summary>
        /// The 2D overloads set z to 0, so a 2D translation never moves points along z.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Translation(float x, float y) => Translation(x, y, 0f);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Translation(Vector3D v) => Translation(v.X, v.Y, v.Z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Translation(Vector2D v) => Translation(v.X, v.Y, 0);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Scaling(float x, float y, float z)
        {
            // The scale factors sit on the diagonal with WW kept at 1, so the perspective divide
            // leaves scaled points unchanged: Scaling(2, 3, 1) maps (1, 1, 1) to (2, 3, 1). A
            // negative factor mirrors that axis, as YFlip does.
            return new Matrix(
                x, 0, 0, 0,
                0, y, 0, 0,
                0, 0, z, 0,
                0, 0, 0, 1);
        }

        /// <summary>
        /// The 2D overloads keep the z scale at 1, so z values pass through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Scaling(float x, float y) => Scaling(x, y, 1);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Scaling(Vector3D v) => Scaling(v.X, v.Y, v.Z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Scaling(Vector2D v) => Scaling(v.X, v.Y, 1);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix RotationZ(float radians)
        {
            // Rotates about the z axis. For a quarter turn, where c is 0 and s is 1, (1, 0) maps
            // to (0, 1) and (0, 1) maps to (-1, 0).
            float c = Mathx.Cos(radians);
            float s = Mathx.Sin(radians);

            return new Matrix(
                c, -s, 0, 0,
                s, c, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix RotationY(float radians)
        {
            // Rotates about the y axis: x and z mix while y is untouched. With c = 0 and s = 1,
            // (1, 0, 0) maps to (0, 0, -1) and (0, 0, 1) maps to (1, 0, 0).
            float c = Mathx.Cos(radians);
            float s = Mathx.Sin(radians);

            return new Matrix(
                c, 0, s, 0,
                0, 1, 0, 0,
                -s, 0, c, 0,
                0, 0, 0, 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix RotationX(float radians)
        {
            // Rotates about the x axis: y and z mix while x is untouched. With c = 0 and s = 1,
            // (0, 1, 0) maps to (0, 0, 1).
            float c = Mathx.Cos(radians);
            float s = Mathx.Sin(radians);

            return new Matrix(
                1, 0, 0, 0,
                0, c, -s, 0,
                0, s, c, 0,
                0, 0, 0, 1);
        }

        /// <summary>
        /// Points are column vectors and the rightmost factor acts first, so the x rotation is
        /// applied first, then y, then z. Changing the order of the factors changes the result
        /// whenever more than one axis is rotated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Rotation(float x, float y, float z) =>
            RotationZ(z) * RotationY(y) * RotationX(x);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Rotation(Vector3D v) => Rotation(v.X, v.Y, v.Z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Perspective(float d)
        {
            // p is 1 / d, and an infinite d gives 0. The Z row is all zero, so every output z is
            // 0, and the bottom row makes the implied w equal p * z. With d = 2 and the divide on,
            // (4, 6, 4) gets w = 2 and becomes (2, 3, 0), so points farther along z shrink toward
            // the origin.
            float p = float.IsInfinity(d) ? 0 : 1f / d;
            return new Matrix(
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 0, 0,
                0, 0, p, 0);
        }

        // Common Matrices

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Transformation3D(
            Vector3D scaling,
            Vector3D rotationCenter,
            Vector3D rotation,
            Vector3D translation)
        {
            // Read the factors right to left: scale about the origin, shift so rotationCenter sits
            // at the origin, rotate in Rotation's x, y, z order, then shift back and add
            // translation in one combined step.
            return
                Translation(rotationCenter + translation) *
                Rotation(rotation) *
                Translation(-rotationCenter) *
                Scaling(scaling);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Transformation3D(
            Vector3D scaling,
            Vector3D rotation,
            Vector3D translation)
        {
            // Without a rotation centre, rotation and scaling both act about the origin before
            // translation is added, in scale, rotate, translate order.
            return
                Translation(translation) *
                Rotation(rotation) *
                Scaling(scaling);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Transformation2D(
            Vector2D scaling,
            Vector2D rotationCenter,
            float rotation,
            Vector2D translation)
        {
            // Uses the same order as the 3D form, with a rotation about z. For example, with
            // rotationCenter (1, 0), a half turn, scaling (1, 1) and zero translation, (2, 0) is
            // shifted to (1, 0), turned to (-1, 0), and shifted back to (0, 0).
            return
                Translation(rotationCenter + translation) *
                RotationZ(rotation) *
                Translation(-rotationCenter) *
                Scaling(scaling);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix Transformation2D(
            Vector2D scaling,
            float rotation,
            Vector2D translation)
        {
            // Scales, rotates about the origin, then translates. z is left alone because the 2D
            // Scaling and Translation overloads both keep it.
            return
                Translation(translation) *
                RotationZ(rotation) *
                Scaling(scaling);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix View3D(Vector3D rotation, Vector3D translation)
        {
            // Builds the inverse of Translation(translation) * Rotation(rotation). Points are
            // first moved by -translation, then the z, y and x rotations are undone in the reverse
            // of Rotation's order, so a point at the camera position maps to the origin.
            return
                RotationX(-rotation.X) * RotationY(-rotation.Y) * RotationZ(-rotation.Z) *
                Translation(-translation);
        }

        /// <summary>
        /// Generates a 2D view matrix. For more advanced view matrices (with zooming, etc.), you can use
        /// Translation, RotationZ, and Scaling directly.
        /// </summary>
        public static Matrix View2D(float rotation, Vector2D translation)
        {
            // The 2D inverse of Translation(translation) * RotationZ(rotation): subtract the
            // camera position, then turn by -rotation, so the translation point lands at the
            // origin.
            return
                RotationZ(-rotation) *
                Translation(-translation);
        }

        // Common Projections

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix ProjectionPerspective(
            float viewWidth,
            float viewHeight,
            float near,
            float far)
        {
            // xScale and yScale map a view of the given width and height at distance near onto the
            // range -1 to 1. The Z row gives z' = d * (z - near) and the W row copies z into w, so
            // after the divide z = near lands on 0 and z = far on 1. For example, with near 1 and
            // far 3, d is 1.5 and z = 3 gives 1.5 * 2 / 3 = 1.
            float xScale = (2 * near) / viewWidth;
            float yScale = (2 * near) / viewHeight;
            float d = far / (far - near);

            return new Matrix(
                xScale, 0, 0, 0,
                0, yScale, 0, 0,
                0, 0, d, -d * near,
                0, 0, 1, 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix ProjectionOrthographic(
            float width,
            float height,
            float depth = 1)
        {
            // Maps x from 0..width to -1..1 and y from 0..height to 1..-1, putting (0, 0) at the
            // top-left of the output range with y growing downward. Scaling runs first, then the
            // shift by (-1, 1): for an 800 by 600 view, (400, 300) scales to (1, -1) and shifts to
            // (0, 0). z is divided by depth and not shifted.
            float consumeCoordscaleX = 2f / width;
            float consumeCoordscaleY = -2f / height;
            float depthScale = 1f / depth;

            return
                Translation(-1, 1, 0) *
                Scaling(consumeCoordscaleX, consumeCoordscaleY, depthScale);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix ProjectionOrthographic(
            GraphicsManager gfx,
            float depth = 1)
        {
            // Takes the graphics manager's current viewport size, using X as width and Y as
            // height. Later viewport changes do not reach a matrix that has already been built.
            var s = gfx.CurrentViewportSize;
            return ProjectionOrthographic(s.X, s.Y, depth);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix ProjectionScaledOrthographic(
            int screenWidth,
            int screenHeight,
            float scale,
            float depth = 1)
        {
            // The ints are copied to floats first, so height / width is a fractional ratio and not
            // integer division. The longer side gets the full scale and the shorter side shrinks
            // by the aspect ratio, so world units stay square. For example, 1920 by 1080 with
            // scale 10 gives a view 10 wide and 5.625 tall. Square or tall screens take the last
            // line, with the height equal to scale.
            float width = screenWidth;
            float height = screenHeight;

            if (width > height)
            {
                return ProjectionOrthographic(scale, height / width * scale, depth);
            }
            return ProjectionOrthographic(width / height * scale, scale, depth);
        }
        /// <summary>
        /// Overload that uses the current viewport size, passing its X and Y as screen width and
        /// height.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]

        public static Matrix ProjectionScaledOrthographic(
            GraphicsManager gfx,
            float scale,
            float depth = 1)
        {
            var s = gfx.CurrentViewportSize;
            return ProjectionScaledOrthographic(s.X, s.Y, scale, depth);
        }

        // Operators

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix operator +(Matrix m1, Matrix m2)
        {
            // Adds the two matrices element by element. Together with scalar multiplication this
            // allows blends such as a * 0.5f + b * 0.5f, which matches Lerp at t = 0.5 up to
            // rounding.
            return new Matrix(
                m1.XX + m2.XX,
                m1.XY + m2.XY,
                m1.XZ + m2.XZ,
                m1.XW + m2.XW,
                m1.YX + m2.YX,
                m1.YY + m2.YY,
                m1.YZ + m2.YZ,
                m1.YW + m2.YW,
                m1.ZX + m2.ZX,
                m1.ZY + m2.ZY,
                m1.ZZ + m2.ZZ,
                m1.ZW + m2.ZW,
                m1.WX + m2.WX,
                m1.WY + m2.WY,
                m1.WZ + m2.WZ,
                m1.WW + m2.WW);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix operator -(Matrix m1, Matrix m2)
        {
            // Subtracts m2 from m1 element by element, each slot only against the matching slot.
            return new Matrix(
                m1.XX - m2.XX,
                m1.XY - m2.XY,
                m1.XZ - m2.XZ,
                m1.XW - m2.XW,
                m1.YX - m2.YX,
                m1.YY - m2.YY,
                m1.YZ - m2.YZ,
                m1.YW - m2.YW,
                m1.ZX - m2.ZX,
                m1.ZY - m2.ZY,
                m1.ZZ - m2.ZZ,
                m1.ZW - m2.ZW,
                m1.WX - m2.WX,
                m1.WY - m2.WY,
                m1.WZ - m2.WZ,
                m1.WW - m2.WW);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix operator *(Matrix m1, Matrix m2)
        {
            // Standard matrix product: each element is row i of m1 dotted with column j of m2.
            // Applied to a point, m1 * m2 acts like running m2 first and m1 second, leaving aside
            // the divide. The order matters: Translation(1, 0) * Scaling(2, 2) maps (1, 0) to (3,
            // 0), while the reverse order gives (4, 0).
            return new Matrix(
                    (m1.XX * m2.XX) + (m1.XY * m2.YX) + (m1.XZ * m2.ZX) + (m1.XW * m2.WX),
                    (m1.XX * m2.XY) + (m1.XY * m2.YY) + (m1.XZ * m2.ZY) + (m1.XW * m2.WY),
                    (m1.XX * m2.XZ) + (m1.XY * m2.YZ) + (m1.XZ * m2.ZZ) + (m1.XW * m2.WZ),
                    (m1.XX * m2.XW) + (m1.XY * m2.YW) + (m1.XZ * m2.ZW) + (m1.XW * m2.WW),
                    (m1.YX * m2.XX) + (m1.YY * m2.YX) + (m1.YZ * m2.ZX) + (m1.YW * m2.WX),
                    (m1.YX * m2.XY) + (m1.YY * m2.YY) + (m1.YZ * m2.ZY) + (m1.YW * m2.WY),
                    (m1.YX * m2.XZ) + (m1.YY * m2.YZ) + (m1.YZ * m2.ZZ) + (m1.YW * m2.WZ),
                    (m1.YX * m2.XW) + (m1.YY * m2.YW) + (m1.YZ * m2.ZW) + (m1.YW * m2.WW),
                    (m1.ZX * m2.XX) + (m1.ZY * m2.YX) + (m1.ZZ * m2.ZX) + (m1.ZW * m2.WX),
                    (m1.ZX * m2.XY) + (m1.ZY * m2.YY) + (m1.ZZ * m2.ZY) + (m1.ZW * m2.WY),
                    (m1.ZX * m2.XZ) + (m1.ZY * m2.YZ) + (m1.ZZ * m2.ZZ) + (m1.ZW * m2.WZ),
                    (m1.ZX * m2.XW) + (m1.ZY * m2.YW) + (m1.ZZ * m2.ZW) + (m1.ZW * m2.WW),
                    (m1.WX * m2.XX) + (m1.WY * m2.YX) + (m1.WZ * m2.ZX) + (m1.WW * m2.WX),
                    (m1.WX * m2.XY) + (m1.WY * m2.YY) + (m1.WZ * m2.ZY) + (m1.WW * m2.WY),
                    (m1.WX * m2.XZ) + (m1.WY * m2.YZ) + (m1.WZ * m2.ZZ) + (m1.WW * m2.WZ),
                    (m1.WX * m2.XW) + (m1.WY * m2.YW) + (m1.WZ * m2.ZW) + (m1.WW * m2.WW));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix operator *(Matrix m1, float scalar)
        {
            // Scales every element, including the W row and column. With the perspective divide
            // on, the scale cancels in the divide, so m * 2 transforms points exactly as m does.
            return new Matrix(
                m1.XX * scalar,
                m1.XY * scalar,
                m1.XZ * scalar,
                m1.XW * scalar,
                m1.YX * scalar,
                m1.YY * scalar,
                m1.YZ * scalar,
                m1.YW * scalar,
                m1.ZX * scalar,
                m1.ZY * scalar,
                m1.ZZ * scalar,
                m1.ZW * scalar,
                m1.WX * scalar,
                m1.WY * scalar,
                m1.WZ * scalar,
                m1.WW * scalar);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix operator *(float scalar, Matrix m1)
        {
            // Same as m1 * scalar, with the scalar written on the left.
            return new Matrix(
                m1.XX * scalar,
                m1.XY * scalar,
                m1.XZ * scalar,
                m1.XW * scalar,
                m1.YX * scalar,
                m1.YY * scalar,
                m1.YZ * scalar,
                m1.YW * scalar,
                m1.ZX * scalar,
                m1.ZY * scalar,
                m1.ZZ * scalar,
                m1.ZW * scalar,
                m1.WX * scalar,
                m1.WY * scalar,
                m1.WZ * scalar,
                m1.WW * scalar);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Matrix operator /(Matrix m1, float divisor)
        {
            // Takes the reciprocal once and multiplies each element by it. A divisor of 0 makes d
            // infinite, so elements become infinities, or NaN where an element was 0.
            float d = 1 / divisor;
            return new Matrix(
                m1.XX * d,
                m1.XY * d,
                m1.XZ * d,
                m1.XW * d,
                m1.YX * d,
                m1.YY * d,
                m1.YZ * d,
                m1.YW * d,
                m1.ZX * d,
                m1.ZY * d,
                m1.ZZ * d,
                m1.ZW * d,
                m1.WX * d,
                m1.WY * d,
                m1.WZ * d,
                m1.WW * d);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Matrix m1, Matrix m2)
        {
            // Compares with float ==, so a NaN element makes a matrix unequal even to itself,
            // which Equals does not do. 0 and -0 compare equal.
            return
                m1.XX == m2.XX &&
                m1.XY == m2.XY &&
                m1.XZ == m2.XZ &&
                m1.XW == m2.XW &&
                m1.YX == m2.YX &&
                m1.YY == m2.YY &&
                m1.YZ == m2.YZ &&
                m1.YW == m2.YW &&
                m1.ZX == m2.ZX &&
                m1.ZY == m2.ZY &&
                m1.ZZ == m2.ZZ &&
                m1.ZW == m2.ZW &&
                m1.WX == m2.WX &&
                m1.WY == m2.WY &&
                m1.WZ == m2.WZ &&
                m1.WW == m2.WW;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Matrix m1, Matrix m2)
        {
            // The exact negation of the == test, so a NaN element makes != true even when a matrix
            // is compared with itself.
            return
                !(m1.XX == m2.XX &&
                m1.XY == m2.XY &&
                m1.XZ == m2.XZ &&
                m1.XW == m2.XW &&
                m1.YX == m2.YX &&
                m1.YY == m2.YY &&
                m1.YZ == m2.YZ &&
                m1.YW == m2.YW &&
                m1.ZX == m2.ZX &&
                m1.ZY == m2.ZY &&
                m1.ZZ == m2.ZZ &&
                m1.ZW == m2.ZW &&
                m1.WX == m2.WX &&
                m1.WY == m2.WY &&
                m1.WZ == m2.WZ &&
                m1.WW == m2.WW);
        }

        /// <summary>
        /// This operator is used to convert to a System.Numerics style Matrix.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe static implicit operator System.Numerics.Matrix4x4(Matrix m)
        {
            // Reinterprets the 64 bytes of m as a Matrix4x4 with no per-element conversion, so
            // each element lands in the Matrix4x4 field at the same memory offset. The mapping
            // depends entirely on the memory order of this struct's sixteen float fields. Taking
            // m's address needs no fixed block because m is a by-value parameter.
            return *(System.Numerics.Matrix4x4*)&m;
        }

        /// <summary>
        /// This operator is used to convert from a System.Numerics style Matrix.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe static implicit operator Matrix(System.Numerics.Matrix4x4 m)
        {
            // Reinterprets the same bytes in the other direction, so converting to Matrix4x4 and
            // back returns an identical matrix.
            return *(Matrix*)&m;
        }
    }
}
