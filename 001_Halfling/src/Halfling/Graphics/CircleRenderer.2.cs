using System;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using HalflingCore.Properties;

namespace Halfling.Graphics {
	[ReflectiveSerializable(Explicit = true)]
	public partial class CircleRenderer : IDisposable, IObjectTextSerializable {
		static CircleRenderer() {
			DefaultCircleShader = App.Graphics.Shaders.Create(Resources.DefaultCircleShader, "vert", "pix");
		}

		/// <summary>
		/// Disposes the CircleRenderer.
		/// </summary>
		public void Dispose() {
			_quads?.Dispose();
		}

		/// <summary>
		/// Copies material values to this object.
		/// </summary>
		public void CopyFrom(IMaterial material) {
			if (material != null) {
				Shader = material.Shader ?? DefaultCircleShader;
				ShaderConstants?.Clear();
				if (material.ShaderConstants != null && material.ShaderConstants.Count > 0) {
					if (ShaderConstants == null) {
						ShaderConstants = new ShaderConstantCollection();
					}
					ShaderConstants.AddRange(material.ShaderConstants);
				}
				Texture = material.Texture;
				Color = material.Color;
				TargetBlendMode = material.TargetBlendMode;
			} else {
				Shader = DefaultCircleShader;
				ShaderConstants?.Clear();
				Texture = null;
				Color = Color.White;
				TargetBlendMode = TargetBlendMode.AlphaBlend;
			}
		}

		/// <summary>
		/// Copies sprite values to this object.
		/// </summary>
		public void CopyFrom(ISprite sprite) {
			CopyFrom((IMaterial)sprite);
			if (sprite != null) {
				VertexColor = sprite.VertexColor;
				UVRect = sprite.UVRect;
			} else {
				VertexColor = Color.Zero;
				UVRect = Rect.Zero;
			}
		}

		/// <summary>
		/// Copies all values from the other object.
		/// </summary>
		/// <exception cref="ArgumentNullException" />
		public void CopyFrom(CircleRenderer other) {
			if (other == null) {
				throw new ArgumentNullException("other");
			}
			CopyFrom((ISprite)other);
			Thickness = other.Thickness;
			InnerRadius = other.InnerRadius;
			QuadCount = other.QuadCount;
			Arc = other.Arc;
			Z = other.Z;
		}

		/// <summary>
		/// Draws the CircleRenderer at position (0, 0).
		/// </summary>
		/// <exception cref="ArgumentNullException" />
		public void Draw(GraphicsManager gfx) {
			if (gfx == null) {
				throw new ArgumentNullException("gfx");
			}
			gfx.SetToMaterial(this);
			DrawQuads(gfx);
		}

		/// <summary>
		/// Draws the CircleRenderer at the given location, with its color multiplied by the given factor.
		/// </summary>
		/// <exception cref="ArgumentNullException" />
		public void Draw(GraphicsManager gfx, Vector2D loc, Color colorFactor) {
			if (gfx == null) {
				throw new ArgumentNullException("gfx");
			}
			using (gfx.PushTransform(Matrix.Translation(loc))) {
				gfx.SetToMaterial(this);
				gfx.Color *= colorFactor;			
				DrawQuads(gfx);
			}
		}

		/// <summary>
		/// Draws the quads that form the CircleRenderer on-screen. 
		/// Does not set the renderer's material, and does not set the matrix for you.
		/// </summary>
		public void DrawQuads(GraphicsManager gfx) {
			if (gfx == null) {
				throw new ArgumentNullException("gfx");
			}
			if (_needsRecomputeQuads) {
				RecomputeQuads(gfx);
			}
			gfx.SetFloat(BuiltinShaderConstantIDs.InnerRadius, InnerRadius);
			gfx.SetFloat(BuiltinShaderConstantIDs.Thickness, Thickness);
			gfx.Draw(_quads);
		}

		/// <summary>
		/// The shader to use for rendering.
		/// If no shader is specified, then a default shader is used.
		/// </summary>
		[Serial(Optional=true)]
		public Shader Shader { get; set; }

		/// <summary>
		/// Generic data for shaders to use.
		/// </summary>
		[Serial(Optional=true)]
		public ShaderConstantCollection ShaderConstants { get; set; }
		
		/// <summary>
		/// The texture to use to apply to the CircleRenderer.
		/// If null, no texture is used.
		/// </summary>
		[Serial(Optional=true)]
		public Texture Texture { get; set; }
		
		/// <summary>
		/// A color to use to shade all pixels (including transparent ones) in the CircleRenderer.
		/// Use <see cref="Color.White"/> to effectively turn off color.
		/// </summary>
		[Serial(Optional=true)]
		public Color Color { get; set; }
		
		/// <summary>
		/// The kind of blend calculation done by the graphics device when drawing.
		/// </summary>
		[Serial(Optional=true)]
		public TargetBlendMode TargetBlendMode { get; set; }

		/// <summary>
		/// Additional per-vertex coloring.
		/// This color is calculated into the final color of each vertex's pixel.
		/// </summary>
		[Serial(Optional=true)]
		public Color VertexColor {
			get {
				return p_vertexColor;
			}
			set {
				if (value != p_vertexColor) {
					p_vertexColor = value;
					_needsRecomputeQuads = true;
				}
			}
		}
		Vector2D ISprite.Size { get { return new Vector2D(0, 0); } }

		/// <summary>
		/// The UV bounds of the sprite.
		/// Use <see cref="Rect.Unit"/> for "no change."
		/// </summary>
		[Serial(Optional=true)]
		public Rect UVRect {
			get {
				return p_uvRect;
			}
			set {
				if (value != p_uvRect) {
					p_uvRect = value;
					_needsRecomputeQuads = true;
				}
			}
		}
		
