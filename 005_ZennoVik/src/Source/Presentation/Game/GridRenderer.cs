/*
 * Draws a line grid whose spacing adapts to the view width, blending two adjacent spacings so that
 * lines fade rather than pop. GridRules supplies the target line count, the step between spacings
 * and the colour. GridRenderer maps the view rectangle into its node's space and swaps in that
 * node's world transform around the drawing.
 */
namespace ZennoVik.Game
{
	using System;
	using Halfling;
	using Halfling.Geometry;
	using Halfling.Graphics;
	using Halfling.Scene.Dim2;
	using Halfling.Serialization;
	using Halfling.PortableHashing;

	[ReflectiveSerializable(Explicit=true)]
	[ReflectivePortableHashable]
	class GridRules
	{
		[ObjectSaver]
		public IObjectSaver Saver;

		[Serial]
		public int DesiredLinesAcross = 4;
		[Serial]
		public int ResolutionIncrementFactor = 2;
		[Serial]
		public Color LineColor;
	}

	class GridRenderer : Component
	{
		readonly GridRules _rules;

		public GridRenderer(GridRules rules)
		{
			if(rules == null)
				throw new ArgumentNullException("rules");

			_rules = rules;
			RenderBucket = -30;
			RenderLayer = 3;
		}

		public static void DrawGrid(Rect viewRect, GridRules rules)
		{
			App.Renderer.SetToMaterial(null);

			// The spacing is the smallest power of ResolutionIncrementFactor at or above width /
			// DesiredLinesAcross. Example: width 20, 4 lines, factor 2 gives a target of 5 and a
			// spacing of 8. Progress is lerp(1,0,(5-4)/(8-4)) = 0.75, so the 4-unit lines draw at
			// alpha 0.75 and the 8-unit lines at 0.25.
			var authoritativeResolution = viewRect.Width / rules.DesiredLinesAcross;
			var currentResolution = 1;
			while(currentResolution < authoritativeResolution)
				currentResolution *= rules.ResolutionIncrementFactor;
			var itrRes = (float)currentResolution/(float)rules.ResolutionIncrementFactor;
			var currRes = (float)currentResolution;
			var progress = Mathx.Lerp(1.0f, 0.0f, (authoritativeResolution-itrRes)/(currRes-itrRes));

			// At spacing 1 there is no finer level, so a single grid is drawn at full alpha.
			if(currentResolution == 1)
				DrawGrid(1, 1, viewRect, rules);
			else
			{
				DrawGrid(currentResolution / rules.ResolutionIncrementFactor, progress, viewRect, rules);
				DrawGrid(currentResolution, 1-progress, viewRect, rules);
			}
		}

		static void DrawGrid(int resolution, float alpha, Rect rect, GridRules rules)
		{
			var color = rules.LineColor;
			color.A *= alpha;
			// The truncating cast puts the first line on a multiple of resolution near the top
			// edge, so lines keep fixed positions while panning.
			var startY = (int)(Math.Ceiling(rect.Top) / resolution) * resolution;
			for(var y = startY; y < rect.Bottom; y += resolution)
			{
				var seg = new Seg(new Segment(
					new Vector2D(rect.Left, y),
					new Vector2D(rect.Right, y)), color);

				App.Renderer.Draw(ref seg);
			}

			var startX = (int)(Math.Ceiling(rect.Left) / resolution) * resolution;
			for(var x = startX; x < rect.Right; x += resolution)
			{
				var seg = new Seg(new Segment(
					new Vector2D(x, rect.Top),
					new Vector2D(x, rect.Bottom)), color);

				App.Renderer.Draw(ref seg);
			}
		}

		protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			viewRect = Node.TransformShapeFromWorld(viewRect).ToRect();

			var world = App.Renderer.WorldTransform;
			App.Renderer.WorldTransform = Node.WorldTransform;

			DrawGrid(viewRect, _rules);

			App.Renderer.WorldTransform = world;
		}
	}
}
