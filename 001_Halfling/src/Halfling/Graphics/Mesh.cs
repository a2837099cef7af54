using Halfling.Geometry;
using Halfling.Performance;
using Halfling.Serialization;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Halfling.Graphics
{
    /// <summary> A 3D segment. Only V1.Location and V2.Location are used in collision and drawing operations. </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [SerializeContent(Explicit = true)]
    public partial struct Seg
    {
        private static readonly Segment DefaultUVSegment = new Segment(new Vector2D(0, 0), new Vector2D(1, 1));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Vert v1, Vert v2)
        {
            this.V1 = v1;
            this.V2 = v2;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Segment seg) : this(seg, Color.White, Seg.DefaultUVSegment) { }

        /// <summary> Vertex Positions only. White color and default UVs. </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Vector2D point1, Vector2D point2) : this(point1, point2, Color.White, Seg.DefaultUVSegment) { }

        /// <summary> Vertex Positions with color. Default UVs. </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Segment seg, Color color) : this(seg, color, Seg.DefaultUVSegment) { }

        /// <summary> Vertex Positions with color. Default UVs. </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Vector2D point1, Vector2D point2, Color color) : this(point1, point2, color, Seg.DefaultUVSegment) { }

        /// <summary> Vertex Positions with UVs. White color. </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Segment seg, Segment uvSeg) : this(seg, Color.White, uvSeg) { }

        /// <summary> Vertex Positions with UVs. White color. </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Vector2D point1, Vector2D point2, Segment uvSeg) : this(point1, point2, Color.White, uvSeg) { }

        /// <summary> Vertex Positions, colors, and UVs. </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Segment seg, Color color, Segment uvSeg) : this(seg.Point1, seg.Point2, color, uvSeg) { }

        /// <summary> Vertex Positions, colors, and UVs. </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Seg(Vector2D point1, Vector2D point2, Color color, Segment uvSeg)
        {
            this.V1.Location.X = point1.X;
            this.V1.Location.Y = point1.Y;
            this.V1.Location.Z = 0;
            this.V1.Color = color;
            this.V1.TextureUV.X = uvSeg.Point1.X;
            this.V1.TextureUV.Y = uvSeg.Point1.Y;

            this.V2.Location.X = point2.X;
            this.V2.Location.Y = point2.Y;
            this.V2.Location.Z = 0;
            this.V2.Color = color;
            this.V2.TextureUV.X = uvSeg.Point2.X;
            this.V2.TextureUV.Y = uvSeg.Point2.Y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deconstruct(out Vert v1, out Vert v2)
        {
            v1 = this.V1;
            v2 = this.V2;
        }

        /// <summary> Sets the positions of V1 and V2. </summary>
        public void SetPosition(Segment seg)
        {
            V1.Location.X = seg.Point1.X;
            V1.Location.Y = seg.Point1.Y;
            V2.Location.X = seg.Point2.X;
            V2.Location.Y = seg.Point2.Y;
        }

        /// <summary> Rotates the positions of V1 and V2 around a point. </summary>
        public void RotateAround(float radians, Vector2D point)
        {
            float cos = Mathx.Cos(radians);
            float sin = Mathx.Sin(radians);
            Vector2D V1LocOriginOffset = (Vector2D)V1.Location - point;
            Vector2D V2LocOriginOffset = (Vector2D)V2.Location - point;
            V1.Location = new Vector3D(V1LocOriginOffset.X * cos - V1LocOriginOffset.Y * sin + point.X, V1LocOriginOffset.X * sin + V1LocOriginOffset.Y * cos + point.Y, V1.Location.Z);
            V2.Location = new Vector3D(V2LocOriginOffset.X * cos - V2LocOriginOffset.Y * sin + point.X, V2LocOriginOffset.X * sin + V2LocOriginOffset.Y * cos + point.Y, V2.Location.Z);
        }

        /// <summary> Sets the z-coordinates of V1 and V2. </summary>
        public void SetZ(float z)
        {
            V1.Location.Z = z;
            V2.Location.Z = z;
        }

        /// <summary> Sets all the colors of the vertices of this segment. </summary>
        public void SetColor(Color color)
        {
            V1.Color = color;
            V2.Color = color;
        }

        /// <summary> Sets the texture UVs of vertices V1 and V2. </summary>
        public void SetUVs(Segment uvSeg)
        {
            V1.TextureUV = uvSeg.Point1;
            V2.TextureUV = uvSeg.Point2;
        }

        /// <summary> Checks whether both vertices of the segments are equal. </summary>
        public override bool Equals(object obj)
        {
            return (obj is Seg seg) && Equals(seg);
        }

        /// <summary> Checks whether both vertices of the segments are equal. </summary>
        public bool Equals(Seg seg)
        {
            return V1.Equals(seg.V1) && V2.Equals(seg.V2);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + V1.GetHashCode();
                hash = hash * 23 + V2.GetHashCode();
                return hash;
            }
        }

        /// <summary> Checks whether both vertices of the segments are equal. </summary>
        public static bool operator ==(Seg seg1, Seg seg2)
        {
            return seg1.Equals(seg2);
        }

        /// <summary> Checks whether the segments are not equal. </summary>
        public static bool operator !=(Seg seg1, Seg seg2)
        {
            return !seg1.Equals(seg2);
        }
    }
}
