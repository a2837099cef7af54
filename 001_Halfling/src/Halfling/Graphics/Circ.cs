using System;
using Halfling.Geometry;
using Halfling.Graphics.Text;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Graphics {
    /// <summary>
    /// A circle shape. Halfling uses a particular definition of the circle shape, composed of
    /// separate InnerRadius and OuterRadius values, where InnerRadius controls the extent of the hole
    /// in the circle, and OuterRadius controls the extent of the circle.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    public struct Circ : IEquatable<Circ>, IRenderable {
        [Serial]
        [PortableHash]
        public Vector2D Center;

        [Serial]
        [PortableHash]
        public float InnerRadius;

        [Serial]
        [PortableHash]
        public float OuterRadius;

        private int _sides;
        [Serial]
        [PortableHash]
        public int Sides {
            get => _sides;
            set {
                if (value < 3) {
                    throw new ArgumentOutOfRangeException(
                        nameof(value),
                        "The specified number of sides must be at least 3.");
                }
                _sides = value;
            }
        }

        [Serial]
        [PortableHash]
        public Angle Rotation;

        [Serial]
        [PortableHash]
        public Angle AngularWidth;

        [Serial]
        [PortableHash]
        public float Z;

        [Serial]
        [PortableHash]
        public Color Color;

        [Serial]
        [PortableHash]
        public Rect UVRect;

        public static readonly Rect DefaultUVRect = new Rect(0, 0, 1, 1);

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="circle">
        /// The circle circumscribing the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        public Circ(Circle circle, int sides) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = circle.Center;
            InnerRadius = 0;
            OuterRadius = circle.Radius;
            Rotation = 0;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = Color.White;
            UVRect = DefaultUVRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="center">
        /// The origin of the Circ shape.
        /// </param>
        /// <param name="innerRadius">
        /// The size of the central hole in the Circ shape.
        /// </param>
        /// <param name="outerRadius">
        /// The overall size of the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        public Circ(Vector2D center, float innerRadius, float outerRadius, int sides) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
            Rotation = 0;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = Color.White;
            UVRect = DefaultUVRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="circle">
        /// The circle circumscribing the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the Circ shape.
        /// </param>
        public Circ(Circle circle, int sides, Angle rotation) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = circle.Center;
            InnerRadius = 0;
            OuterRadius = circle.Radius;
            Rotation = rotation;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = Color.White;
            UVRect = DefaultUVRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="center">
        /// The origin of the Circ shape.
        /// </param>
        /// <param name="innerRadius">
        /// The size of the central hole in the Circ shape.
        /// </param>
        /// <param name="outerRadius">
        /// The overall size of the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the Circ shape.
        /// </param>
        public Circ(Vector2D center, float innerRadius, float outerRadius, int sides, Angle rotation) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
            Rotation = rotation;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = Color.White;
            UVRect = DefaultUVRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="circle">
        /// The circle circumscribing the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="color">
        /// The uniform color of the Circ shape.
        /// </param>
        public Circ(Circle circle, int sides, Color color) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = circle.Center;
            InnerRadius = 0;
            OuterRadius = circle.Radius;
            Rotation = 0;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = color;
            UVRect = DefaultUVRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="center">
        /// The origin of the Circ shape.
        /// </param>
        /// <param name="innerRadius">
        /// The size of the central hole in the Circ shape.
        /// </param>
        /// <param name="outerRadius">
        /// The overall size of the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="color">
        /// The uniform color of the Circ shape.
        /// </param>
        public Circ(Vector2D center, float innerRadius, float outerRadius, int sides, Color color) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
            Rotation = 0;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = color;
            UVRect = DefaultUVRect;
            _sides = sides;
        }
        
        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="circle">
        /// The circle circumscribing the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the Circ shape.
        /// </param>
        /// <param name="color">
        /// The uniform color of the Circ shape.
        /// </param>
        public Circ(Circle circle, int sides, Angle rotation, Color color) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = circle.Center;
            InnerRadius = 0;
            OuterRadius = circle.Radius;
            Rotation = rotation;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = color;
            UVRect = DefaultUVRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="center">
        /// The origin of the Circ shape.
        /// </param>
        /// <param name="innerRadius">
        /// The size of the central hole in the Circ shape.
        /// </param>
        /// <param name="outerRadius">
        /// The overall size of the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the Circ shape.
        /// </param>
        /// <param name="color">
        /// The uniform color of the Circ shape.
        /// </param>
        public Circ(Vector2D center, float innerRadius, float outerRadius, int sides, Angle rotation, Color color) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
            Rotation = rotation;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = color;
            UVRect = DefaultUVRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="circle">
        /// The circle circumscribing the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="uvRect">
        /// The UV rectangle used for texturing.
        /// </param>
        public Circ(Circle circle, int sides, Rect uvRect) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = circle.Center;
            InnerRadius = 0;
            OuterRadius = circle.Radius;
            Rotation = 0;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = Color.White;
            UVRect = uvRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="center">
        /// The origin of the Circ shape.
        /// </param>
        /// <param name="innerRadius">
        /// The size of the central hole in the Circ shape.
        /// </param>
        /// <param name="outerRadius">
        /// The overall size of the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="uvRect">
        /// The UV rectangle used for texturing.
        /// </param>
        public Circ(Vector2D center, float innerRadius, float outerRadius, int sides, Rect uvRect) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
            Rotation = 0;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = Color.White;
            UVRect = uvRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="circle">
        /// The circle circumscribing the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="color">
        /// The uniform color of the Circ shape.
        /// </param>
        /// <param name="uvRect">
        /// The UV rectangle used for texturing.
        /// </param>
        public Circ(Circle circle, int sides, Color color, Rect uvRect) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = circle.Center;
            InnerRadius = 0;
            OuterRadius = circle.Radius;
            Rotation = 0;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = color;
            UVRect = uvRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="center">
        /// The origin of the Circ shape.
        /// </param>
        /// <param name="innerRadius">
        /// The size of the central hole in the Circ shape.
        /// </param>
        /// <param name="outerRadius">
        /// The overall size of the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="color">
        /// The uniform color of the Circ shape.
        /// </param>
        /// <param name="uvRect">
        /// The UV rectangle used for texturing.
        /// </param>
        public Circ(Vector2D center, float innerRadius, float outerRadius, int sides, Color color, Rect uvRect) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
            Rotation = 0;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = color;
            UVRect = uvRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="circle">
        /// The circle circumscribing the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the Circ shape.
        /// </param>
        /// <param name="uvRect">
        /// The UV rectangle used for texturing.
        /// </param>
        public Circ(Circle circle, int sides, Angle rotation, Rect uvRect) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = circle.Center;
            InnerRadius = 0;
            OuterRadius = circle.Radius;
            Rotation = rotation;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = Color.White;
            UVRect = uvRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="center">
        /// The origin of the Circ shape.
        /// </param>
        /// <param name="innerRadius">
        /// The size of the central hole in the Circ shape.
        /// </param>
        /// <param name="outerRadius">
        /// The overall size of the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the Circ shape.
        /// </param>
        /// <param name="uvRect">
        /// The UV rectangle used for texturing.
        /// </param>
        public Circ(Vector2D center, float innerRadius, float outerRadius, int sides, Angle rotation, Rect uvRect) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
            Rotation = rotation;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = Color.White;
            UVRect = uvRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="circle">
        /// The circle circumscribing the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the Circ shape.
        /// </param>
        /// <param name="color">
        /// The uniform color of the Circ shape.
        /// </param>
        /// <param name="uvRect">
        /// The UV rectangle used for texturing.
        /// </param>
        public Circ(Circle circle, int sides, Angle rotation, Color color, Rect uvRect) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = circle.Center;
            InnerRadius = 0;
            OuterRadius = circle.Radius;
            Rotation = rotation;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = color;
            UVRect = uvRect;
            _sides = sides;
        }

        /// <summary>
        /// Construct a Circ.
        /// </summary>
        /// <param name="center">
        /// The origin of the Circ shape.
        /// </param>
        /// <param name="innerRadius">
        /// The size of the central hole in the Circ shape.
        /// </param>
        /// <param name="outerRadius">
        /// The overall size of the Circ shape.
        /// </param>
        /// <param name="sides">
        /// The number of edges used to approximate the Circ shape.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the Circ shape.
        /// </param>
        /// <param name="color">
        /// The uniform color of the Circ shape.
        /// </param>
        /// <param name="uvRect">
        /// The UV rectangle used for texturing.
        /// </param>
        public Circ(Vector2D center, float innerRadius, float outerRadius, int sides, Angle rotation, Color color,
                    Rect uvRect) {
            if (sides < 3) {
                throw new ArgumentOutOfRangeException(
                    nameof(sides),
                    "The specified number of sides must be at least 3.");
            }

            Center = center;
            InnerRadius = innerRadius;
            OuterRadius = outerRadius;
            Rotation = rotation;
            AngularWidth = Angle.ThreeSixty;
            Z = 0;
            Color = color;
            UVRect = uvRect;
            _sides = sides;
        }

        public override bool Equals(object obj) => obj is Circ && Equals((Circ)obj);

        public bool Equals(Circ circ) {
            return Center == circ.Center && InnerRadius == circ.InnerRadius && OuterRadius == circ.OuterRadius &&
                   Rotation == circ.Rotation && Z == circ.Z && Color == circ.Color && UVRect == circ.UVRect;
        }

        public override int GetHashCode() {
            var result = 17;
            unchecked {
                result = result * 23 + Center.GetHashCode();
                result = result * 23 + InnerRadius.GetHashCode();
                result = result * 23 + OuterRadius.GetHashCode();
                result = result * 23 + Rotation.GetHashCode();
                result = result * 23 + Z.GetHashCode();
                result = result * 23 + Color.GetHashCode();
                result = result * 23 + UVRect.GetHashCode();
            }
            return result;
        }

        public void Draw(GraphicsManager ren) {
            if (ren == null) {
                throw new ArgumentNullException(nameof(ren));
            }

            if (InnerRadius == 0) {
                var tri = new Tri();
                tri.V1 = new Vert(new Vector3D(Center, Z), Color, UVRect.BottomLeft);

                float lastAngle = 0;
                MakeVert(out tri.V2, lastAngle);
                var step = Angle.ThreeSixty / Sides;
                for (var i = 0; i < Sides && lastAngle < AngularWidth; ++i) {
                    lastAngle += step;
                    lastAngle = Math.Min(lastAngle, AngularWidth);
                    MakeVert(out tri.V3, lastAngle);
                    ren.Draw(ref tri);
                    tri.V2 = tri.V3;
                }
            } else {
                var quad = new Quad();
                float lastAngle = 0;
                MakeVerts(out quad.V3, out quad.V1, lastAngle);
                var step = Angle.ThreeSixty / Sides;
                for (var i = 0; i < Sides && lastAngle < AngularWidth; ++i) {
                    lastAngle += step;
                    lastAngle = Math.Min(lastAngle, AngularWidth);
                    MakeVerts(out quad.V4, out quad.V2, lastAngle);
                    ren.Draw(ref quad);
                    quad.V1 = quad.V2;
                    quad.V3 = quad.V4;
                }
            }
        }

        private void MakeVert(out Vert vert, float angle) {
            var pos2 = Center + Vector2D.FromAngle(angle + Rotation) * OuterRadius;

            var lerp = Mathx.InverseLerp(0, Angle.ThreeSixty, angle);
            var u = Mathx.Lerp(UVRect.Left, UVRect.Right, lerp);
            var uv = new Vector2D(u, UVRect.Top);

            vert = new Vert(new Vector3D(pos2, Z), Color, uv);
        }

        private void MakeVerts(out Vert innerVert, out Vert outerVert, float angle) {
            var center = Center;

            var bis = Vector2D.FromAngle(angle + Rotation);
            var innerPos2 = center + bis * InnerRadius;
            var outerPos2 = center + bis * OuterRadius;

            var lerp = Mathx.InverseLerp(0, Angle.ThreeSixty, angle);
            var u = Mathx.Lerp(UVRect.Left, UVRect.Right, lerp);
            var innerUV2 = new Vector2D(u, UVRect.Bottom);
            var outerUV2 = new Vector2D(u, UVRect.Top);

            innerVert = new Vert(new Vector3D(innerPos2, Z), Color, innerUV2);
            outerVert = new Vert(new Vector3D(outerPos2, Z), Color, outerUV2);
        }

        public static bool operator ==(Circ circ1, Circ circ2) => circ1.Equals(circ2);
        public static bool operator !=(Circ circ1, Circ circ2) => !circ1.Equals(circ2);
    }
}
