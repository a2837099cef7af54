/*
 * Draws a world-space background grid that fades out as the ship grid overlay gets more opaque.
 * The public static DrawGrid picks a line spacing from the view width, then cross-fades two
 * neighbouring spacings so zooming changes line density smoothly. The private overload draws
 * horizontal lines, then vertical lines, each at multiples of the spacing.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using System;
using System.Runtime.CompilerServices;

namespace ZennoVik.Game
{
	/// <summary>
	/// A component that renders the in-game grid.
	/// </summary>
	internal class GridRenderer : Component
	{
		readonly GameRoot _game;
		readonly GridRules _rules;

		public GridRenderer(GameRoot game, GridRules rules)
		{
			if (game == null)
				throw new ArgumentNullException(nameof(game));
			if (rules == null)
				throw new ArgumentNullException(nameof(rules));
			_game = game;
			_rules = rules;
			RenderBucket = (int)GameRenderBucket.NearBlueprints;
			RenderLayer = (int) GameRenderLayer.Background;
		}

		/// <summary>
		/// Draws a grid directly to the screen for a given visible rect.
		/// </summary>
		public static void DrawGrid(Rect viewRect, GridRules rules, float opacity)
		{
			if (opacity <= 0f)
				return;

			App.Graphics.SetToMaterial(null);
			// Scaling the current color's alpha makes both grid passes inherit the requested
			// opacity.
			App.Graphics.Color *= new Color(1f, 1f, 1f, opacity);

			float widthInches = viewRect.Width / rules.DesiredLinesAcross;
			float resolution = 1;
			// Grows the spacing by the factor until it reaches the target. For example, width 100,
			// 10 lines across and factor 4 give widthInches 10, so resolution goes 1, 4, 16, and
			// transitionAlpha is Lerp(1, 0, 6/12) = 0.5.
			while (resolution < widthInches)
			{
				resolution *= rules.ResolutionIncrementFactor;
			}
			var resolution1 = resolution / rules.ResolutionIncrementFactor;
			var resolution2 = resolution;

			var transitionAlpha = Mathx.Lerp(1f, 0f, (widthInches - resolution1) / (resolution2 - resolution1));

			// When the spacing stays 1, there is no coarser pair to blend, so only the unit grid
			// is drawn.
			if (resolution == 1)
			{
				DrawGrid(1, 1f, viewRect, rules);
			}
			else
			{
				DrawGrid((int)resolution / rules.ResolutionIncrementFactor, transitionAlpha, viewRect, rules);
				DrawGrid((int)resolution, 1f - transitionAlpha, viewRect, rules);
			}
		}

		protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			// A fully opaque ship grid hides this one, so drawing is skipped; otherwise the
			// opacity used is the complement.
			if (_game.Overlays.ShipGridOpacity >= 1f)
				return;

			// Moves the view rect into the node's local space to match the transform pushed below.
			viewRect = Node.TransformShapeFromWorld(viewRect);

			using (App.Graphics.PushTransform(Node.WorldTransform))
			{
				DrawGrid(viewRect, _rules, 1f - _game.Overlays.ShipGridOpacity);
			}
		}

		/// <summary>
		/// Draws the grid at the given resolution and alpha directly to teh screen for a given
		/// visible rect.
		/// </summary>
		static void DrawGrid(int resolution, float alpha, Rect rect, GridRules rules)
		{
			Color color = rules.LineColor;
			color.A *= alpha;
			// Rounds Top up to a multiple of resolution; for example, Top -7 with spacing 4 gives
			// ceiling(-1.75) = -1, so the first line is at -4.
			int start = (int)(resolution * Math.Ceiling(rect.Top / resolution));
			for (int y = start; y < rect.Bottom; y += resolution)
			{
				Seg line = new Seg(new Segment(
					new Vector2D(rect.Left, y),
					new Vector2D(rect.Right, y)), color);
				App.Graphics.Draw(ref line);
			}

			start = (int)(resolution * Math.Ceiling(rect.Left / resolution));
			for (int x = start; x < rect.Right; x += resolution)
			{
				Seg line = new Seg(new Segment(
					new Vector2D(x, rect.Top),
					new Vector2D(x, rect.Bottom)), color);
				App.Graphics.Draw(ref line);
			}
		}
}
}
