using Halfling.Geometry;

namespace Halfling.Graphics
{
	/// <summary>
	/// A material together with the part of its texture to show (UV rect), a size and a vertex color.
	/// </summary>
	[Serialization.DeserializeAs(typeof(Sprite))]
	public interface ISprite : IMaterial
	{
		/// <summary>Color multiplied into the vertices.</summary>
		Color VertexColor { get; }

		/// <summary>The natural size of the sprite, in pixels (UI units).</summary>
		Vector2D Size { get; }

		/// <summary>The part of the texture shown, in UV space (0..1).</summary>
		Rect UVRect { get; }
	}
}
