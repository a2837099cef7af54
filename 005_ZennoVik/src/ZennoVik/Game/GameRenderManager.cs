/*
 * Builds the game's render components (background, grid, lower and upper ship stages, underlay and
 * overlay hooks) and adds each to the game's component list. Before every draw it keeps a stencil
 * render target matching the window size and clears it. It then passes that target, a half-texel
 * offset and the camera scale to shaders. The background comes from an optional key or is random,
 * and SetBackground can swap it later.
 */
using System;
using Halfling;
using Halfling.Collections;
using Vector2D = Halfling.Geometry.Vector2D;
using Halfling.Developer.Editing;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using ZennoVik.Game.Backgrounds;
using ZennoVik.Ships;

namespace ZennoVik.Game
{
	class GameRenderManager
	{
		public GameRoot Game { get; }
		public GameRules Rules => Game.Rules;


		[Editable]
		public BackgroundRenderer Background { get; private set; }

		[Editable]
		public GridRenderer Grid { get; private set; }

		public ShipStageRenderer ShipLowerStage { get; private set; }

		public ShipStageRenderer ShipUpperStage { get; private set; }

		public RenderHook UnderlayHook { get; private set; }

		public RenderHook OverlayHook { get; private set; }

		[Editable]
		public RenderTarget StencilTarget { get; private set; }



		public GameRenderManager(GameRoot game, BackgroundKey? backgroundKey)
		{
			if(game == null)
				throw new ArgumentNullException(nameof(game));
			Game = game;

			BackgroundStyleRules backgroundStyle;
			ulong backgroundSeed;
			// With no key, both style and seed are random; with a key whose style ID isn't found,
			// a random style is used but the key's seed is kept.
			if(!backgroundKey.HasValue) {
				backgroundStyle = App.Rand.SelectElement(Rules.Backgrounds.Styles);
				backgroundSeed = (ulong)App.Rand.Int64();
			}
			else {
				backgroundStyle = Rules.Backgrounds.GetStyleByID(backgroundKey.Value.Style) ??
					App.Rand.SelectElement(Rules.Backgrounds.Styles);
				backgroundSeed = backgroundKey.Value.Seed;
			}

			game.Components.Add(Background = new BackgroundRenderer(game, backgroundStyle, backgroundSeed));
			game.Components.Add(Grid = new GridRenderer(game, Rules.Grid));
			game.Components.Add(ShipLowerStage = new ShipStageRenderer(ShipRenderStage.Lower));
			game.Components.Add(ShipUpperStage = new ShipStageRenderer(ShipRenderStage.Upper));
			game.Components.Add(UnderlayHook = new RenderHook(-10));
			game.Components.Add(OverlayHook = new RenderHook(+60));

			game.BeforeDraw += OnBeforeDraw;
		}


		public void Dispose()
		{
			// The stencil target is nulled so a later draw would create a new one; the background
			// is disposed but stays referenced.
			if(StencilTarget != null) {
				StencilTarget.Dispose();
				StencilTarget = null;
			}

			Background.Dispose();
		}


		public void SetBackground(BackgroundStyleRules style, ulong? seed = null)
		{
			// The old renderer is disposed and removed before the new one is added, so only one
			// background sits in the component list.
			Background.Dispose();
			Game.Components.Remove(Background);
			Game.Components.Add(
				Background = new BackgroundRenderer(Game, style, seed ?? (ulong)App.Rand.Int64())
				);
		}


		void OnBeforeDraw(object sender, DrawEventArgs e)
		{
			var backSize = App.Window.Size;
			// Create the stencil target if necessary
			if(StencilTarget == null || StencilTarget.SourceSize != backSize) {
				// The target is rebuilt whenever the window size changes, e.g. 800x600 to
				// 1024x768, and the old one is disposed first.
				StencilTarget?.Dispose();
				StencilTarget = App.Graphics.CreateRenderTarget(backSize);
				StencilTarget.SampleMode = TextureSampleMode.Close;
			}
			// The current target is restored after clearing so later drawing isn't redirected into
			// the stencil target.
			var priorTarget = App.Graphics.RenderTarget;
			App.Graphics.RenderTarget = StencilTarget;
			App.Graphics.Clear(Color.Zero, 1, 0);
			App.Graphics.RenderTarget = priorTarget;

			// Set the stencil target texture
			App.Graphics.SetTexture(ShaderConstantIDs.StencilTarget, StencilTarget);
			// The offset uses ActualSize, not SourceSize; an ActualSize width of 1024 gives
			// 0.5/1024 ≈ 0.000488.
			App.Graphics.SetFloat2(
				ShaderConstantIDs.StencilTargetOffset, new Vector2D(
				0.5f / StencilTarget.ActualSize.X,
				0.5f / StencilTarget.ActualSize.Y
				));
			App.Graphics.SetFloat(ShaderConstantIDs.CamScale, Game.Camera.UniformScale);
		}
	}
}
