using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
	// Material settings and fields of SpriteRenderer (SpriteRenderer.cs): a sprite drawn at its node, which is itself
	// an ISprite (its material, vertex color, size and UV rectangle).

	public partial class SpriteRenderer : ISprite
	{
		#region Construction

		/// <summary>Creates a sprite renderer with no material, of zero size.</summary>
		public SpriteRenderer()
		{
			Color = Graphics.Color.White;
			TargetBlendMode = Graphics.TargetBlendMode.AlphaBlend;
		}

		#endregion

		#region Material

		/// <summary>The shader the sprite is drawn with (null for the default).</summary>
		public Shader Shader { get; set; }

		/// <summary>Shader constants set when the sprite is drawn.</summary>
		public ShaderConstantCollection ShaderConstants { get; set; }

		/// <summary>The texture drawn.</summary>
		public Texture Texture { get; set; }

		/// <summary>The material color.</summary>
		public Color Color { get; set; }

		/// <summary>How the sprite blends with what is under it.</summary>
		public TargetBlendMode TargetBlendMode { get; set; }

		#endregion

		#region Fields

		private Vector2D p_size;
		private Quad _quad = new Quad(Rect.Zero, Graphics.Color.Zero, Rect.Zero);

		#endregion
	}
}
