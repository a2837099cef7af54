/*
 * This scene component draws one textured quad centered on its node, sized by Size, colored by the
 * quad's vertex color and mapped by its UVs. Material and sprite settings are copied in through
 * CopyFrom. When the node's world transform or the size changes, the component only marks its
 * bounds stale. GetRenderBounds then recomputes the quad's corner positions, writing them into the
 * vertices and returning their bounding rect.
 */
using System;
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2.Sprites
{
	public partial class SceneSpriteRenderer : SceneComponent
	{
		/// <summary>
		/// The getter reads the first vertex's color as the color of the whole quad.
		/// </summary>
		public Color VertexColor { get => _quad.V1.Color; set => _quad.SetColor(value); }

		public Vector2D Size
		{
			get => p_size;
			set
			{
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
				Vector2D uv1 = _quad.V1.TextureUV;
				Vector2D uv2 = _quad.V4.TextureUV;
				// V1 and V4 are opposite corners of the quad, so their UVs give the rect's edges.
				return Rect.FromEdges(uv1.X, uv1.Y, uv2.X, uv2.Y);
			}
			set => _quad.SetUVs(value);
		}

		public int RenderBucket { get => base.RenderBucket; set => base.RenderBucket = value; }
		public int RenderLayer { get => base.RenderLayer; set => base.RenderLayer = value; }

		public SceneSpriteRenderer(ISprite sprite) : this()
		{
			CopyFrom(sprite);
		}
		public void CopyFrom(IMaterial material)
		{
			if (material != null)
			{
				this.Shader = material.Shader;
				// Existing constants are cleared first, so a material with none leaves the
				// collection empty instead of stale; the collection is only created when there is
				// something to add.
				ShaderConstants?.Clear();
				if (material.ShaderConstants != null && material.ShaderConstants.Count > 0)
				{
					if (ShaderConstants == null)
						ShaderConstants = new ShaderConstantCollection();
					ShaderConstants.AddRange(material.ShaderConstants);
				}
				this.Texture = material.Texture;
				this.Color = material.Color;
				this.TargetBlendMode = material.TargetBlendMode;
			}
			else
			{
				this.Shader = null;
				ShaderConstants?.Clear();
				this.Texture = null;
				this.Color = Color.White;
				this.TargetBlendMode = TargetBlendMode.AlphaBlend;
			}
		}
		public void CopyFrom(ISprite sprite)
		{
			CopyFrom((IMaterial)sprite);
			if (sprite != null)
			{
				this.VertexColor = sprite.VertexColor;
				this.Size = sprite.Size;
				this.UVRect = sprite.UVRect;
			}
			else
			{
				this.VertexColor = Color.Zero;
				this.Size = Vector2D.Zero;
				this.UVRect = Rect.Zero;
			}
		}

		protected override void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
		{
			App.Graphics.SetToMaterial(this);
			App.Graphics.Draw(_quad);
		}

		protected override void OnComponentActivated()
		{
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
			Vector2D size = Size;
			float hWidth = size.X / 2;
			float hHeight = size.Y / 2;
			Matrix transform = Node.WorldTransform;
			// The corners are laid out V1 (-,-), V2 (+,-), V3 (-,+) and V4 (+,+) around the node
			// origin; a size of (4, 2) gives local corners at x ±2, y ±1 before the world
			// transform.
			Vector2D p0 = transform.TransformPoint(new Vector2D(-hWidth, -hHeight));
			Vector2D p1 = transform.TransformPoint(new Vector2D(+hWidth, -hHeight));
			Vector2D p2 = transform.TransformPoint(new Vector2D(-hWidth, +hHeight));
			Vector2D p3 = transform.TransformPoint(new Vector2D(+hWidth, +hHeight));
			
				_quad.V1.Location = p0;
				_quad.V2.Location = p1;
				_quad.V3.Location = p2;
				_quad.V4.Location = p3;
			return Rect.BoundPoints(p0, p1, p2, p3);
		}

		protected override SceneComponent GetClone(System.Collections.Generic.IDictionary<object, object> clones) => new SceneSpriteRenderer(this);
    }
}
