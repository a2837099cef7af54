using System;
using System.Numerics;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.Performance;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using static Halfling.Geometry.Mathx;
using static System.Runtime.CompilerServices.Unsafe;
using System.Runtime.CompilerServices;
using System.IO;

namespace Halfling.Geometry
{
	/// <summary>
	/// A structure which represents a 4-dimensional 4x4 matrix. 
	/// This type can be used for 3D transformations, but is also useful for 
	/// transforming 2D or 3D points and objects.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial struct Matrix : IFormattable, 
		IBinarySerializable, IBinaryContentDeserializable
	{
		/// <summary>
		/// The row 1 vector of this matrix.
		/// </summary>
		public Vector4D RowX => new Vector4D(XX, XY, XZ, XW);
		/// <summary>
		/// The row 2 vector of this matrix.
		/// </summary>
		public Vector4D RowY => new Vector4D(YX, YY, YZ, YW);
		/// <summary>
		/// The row 3 vector of this matrix.
		/// </summary>
		public Vector4D RowZ => new Vector4D(ZX, ZY, ZZ, ZW);
		/// <summary>
		/// The row 4 vector of this matrix.
		/// </summary>
		public Vector4D RowW => new Vector4D(WX, WY, WZ, WW);

		/// <summary>
		/// The column 1 vector of this matrix.
		/// </summary>
		public Vector4D ColumnX => new Vector4D(XX, YX, ZX, WX);
		/// <summary>
		/// The column 2 vector of this matrix.
		/// </summary>
		public Vector4D ColumnY => new Vector4D(XY, YY, ZY, WY);
		/// <summary>
		/// The column 3 vector of this matrix.
		/// </summary>
		public Vector4D ColumnZ => new Vector4D(XZ, YZ, ZZ, WZ);
		/// <summary>
		/// The column 4 vector of this matrix.
		/// </summary>
		public Vector4D ColumnW => new Vector4D(XW, YW, ZW, WW);

		/// <summary>
		/// Gets or sets the matrix element for row index i (0 to 3) and column index j (0 to 3).
		/// </summary>
		/// <param name="i">The row index. Must be between 0 and 3.</param>
		/// <param name="j">The column index. Must be between 0 and 3.</param>
		/// <returns>The value at element index <paramref name="i"/>, <paramref name="j"/>.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when i or j is not between 0 and 3.</exception>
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
						}
					case 1:
						switch (j)
						{
							case 0: return YX;
							case 1: return YY;
							case 2: return YZ;
							case 3: return YW;
							default: throw new ArgumentOutOfRangeException(nameof(j));
						}
					case 2:
						switch (j)
						{
							case 0: return ZX;
							case 1: return ZY;
							case 2: return ZZ;
							case 3: return ZW;
							default: throw new ArgumentOutOfRangeException(nameof(j));
						}
					case 3:
						switch (j)
						{
							case 0: return WX;
							case 1: return WY;
							case 2: return WZ;
							case 3: return WW;
							default: throw new ArgumentOutOfRangeException(nameof(j));
						}
					default: throw new ArgumentOutOfRangeException(nameof(i));
				}
			}
			set
			{
				switch (i)
				{
					case 0:
						switch (j)
						{
							case 0: XX = value; break;
							case 1: XY = value; break;
							case 2: XZ = value; break;
							case 3: XW = value; break;
							default: throw new ArgumentOutOfRangeException(nameof(j));
						}
						break;
					case 1:
						switch (j)
						{
							case 0: YX = value; break;
							case 1: YY = value; break;
							case 2: YZ = value; break;
							case 3: YW = value; break;
							default: throw new ArgumentOutOfRangeException(nameof(j));
						}
						break;
					case 2:
						switch (j)
						{
							case 0: ZX = value; break;
							case 1: ZY = value; break;
							case 2: ZZ = value; break;
							case 3: ZW = value; break;
							default: throw new ArgumentOutOfRangeException(nameof(j));
						}
						break;
					case 3:
						switch (j)
						{
							case 0: WX = value; break;
							case 1: WY = value; break;
							case 2: WZ = value; break;
							case 3: WW = value; break;
							default: throw new ArgumentOutOfRangeException(nameof(j));
						}
						break;
					default: throw new ArgumentOutOfRangeException(nameof(i));
				}
			}
		}

		/// <summary>
		/// Constructs a new 4x4 Matrix from 16 float elements, the first 4
		/// representing the first row, the second 4 representing the second row,
		/// and so on.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Matrix(float xx, float xy, float xz, float xw, 
			float yx, float yy, float yz, float yw, 
			float zx, float zy, float zz, float zw, 
			float wx, float wy, float wz, float ww)
			: this()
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

		/// <summary>
		/// Constructs a new 4x4 Matrix from two-dimensional array.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Matrix(float[,] array)
			: this()
		{
			if (array == null) throw new ArgumentNullException(nameof(array));
			if (array.GetLength(0) != 4 || array.GetLength(1) != 4) throw new ArgumentException("Width and height of array must both be 4.", nameof(array));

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

		/// <summary>
		/// Constructs a new 4x4 Matrix from two-dimensional array.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Matrix(Fast2DArray<float> array)
			: this()
		{
			if (array == null) throw new ArgumentNullException(nameof(array));
			if (array.Width != 4 || array.Height != 4) throw new ArgumentException("Width and height of array must both be 4.", nameof(array));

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

		static Matrix()
		{
			Zero = default(Matrix);
			Identity = new Matrix(
				1.0f, 0.0f, 0.0f, 0.0f,
				0.0f, 1.0f, 0.0f, 0.0f,
				0.0f, 0.0f, 1.0f, 0.0f,
				0.0f, 0.0f, 0.0f, 1.0f);
			YFlip = Scaling(1.0f, -1.0f, 1.0f);
		}

		/// <summary>
		/// Deconstructs this Matrix into 16 floats, representing
		/// each element of this matrix.
		/// </summary>
		public void Deconstruct(out float xx, out float xy, out float xz, out float xw,
			out float yx, out float yy, out float yz, out float yw,
			out float zx, out float zy, out float zz, out float zw,
			out float wx, out float wy, out float wz, out float ww)
		{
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

		/// <summary>
		/// Deconstructs this Matrix into 4 row vectors of size 4, representing
		/// each row of this matrix.
		/// </summary>
		public void Deconstruct(out Vector4D rowX, out Vector4D rowY, out Vector4D rowZ, out Vector4D rowW)
		{
			rowX = RowX;
			rowY = RowY;
			rowZ = RowZ;
			rowW = RowW;
		}

		/// <summary>
		/// Determines whether this Matrix is equal to another Matrix.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Matrix m ? Equals(m) : false;
		}

		/// <summary>
		/// Determines whether this Matrix is equal to another Matrix.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Matrix m)
		{
			return XX.Equals(m.XX) && XY.Equals(m.XY) && XZ.Equals(m.XZ) && XW.Equals(m.XW) &&
				YX.Equals(m.YX) && YY.Equals(m.YY) && YZ.Equals(m.YZ) && YW.Equals(m.YW) &&
				ZX.Equals(m.ZX) && ZY.Equals(m.ZY) && ZZ.Equals(m.ZZ) && ZW.Equals(m.ZW) &&
				WX.Equals(m.WX) && WY.Equals(m.WY) && WZ.Equals(m.WZ) && WW.Equals(m.WW);
		}

		/// <summary>
		/// Gets the integer hash code for this Matrix.
		/// </summary>
		public override int GetHashCode()
		{
			// 17 and 23 are prime numbers used for better key distribution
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

		/// <summary>
		/// Returns this shape, transformed by applying this Transform to each
		/// of its points. The shape returned may not always be of the 
		/// same type as this one.
		/// </summary>
		public IShape TransformShape(IShape shape)
		{
			switch (shape)
			{
				case Vector2D s: return TransformPoint(s, true);
				case Vector3D s: return TransformPoint(s, true);
				case Vector4D s: return TransformPoint(s, true);
				case Segment s: return TransformSegment(s);
				case Ray s: return TransformRay(s);
				case Line s: return TransformLine(s);
				case Circle s: return TransformCircle(s);
				case Sector s: return TransformSector(s);
				case Rect s: return TransformRect(s);
				case RotRect s: return TransformRotRect(s);
				default: throw new NotSupportedException("Transform type not supported.");
			}
		}

		/// <summary>
		/// Returns this shape, transformed by applying this Transform to each
		/// of its points. The shape returned is guaranteed to be of the same
		/// type as this shape.
		/// </summary>
		public unsafe T TransformShape<T>(T shape) where T : struct, IShape
		{
			Type T_type = typeof(T);

			if (T_type == typeof(Vector2D))
			{
				ref Vector2D s = ref As<T, Vector2D>(ref shape);
				s = TransformPoint(s, true);
			}
			else if (T_type == typeof(Vector3D))
			{
				ref Vector3D s = ref As<T, Vector3D>(ref shape);
				s = TransformPoint(s, true);
			}
			else if (T_type == typeof(Vector4D))
			{
				ref Vector4D s = ref As<T, Vector4D>(ref shape);
				s = TransformPoint(s, true);
			}
			else if (T_type == typeof(Segment))
			{
				ref Segment s = ref As<T, Segment>(ref shape);
				s = TransformSegment(s);
			}
			else if (T_type == typeof(Ray))
			{
				ref Ray s = ref As<T, Ray>(ref shape);
				s = TransformRay(s);
			}			
			else if (T_type == typeof(Line))
			{
				ref Line s = ref As<T, Line>(ref shape);
				s = TransformLine(s);
			}
			else if (T_type == typeof(Circle))
			{
				ref Circle s = ref As<T, Circle>(ref shape);
				s = TransformCircle(s);
			}			
			else if (T_type == typeof(Sector))
			{
				ref Sector s = ref As<T, Sector>(ref shape);
				s = TransformSector(s);
			}
			else if (T_type == typeof(Rect))
			{
				ref Rect s = ref As<T, Rect>(ref shape);
				s = TransformRect(s);
			}
			else if (T_type == typeof(RotRect))
			{
				ref RotRect s = ref As<T, RotRect>(ref shape);
				s = TransformRotRect(s);
			}
			else throw new NotSupportedException("Transform type not supported.");

			return shape;
		}

		/// <summary>
		/// Transforms the specified point by this Matrix,
		/// optionally applying a perspective divide afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector4D TransformPoint(Vector4D point, bool perspectiveDivide = true)
		{
			Vector4D transformed = new Vector4D(
				(XX * point.X) + (XY * point.Y) + (XZ * point.Z) + (XW * point.W),
				(YX * point.X) + (YY * point.Y) + (YZ * point.Z) + (YW * point.W),
				(ZX * point.X) + (ZY * point.Y) + (ZZ * point.Z) + (ZW * point.W),
				(WX * point.X) + (WY * point.Y) + (WZ * point.Z) + (WW * point.W)
			);
			if (perspectiveDivide)
			{
				transformed /= transformed.W;
			}

			return transformed;
		}

		/// <summary>
		/// Transforms the specified point by this Matrix,
		/// optionally applying a perspective divide afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3D TransformPoint(Vector3D point, bool perspectiveDivide = true)
		{
			Vector3D transformed = new Vector3D(
				(XX * point.X) + (XY * point.Y) + (XZ * point.Z) + (XW),
				(YX * point.X) + (YY * point.Y) + (YZ * point.Z) + (YW),
				(ZX * point.X) + (ZY * point.Y) + (ZZ * point.Z) + (ZW)
			);
			if (perspectiveDivide)
			{
				float w = (WX * point.X) + (WY * point.Y) + (WZ * point.Z) + (WW);
				transformed /= w;
			}

			return transformed;
		}

		/// <summary>
		/// Transforms the specified offset by this Matrix,
		/// ignoring the translation and perspective components.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector3D TransformOffset(Vector3D offset)
		{
			Vector3D transformed = new Vector3D(
				(XX * offset.X) + (XY * offset.Y) + (XZ * offset.Z),
				(YX * offset.X) + (YY * offset.Y) + (YZ * offset.Z),
				(ZX * offset.X) + (ZY * offset.Y) + (ZZ * offset.Z)
			);
			return transformed;
		}

		/// <summary>
		/// Transforms the specified point by this Matrix,
		/// optionally applying a perspective divide afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D TransformPoint(Vector2D point, bool perspectiveDivide = true)
		{
			Vector2D transformed = new Vector2D(
				(XX * point.X) + (XY * point.Y) + (XW),
				(YX * point.X) + (YY * point.Y) + (YW)
			);
			if (perspectiveDivide)
			{
				float w = (WX * point.X) + (WY * point.Y) + WW;
				transformed /= w;
			}

			return transformed;
		}

		/// <summary>
		/// Transforms the specified offset by this Matrix,
		/// ignoring the translation and perspective components.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Vector2D TransformOffset(Vector2D offset)
		{
			Vector2D transformed = new Vector2D(
				(XX * offset.X) + (XY * offset.Y),
				(YX * offset.X) + (YY * offset.Y)
			);
			return transformed;
		}

		/// <summary>
		/// Transforms the specified segment by this Matrix.
		/// </summary>
		public Segment TransformSegment(Segment seg)
		{
			return new Segment(
				TransformPoint(seg.Point1),
				TransformPoint(seg.Point2));
		}

		/// <summary>
		/// Transforms the specified ray by this Matrix.
		/// </summary>
		public Ray TransformRay(Ray ray)
		{
			return new Ray(
				TransformPoint(ray.Point1),
				TransformPoint(ray.Point2));
		}

		/// <summary>
		/// Transforms the specified line by this Matrix.
		/// </summary>
		public Line TransformLine(Line line)
		{
			return new Line(
				TransformPoint(line.Point1),
				TransformPoint(line.Point2));
		}

		/// <summary>
		/// Transforms the specified circle by this Matrix.
		/// </summary>
		public Circle TransformCircle(Circle circle)
		{
			var center = TransformPoint(circle.Center);
			var radiusRight = TransformOffset(new Vector2D(circle.Radius, 0));
			return new Circle(center, radiusRight.Magnitude);
		}

		/// <summary>
		/// Transforms the specified sector by this Matrix.
		/// </summary>
		public Sector TransformSector(Sector sector)
		{
			return new Sector(
				TransformCircle(sector.Circle),
				TransformArc(sector.Arc));
		}

		/// <summary>
		/// Transforms the specified rect by this Matrix.
		/// </summary>
		public Rect TransformRect(Rect rect)
		{
			var cornerTL = TransformPoint(rect.TopLeftCorner);
			var cornerTR = TransformPoint(rect.TopRightCorner);
			var cornerBL = TransformPoint(rect.BottomLeftCorner);
			var cornerBR = TransformPoint(rect.BottomRightCorner);
			return Rect.BoundPoints(cornerTL, cornerTR, cornerBL, cornerBR);
		}

		/// <summary>
		/// Transforms the specified rot-rect by this Matrix.
		/// </summary>
		public RotRect TransformRotRect(RotRect rr)
		{
			var corner1 = TransformPoint(rr.Corner1);
			var corner2 = TransformPoint(rr.Corner2);
			var corner3 = TransformPoint(rr.Corner3);
			float width = corner1.DistanceTo(corner2);
			float height = corner1.DistanceTo(corner3);
			var angle = width >= height ? corner1.DirectionTo(corner2) : corner1.DirectionTo(corner3) - Angle.Ninety;
			return new RotRect(corner1.X, corner1.Y, width, height, angle);
		}

		/// <summary>
		/// Transforms the specified direction by this Matrix.
		/// </summary>
		public Direction TransformDirection(Direction dir)
		{
			return TransformOffset(Vector2D.FromAngle(dir)).Direction;
		}

		/// <summary>
		/// Transforms the specified arc by this Matrix.
		/// </summary>
		public Arc TransformArc(Arc arc)
		{
			return new Arc(TransformDirection(arc.NearEdge), arc.Width);
		}

		/// <summary>
		/// Converts this matrix to a two-dimensional array of floats.
		/// </summary>
		public float[,] ToArray()
		{
			return new float[,]
			{
				{ XX, XY, XZ, XW },
				{ YX, YY, YZ, YW },
				{ ZX, ZY, ZZ, ZW },
				{ WX, WY, WZ, WW }
			};
		}

		/// <summary>
		/// Converts this matrix to a Fast2DArray of floats.
		/// </summary>
		public Fast2DArray<float> ToFast2DArray()
		{
			var array = new Fast2DArray<float>(4, 4);
			array[0, 0] = XX;
			array[0, 1] = XY;
			array[0, 2] = XZ;
			array[0, 3] = XW;
			array[1, 0] = YX;
			array[1, 1] = YY;
			array[1, 2] = YZ;
			array[1, 3] = YW;
			array[2, 0] = ZX;
			array[2, 1] = ZY;
			array[2, 2] = ZZ;
			array[2, 3] = ZW;
			array[3, 0] = WX;
			array[3, 1] = WY;
			array[3, 2] = WZ;
			array[3, 3] = WW;
			return array;
		}

		/// <summary>
		/// Returns the transpose of this Matrix, that is where
		/// the rows and columns are swapped.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Matrix Transpose()
		{
			return new Matrix(
				XX, YX, ZX, WX,
				XY, YY, ZY, WY,
				XZ, YZ, ZZ, WZ,
				XW, YW, ZW, WW);
		}

		/// <summary>
		/// Returns the inverse of this Matrix, that is
		/// the matrix where M * M^-1 = I (the identity matrix).
		/// </summary>
		public Matrix Invert()
		{
			float a = XX * YY - XY * YX;
			float b = XX * YZ - XZ * YX;
			float c = XX * YW - XW * YX;
			float d = XY * YZ - XZ * YY;
			float e = XY * YW - XW * YY;
			float f = XZ * YW - XW * YZ;
			float g = ZX * WY - ZY * WX;
			float h = ZX * WZ - ZZ * WX;
			float i = ZX * WW - ZW * WX;
			float j = ZY * WZ - ZZ * WY;
			float k = ZY * WW - ZW * WY;
			float l = ZZ * WW - ZW * WZ;
			float det = a * l - b * k + c * j + d * i - e * h + f * g;
			float idet = 1.0f / det;

			return new Matrix(
				(YY * l - YZ * k + YW * j) * idet,
				(-XY * l + XZ * k - XW * j) * idet,
				(WY * f - WZ * e + WW * d) * idet,
				(-ZY * f + ZZ * e - ZW * d) * idet,
				(-YX * l + YZ * i - YW * h) * idet,
				(XX * l - XZ * i + XW * h) * idet,
				(-WX * f + WZ * c - WW * b) * idet,
				(ZX * f - ZZ * c + ZW * b) * idet,
				(YX * k - YY * i + YW * g) * idet,
				(-XX * k + XY * i - XW * g) * idet,
				(WX * e - WY * c + WW * a) * idet,
				(-ZX * e + ZY * c - ZW * a) * idet,
				(-YX * j + YY * h - YZ * g) * idet,
				(XX * j - XY * h + XZ * g) * idet,
				(-WX * d + WY * b - WZ * a) * idet,
				(ZX * d - ZY * b + ZZ * a) * idet);
		}

		/// <summary>
		/// Returns the determinant of this Matrix.
		/// </summary>
		public float GetDeterminant()
		{
			float a = ZX * WY - ZY * WX;
			float b = ZX * WZ - ZZ * WX;
			float c = ZX * WW - ZW * WX;
			float d = ZY * WZ - ZZ * WY;
			float e = ZY * WW - ZW * WY;
			float f = ZZ * WW - ZW * WZ;
			return XX * (YY * f - YZ * e + YW * d) - XY * (YX * f - YZ * c + YW * b) + XZ * (YX * e - YY * c + YW * a) - XW * (YX * d - YY * b + YZ * a);
		}

		/// <summary>
		/// Converts this Matrix to a comma separated (using CurrentCulture formatting) 
		/// string in the following row major order:<br/>
		/// <code>
		/// { X.XX, X.XY, X.XZ, X.XW,
		///   X.YX, X.YY, X.YZ, X.YW,
		///   X.ZX, X.ZY, X.ZZ, X.ZW,
		///   X.WX, X.WY, X.WZ, X.WW }
		/// </code>
		/// </summary>
		public override string ToString()
		{
			return
				$"{XX}, {XY}, {XZ}, {XW},\n" +
				$"{YX}, {YY}, {YZ}, {YW},\n" +
				$"{ZX}, {ZY}, {ZZ}, {ZW},\n" +
				$"{WX}, {WY}, {WZ}, {WW}";
		}

		/// <summary>
		/// Converts this Matrix to a comma separated string of the specified format 
		/// in the following row major order:<br/>
		/// <code>
		/// { X.XX, X.XY, X.XZ, X.XW,
		///   X.YX, X.YY, X.YZ, X.YW,
		///   X.ZX, X.ZY, X.ZZ, X.ZW,
		///   X.WX, X.WY, X.WZ, X.WW }
		/// </code>
		/// </summary>
		public string ToString(string format)
		{
			return XX.ToString(format) + ", " + XY.ToString(format) + ", " + XZ.ToString(format) + ", " + XW.ToString(format) + ",\n" +
				YX.ToString(format) + ", " + YY.ToString(format) + ", " + YZ.ToString(format) + ", " + YW.ToString(format) + ",\n" +
				ZX.ToString(format) + ", " + ZY.ToString(format) + ", " + ZZ.ToString(format) + ", " + ZW.ToString(format) + ",\n" +
				WX.ToString(format) + ", " + WY.ToString(format) + ", " + WZ.ToString(format) + ", " + WW.ToString(format);
		}

		/// <summary>
		/// Converts this Matrix to a comma separated string with the specified 
		/// IFormatProvider in the following row major order:<br/>
		/// <code>
		/// { X.XX, X.XY, X.XZ, X.XW,
		///   X.YX, X.YY, X.YZ, X.YW,
		///   X.ZX, X.ZY, X.ZZ, X.ZW,
		///   X.WX, X.WY, X.WZ, X.WW }
		/// </code>
		/// </summary>
		public string ToString(IFormatProvider provider)
		{
			return XX.ToString(provider) + ", " + XY.ToString(provider) + ", " + XZ.ToString(provider) + ", " + XW.ToString(provider) + ",\n" +
				YX.ToString(provider) + ", " + YY.ToString(provider) + ", " + YZ.ToString(provider) + ", " + YW.ToString(provider) + ",\n" +
				ZX.ToString(provider) + ", " + ZY.ToString(provider) + ", " + ZZ.ToString(provider) + ", " + ZW.ToString(provider) + ",\n" +
				WX.ToString(provider) + ", " + WY.ToString(provider) + ", " + WZ.ToString(provider) + ", " + WW.ToString(provider);
		}

		/// <summary>
		/// Converts this Matrix to a comma separated string of the specified format 
		/// and with the specified IFormatProvider in the following row major order:<br/>
		/// <code>
		/// { X.XX, X.XY, X.XZ, X.XW,
		///   X.YX, X.YY, X.YZ, X.YW,
		///   X.ZX, X.ZY, X.ZZ, X.ZW,
		///   X.WX, X.WY, X.WZ, X.WW }
		/// </code>
		/// </summary>
		public string ToString(string format, IFormatProvider provider)
		{
			return XX.ToString(format, provider) + ", " + XY.ToString(format, provider) + ", " + XZ.ToString(format, provider) + ", " + XW.ToString(format, provider) + ",\n" +
				YX.ToString(format, provider) + ", " + YY.ToString(format, provider) + ", " + YZ.ToString(format, provider) + ", " + YW.ToString(format, provider) + ",\n" +
				ZX.ToString(format, provider) + ", " + ZY.ToString(format, provider) + ", " + ZZ.ToString(format, provider) + ", " + ZW.ToString(format, provider) + ",\n" +
				WX.ToString(format, provider) + ", " + WY.ToString(format, provider) + ", " + WZ.ToString(format, provider) + ", " + WW.ToString(format, provider);
		}

		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			if (node is OTListNode) s.Write(node, ToArray());
			else s.Write(node, this, WriteFlags.SkipSelfSerializer);
		}

		void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
		{
			// No version number - format should not change.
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
			using (var writer = node.GetDataWriter())
			{
				// No version number - format should not change.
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
				float[,] arr = s.Read<float[,]>(source);
				if (arr.GetLength(0) != 4 || arr.GetLength(1) != 4)
					throw new DeserializeException("Cannot deserialize a Matrix from node at path '" + source.PathWithFile + "' because its width or height is not length 4.");
				XX = arr[0, 0];
				XY = arr[0, 1];
				XZ = arr[0, 2];
				XW = arr[0, 3];
				YX = arr[1, 0];
				YY = arr[1, 1];
				YZ = arr[1, 2];
				YW = arr[1, 3];
				ZX = arr[2, 0];
				ZY = arr[2, 1];
				ZZ = arr[2, 2];
				ZW = arr[2, 3];
				WX = arr[3, 0];
				WY = arr[3, 1];
				WZ = arr[3, 2];
				WW = arr[3, 3];
			}
			else
			{
				object boxed = this;
				s.ReflectiveRead(source, boxed);
				this = (Matrix)boxed;
			}
		}
		
		void IBaseContentDeserializable<BinarySerializer, BinaryReader>.ReadContentFrom(BinarySerializer s, BinaryReader source, ProgressTracker progressTracker)
		{
			// No version number - format should not change.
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
			using (var reader = source.GetDataReader())
			{
				// No version number - format should not change.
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

		/// <summary>
		/// Performs a Linear Interpolation (Lerp) from one Matrix to another with a specified point t.
		/// </summary>
		/// <param name="from">The Matrix to interpolate from.</param>
		/// <param name="to">The Matrix to interpolate to.</param>
		/// <param name="t">The interpolation value from 0 to 1.</param>
		public static Matrix Lerp(Matrix from, Matrix to, float t)
		{
			float progress = t;
			progress = Min(Max(progress, 0.0f), 1.0f);
			return new Matrix(
				from.XX + (to.XX - from.XX) * progress, from.XY + (to.XY - from.XY) * progress,
				from.XZ + (to.XZ - from.XZ) * progress, from.XW + (to.XW - from.XW) * progress,
				from.YX + (to.YX - from.YX) * progress, from.YY + (to.YY - from.YY) * progress,
				from.YZ + (to.YZ - from.YZ) * progress, from.YW + (to.YW - from.YW) * progress,
				from.ZX + (to.ZX - from.ZX) * progress, from.ZY + (to.ZY - from.ZY) * progress,
				from.ZZ + (to.ZZ - from.ZZ) * progress, from.ZW + (to.ZW - from.ZW) * progress,
				from.WX + (to.WX - from.WX) * progress, from.WY + (to.WY - from.WY) * progress,
				from.WZ + (to.WZ - from.WZ) * progress, from.WW + (to.WW - from.WW) * progress
			);
		}

		/// <summary>
		/// Performs an Ease-In (zero derivative) Linear Interpolation (Lerp) from one Matrix to another with a specified point t.
		/// </summary>
		/// <param name="from">The Matrix to interpolate from.</param>
		/// <param name="to">The Matrix to interpolate to.</param>
		/// <param name="t">The interpolation value from 0 to 1.</param>
		public static Matrix EaseIn(Matrix from, Matrix to, float t)
		{
			return new Matrix(
				from.XX.EaseIn(to.XX, t), from.XY.EaseIn(to.XY, t),
				from.XZ.EaseIn(to.XZ, t), from.XW.EaseIn(to.XW, t),
				from.YX.EaseIn(to.YX, t), from.YY.EaseIn(to.YY, t),
				from.YZ.EaseIn(to.YZ, t), from.YW.EaseIn(to.YW, t),
				from.ZX.EaseIn(to.ZX, t), from.ZY.EaseIn(to.ZY, t),
				from.ZZ.EaseIn(to.ZZ, t), from.ZW.EaseIn(to.ZW, t),
				from.WX.EaseIn(to.WX, t), from.WY.EaseIn(to.WY, t),
				from.WZ.EaseIn(to.WZ, t), from.WW.EaseIn(to.WW, t)
				);
		}

		/// <summary>
		/// Performs an Ease-Out (zero derivative) Linear Interpolation (Lerp) from one Matrix to another with a specified point t.
		/// </summary>
		/// <param name="from">The Matrix to interpolate from.</param>
		/// <param name="to">The Matrix to interpolate to.</param>
		/// <param name="t">The interpolation value from 0 to 1.</param>
		public static Matrix EaseOut(Matrix from, Matrix to, float t)
		{
			return new Matrix(
				from.XX.EaseOut(to.XX, t), from.XY.EaseOut(to.XY, t),
				from.XZ.EaseOut(to.XZ, t), from.XW.EaseOut(to.XW, t),
				from.YX.EaseOut(to.YX, t), from.YY.EaseOut(to.YY, t),
				from.YZ.EaseOut(to.YZ, t), from.YW.EaseOut(to.YW, t),
				from.ZX.EaseOut(to.ZX, t), from.ZY.EaseOut(to.ZY, t),
				from.ZZ.EaseOut(to.ZZ, t), from.ZW.EaseOut(to.ZW, t),
				from.WX.EaseOut(to.WX, t), from.WY.EaseOut(to.WY, t),
				from.WZ.EaseOut(to.WZ, t), from.WW.EaseOut(to.WW, t)
				);
		}

		/// <summary>
		/// Performs an Ease-In-Out (zero derivative) Linear Interpolation (Lerp) from one Matrix to another with a specified point t.
		/// </summary>
		/// <param name="from">The Matrix to interpolate from.</param>
		/// <param name="to">The Matrix to interpolate to.</param>
		/// <param name="t">The interpolation value from 0 to 1.</param>
		public static Matrix EaseInOut(Matrix from, Matrix to, float t)
		{
			return new Matrix(
				from.XX.EaseInOut(to.XX, t), from.XY.EaseInOut(to.XY, t),
				from.XZ.EaseInOut(to.XZ, t), from.XW.EaseInOut(to.XW, t),
				from.YX.EaseInOut(to.YX, t), from.YY.EaseInOut(to.YY, t),
				from.YZ.EaseInOut(to.YZ, t), from.YW.EaseInOut(to.YW, t),
				from.ZX.EaseInOut(to.ZX, t), from.ZY.EaseInOut(to.ZY, t),
				from.ZZ.EaseInOut(to.ZZ, t), from.ZW.EaseInOut(to.ZW, t),
				from.WX.EaseInOut(to.WX, t), from.WY.EaseInOut(to.WY, t),
				from.WZ.EaseInOut(to.WZ, t), from.WW.EaseInOut(to.WW, t)
				);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only translation information.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Translation(float x, float y, float z)
		{
			return new Matrix(
				1.0f, 0.0f, 0.0f, x,
				0.0f, 1.0f, 0.0f, y,
				0.0f, 0.0f, 1.0f, z,
				0.0f, 0.0f, 0.0f, 1.0f);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only translation information.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Translation(float x, float y)
		{
			return Translation(x, y, 0);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only translation information.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Translation(Vector3D v)
		{
			return Translation(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only translation information.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Translation(Vector2D v)
		{
			return Translation(v.X, v.Y, 0.0f);
		}
		
		/// <summary>
		/// Returns a transformation Matrix containing only scaling information.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Scaling(float x, float y, float z)
		{
			return new Matrix(
				x, 0.0f, 0.0f, 0.0f,
				0.0f, y, 0.0f, 0.0f,
				0.0f, 0.0f, z, 0.0f,
				0.0f, 0.0f, 0.0f, 1.0f);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only scaling information.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Scaling(float x, float y)
		{
			return Scaling(x, y, 1.0f);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only scaling information.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Scaling(Vector3D v)
		{
			return Scaling(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only scaling information.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Scaling(Vector2D v)
		{
			return Scaling(v.X, v.Y, 1.0f);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only rotation information,
		/// specifically rotation in respect to the z-axis (yaw).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix RotationZ(float radians)
		{
			float cos = Cos(radians);
			float sin = Sin(radians);

			return new Matrix(
				cos, -sin, 0.0f, 0.0f,
				sin, cos, 0.0f, 0.0f,
				0.0f, 0.0f, 1.0f, 0.0f,
				0.0f, 0.0f, 0.0f, 1.0f);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only rotation information,
		/// specifically rotation in respect to the y-axis (roll).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix RotationY(float radians)
		{
			float cos = Cos(radians);
			float sin = Sin(radians);

			return new Matrix(
				cos, 0.0f, sin, 0.0f,
				0.0f, 1.0f, 0.0f, 0.0f,
				-sin, 0.0f, cos, 0.0f,
				0.0f, 0.0f, 0.0f, 1.0f);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only rotation information,
		/// specifically rotation in respect to the x-axis (pitch).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix RotationX(float radians)
		{
			float cos = Cos(radians);
			float sin = Sin(radians);

			return new Matrix(
				1.0f, 0.0f, 0.0f, 0.0f,
				0.0f, cos, -sin, 0.0f,
				0.0f, sin, cos, 0.0f,
				0.0f, 0.0f, 0.0f, 1.0f);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only rotation information.
		/// <para>The amount of rotation is specified by 3 floats:</para>
		/// <para>x: The pitch (rotation around the x-axis).</para>
		/// <para>y: The roll (rotation around the y-axis).</para>
		/// <para>z: The yaw (rotation around the z-axis).</para>
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Rotation(float x, float y, float z)
		{
			return RotationZ(z) * RotationY(y) * RotationX(x);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only rotation information.
		/// This is a convenience method which just calls <see cref="Rotation(float, float, float)"/>
		/// with x, y, and z arguments mapped to the X, Y, and Z fields of the vector.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Rotation(Vector3D v)
		{
			return Rotation(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Returns a transformation Matrix containing only projection information in the Z axis.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Perspective(float d)
		{
			float invD = float.IsInfinity(d) ? 0.0f : 1.0f / d;

			return new Matrix(
				1.0f, 0.0f, 0.0f, 0.0f,
				0.0f, 1.0f, 0.0f, 0.0f,
				0.0f, 0.0f, 0.0f, 0.0f,
				0.0f, 0.0f, invD, 0.0f);
		}

		/// <summary>
		/// Returns a transformation Matrix containing all 3D transformation info, in this specific order:
		/// Scaling, Rotation, then Translation.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Transformation3D(Vector3D scaling, Vector3D rotationCenter, Vector3D rotation, Vector3D translation)
		{
			return Translation(rotationCenter + translation) * Rotation(rotation) * Translation(-rotationCenter) * Scaling(scaling);
		}

		/// <summary>
		/// Returns a transformation Matrix containing all 3D transformation info, in this specific order:
		/// Scaling, Rotation, then Translation.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Transformation3D(Vector3D scaling, Vector3D rotation, Vector3D translation)
		{
			return Translation(translation) * Rotation(rotation) * Scaling(scaling);
		}

		/// <summary>
		/// Returns a transformation Matrix containing all 2D transformation info, in this specific order:
		/// Scaling, Rotation, then Translation.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Transformation2D(Vector2D scaling, Vector2D rotationCenter, float rotation, Vector2D translation)
		{
			return Translation(rotationCenter + translation) * RotationZ(rotation) * Translation(-rotationCenter) * Scaling(scaling);
		}

		/// <summary>
		/// Returns a transformation Matrix containing all 2D transformation info, in this specific order:
		/// Scaling, Rotation, then Translation.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix Transformation2D(Vector2D scaling, float rotation, Vector2D translation)
		{
			return Translation(translation) * RotationZ(rotation) * Scaling(scaling);
		}

		/// <summary>
		/// Returns a Matrix containing 3D view information, based on the camera's rotation 
		/// and translation.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix View3D(Vector3D rotation, Vector3D translation)
		{
			return Rotation(-rotation) * Translation(-translation);
		}

		/// <summary>
		/// Returns a Matrix containing 2D view information, based on the camera's rotation 
		/// and translation.
		/// </summary>
		public static Matrix View2D(float rotation, Vector2D translation)
		{
			return RotationZ(-rotation) * Translation(-translation);
		}

		/// <summary>
		/// Returns a Matrix containing projection information, based on the viewport size and 
		/// clipping planes.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix ProjectionPerspective(float viewWidth, float viewHeight, float near, float far)
		{
			float invWidth = (2.0f * near) / viewWidth;
			float invHeight = (2.0f * near) / viewHeight;
			float invFarNear = far / (far - near);

			return new Matrix(
				invWidth, 0.0f, 0.0f, 0.0f,
				0.0f, invHeight, 0.0f, 0.0f,
				0.0f, 0.0f, invFarNear, -invFarNear * near,
				0.0f, 0.0f, 1.0f, 0.0f
			);
		}

		/// <summary>
		/// Returns a Matrix containing orthographic projection information, based on the viewport size.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix ProjectionOrthographic(float width, float height, float depth = 1.0f)
		{
			return Translation(-1.0f, 1.0f, 0.0f) * Scaling(2.0f / width, -2.0f / height, 1.0f / depth);
		}

		/// <summary>
		/// Returns a Matrix containing orthographic projection information, based on the viewport size in Graphics manager.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix ProjectionOrthographic(GraphicsManager gfx, float depth = 1.0f)
		{
			var size = gfx.CurrentViewportSize;
			return ProjectionOrthographic(size.X, size.Y, depth);
		}

		/// <summary>
		/// Returns a Matrix containing orthographic projection information, based on the viewport size.
		/// The positive y axis represents down, and the positive x axis represents right.
		/// Scaling is scaled to fit on the shortest axis of the viewport.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix ProjectionScaledOrthographic(int screenWidth, int screenHeight, float scale, float depth = 1.0f)
		{
			float w = screenWidth, h = screenHeight;
			if (w > h) return ProjectionOrthographic(scale, (h / w) * scale, depth);
			else return ProjectionOrthographic((w / h) * scale, scale, depth);
		}

		/// <summary>
		/// Returns a Matrix containing orthographic projection information, based on the viewport size.
		/// The positive y axis represents down, and the positive x axis represents right. 
		/// Scaling is scaled to fit on the shortest axis of the viewport.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix ProjectionScaledOrthographic(GraphicsManager gfx, float scale, float depth = 1.0f)
		{
			var size = gfx.CurrentViewportSize;
			return ProjectionScaledOrthographic(size.X, size.Y, scale, depth);
		}

		/// <summary>
		/// Adds 2 Matrix structures together.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix operator +(Matrix m1, Matrix m2)
		{
			return new Matrix(m1.XX + m2.XX, m1.XY + m2.XY, m1.XZ + m2.XZ, m1.XW + m2.XW,
				m1.YX + m2.YX, m1.YY + m2.YY, m1.YZ + m2.YZ, m1.YW + m2.YW,
				m1.ZX + m2.ZX, m1.ZY + m2.ZY, m1.ZZ + m2.ZZ, m1.ZW + m2.ZW,
				m1.WX + m2.WX, m1.WY + m2.WY, m1.WZ + m2.WZ, m1.WW + m2.WW
			);
		}

		/// <summary>
		/// Subtracts one Matrix structure from another.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix operator -(Matrix m1, Matrix m2)
		{
			return new Matrix(m1.XX - m2.XX, m1.XY - m2.XY, m1.XZ - m2.XZ, m1.XW - m2.XW,
				m1.YX - m2.YX, m1.YY - m2.YY, m1.YZ - m2.YZ, m1.YW - m2.YW,
				m1.ZX - m2.ZX, m1.ZY - m2.ZY, m1.ZZ - m2.ZZ, m1.ZW - m2.ZW,
				m1.WX - m2.WX, m1.WY - m2.WY, m1.WZ - m2.WZ, m1.WW - m2.WW
			);
		}

		/// <summary>
		/// Multiplies one Matrix structure with another.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix operator *(Matrix m1, Matrix m2)
		{
			return new Matrix(
				m1.XX * m2.XX + m1.XY * m2.YX + m1.XZ * m2.ZX + m1.XW * m2.WX,
				m1.XX * m2.XY + m1.XY * m2.YY + m1.XZ * m2.ZY + m1.XW * m2.WY,
				m1.XX * m2.XZ + m1.XY * m2.YZ + m1.XZ * m2.ZZ + m1.XW * m2.WZ,
				m1.XX * m2.XW + m1.XY * m2.YW + m1.XZ * m2.ZW + m1.XW * m2.WW,
				m1.YX * m2.XX + m1.YY * m2.YX + m1.YZ * m2.ZX + m1.YW * m2.WX,
				m1.YX * m2.XY + m1.YY * m2.YY + m1.YZ * m2.ZY + m1.YW * m2.WY,
				m1.YX * m2.XZ + m1.YY * m2.YZ + m1.YZ * m2.ZZ + m1.YW * m2.WZ,
				m1.YX * m2.XW + m1.YY * m2.YW + m1.YZ * m2.ZW + m1.YW * m2.WW,
				m1.ZX * m2.XX + m1.ZY * m2.YX + m1.ZZ * m2.ZX + m1.ZW * m2.WX,
				m1.ZX * m2.XY + m1.ZY * m2.YY + m1.ZZ * m2.ZY + m1.ZW * m2.WY,
				m1.ZX * m2.XZ + m1.ZY * m2.YZ + m1.ZZ * m2.ZZ + m1.ZW * m2.WZ,
				m1.ZX * m2.XW + m1.ZY * m2.YW + m1.ZZ * m2.ZW + m1.ZW * m2.WW,
				m1.WX * m2.XX + m1.WY * m2.YX + m1.WZ * m2.ZX + m1.WW * m2.WX,
				m1.WX * m2.XY + m1.WY * m2.YY + m1.WZ * m2.ZY + m1.WW * m2.WY,
				m1.WX * m2.XZ + m1.WY * m2.YZ + m1.WZ * m2.ZZ + m1.WW * m2.WZ,
				m1.WX * m2.XW + m1.WY * m2.YW + m1.WZ * m2.ZW + m1.WW * m2.WW
			);
		}

		/// <summary>
		/// Scales a Matrix structure by a float value.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix operator *(Matrix m1, float scalar)
		{
			return new Matrix(
				m1.XX * scalar, m1.XY * scalar, m1.XZ * scalar, m1.XW * scalar,
				m1.YX * scalar, m1.YY * scalar, m1.YZ * scalar, m1.YW * scalar,
				m1.ZX * scalar, m1.ZY * scalar, m1.ZZ * scalar, m1.ZW * scalar,
				m1.WX * scalar, m1.WY * scalar, m1.WZ * scalar, m1.WW * scalar
			);
		}

		/// <summary>
		/// Scales a Matrix structure by a float value.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix operator *(float scalar, Matrix m1)
		{
			return new Matrix(
				m1.XX * scalar, m1.XY * scalar, m1.XZ * scalar, m1.XW * scalar,
				m1.YX * scalar, m1.YY * scalar, m1.YZ * scalar, m1.YW * scalar,
				m1.ZX * scalar, m1.ZY * scalar, m1.ZZ * scalar, m1.ZW * scalar,
				m1.WX * scalar, m1.WY * scalar, m1.WZ * scalar, m1.WW * scalar
			);
		}

		/// <summary>
		/// Divides a Matrix structure by a float value.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Matrix operator /(Matrix m1, float divisor)
		{
			float multiplier = 1.0f / divisor;
			return new Matrix(
				m1.XX * multiplier, m1.XY * multiplier, m1.XZ * multiplier, m1.XW * multiplier,
				m1.YX * multiplier, m1.YY * multiplier, m1.YZ * multiplier, m1.YW * multiplier,
				m1.ZX * multiplier, m1.ZY * multiplier, m1.ZZ * multiplier, m1.ZW * multiplier,
				m1.WX * multiplier, m1.WY * multiplier, m1.WZ * multiplier, m1.WW * multiplier
			);
		}

		/// <summary>
		/// Tests equality between two Matrix structures.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Matrix m1, Matrix m2)
		{
			return m1.XX == m2.XX && m1.XY == m2.XY && m1.XZ == m2.XZ && m1.XW == m2.XW &&
				   m1.YX == m2.YX && m1.YY == m2.YY && m1.YZ == m2.YZ && m1.YW == m2.YW &&
				   m1.ZX == m2.ZX && m1.ZY == m2.ZY && m1.ZZ == m2.ZZ && m1.ZW == m2.ZW &&
				   m1.WX == m2.WX && m1.WY == m2.WY && m1.WZ == m2.WZ && m1.WW == m2.WW;
		}

		/// <summary>
		/// Tests inequality between two Matrix structures.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Matrix m1, Matrix m2)
		{
			return m1.XX != m2.XX || m1.XY != m2.XY || m1.XZ != m2.XZ || m1.XW != m2.XW ||
				   m1.YX != m2.YX || m1.YY != m2.YY || m1.YZ != m2.YZ || m1.YW != m2.YW ||
				   m1.ZX != m2.ZX || m1.ZY != m2.ZY || m1.ZZ != m2.ZZ || m1.ZW != m2.ZW ||
				   m1.WX != m2.WX || m1.WY != m2.WY || m1.WZ != m2.WZ || m1.WW != m2.WW;
		}

		/// <summary>
		/// Implicit conversion operator that converts this graphics-oriented
		/// Matrix to a math-oriented Matrix4x4.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe implicit operator Matrix4x4(Matrix m)
		{
			return *(Matrix4x4*)&m;
		}

		/// <summary>
		/// Implicit conversion operator that converts a math-oriented
		/// Matrix4x4 to a graphics-oriented Matrix.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe implicit operator Matrix(Matrix4x4 m)
		{
			return *(Matrix*)&m;
		}
	}
}
