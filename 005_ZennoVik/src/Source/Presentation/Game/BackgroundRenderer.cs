/*
 * Draws one sprite stretched over the full screen in render bucket -40. It swaps in a Y-flipped
 * projection with identity view and world transforms and draws a quad from -1 to 1 on both axes.
 * It then restores the renderer's previous transforms, so later drawing is unaffected.
 */
namespace ZennoVik.Game
{
	using Halfling;
	using Halfling.Graphics;
	using Halfling.Geometry;
	using Halfling.Scene.Dim2;

	class BackgroundRenderer : Component
	{
		readonly ISprite _sprite;

		public BackgroundRenderer(ISprite sprite)
		{
			if(sprite == null)
				throw new System.ArgumentNullException("sprite");

			_sprite = sprite;
			RenderBucket = -40;
		}

		protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			var proj = App.Renderer.ProjectionTransform;
			var view = App.Renderer.ViewTransform;
			var world = App.Renderer.WorldTransform;

			App.Renderer.ProjectionTransform = Matrix.YFlip;
			App.Renderer.ViewTransform = Matrix.Identity;
			App.Renderer.WorldTransform = Matrix.Identity;

			var rect = new Rect(-1, -1, 2, 2);
			var quad = new Quad(rect, _sprite.VertexColor, _sprite.UVRect);
			App.Renderer.SetToMaterial(_sprite);
			App.Renderer.Draw(ref quad);

			App.Renderer.ProjectionTransform = proj;
			App.Renderer.ViewTransform = view;
			App.Renderer.WorldTransform = world;
		}
	}
}
