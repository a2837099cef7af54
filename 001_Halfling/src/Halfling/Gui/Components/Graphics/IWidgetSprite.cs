using Halfling.Geometry;

namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// A sprite drawn in a widget whose texture coordinates a <see cref="WidgetSpriteUVManager"/> can manage.
	/// </summary>
	public interface IWidgetSprite
	{
		/// <summary>
		/// Gets or sets the rect of the texture, in UV units, that the sprite shows.
		/// </summary>
		Rect UVRect { get; set; }
	}
}
