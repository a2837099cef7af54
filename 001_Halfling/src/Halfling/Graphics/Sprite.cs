using System;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	/// <summary>
	/// A plain, changeable <see cref="ISprite"/>.
	/// </summary>
	public class Sprite : ISprite, IEquatable<Sprite>
	{
		#region Constructors

		/// <summary>A white sprite with no texture and zero size.</summary>
		public Sprite()
			: this((Texture)null, Color.White, Vector2D.Zero, Quad.DefaultUVRect)
		{
		}

		/// <summary>A copy of another sprite (material, size, UVs and vertex color).</summary>
		public Sprite(ISprite copyFrom)
			: this()
		{
			if (copyFrom == null) throw new ArgumentNullException("copyFrom");
			CopySpriteFrom(copyFrom);
		}

		/// <summary>A sprite showing part of a texture.</summary>
		/// <param name="texture">The texture, or null for a plain colored sprite.</param>
		/// <param name="vertexColor">Color multiplied into the vertices.</param>
		/// <param name="size">Natural size; Vector2D.Zero takes the size of the shown part of the texture.</param>
		/// <param name="uvRect">The part of the texture shown; Rect.Zero shows the whole texture.</param>
		public Sprite(Texture texture, Color vertexColor, Vector2D size, Rect uvRect)
		{
			Texture = texture;
			VertexColor = vertexColor;
			Color = Color.White;
			TargetBlendMode = TargetBlendMode.AlphaBlend;
			UVRect = uvRect == Rect.Zero ? Quad.DefaultUVRect : uvRect;
			Size = size;
		}

		#endregion

		#region Properties

		public Shader Shader { get; set; }

		public ShaderConstantCollection ShaderConstants { get; set; }

		public Texture Texture { get; set; }

		/// <summary>The material color.</summary>
		public Color Color { get; set; }

		public TargetBlendMode TargetBlendMode { get; set; }

		public Color VertexColor { get; set; }

		public Vector2D Size { get; set; }

		public Rect UVRect { get; set; }

		#endregion

		#region Methods

		/// <summary>Takes material, vertex color, size and UVs of another sprite.</summary>
		public void CopySpriteFrom(ISprite other)
		{
			if (other == null) throw new ArgumentNullException("other");
			CopyMaterialFrom(other);
			VertexColor = other.VertexColor;
			Size = other.Size;
			UVRect = other.UVRect;
		}

		/// <summary>Takes the material of another material or sprite.</summary>
		public void CopyMaterialFrom(IMaterial other)
		{
			if (other == null) throw new ArgumentNullException("other");
			Shader = other.Shader;
			ShaderConstants = other.ShaderConstants;
			Texture = other.Texture;
			Color = other.Color;
			TargetBlendMode = other.TargetBlendMode;
		}

		/// <summary>Same as <see cref="CopySpriteFrom"/>.</summary>
		public void CopySettingsFrom(ISprite other)
		{
			CopySpriteFrom(other);
		}

		public bool Equals(Sprite other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(other, this)) return true;
			return Shader == other.Shader && ShaderConstants == other.ShaderConstants && Texture == other.Texture
				&& Color.Equals(other.Color) && TargetBlendMode.Equals(other.TargetBlendMode)
				&& VertexColor.Equals(other.VertexColor) && Size.Equals(other.Size) && UVRect.Equals(other.UVRect);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Sprite);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int h = Texture != null ? Texture.GetHashCode() : 0;
				h = h * 31 + VertexColor.GetHashCode();
				h = h * 31 + Size.GetHashCode();
				h = h * 31 + UVRect.GetHashCode();
				return h;
			}
		}

		#endregion
	}
}
