using Halfling.Geometry;

namespace Halfling.Graphics
{
	public partial struct Quad
	{
		/// <summary>
		/// A quad of the sprite's size centered on <paramref name="location"/>, with the sprite's color and UVs.
		/// </summary>
		public Quad(Vector2D location, ISprite sprite)
			: this(Rect.CenteredOn(location, sprite.Size), sprite.VertexColor, sprite.UVRect)
		{
		}

		/// <summary>
		/// A quad over <paramref name="rect"/> with the sprite's color and UVs.
		/// </summary>
		public Quad(Rect rect, ISprite sprite)
			: this(rect, sprite.VertexColor, sprite.UVRect)
		{
		}
	}
}