		/// <summary>
		/// The circle's inner radius.
		/// </summary>
		[Serial(Optional=true)]
		public float InnerRadius { get; set; }
		
		/// <summary>
		/// The circle's radii thickness.
		/// </summary>
		[Serial(Optional=true)]
		public float Thickness { get; set; }
		
		/// <summary>
		/// The circle's outer radius
		/// </summary>
		public float OuterRadius { get { return InnerRadius + Thickness; } }
		
		/// <summary>
		/// The number of quads to build the circle from.
		/// </summary>
		[Serial(Optional=true)]
		public int QuadCount {
			get {
				return p_quadCount;
			}
			set {
				if (value != p_quadCount) {
					p_quadCount = value;
					_needsRecomputeQuads = true;
				}
			}
		}
		
		/// <summary>
		/// The arc of the circle to draw.
		/// </summary>
		[Serial(Optional=true)]
		public Arc Arc {
			get {
				return p_arc;
			}
			set {
				if (value != p_arc) {
					p_arc = value;
					_needsRecomputeQuads = true;
				}
			}
		}
		
		/// <summary>
		/// The Z coordinate at which to draw points.
		/// </summary>
		[Serial(Optional=true)]
		public float Z {
			get {
				return p_z;
			}
			set {
				if (value != p_z) {
					p_z = value;
					_needsRecomputeQuads = true;
				}
			}
		}

		#region IObjectTextSerializable Implementation ///////////////////////////////////////////////////
		/// <summary>
		/// Writes this object to an ObjectText hierarchy.
		/// </summary>
		public void WriteTo(ObjectTextSerializer s, INode node, ProgressTracker progressTracker) {
			var g = node as Group;
			if (g == null) {
				g = Group.Replace(node);
			}
			if (Shader != DefaultCircleShader) {
				s.Write(g, "Shader", Shader);
				if (ShaderConstants != null) {
					foreach (KeyValuePair<Pair<ShaderConstantID, ShaderConstantType>, Object> e in ShaderConstants) {
						if (Shader.DefinesConstant(e.Key.First, e.Key.Second)) {
							s.Write(g, e.Key.First.GetConstantName(e.Key.Second), e.Value);
						}
					}
				}
			} else {
				if (g.Contains("Shader")) {
					g["Shader"].Parent.LocalChildren.Remove("Shader");
				}
			}
			if (Texture != null || g.Contains("Texture")) { s.Write(g, "Texture", Texture); }
			if (TargetBlendMode != TargetBlendMode.AlphaBlend || g.Contains("TargetBlendMode")) { s.Write(g, "TargetBlendMode", TargetBlendMode); }
			if (Color != GetDefaultColor(g) || g.Contains("Color")) { s.Write(g, "Color", Color); }
			if (VertexColor != Color.White || g.Contains("VertexColor")) { s.Write(g, "VertexColor", VertexColor); }
			if (g.Contains("UVRect")) {
				s.Write(g, "UVRect", UVRect);
			} else if (Texture != null) {
				if (UVRect != Texture.SourceUVRect || g.Contains("Source")) { s.Write(g, "Source", Texture.GetPixelSourceRect(UVRect)); }
			} else if (UVRect != Rect.Zero) {
				s.Write(g, "UVRect", UVRect);
			}
			if ((Thickness != 1 && (!g.Contains("InnerRadius") || !g.Contains("OuterRadius"))) || g.Contains("Thickness")) { s.Write(g, "Thickness", Thickness); }
			if ((InnerRadius != 0 && (!g.Contains("Thickness") || !g.Contains("OuterRadius"))) || g.Contains("InnerRadius")) { s.Write(g, "InnerRadius", InnerRadius); }
			if (g.Contains("OuterRadius")) { s.Write(g, "OuterRadius", OuterRadius); }
			if (QuadCount != 32 || g.Contains("QuadCount")) { s.Write(g, "QuadCount", QuadCount); }
			if (Arc != Arc.ThreeSixty || g.Contains("Arc")) { s.Write(g, "Arc", Arc); }
			if (Z != 0 || g.Contains("Z")) { s.Write(g, "Z", Z); }
		}
		#endregion /////////////////////////////////////////////////////////////////////////////////////
		
		private void RecomputeQuads(GraphicsManager gfx) {
			// Create graphics array.
			if (_quads == null) {
				_quads = gfx.CreateGraphicsArray<Quad>(QuadCount, PerformanceMode.Dynamic);
			} else if (_quads.Size != QuadCount) {
				_quads.Resize(QuadCount);
			}
			// Set verts.
			var q = new Quad();
			float angle = Arc.NearEdge;
			MakeVerts(out q.V3, out q.V1, angle);
			var stepSize = Arc.Width / QuadCount;
			for (var i = 0; i < QuadCount; ++i) {
				angle += stepSize;
				MakeVerts(out q.V4, out q.V2, angle);
				_quads[i] = q;
				q.V1 = q.V2;
				q.V3 = q.V4;
			}
			_needsRecomputeQuads = false;
		}
		private void MakeVerts(out Vert innerVert, out Vert outerVert, float angle) {
			var innerPos = Vector2D.FromAngle(angle);
			var outerPos = innerPos * 2;
			var u = (angle - Arc.NearEdge) / Arc.Width;
			var tu = Mathx.Lerp(UVRect.Left, UVRect.Right, u);
			innerVert = new Vert(new Vector3D(innerPos, Z), VertexColor, new Vector2D(tu, UVRect.Bottom));
			outerVert = new Vert(new Vector3D(outerPos, Z), VertexColor, new Vector2D(tu, UVRect.Top));
		}
		private static Color GetDefaultColor(Group group) {
			if (group.Count == 0) {
				return Color.Zero;
			}
			return Color.White;
		}
	}
}
