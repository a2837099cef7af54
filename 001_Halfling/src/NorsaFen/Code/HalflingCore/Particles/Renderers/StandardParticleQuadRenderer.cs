/*
 * Renders each particle as a four-vertex quad built from six parallel per-vertex arrays held in a
 * GeoArrays object. PreUpdateGeometry creates or grows those arrays each update. Centres always
 * stream. Scale, rotation, colour and UV stream only when their input ID is set; otherwise they
 * are static arrays filled with defaults. Corner offsets are always static. DrawGeometry draws the
 * arrays interleaved, using the default particle shader unless one is already set.
 * CalculateBoundingRect bounds the particle positions and inflates them by the base size.
 */
using System;
using System.Linq;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Geometry;
using System.Runtime.CompilerServices;
using Halfling.Collections;

namespace Halfling.Particles.Renderers
{
    /// <summary>
    /// A default particle renderer for rendering simple quads using shader effects.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "StandardQuadRenderer")]
    public partial class StandardParticleQuadRenderer : BaseParticleRenderer<object>
    {
        /// <summary>
        /// LocationIn is read unconditionally when bounds are computed. Each nullable input left
        /// null turns its per-vertex array into static defaults instead of streamed data.
        /// </summary>
        [Serialize(Optional = true)] public ParticleDataID LocationIn { get; set; }
        [Serialize(Optional = true)] public ParticleDataID? ScaleIn { get; set; }
        [Serialize(Optional = true)] public ParticleDataID? RotationIn { get; set; }
        [Serialize(Optional = true)] public ParticleDataID? ColorIn { get; set; }
        [Serialize(Optional = true)] public ParticleDataID? UvRectIn { get; set; }
        /// <summary>
        /// BaseSize is sent to the shader as a constant on every draw and also sets how far the
        /// bounds are inflated.
        /// </summary>
        [Serialize(Optional = true)] public Vector2D BaseSize { get; set; }

        /// <summary>
        /// Returns an empty holder; the arrays inside it are created lazily by PreUpdateGeometry,
        /// so the count is not needed here.
        /// </summary>
        protected override object CreateGeometry(GraphicsManager gfx, int count)
        {
            return new GeoArrays();
        }

        /// <summary>
        /// No per-allocation work is done, since PreUpdateGeometry sizes every array from the
        /// current particle count.
        /// </summary>
        protected override void AllocateGeometry(object geometry, int count)
        {
            //nothing to allocate
        }

        protected override void DeleteGeometry(object geometry, int startIndex, int count, ParticleDeleteMode deleteMode)
        {
            //nothing to delete
        }

        /// <summary>
        /// Sizes all six arrays on every update. The flag argument picks streaming when the
        /// matching input is set, so clearing an input later swaps that array for a static one full
        /// of defaults.
        /// </summary>
        protected override void PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry)
        {
            int count = state.ParticleCount;
            var geo = (GeoArrays)geometry;
            
            UpdateGraphicsArray(gfx, ref geo.CenterQuads, count, true, default);
            UpdateGraphicsArray(gfx, ref geo.ScaleQuads, count, ScaleIn.HasValue, new ScaleQuad(1));
            UpdateGraphicsArray(gfx, ref geo.RotQuads, count, RotationIn.HasValue, new RotQuad(0));
            UpdateGraphicsArray(gfx, ref geo.ColorQuads, count, ColorIn.HasValue, new ColorQuad(Color.White));
            UpdateGraphicsArray(gfx, ref geo.UvQuads, count, UvRectIn.HasValue, new UvQuad(Quad.DefaultUVRect));
            // Offsets never stream and always hold the same four corners from OffsetQuad.Instance.
            UpdateGraphicsArray(gfx, ref geo.OffsetQuads, count, false, OffsetQuad.Instance);
        }

