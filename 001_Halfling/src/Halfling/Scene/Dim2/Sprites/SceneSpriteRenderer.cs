/*
 * Draws one textured quad whose corners follow the owning node's world transform. Material
 * settings (shader, constants, texture, color, blend mode) and sprite data (vertex color, size, UV
 * rect) are copied in from an IMaterial or ISprite, for example by a sprite animator before each
 * draw. Size changes and node world-transform changes call SetNeedsReBound; GetRenderBounds then
 * repositions the quad's four vertices and returns their bounding rect, and Draw applies this
 * component as the material and draws that quad.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Halfling.Graphics;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2.Sprites
{
	public partial class SceneSpriteRenderer : SceneComponent
	{
		public Color VertexColor
		{
			// Reads the first vertex's color; the setter goes through the quad's SetColor.
			get => _quad.V1.Color;
			set => _quad.SetColor(value);
		}

		public Vector2D Size
		{
			get => p_size;
			set
			{
				// Only a changed size triggers a rebound, and only when attached to a node.
				if (!value.Equals(p_size))
				{
					p_size = value;
					if (Node != null)
						OnPointsChanged(null, null);
				}
			}
		}

		public Rect UVRect
		{
			get
			{
				// V1 holds the top-left UV and V4 the bottom-right one, matching the corner order
				// GetRenderBounds writes.
				var tl = _quad.V1.TextureUV;
				var br = _quad.V4.TextureUV;
				return Rect.FromEdges(tl.X, tl.Y, br.X, br.Y);
			}
			set => _quad.SetUVs(value);
		}

		public int RenderBucket
		{
			get => base.RenderBucket;
			set => base.RenderBucket = value;
		}

		public int RenderLayer
		{
			get => base.RenderLayer;
			set => base.RenderLayer = value;
		}

		public SceneSpriteRenderer(ISprite sprite) : this()
		{
			CopyFrom(sprite);
		}

		public void CopyFrom(IMaterial material)
		{
			// A null material resets to defaults: no shader or texture, white color and alpha
			// blending.
			if (material != null)
			{
				Shader = material.Shader;
				// Existing constants are cleared before copying, and the collection is created
				// only when the source has constants to add.
				ShaderConstants?.Clear();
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
				Shader = null;
				ShaderConstants?.Clear();
				Texture = null;
				Color = Color.White;
				TargetBlendMode = TargetBlendMode.AlphaBlend;
			}
		}

		public void CopyFrom(ISprite sprite)
		{
			// Copies the material fields first; a null sprite also zeroes vertex color, size and
			// UV rect.
			CopyFrom((IMaterial)sprite);
			if (sprite != null)
			{
				VertexColor = sprite.VertexColor;
				Size = sprite.Size;
				UVRect = sprite.UVRect;
			}
			else
			{
				VertexColor = Color.Zero;
				Size = Vector2D.Zero;
				UVRect = Rect.Zero;
			}
		}

		protected override void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
		{
			App.Graphics.SetToMaterial(this);
			App.Graphics.Draw(_quad);
		}

		protected override void OnComponentActivated()
		{
			// Subscribes and marks the bounds dirty at once, so the quad is positioned for the
			// node's current transform.
			Node.WorldTransformChanged += OnPointsChanged;
			OnPointsChanged(null, null);
		}

		protected override void OnComponentDeactivated()
		{
			Node.WorldTransformChanged -= OnPointsChanged;
		}

		private void OnPointsChanged(object sender, EventArgs e)
		{
			SetNeedsReBound();
		}

		protected override Rect? GetRenderBounds(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
		{
			// Corners are plus or minus half the size around the node's origin, mapped to world
			// space: a 32 by 16 sprite on a node translated to (100, 50) with no rotation gets
			// corners from (84, 42) to (116, 58). The results are also written into the quad, so
			// this is where vertex positions are updated.
			var size = Size;
			float hw = size.X / 2f;
			float hh = size.Y / 2f;

			var transform = Node.WorldTransform;
			var tl = transform.TransformPoint(new Vector2D(-hw, -hh));
			var tr = transform.TransformPoint(new Vector2D(hw, -hh));
			var bl = transform.TransformPoint(new Vector2D(-hw, hh));
			var br = transform.TransformPoint(new Vector2D(hw, hh));

			_quad.V1.Location = tl;
			_quad.V2.Location = tr;
			_quad.V3.Location = bl;
			_quad.V4.Location = br;

			return Rect.BoundPoints(tl, tr, bl, br);
		}

		protected override SceneComponent GetClone(IDictionary<object, object> clones)
		{
			// Casting to ISprite makes the constructor copy this renderer's material, size, UVs
			// and vertex color.
			return new SceneSpriteRenderer((ISprite)this);
		}
	}
}
