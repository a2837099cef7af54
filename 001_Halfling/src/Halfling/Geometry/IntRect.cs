using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.ObjectText;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Geometry
{
    /// <summary>
    /// Represents a rectangle, defined in integer units.
    /// </summary>
    [ReflectiveSerializable(Explicit = true), ReflectivePortableHashable]
    public partial struct IntRect : IEquatable<IntRect>, IComparable,
        IComparable<IntRect>, IEnumerable<IntVector2D>, IObjectTextSerializable
    {
        /// <summary>
        /// Gets a rectangle where all properties are zero.
        /// </summary>
        public static readonly IntRect Zero;

        /// <summary>
        /// The X position.
        /// </summary>
        [Serial, PortableHash]
        public int X;

        /// <summary>
        /// The Y position.
        /// </summary>
        [Serial, PortableHash]
        public int Y;

        /// <summary>
        /// The width.
        /// </summary>
        [Serial, PortableHash]
        public int Width;

        /// <summary>
        /// The height.
        /// </summary>
        [Serial, PortableHash]
        public int Height;

        /// <summary>
        /// Gets or sets the X edge of the rectangle.
        /// </summary>
        public int Left
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return X; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                Width = Right - value;
                X = value;
            }
        }

        /// <summary>
        /// Gets or sets the X + width edge of the rectangle.
        /// </summary>
        public int Right
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return X + Width; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { Width = value - X; }
        }

        /// <summary>
        /// Gets or sets the Y edge of the rectangle.
        /// </summary>
        public int Top
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Y; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                Height = Bottom - value;
                Y = value;
            }
        }

        /// <summary>
        /// Gets or sets the Y + height edge of the rectangle.
        /// </summary>
        public int Bottom
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Y + Height; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { Height = value - Y; }
        }

        /// <summary>
        /// Gets or sets the (X, Y) position of the rectangle.
        /// </summary>
        public IntVector2D Location
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new IntVector2D(X, Y); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        /// <summary>
        /// Gets or sets the (W, H) size of the rectangle.
        /// </summary>
        public IntVector2D Size
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new IntVector2D(Width, Height); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                Width = value.X;
                Height = value.Y;
            }
        }

        /// <summary>
        /// Gets the (X + W/2, Y + H/2) position of the center of the rectangle.
        /// </summary>
        public IntVector2D Center
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new IntVector2D(X + Width / 2, Y + Height / 2); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                X = value.X - Width / 2;
                Y = value.Y - Height / 2;
            }
        }

        /// <summary>
        /// Gets the area of the rectangle, which is W * H.
        /// </summary>
        public int Area
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Width * Height; }
        }

        /// <summary>
        /// Gets the perimiter of the rectangle, which is (W * 2) + (H * 2).
        /// </summary>
        public int Perimeter
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return (Width * 2) + (Height * 2); }
        }

        /// <summary>
        /// True if this rectangle is a regular rect (W >= 0 && H >= 0).
        /// </summary>
        public bool IsRegular
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return Width >= 0 && Height >= 0; }
        }

        /// <summary>
        /// Gets the top-left corner of the rectangle.
        /// </summary>
        public IntVector2D TopLeft
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new IntVector2D(Left, Top); }
        }

        /// <summary>
        /// Gets the top-right corner of the rectangle.
        /// </summary>
        public IntVector2D TopRight
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new IntVector2D(Right, Top); }
        }

        /// <summary>
        /// Gets the bottom-left corner of the rectangle.
        /// </summary>
        public IntVector2D BottomLeft
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new IntVector2D(Left, Bottom); }
        }

        /// <summary>
        /// Gets the bottom-right corner of the rectangle.
        /// </summary>
        public IntVector2D BottomRight
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new IntVector2D(Right, Bottom); }
        }

        /// <summary>
        /// Creates a new IntRect with the given parameters.
        /// </summary>
        /// <param name="x">The X pos of the rectangle.</param>
        /// <param name="y">The Y pos of the rectangle.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Creates a new IntRect with the given parameters.
        /// </summary>
        /// <param name="point">The point where the rectangle is located.</param>
        /// <param name="size">The size of the rectangle.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect(IntVector2D point, IntVector2D size)
        {
            X = point.X;
            Y = point.Y;
            Width = size.X;
            Height = size.Y;
        }

        /// <summary>
        /// Loads an IntRect from serialized data.
        /// </summary>
        /// <param name="s">The configuration serializer.</param>
        /// <param name="node">The serialized config data.</param>
        [ObjectTextConstructor]
        public IntRect(ObjectTextSerializer s, IOTNode node)
        {
            if (node is OTGroupNode)
            {
                OTGroupNode cfg = (OTGroupNode)node;
                if (cfg.Contains("X") && cfg.Contains("Y") && cfg.Contains("Width") &&
                    cfg.Contains("Height"))
                {
                    X = s.Read<int>(cfg["X"]);
                    Y = s.Read<int>(cfg["Y"]);
                    Width = s.Read<int>(cfg["Width"]);
                    Height = s.Read<int>(cfg["Height"]);
                    return;
                }
                else if (cfg.Contains("Left") && cfg.Contains("Right") && cfg.Contains("Top") &&
                    cfg.Contains("Bottom"))
                {
                    X = 0; Y = 0; Width = 0; Height = 0;
                    Left = s.Read<int>(cfg["Left"]);
                    Right = s.Read<int>(cfg["Right"]);
                    Top = s.Read<int>(cfg["Top"]);
                    Bottom = s.Read<int>(cfg["Bottom"]);
                    return;
                }
                else if (cfg.Contains("Location") && cfg.Contains("Size"))
                {
                    X = 0; Y = 0; Width = 0; Height = 0;
                    Location = s.Read<IntVector2D>(cfg["Location"]);
                    Size = s.Read<IntVector2D>(cfg["Size"]);
                    return;
                }
            }
            else if (node is OTListNode)
            {
                OTListNode cfg = (OTListNode)node;
                X = s.Read<int>(cfg[0]);
                Y = s.Read<int>(cfg[1]);
                Width = s.Read<int>(cfg[2]);
                Height = s.Read<int>(cfg[3]);
                return;
            }
            throw new DeserializeException(string.Format(
                "Unable to deserialize an IntRect from ObjectText node at path \"{0}\".", node.PathWithFile));
        }

        /// <summary>
        /// Returns a value indicating whether this object is equal to the specified object.
        /// </summary>
        /// <param name="obj">The object</param>
        /// <returns>True if the objects are equal.</returns>
        public override bool Equals(object obj)
        {
            return obj is IntRect && Equals((IntRect)obj);
        }

        /// <summary>
        /// Returns a value indicating whether this object is equal to the specified object.
        /// </summary>
        /// <param name="r">The object</param>
        /// <returns>True if the objects are equal.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(IntRect r)
        {
            return X == r.X && Y == r.Y && Width == r.Width && Height == r.Height;
        }

        /// <summary>
        /// Compares two IntRect instances.
        /// </summary>
        /// <param name="obj">The other instance.</param>
        /// <returns>A value indicating which is greater.</returns>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo((IntRect)obj);
        }

        /// <summary>
        /// Compares two IntRect instances.
        /// </summary>
        /// <param name="r">The other instance.</param>
        /// <returns>A value indicating which is greater.</returns>
        public int CompareTo(IntRect r)
        {
            int cmp = X.CompareTo(r.X);
            if (cmp != 0)
                return cmp;
            cmp = Y.CompareTo(r.Y);
            if (cmp != 0)
                return cmp;
            cmp = Width.CompareTo(r.Width);
            if (cmp != 0)
                return cmp;
            return Height.CompareTo(r.Height);
        }

        /// <summary>
        ///  Generates a hash code for the object.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + X.GetHashCode();
                hash = hash * 23 + Y.GetHashCode();
                hash = hash * 23 + Width.GetHashCode();
                hash = hash * 23 + Height.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Gets whether this rectangle contains the given position.
        /// </summary>
        /// <param name="p">The position.</param>
        /// <returns>True if the rectangle contains the position.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(IntVector2D p)
        {
            return
                p.X >= Left && p.X < Right &&
                p.Y >= Top && p.Y < Bottom;
        }

        /// <summary>
        /// Gets whether this rectangle contains the given rectangle.
        /// </summary>
        /// <param name="r">The rectangle.</param>
        /// <returns>True if the rectangle contains the other rectangle.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(IntRect r)
        {
            return
                r.Left >= Left && r.Right <= Right &&
                r.Top >= Top && r.Bottom <= Bottom;
        }

        /// <summary>
        /// Gets whether this rectangle intersects another.
        /// </summary>
        /// <param name="rect">The other rectangle.</param>
        /// <returns>True if intersection occured.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IntersectsWith(IntRect rect)
        {
            return
                Right > rect.Left && Left < rect.Right &&
                Bottom > rect.Top && Top < rect.Bottom;
        }

        /// <summary>
        /// Tries to find an intersection rect of two rectangles.
        /// </summary>
        /// <param name="rect">The rect to find an intersection with.</param>
        /// <returns>A resulting rectangle, if there is indeed an intersection.</returns>
        public IntRect? FindIntersection(IntRect rect)
        {
            IntRect result = new IntRect { Left = (Left >= rect.Left) ? Left : rect.Left,
                Right = (Right <= rect.Right) ? Right : rect.Right,
                Top = (Top >= rect.Top) ? Top : rect.Top,
                Bottom = (Bottom <= rect.Bottom) ? Bottom : rect.Bottom };
            if (result.Left > result.Right || result.Top > result.Bottom)
                return null;
            return result;
        }

        /// <summary>
        /// Inflates this rectangle by the given amount, like a bounding box.
        /// </summary>
        /// <param name="x">The x amount to inflate the rectangle by.</param>
        /// <param name="y">The y amount to inflate the rectangle by.</param>
        /// <returns>The inflated rectangle.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect Inflate(int x, int y)
        {
            return new IntRect(X - x, Y - y, Width + x * 2, Height + y * 2);
        }

        /// <summary>
        /// Inflates this rectangle by the given amount, like a bounding box.
        /// </summary>
        /// <param name="size">The amount to inflate the rectangle by.</param>
        /// <returns>The inflated rectangle.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect Inflate(IntVector2D size)
        {
            return Inflate(size.X, size.Y);
        }

        /// <summary>
        /// Returns the union of two rectangles.
        /// </summary>
        /// <param name="rect">The rectangle to unite with this one.</param>
        /// <returns>The union of the rectangles.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect Union(IntRect rect)
        {
            return new IntRect
            {
                Left = Math.Min(Left, rect.Left),
                Right = Math.Max(Right, rect.Right),
                Top = Math.Min(Top, rect.Top),
                Bottom = Math.Max(Bottom, rect.Bottom)
            };
        }

        /// <summary>
        /// Returns this rectangle, with the Width and Height made positive.
        /// </summary>
        /// <returns>The regularized rectangle.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect Regularize()
        {
            IntRect result = this;
            if (result.Width < 0)
            {
                result.X = result.Right;
                result.Width = -result.Width;
            }
            if (result.Height < 0)
            {
                result.Y = result.Bottom;
                result.Height = -result.Height;
            }
            return result;
        }

        /// <summary>
        /// Clamps a given point to within this rectangle.
        /// </summary>
        /// <param name="point">The point to clamp.</param>
        /// <returns>A clamped point.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntVector2D ClampPoint(IntVector2D point)
        {
            if (point.X < Left)
                point.X = Left;
            else if (point.X > Right)
                point.X = Right;
            if (point.Y < Top)
                point.Y = Top;
            else if (point.Y > Bottom)
                point.Y = Bottom;
            return point;
        }

        /// <summary>
        /// Rotates the rectangle around the origin. Will be a regular rectangle.
        /// </summary>
        /// <param name="rotations">The number of 90-degree rotations to make.</param>
        /// <returns>The rotated rect.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect Rotate90(int rotations)
        {
            IntRect result = new IntRect(this.Location.Rotate90(rotations), this.Size.Rotate90(rotations));
            return result.Regularize();
        }

        /// <summary>
        /// Rotates the rectangle around around some point.
        /// </summary>
        /// <param name="point">The center of the rotation.</param>
        /// <param name="rotations">The number of 90-degree rotations to make.</param>
        /// <returns>The rotated rect.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IntRect Rotate90Around(IntVector2D point, int rotations)
        {
            IntRect result = new IntRect(this.Location.Rotate90Around(point, rotations), this.Size.Rotate90(rotations));
            return result.Regularize();
        }

        /// <summary>
        /// Converts this rectangle to a string.
        /// </summary>
        /// <returns>A string representing the rectangle.</returns>
        public override string ToString()
        {
            return string.Format("{{X={0},Y={1},Width={2},Height={3}}}", X, Y, Width, Height);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator<IntVector2D> GetEnumerator()
        {
            for (int y = Top; y < Bottom; y++)
            {
                for (int x = Left; x < Right; x++)
                {
                    yield return new IntVector2D(x, y);
                }
            }
        }

        public IEnumerable<IntVector2D> GetAdjacentCells(bool includeCorners)
        {
            for (int x = Left; x < Right; x++)
            {
                yield return new IntVector2D(x, Top - 1);
                yield return new IntVector2D(x, Bottom);
            }
            for (int y = Top; y < Bottom; y++)
            {
                yield return new IntVector2D(Left - 1, y);
                yield return new IntVector2D(Right, y);
            }
            if (includeCorners)
            {
                yield return new IntVector2D(Left - 1, Top - 1);
                yield return new IntVector2D(Right, Top - 1);
                yield return new IntVector2D(Left - 1, Bottom);
                yield return new IntVector2D(Right, Bottom);
            }
        }

        public IEnumerable<IntVector2D> GetBorderCells()
        {
            if (Width == 0 || Height == 0)
                yield break;
            for (int x = Left; x < Right; x++)
            {
                yield return new IntVector2D(x, Top);
                yield return new IntVector2D(x, Bottom - 1);
            }
            for (int y = Top + 1; y < Bottom - 1; y++)
            {
                yield return new IntVector2D(Left, y);
                yield return new IntVector2D(Right - 1, y);
            }
        }

        /// <summary>
        /// Writes this object to object text serialized data.
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="node">The node where data is written.</param>
        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            if (node is OTListNode)
            {
                s.Write(node, "0", X);
                s.Write(node, "1", Y);
                s.Write(node, "2", Width);
                s.Write(node, "3", Height);
            }
            else if (node is OTGroupNode)
            {
                OTGroupNode cfg = (OTGroupNode)node;
                if (cfg.Contains("X") && cfg.Contains("Y") && cfg.Contains("Width") &&
                    cfg.Contains("Height"))
                {
                    s.Write(cfg["X"], X);
                    s.Write(cfg["Y"], Y);
                    s.Write(cfg["Width"], Width);
                    s.Write(cfg["Height"], Height);
                }
                else if (cfg.Contains("Left") && cfg.Contains("Right") && cfg.Contains("Top") &&
                    cfg.Contains("Bottom"))
                {
                    s.Write(cfg["Left"], Left);
                    s.Write(cfg["Right"], Right);
                    s.Write(cfg["Top"], Top);
                    s.Write(cfg["Bottom"], Bottom);
                }
                else if (cfg.Contains("Location") && cfg.Contains("Size"))
                {
                    s.Write(cfg["Location"], Location);
                    s.Write(cfg["Size"], Size);
                }
                else
                {
                    s.Write(cfg, this, WriteFlags.SkipSelfSerializer);
                }
            }
            else
            {
                s.Write(node, this, WriteFlags.SkipSelfSerializer);
            }
        }

        /// <summary>
        /// Creates an IntRect that is centered on the given position.
        /// </summary>
        /// <param name="point">The position.</param>
        /// <param name="size">The size of the rectangle.</param>
        /// <returns>A rectangle.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntRect CenteredOn(IntVector2D point, IntVector2D size)
        {
            return new IntRect(point.X - size.X / 2, point.Y - size.Y / 2, size.X, size.Y);
        }

        /// <summary>
        /// Creates an IntRect from edges.
        /// </summary>
        /// <param name="left">The X position of the left edge.</param>
        /// <param name="top">The Y position of the top edge.</param>
        /// <param name="right">The X position of the right edge.</param>
        /// <param name="bottom">The Y position of the bottom edge.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IntRect FromEdges(int left, int top, int right, int bottom)
        {
            return new IntRect { Left = left, Top = top, Right = right, Bottom = bottom };
        }

        /// <summary>
        /// Finds the IntRect that bounds precisely two given points.
        /// </summary>
        /// <param name="p1">One of the points.</param>
        /// <param name="p2">One of the points.</param>
        /// <returns>The bounding rectangle.</returns>
        public static IntRect BoundPoints(IntVector2D p1, IntVector2D p2)
        {
            int minX = Math.Min(p1.X, p2.X);
            int maxX = Math.Max(p1.X, p2.X);
            int minY = Math.Min(p1.Y, p2.Y);
            int maxY = Math.Max(p1.Y, p2.Y);
            return FromEdges(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Finds the IntRect that bounds precisely three given points.
        /// </summary>
        /// <param name="p1">One of the points.</param>
        /// <param name="p2">One of the points.</param>
        /// <param name="p3">One of the points.</param>
        /// <returns>The bounding rectangle.</returns>
        public static IntRect BoundPoints(IntVector2D p1, IntVector2D p2, IntVector2D p3)
        {
            int minX = Math.Min(Math.Min(p1.X, p2.X), p3.X);
            int maxX = Math.Max(Math.Max(p1.X, p2.X), p3.X);
            int minY = Math.Min(Math.Min(p1.Y, p2.Y), p3.Y);
            int maxY = Math.Max(Math.Max(p1.Y, p2.Y), p3.Y);
            return FromEdges(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Finds the IntRect that bounds precisely four given points.
        /// </summary>
        /// <param name="p1">One of the points.</param>
        /// <param name="p2">One of the points.</param>
        /// <param name="p3">One of the points.</param>
        /// <param name="p4">One of the points.</param>
        /// <returns>The bounding rectangle.</returns>
        public static IntRect BoundPoints(IntVector2D p1, IntVector2D p2, IntVector2D p3, IntVector2D p4)
        {
            int minX = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
            int maxX = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
            int minY = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
            int maxY = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));
            return FromEdges(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Finds the IntRect that bounds precisely N given points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>The bounding rectangle.</returns>
        public static IntRect BoundPoints(params IntVector2D[] points)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }
            return BoundPoints((IEnumerable<IntVector2D>)points);
        }

        /// <summary>
        /// Finds the IntRect that bounds precisely N given points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns>The bounding rectangle.</returns>
        public static IntRect BoundPoints(IEnumerable<IntVector2D> points)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }
            int minX = int.MaxValue;
            int maxX = int.MinValue;
            int minY = int.MaxValue;
            int maxY = int.MinValue;
            foreach (IntVector2D p in points)
            {
                minX = Math.Min(p.X, minX);
                maxX = Math.Max(p.X, maxX);
                minY = Math.Min(p.Y, minY);
                maxY = Math.Max(p.Y, maxY);
            }
            return FromEdges(minX, minY, maxX, maxY);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(IntRect a, IntRect b)
        {
            return a.Equals(b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(IntRect a, IntRect b)
        {
            return !a.Equals(b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator System.Drawing.Rectangle(IntRect r)
        {
            return new System.Drawing.Rectangle(r.X, r.Y, r.Width, r.Height);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator System.Drawing.RectangleF(IntRect r)
        {
            return new System.Drawing.RectangleF(r.X, r.Y, r.Width, r.Height);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator IntRect(System.Drawing.Rectangle r)
        {
            return new IntRect { X = r.X, Y = r.Y, Width = r.Width, Height = r.Height };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator IntRect(System.Drawing.RectangleF r)
        {
            return System.Drawing.Rectangle.Truncate(r);
        }

    }
}