        protected override void DrawGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int count)
        {
            // A shader the caller set beforehand is kept; only a null shader falls back to the
            // default.
            if (gfx.Shader == null)
                gfx.Shader = DefaultParticleShader;
            gfx.SetVector2D(BuiltinShaderConstantIDs.BaseSize, BaseSize);

            var geo = (GeoArrays)geometry;
            // Draws count particles starting at element 0, with the six arrays passed in a fixed
            // order.
            gfx.DrawInterleaved(geo.CenterQuads, geo.ScaleQuads, geo.RotQuads, geo.ColorQuads, geo.UvQuads,
                geo.OffsetQuads, 0, count);
        }

        protected override Rect CalculateBoundingRect(ParticleSystemState state, int startIndex, int count)
        {
            const float maxScaleAssumption = 1f;
            const float scaleSafety = 0.75f;

            unsafe
            {
                // Points at the Vector2D position data offset by startIndex, so startPos[i] is
                // particle startIndex + i.
                var startPos = ((Vector2D*)state.GetParticleData(LocationIn, ParticleDataType.Vector2D)) + startIndex;

                // Starts as a zero-sized rect at the first position and grows point by point; Top
                // tracks the smallest Y and Bottom the largest.
                var rect = new Rect(*startPos, Vector2D.Zero);
                for (int i = 1; i < count; i++)
                {
                    var pos = startPos[i];
                    if (rect.Left > pos.X)
                        rect.Left = pos.X;
                    if (rect.Right < pos.X)
                        rect.Right = pos.X;
                    if (rect.Top > pos.Y)
                        rect.Top = pos.Y;
                    if (rect.Bottom < pos.Y)
                        rect.Bottom = pos.Y;
                }
                
                float maxScale;
                // Without a scale input the scale is taken as 1. With one, it is the largest value
                // read, never below 0 because the search starts at 0.
                if (ScaleIn != null)
                {
                    var startScale = (float*)state.GetParticleData(ScaleIn.Value, ParticleDataType.Float);
                    maxScale = 0f;
                    for (int i = 0; i < count; i++)
                        maxScale = Mathx.Max(maxScale, startScale[i]);
                }
                else
                {
                    maxScale = maxScaleAssumption;
                }

                var maxSize = Mathx.Max(BaseSize.X,BaseSize.Y);
                // Example: BaseSize (10, 6) with no scale input gives maxSize 10 and inflate 10 *
                // 0.75 * 1 = 7.5, passed for both axes.
                var inflate = maxSize * scaleSafety * maxScale;

                return rect.Inflate(inflate, inflate);
            }
        }

        /// <summary>
        /// Keeps ga at least requiredSize elements long and in the mode that dynamicDiscard asks
        /// for: streaming when true, static and filled with initWith when false.
        /// </summary>
        private static void UpdateGraphicsArray<T>(GraphicsManager gfx, ref GraphicsArray<T> ga, int requiredSize, bool dynamicDiscard, T initWith, bool forceReInit = false)
            where T : unmanaged
        {
            // Example: 10 particles still get 32 slots.
            requiredSize = Mathx.Max(requiredSize, 32);
            // A null array, or one whose streaming mode no longer matches the flag, is disposed
            // and rebuilt, so toggling an input between updates replaces that array.
            if(ga == null || dynamicDiscard != (ga.PerformanceMode == PerformanceMode.DynamicStreaming))
            {
                ga?.Dispose();
                if (dynamicDiscard)
                {
                    ga = gfx.CreateGraphicsArray<T>(requiredSize, PerformanceMode.DynamicStreaming);
                }
                else
                {
                    ga = gfx.CreateGraphicsArray<T>(requiredSize, PerformanceMode.Static);
                    for(int i = 0;i<requiredSize;++i)
                        ga[i] = initWith;
                }
            }else if(ga.Size < requiredSize)
            {
                //resize
                if (dynamicDiscard)
                {
                    // Example: 50 particles give 100 slots. False is passed here, while the static
                    // path passes true and refills only the new tail.
                    ga.Resize(requiredSize * 2, false); //overshoot size a bit cause we're streaming
                }
                else
                {
                    // Example: a static array of 32 that must hold 50 is resized to 50, and only
                    // slots 32 to 49 get initWith, unless forceReInit restarts the fill at 0.
                    var prevCount = ga.Size;
                    ga.Resize(requiredSize, true);
                    for (int i = forceReInit?0:prevCount; i < requiredSize; ++i)
                        ga[i] = initWith;
                }
            }else if (forceReInit)
            {
                for (int i = 0; i < requiredSize; ++i)
                    ga[i] = initWith;
            }
            
        }

        /// <summary>
        /// Builds the default shader once, when the class is first used, from an embedded resource
        /// with vert and pix entry points; App.Graphics has to be available by then.
        /// </summary>
        static StandardParticleQuadRenderer()
        {
            DefaultParticleShader =
                App.Graphics.Shaders.Create(HalflingCore.Properties.Resources.DefaultParticleShader, "vert", "pix");
        }

        private partial class GeoArrays : IDisposable
        {
            /// <summary>
            /// Any of the arrays may still be null if PreUpdateGeometry never ran, hence the
            /// null-conditional calls.
            /// </summary>
            public void Dispose()
            {
                CenterQuads?.Dispose();
                ScaleQuads?.Dispose();
                RotQuads?.Dispose();
                ColorQuads?.Dispose();
                UvQuads?.Dispose();
                OffsetQuads?.Dispose();
            }
        }

        private partial struct ScaleQuad
        {
            /// <summary>
            /// Puts the same scale on all four vertices so the whole quad scales uniformly.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public ScaleQuad(float scale) 
            {
                V1.Scale = scale;
                V2.Scale = scale;
                V3.Scale = scale;
                V4.Scale = scale;
            }
        }

        private partial struct RotQuad
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public RotQuad(float rot)
            {
                V1.Rotation = rot;
                V2.Rotation = rot;
                V3.Rotation = rot;
                V4.Rotation = rot;
            }
        }

        private partial struct ColorQuad
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public ColorQuad(Color color)
            {
                V1.Color = color;
                V2.Color = color;
                V3.Color = color;
                V4.Color = color;
            }
        }

        private partial struct UvQuad
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public UvQuad(Rect uvRect)
            {
                var l = uvRect.Left;
                var t = uvRect.Top;
                var r = uvRect.Right;
                var b = uvRect.Bottom;

                V1.TextureUV.X = l;
                V1.TextureUV.Y = t;
                V2.TextureUV.X = r;
                V2.TextureUV.Y = t;
                V3.TextureUV.X = l;
                V3.TextureUV.Y = b;
                V4.TextureUV.X = r;
                V4.TextureUV.Y = b;
            }
        }

        private partial struct OffsetQuad
        {
            /// <summary>
            /// Instance is built once and shared as the fill value for every static offset array,
            /// with corners at ±0.5 around the particle centre.
            /// </summary>
            static OffsetQuad()
            {
                Instance = new OffsetQuad(new Vector2D(-0.5f, -0.5f), new Vector2D(0.5f, -0.5f),
                    new Vector2D(-0.5f, 0.5f), new Vector2D(0.5f, 0.5f));
            }

            public OffsetQuad(Vector2D v1Offset, Vector2D v2Offset, Vector2D v3Offset, Vector2D v4offset)
            {
                V1.Offset = v1Offset;
                V2.Offset = v2Offset;
                V3.Offset = v3Offset;
                V4.Offset = v4offset;
            }
        }
    }
}
