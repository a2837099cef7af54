/*
 * Draws a ring or partial ring as a strip of textured quads and saves its settings in object-text
 * form. Setters that change vertex positions, colors or UVs set a dirty flag. DrawQuads rebuilds
 * the quad array through RecomputeQuads and MakeVerts only while that flag is set, then passes
 * InnerRadius and Thickness to the shader as floats and draws. The CopyFrom overloads chain from
 * CircleRenderer to ISprite to IMaterial so each layer copies its own state, and WriteTo writes a
 * value only when it differs from its default or the group already holds that key.
 */
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Halfling.Graphics
{
    [ReflectiveSerializable(Explicit = true)]
    public partial class CircleRenderer : ISprite, IDisposable, IObjectTextSerializable
    {
        [Serial(Optional = true)]
        public Shader Shader { get; set; }
        [Serial(Optional = true)]
        public ShaderConstantCollection ShaderConstants { get; set; }
        [Serial(Optional = true)]
        public Texture Texture { get; set; }
        [Serial(Optional = true)]
        public Graphics.Color Color { get; set; }
        [Serial(Optional = true)]
        public TargetBlendMode TargetBlendMode { get; set; }

        /// <summary>
        /// Reading throws InvalidOperationException when inner and outer colors differ; setting
        /// assigns both, so either setter may mark the quads for rebuild.
        /// </summary>
        [Serial(Optional = true)]
        public Graphics.Color VertexColor
        {
            get { var inner = this.InnerVertexColor; if (this.OuterVertexColor != inner) throw new InvalidOperationException("InnerVertexColor is not the same as OuterVertexColor."); return inner; }
            set { InnerVertexColor = value; OuterVertexColor = value; }
        }
        [Serial(Optional = true)]
        public Graphics.Color InnerVertexColor
        {
            get { return p_innerVertexColor; }
            set { if (value != p_innerVertexColor) { p_innerVertexColor = value; _needsRecomputeQuads = true; } }
        }
        [Serial(Optional = true)]
        public Graphics.Color OuterVertexColor
        {
            get { return p_outerVertexColor; }
            set { if (value != p_outerVertexColor) { p_outerVertexColor = value; _needsRecomputeQuads = true; } }
        }
        Vector2D ISprite.Size { get { return new Vector2D(0, 0); } }
        [Serial(Optional = true)]
        public Rect UVRect
        {
            get { return p_uvRect; }
            set { if (value != p_uvRect) { p_uvRect = value; _needsRecomputeQuads = true; } }
        }

        /// <summary>
        /// InnerRadius and Thickness do not mark the quads dirty: the vertices use fixed radii of
        /// one and two, and these values reach the GPU only as shader constants in DrawQuads.
        /// </summary>
        [Serial(Optional = true)]
        public float InnerRadius { get; set; }
        [Serial(Optional = true)]
        public float Thickness { get; set; }

        public float OuterRadius
        { get { return InnerRadius + Thickness; } }

        [Serial(Optional = true)]
        public int QuadCount
        {
            get { return p_quadCount; }
            set { if (value != p_quadCount) { p_quadCount = value; _needsRecomputeQuads = true; } }
        }
        [Serial(Optional = true)]
        public Arc Arc
        {
            get { return p_arc; }
            set { if (value != p_arc) { p_arc = value; _needsRecomputeQuads = true; } }
        }
        [Serial(Optional = true)]
        public float Z
        {
            get { return p_z; }
            set { if (value != p_z) { p_z = value; _needsRecomputeQuads = true; } }
        }

        /// <summary>
        /// Built once for the type from an embedded resource with entry points "vert" and "pix";
        /// CopyFrom falls back to it and WriteTo compares against it to detect a custom shader.
        /// </summary>
        public static readonly Shader DefaultCircleShader;

        static CircleRenderer()
        {
            DefaultCircleShader = App.Graphics.Shaders.Create(HalflingCore.Properties.Resources.DefaultCircleShader, "vert", "pix");
        }

        public void Dispose()
        {
            if (_quads != null)
                _quads.Dispose();
        }

        public void CopyFrom(IMaterial material)
        {
            if (material != null)
            {
                // A material without a shader falls back to the circle shader, and existing
                // constants are cleared before the material's are appended so none survive from
                // before.
                Shader = material.Shader ?? DefaultCircleShader;
                if (ShaderConstants != null)
                    ShaderConstants.Clear();
                if (material.ShaderConstants != null && material.ShaderConstants.Count > 0)
                {
                    if (ShaderConstants == null)
                        ShaderConstants = new ShaderConstantCollection();
                    ShaderConstants.AddRange(material.ShaderConstants);
                }
                Texture = material.Texture;
                Color = material.Color;
                TargetBlendMode = material.TargetBlendMode;
            }
            else
            {
                // A null material resets everything to defaults: circle shader, no constants, no
                // texture, white, alpha blending.
                Shader = DefaultCircleShader;
                if (ShaderConstants != null)
                    ShaderConstants.Clear();
                Texture = null;
                Color = Graphics.Color.White;
                TargetBlendMode = TargetBlendMode.AlphaBlend;
            }
        }
        public void CopyFrom(ISprite sprite)
        {
            this.CopyFrom((IMaterial)sprite);
            if (sprite != null)
            {
                VertexColor = sprite.VertexColor;
                UVRect = sprite.UVRect;
            }
            else
            {
                VertexColor = Graphics.Color.Zero;
                UVRect = Rect.Zero;
            }
        }
        public void CopyFrom(CircleRenderer other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            // Material and sprite state are copied first, then the ring geometry.
            this.CopyFrom((ISprite)other);
            Thickness = other.Thickness;
            InnerRadius = other.InnerRadius;
            QuadCount = other.QuadCount;
            Arc = other.Arc;
            Z = other.Z;
        }

        public void Draw(GraphicsManager gfx)
        {
            if (gfx == null)
                throw new ArgumentNullException("gfx");

            gfx.SetToMaterial(this);
            DrawQuads(gfx);
        }
        public void Draw(GraphicsManager gfx, Halfling.Geometry.Vector2D loc, Halfling.Graphics.Color colorFactor)
        {
            if (gfx == null)
                throw new ArgumentNullException("gfx");

            using (gfx.PushTransformMultiply(Halfling.Geometry.Matrix.Translation(loc)))
            {
                gfx.SetToMaterial(this);
                // Applied after SetToMaterial so the factor scales the material color; the using
                // block pops the translation once drawing ends.
                gfx.Color *= colorFactor;

                DrawQuads(gfx);
            }
        }

        public void DrawQuads(GraphicsManager gfx)
        {
            if (gfx == null)
                throw new ArgumentNullException("gfx");
            // Rebuilding needs the GraphicsManager to create the array, so it happens lazily here
            // rather than in the setters.
            if (_needsRecomputeQuads)
                RecomputeQuads(gfx);

            gfx.SetFloat(BuiltinShaderConstantIDs.InnerRadius, InnerRadius);
            gfx.SetFloat(BuiltinShaderConstantIDs.Thickness, Thickness);

            gfx.Draw(_quads);
        }

        public void WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            // A node that is not already a group is replaced by one so the keys below can be
            // written into it.
            var group = node as OTGroupNode ?? OTGroupNode.Replace(node);

            // A custom shader is written with only the constants it defines, each under the name
            // GetConstantName returns; with the default shader any stored Shader entry is removed
            // instead.
            if (Shader != DefaultCircleShader)
            {
                s.Write(group, "Shader", Shader);
                if (ShaderConstants != null)
                    foreach (var constant in ShaderConstants)
                        if (Shader.DefinesConstant(constant.Key.Item1, constant.Key.Item2))
                            s.Write(group, constant.Key.Item1.GetConstantName(constant.Key.Item2), constant.Value);
            }
            else if (group.Contains("Shader"))
                group["Shader"].Parent.LocalChildren.Remove(group["Shader"]);

            if ((Texture != null) || group.Contains("Texture"))
                s.Write(group, "Texture", Texture);
            if (TargetBlendMode != TargetBlendMode.AlphaBlend || group.Contains("TargetBlendMode"))
                s.Write(group, "TargetBlendMode", TargetBlendMode);

            if (Color != GetDefaultColor(group) || group.Contains("Color"))
                s.Write(group, "Color", Color);
            // Differing colors cannot go through VertexColor, whose getter would throw, so the
            // combined key is removed and both colors are written separately.
            if (InnerVertexColor != OuterVertexColor)
            {
                if (group.Contains("VertexColor"))
                    group["VertexColor"].Parent.LocalChildren.Remove(group["VertexColor"]);
                s.Write(group, "InnerVertexColor", InnerVertexColor);
                s.Write(group, "OuterVertexColor", OuterVertexColor);
            }
            else if (VertexColor != Graphics.Color.White || group.Contains("VertexColor"))
                s.Write(group, "VertexColor", VertexColor);

            // An existing UVRect key keeps that form; otherwise, with a texture the region is
            // written as a pixel Source rectangle, but only when it differs from the texture's
            // full source UV rect or a Source key already exists.
            if (group.Contains("UVRect"))
                s.Write(group, "UVRect", UVRect);
            else if (Texture != null)
            {
                if (UVRect != Texture.SourceUVRect || group.Contains("Source"))
                    s.Write(group, "Source", Texture.GetPixelSourceRect(UVRect));
            }
            else if (UVRect != Rect.Zero)
                s.Write(group, "UVRect", UVRect);

            // Any two of InnerRadius, Thickness and OuterRadius determine the third, so Thickness
            // and InnerRadius are skipped when the other two keys exist unless they have their own
            // key, and OuterRadius is written only when already present. For a new group with
            // InnerRadius 0 and Thickness 1, none of the three is written.
            if (Thickness != 1 && (!group.Contains("InnerRadius") || !group.Contains("OuterRadius")) || group.Contains("Thickness"))
                s.Write(group, "Thickness", Thickness);
            if ((InnerRadius != 0 && (!group.Contains("Thickness") || !group.Contains("OuterRadius"))) || group.Contains("InnerRadius"))
                s.Write(group, "InnerRadius", InnerRadius);
            if (group.Contains("OuterRadius"))
                s.Write(group, "OuterRadius", OuterRadius);

            if (QuadCount != 32 || group.Contains("QuadCount"))
                s.Write(group, "QuadCount", QuadCount);
            if (Arc != Arc.ThreeSixty || group.Contains("Arc"))
                s.Write(group, "Arc", Arc);

            if (Z != 0 || group.Contains("Z"))
                s.Write(group, "Z", Z);
        }

        private void RecomputeQuads(GraphicsManager gfx)
        {
            // The array is allocated at QuadCount on first use and resized later when QuadCount
            // has changed.
            if (_quads == null)
                _quads = gfx.CreateGraphicsArray<Quad>(QuadCount, PerformanceMode.Dynamic);
            else
            {
                if (_quads.Size != QuadCount)
                    _quads.Resize(QuadCount);
            }

            Quad workspace = new Quad();

            float tmin = (float)Arc.NearEdge;

            // V1 and V3 hold a quad's leading edge and V2 and V4 its trailing edge; each trailing
            // edge is copied to the next quad's leading edge so neighbouring quads share vertices
            // exactly.
            MakeVerts(out workspace.V3, out workspace.V1, tmin);

            // Quad i spans NearEdge plus i steps to NearEdge plus i + 1 steps, a step being
            // Arc.Width / QuadCount; with 4 quads over width W the edges fall at 0, W/4, W/2, 3W/4
            // and W past NearEdge.
            float tperq = (float)Arc.Width / QuadCount;

            for (var i = 0; i < QuadCount; ++i)
            {
                tmin += tperq;
                MakeVerts(out workspace.V4, out workspace.V2, tmin);

                _quads[i] = workspace;

                workspace.V1 = workspace.V2;
                workspace.V3 = workspace.V4;
            }

            _needsRecomputeQuads = false;
        }

        private void MakeVerts(out Vert innerVert, out Vert outerVert, float angle)
        {
            Vector2D innerVec = Vector2D.FromAngle(angle);
            Vector2D outerVec = innerVec * 2;

            // t runs from 0 at NearEdge to 1 at the far edge, so u sweeps UVRect from Left to
            // Right along the arc while v is Bottom on the inner edge and Top on the outer;
            // halfway along the arc, u is the midpoint of Left and Right.
            float t = (angle - (float)Arc.NearEdge) / (float)Arc.Width;
            float u = Mathx.Lerp(UVRect.Left, UVRect.Right, t);

            innerVert = new Vert(new Vector3D(innerVec, Z), InnerVertexColor, new Vector2D(u, UVRect.Bottom));
            outerVert = new Vert(new Vector3D(outerVec, Z), OuterVertexColor, new Vector2D(u, UVRect.Top));
        }

        /// <summary>
        /// The baseline depends on whether anything was written to the group before Color: if
        /// nothing was, any color other than Zero is written; otherwise only colors other than
        /// White are.
        /// </summary>
        private static Halfling.Graphics.Color GetDefaultColor(OTGroupNode group)
        { return (group.Count == 0) ? Halfling.Graphics.Color.Zero : Halfling.Graphics.Color.White; }
    }
}
