/*
 * Draws the game's underlay and overlay layers and eases their fade values over time. The
 * constructor hooks three events. BeforeDraw eases the background dim factor. The underlay hook
 * draws the ship grid, selection-state underlay, command underlays, selection and context rings,
 * the mouseover name and, while blueprints are not fully shown, prohibited zones. The overlay hook
 * draws command overlays, the drag rectangle, prohibited zones once blueprints are fully shown,
 * blueprints, redprints and the selection-state overlay. Four counting task managers are
 * incremented at fixed points in these passes, so callers can await a given stage of drawing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Halfling;
using Halfling.Async;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Pooling;
using Halfling.Scene.Dim2;
using ZennoVik.Game.Gui;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;
using ZennoVik.Ships.Commands;

namespace ZennoVik.Game
{
	/// <summary>
	/// Draws underlays and overlays
	/// </summary>
	class GameOverlayRenderer
	{
		/// <summary>
		/// Extra radius added to every ring's inner radius, so the ring sits just outside the
		/// bounding circle it surrounds rather than on its edge.
		/// </summary>
		const float SELECTION_CIRCLE_INFLATE = 1;


		/// <summary>
		/// One text renderer reused for the mouseover ship name. Its rect and text are replaced
		/// each time it is drawn.
		/// </summary>
		readonly TextRenderer _shipNameText;


		public GameRoot Game { get; }
		public OverlayRules Rules => Game.Rules.Overlays;


		/// <summary>
		/// Each Show flag is only a target. The matching opacity is moved toward 1 or 0 by
		/// DeltaTime / transition duration once per pass, so toggling fades instead of snapping.
		/// </summary>
		public bool ShowProhibitedZones { get; set; }
		public float ProhibitedZoneOpacity { get; private set; } = 0;

		public bool ShowBlueprints { get; set; }
		public float BlueprintOpacity { get; private set; } = 0;

		public bool ShowRedprints { get; set; }
		public float RedprintOpacity { get; private set; } = 0;

		public bool ShowShipGrid { get; set; }
		public float ShipGridOpacity { get; private set; } = 0;


		/// <summary>
		/// Moved toward its target in OnBeforeDraw. For example, a 0.5 s transition at 60 fps steps
		/// 1/30 per frame and takes 30 frames to go from 0 to 1.
		/// </summary>
		public bool DimBackground { get; set; }
		public float BackgroundDimFactor { get; private set; } = 0;




		public GameOverlayRenderer(GameRoot game)
		{
			if(game == null)
				throw new ArgumentNullException(nameof(game));
			Game = game;

			// Empty text and a zero rect are placeholders. Clip is off because the rect is later
			// given zero size and must not hide the text.
			_shipNameText = new TextRenderer("", IntRect.Zero, PerformanceMode.Static) {
				HAlignment = HAlignment.Center,
				VAlignment = VAlignment.Top,
				Clip = false,
				UseOrthographicTransforms = true,
				XmlFormatting = true
			};

			Game.BeforeDraw += OnBeforeDraw;
			Game.Rendering.UnderlayHook.AfterDraw += OnDrawUnderlays;
			Game.Rendering.OverlayHook.AfterDraw += OnDrawOverlays;
		}


		/// <summary>
		/// Blends from white toward ShipDarkenColor by the strongest relevant fade. Selected ships
		/// ignore the redprint and grid fades so they stay brighter. For example, with blueprint
		/// 0.2 and redprint 0.8, an unselected ship blends 0.8 of the way and a selected one 0.2.
		/// </summary>
		public Color GetShipColorFactor(Ship ship)
		{
			float fract = BlueprintOpacity;
			if(!ship.IsSelected) {
				fract = Math.Max(fract, RedprintOpacity);
				fract = Math.Max(fract, ShipGridOpacity);
			}

			return Color.Lerp(Color.White, Rules.ShipDarkenColor, fract);
		}
		/// <summary>
		/// The count passed to each Until method goes straight to CreateTask. Each manager is
		/// incremented once per pass at the point its name describes.
		/// </summary>
		readonly CountingIntTaskManager<object> _beforeDrawUnderlaysTasks = new CountingIntTaskManager<object>();
		readonly CountingIntTaskManager<object> _afterDrawUnderlaysTasks = new CountingIntTaskManager<object>();
		readonly CountingIntTaskManager<object> _beforeDrawOverlaysTasks = new CountingIntTaskManager<object>();
		readonly CountingIntTaskManager<object> _afterDrawOverlaysTasks = new CountingIntTaskManager<object>();
		public Task UntilBeforeDrawUnderlays(int count = 1)
		{
			return _beforeDrawUnderlaysTasks.CreateTask(count);
		}
		public Task UntilAfterDrawUnderlays(int count = 1)
		{
			return _afterDrawUnderlaysTasks.CreateTask(count);
		}
		public Task UntilBeforeDrawOverlays(int count = 1)
		{
			return _beforeDrawOverlaysTasks.CreateTask(count);
		}
		public Task UntilAfterDrawOverlays(int count = 1)
		{
			return _afterDrawOverlaysTasks.CreateTask(count);
		}




		void OnBeforeDraw(object sender, DrawEventArgs e)
		{
			if(DimBackground)
				BackgroundDimFactor = Mathx.MoveToward(BackgroundDimFactor, 1, App.Clock.DeltaTime / Game.Rules.Overlays.BackgroundTransitionDuration);
			else
				BackgroundDimFactor = Mathx.MoveToward(BackgroundDimFactor, 0, App.Clock.DeltaTime / Game.Rules.Overlays.BackgroundTransitionDuration);
		}




		/// <summary>
		/// Opacities updated here are read by GetShipColorFactor and DrawSelectionCircles in the
		/// same frame. The grid is drawn first, so every later underlay lies on top of it.
		/// </summary>
		void OnDrawUnderlays(object sender, DrawEventArgs e)
		{
			// Update ship grid opacity
			if(ShowShipGrid)
				ShipGridOpacity = Mathx.MoveToward(ShipGridOpacity, 1, App.Clock.DeltaTime / Rules.GridTransitionDuration);
			else
				ShipGridOpacity = Mathx.MoveToward(ShipGridOpacity, 0, App.Clock.DeltaTime / Rules.GridTransitionDuration);

			// Draw ship grid
			if(ShipGridOpacity > 0)
				DrawSelectedShipGrid();


			// Incremented after the grid but before the selection-state and command underlays, so
			// the before stage still follows the grid.
			_beforeDrawUnderlaysTasks.Increment();



			// Draw gui underlay
			ISelectionState selectionState = Game.Gui.GetSelectionState();
			if(selectionState != null)
				selectionState.DrawUnderlay();

			// The input state is read once and shared by the command-underlay and ring steps
			// below.
			bool showSelected, appendMode, widgetMode, focusMode;
			Game.PlayerInput.GetPlayerInputState(out showSelected, out appendMode, out widgetMode, out focusMode);

			// Draw command underlays
			if(Game.PlayerInput.IsPlayerControlEnabled) {
				DrawSelectedCommandUnderlays(showSelected, appendMode, widgetMode);
			}

			// Draw rings around player controlled ships
			DrawSelectionCircles(showSelected, focusMode);

			// Draw command context circle
			if(!focusMode) {
				DrawContextCircle();
			}



			// Draw fading hints
			DrawShipMouseoverUnderlays();

			// Update and draw prohibited zones beneath partially visible blueprints
			if(BlueprintOpacity < 1) {
				if(ShowProhibitedZones)
					ProhibitedZoneOpacity = Mathx.MoveToward(ProhibitedZoneOpacity, 1, App.Clock.DeltaTime / Rules.BlueprintTransitionDuration);
				else
					ProhibitedZoneOpacity = Mathx.MoveToward(ProhibitedZoneOpacity, 0, App.Clock.DeltaTime / Rules.BlueprintTransitionDuration);

				if(ProhibitedZoneOpacity > 0)
					Game.PlayerInput.SingleSelectedShip?.BlueprintRenderer.DrawProhibitedZones(ProhibitedZoneOpacity);
			}


			_afterDrawUnderlaysTasks.Increment();
		}




		/// <summary>
		/// Draws one line per integer coordinate across MaxBorders, bounds included, in the ship's
		/// local space through the pushed transform. For example, Left -2 to Right 2 gives 5
		/// vertical lines. The colour moves from live to blueprint as BlueprintOpacity rises, and
		/// its alpha is scaled by the grid fade.
		/// </summary>
		void DrawSelectedShipGrid()
		{
			var ship = Game.PlayerInput.SingleSelectedShip;
			if(ship == null)
				return;

			var shipBorders = ship.Rules.MaxBorders;
			Color gridColor = Color.Lerp(
				Rules.ShipGridLiveModeColor,
				Rules.ShipGridBlueprintModeColor,
				BlueprintOpacity
				);
			gridColor.A *= ShipGridOpacity;

			using(App.Graphics.PushTransform(ship.WorldTransform)) {
				// A null material lets the segments draw with vertex colour only.
				App.Graphics.SetToMaterial(null);
				for(int x = shipBorders.Left; x <= shipBorders.Right; x++) {
					var a = new Vector2D(x, shipBorders.Top);
					var b = new Vector2D(x, shipBorders.Bottom);
					var seg = new Seg(new Segment(a, b), gridColor);
					App.Graphics.Draw(ref seg);
				}
				for(int y = shipBorders.Top; y <= shipBorders.Bottom; y++) {
					var a = new Vector2D(shipBorders.Left, y);
					var b = new Vector2D(shipBorders.Right, y);
					var seg = new Seg(new Segment(a, b), gridColor);
					App.Graphics.Draw(ref seg);
				}
			}
		}




		/// <summary>
		/// First draws the queued commands of commandable ships in the drag rect. Then, for each
		/// commandable selected ship, it draws the queue, the pending command, or both.
		/// </summary>
		void DrawSelectedCommandUnderlays(bool showSelected, bool appendMode, bool widgetMode)
		{
			float camScale = Game.Camera.UniformScale;
			float pixelScale = Game.PixelToWorldScale;

			using(var shipsInSelectionRect = TempList<Ship>.Alloc()) {
				Game.PlayerInput.GetCommandableShipsInSelectionRect(shipsInSelectionRect);

				foreach(var ship in shipsInSelectionRect) {
					// Ships already handled by the selected-ships loop below are skipped so their
					// underlays aren't drawn twice.
					if(!showSelected || !Game.PlayerInput.SelectedShips.Contains(ship)) {
						ship.Commands.DrawCommandUnderlays(
							Game.WorldMouseLoc, camScale, pixelScale, widgetMode
							);
					}
				}
			}


			// For the control selected ships, draw the command underlays
			if(showSelected) {
				foreach(var ship in Game.PlayerInput.CommandableSelectedShips) {
					Command command;
					if(Game.PlayerInput.PendingCommands.TryGetValue(ship, out command)) {
						// In append mode the queue stays visible, and the pending command is
						// previewed from NextCommandOrigin with widgets off. Otherwise only the
						// pending command shows, starting from the ship's center.
						if(appendMode) {
							ship.Commands.DrawCommandUnderlays(
								Game.WorldMouseLoc, camScale, pixelScale, widgetMode
								);
							command.DrawUnderlay(
								ship.Commands.NextCommandOrigin, Game.WorldMouseLoc,
								Game.Camera.UniformScale, pixelScale,
								false, true
								);
						}
						else {
							command.DrawUnderlay(
								ship.WorldCenter, Game.WorldMouseLoc,
								Game.Camera.UniformScale, pixelScale,
								widgetMode, true
								);
						}
					}
					else {
						ship.Commands.DrawCommandUnderlays(
							Game.WorldMouseLoc, camScale, pixelScale, widgetMode
							);
					}
				}
			}
		}


		/// <summary>
		/// Draws solid rings for selected ships, then tentative or focus rings for ships in the
		/// drag rect.
		/// </summary>
		void DrawSelectionCircles(bool showSelected, bool focusMode)
		{
			// Selected rings fade out as the grid fades in (alpha is 1 - ShipGridOpacity), and
			// they are skipped entirely once the grid is fully opaque.
			if(showSelected && ShipGridOpacity < 1) {
				Color colorFactor = new Color(1, 1, 1, 1 - ShipGridOpacity);
				foreach(var ship in Game.PlayerInput.SelectedShips) {
					if(ship.Exists) {
						// The circle is in ship-local space and is moved to world space only when
						// drawn. It grows to enclose blueprint or destroyed parts while those
						// overlays are enabled.
						Circle circle = ship.Parts.BoundingCircle.Value;
						if(ShowBlueprints && ship.BlueprintParts.Count > 0)
							circle = Circle.BoundCircles(circle, ship.BlueprintParts.BoundingCircle.Value);
						if(ShowRedprints && ship.DestroyedParts.Count > 0)
							circle = Circle.BoundCircles(circle, ship.DestroyedParts.BoundingCircle.Value);

						CircleRenderer circleRenderer = (ship.Commands.CanReceiveCommandsFromLocalPlayer && Game.PlayerInput.IsPlayerControlEnabled) ?
							Rules.SelectedShipCircle : Rules.SelectedUncontrollableShipCircle;

						// The rule renderers are shared objects. Thickness is scaled by the camera
						// scale for this draw only and then restored, or it would compound on
						// every call. InnerRadius is simply overwritten on each use.
						float oldThickness = circleRenderer.Thickness;
						circleRenderer.InnerRadius = circle.Radius + SELECTION_CIRCLE_INFLATE;
						circleRenderer.Thickness *= Game.Camera.UniformScale;
						circleRenderer.Draw(
							App.Graphics,
							ship.TransformPointToWorld(circle.Center),
							colorFactor
							);
						circleRenderer.Thickness = oldThickness;
					}
				}
			}

			using(var shipsInSelectionRect = TempList<Ship>.Alloc()) {
				Game.PlayerInput.GetShipsInSelectionRect(focusMode, shipsInSelectionRect);

				// In focus mode every ship from the rect gets a focus ring. Otherwise the
				// tentative ring depends on whether the local player can command the ship.
				if(focusMode) {
					foreach(var ship in shipsInSelectionRect) {
						float oldThickness = Rules.FocusShipCircle.Thickness;
						Rules.FocusShipCircle.InnerRadius = ship.Parts.BoundingRadius + SELECTION_CIRCLE_INFLATE;
						Rules.FocusShipCircle.Thickness *= Game.Camera.UniformScale;
						Rules.FocusShipCircle.Draw(
							App.Graphics, ship.WorldCenter, Color.White
							);
						Rules.FocusShipCircle.Thickness = oldThickness;
					}
				}
				else {
					foreach(var ship in shipsInSelectionRect) {
						// ignore ships in the selection rect if the mouse hasn't moved and they're enemies with
						// ships that are selected 
						if(Game.PlayerInput.WorldSelectionRect.Value.Size != Vector2D.Zero ||
							!Game.PlayerInput.SelectedShips.Any(s => s.IsEnemiesWith(ship))
							) {
							if(!showSelected || !Game.PlayerInput.SelectedShips.Contains(ship)) {
								CircleRenderer circleRenderer = (ship.Commands.CanReceiveCommandsFromLocalPlayer && Game.PlayerInput.IsPlayerControlEnabled) ?
									Rules.TentativeShipCircle : Rules.TentativeUncontrollableShipCircle;

								float oldThickness = circleRenderer.Thickness;
								circleRenderer.InnerRadius = ship.Parts.BoundingRadius + SELECTION_CIRCLE_INFLATE;
								circleRenderer.Thickness *= Game.Camera.UniformScale;
								circleRenderer.Draw(
									App.Graphics, ship.WorldCenter, Color.White
									);
								circleRenderer.Thickness = oldThickness;
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Only a ship-target context draws a ring. Every other context draws nothing.
		/// </summary>
		void DrawContextCircle()
		{
			if(!Game.PlayerInput.IsPlayerControlEnabled)
				return;

			CommandContext context = Game.PlayerInput.GetCommandContext();

			CommandContext.ShipContext shipContext;
			if((shipContext = context as CommandContext.ShipContext) != null) {
				Ship target = shipContext.Target;
				float oldThickness = Rules.TentativeAttackCommandCircle.Thickness;
				Rules.TentativeAttackCommandCircle.InnerRadius = target.Parts.BoundingRadius + SELECTION_CIRCLE_INFLATE;
				Rules.TentativeAttackCommandCircle.Thickness *= Game.Camera.UniformScale;
				Rules.TentativeAttackCommandCircle.Draw(
					App.Graphics, target.WorldCenter, Color.White
					);
				Rules.TentativeAttackCommandCircle.Thickness = oldThickness;
			}
		}


		/// <summary>
		/// Returns early when there is no ship under the cursor or it has no name. The displayed
		/// text itself comes from the game mode, not from the name.
		/// </summary>
		void DrawShipMouseoverUnderlays()
		{
			var ship = Game.PlayerInput.GetShipUnderCursor();
			if(String.IsNullOrEmpty(ship?.Metadata.ShipName))
				return;

			// The anchor is offset from the ship center by its bounding radius plus one world unit
			// along y, then converted to screen pixels and truncated to ints.
			Vector2D shipPoint = ship.WorldCenter + new Vector2D(0, ship.Parts.BoundingRadius + 1);
			IntVector2D screenPoint = (IntVector2D)Game.Viewport.TransformScreenPointFromWorld(shipPoint);
			_shipNameText.Rect = new IntRect(screenPoint, IntVector2D.Zero);
			_shipNameText.Text = Game.Mode.GetShipMouseOverText(ship, false);

			_shipNameText.FontScale = GuiRoot.GlobalUIScale;
			_shipNameText.Draw();
		}




		/// <summary>
		/// Starts the overlay pass by completing the before-overlays stage, then draws commands,
		/// zones, blueprints and redprints. The selection-state overlay is drawn last, after the
		/// after-overlays increment.
		/// </summary>
		void OnDrawOverlays(object sender, DrawEventArgs e)
		{
			_beforeDrawOverlaysTasks.Increment();


			if(Game.PlayerInput.IsPlayerControlEnabled) {
				bool showSelected, appendMode, widgetMode, focusMode;
				Game.PlayerInput.GetPlayerInputState(out showSelected, out appendMode, out widgetMode, out focusMode);

				// Draw command overlays
				DrawSelectedCommandOverlays(showSelected, appendMode, widgetMode);

				DrawSelectionRect(focusMode);
			}

			// Update prohibited zone opacity
			if(BlueprintOpacity >= 1) {
				if(ShowProhibitedZones)
					ProhibitedZoneOpacity = Mathx.MoveToward(ProhibitedZoneOpacity, 1, App.Clock.DeltaTime / Game.Rules.Overlays.BlueprintTransitionDuration);
				else
					ProhibitedZoneOpacity = Mathx.MoveToward(ProhibitedZoneOpacity, 0, App.Clock.DeltaTime / Game.Rules.Overlays.BlueprintTransitionDuration);

				// Draw prohibited zones
				if(ProhibitedZoneOpacity > 0)
					Game.PlayerInput.SingleSelectedShip?.BlueprintRenderer.DrawProhibitedZones(ProhibitedZoneOpacity);
			}

			// Update blueprint opacity
			if(ShowBlueprints)
				BlueprintOpacity = Mathx.MoveToward(BlueprintOpacity, 1, App.Clock.DeltaTime / Game.Rules.Overlays.BlueprintTransitionDuration);
			else
				BlueprintOpacity = Mathx.MoveToward(BlueprintOpacity, 0, App.Clock.DeltaTime / Game.Rules.Overlays.BlueprintTransitionDuration);

			// Draw blueprints
			if(BlueprintOpacity > 0)
				Game.PlayerInput.SingleSelectedShip?.BlueprintRenderer.DrawBlueprints(BlueprintOpacity, false);

			// Update redprint opacity
			if(ShowRedprints)
				RedprintOpacity = Mathx.MoveToward(RedprintOpacity, 1, App.Clock.DeltaTime / Game.Rules.Overlays.BlueprintTransitionDuration);
			else
				RedprintOpacity = Mathx.MoveToward(RedprintOpacity, 0, App.Clock.DeltaTime / Game.Rules.Overlays.BlueprintTransitionDuration);

			// Draw redprints
			if(RedprintOpacity > 0) {
				foreach(var ship in Game.PlayerInput.SelectedShips) {
					ship.RedprintRenderer.DrawRedprints(RedprintOpacity);
				}
			}


			_afterDrawOverlaysTasks.Increment();

			ISelectionState selectionState = Game.Gui.GetSelectionState();
			if(selectionState != null)
				selectionState.DrawOverlay();
		}


		/// <summary>
		/// Mirrors DrawSelectedCommandUnderlays step for step, calling the overlay draw methods in
		/// place of the underlay ones.
		/// </summary>
		void DrawSelectedCommandOverlays(bool showSelected, bool appendMode, bool widgetMode)
		{
			float camScale = Game.Camera.UniformScale;
			float pixelScale = Game.PixelToWorldScale;

			using(var shipsInSelectionRect = TempList<Ship>.Alloc()) {
				Game.PlayerInput.GetCommandableShipsInSelectionRect(shipsInSelectionRect);

				foreach(var ship in shipsInSelectionRect) {
					if(!showSelected || !Game.PlayerInput.SelectedShips.Contains(ship)) {
						ship.Commands.DrawCommandOverlays(
							Game.WorldMouseLoc, camScale, pixelScale, widgetMode
							);
					}
				}
			}


			// For the control selected ships, draw the command overlays
			if(showSelected) {
				foreach(var ship in Game.PlayerInput.CommandableSelectedShips) {
					Command command;
					if(Game.PlayerInput.PendingCommands.TryGetValue(ship, out command)) {
						if(appendMode) {
							ship.Commands.DrawCommandOverlays(
								Game.WorldMouseLoc, camScale, pixelScale, widgetMode
								);
							command.DrawOverlay(
								ship.Commands.NextCommandOrigin, Game.WorldMouseLoc,
								Game.Camera.UniformScale, pixelScale,
								false, true
								);
						}
						else {
							command.DrawOverlay(
								ship.WorldCenter, Game.WorldMouseLoc,
								Game.Camera.UniformScale, pixelScale,
								widgetMode, true
								);
						}
					}
					else {
						ship.Commands.DrawCommandOverlays(
							Game.WorldMouseLoc, camScale, pixelScale, widgetMode
							);
					}
				}
			}
		}


		/// <summary>
		/// Draws nothing for a missing or zero-size drag rect. Otherwise it draws a filled quad and
		/// then four edge segments. Each edge takes its UVs from the matching edge of the sprite's
		/// UV rect. Focus mode picks the focus sprites.
		/// </summary>
		void DrawSelectionRect(bool focusMode)
		{
			// Selection rect
			if(Game.PlayerInput.WorldSelectionRect == null || Game.PlayerInput.WorldSelectionRect.Value.Size == Vector2D.Zero)
				return;

			var regRect = Game.PlayerInput.WorldSelectionRect.Value.Regularize();

			ISprite sprite = focusMode ? Rules.FocusFillSprite : Rules.SelectionFillSprite;
			App.Graphics.SetToMaterial(sprite);
			var quad = new Quad(regRect, sprite);
			App.Graphics.Draw(ref quad);

			sprite = focusMode ? Rules.FocusOutlineSprite : Rules.SelectionOutlineSprite;
			App.Graphics.SetToMaterial(sprite);
			var seg = new Seg(regRect.LeftSegment, sprite.VertexColor, sprite.UVRect.LeftSegment);
			App.Graphics.Draw(ref seg);
			seg = new Seg(regRect.TopSegment, sprite.VertexColor, sprite.UVRect.TopSegment);
			App.Graphics.Draw(ref seg);
			seg = new Seg(regRect.RightSegment, sprite.VertexColor, sprite.UVRect.RightSegment);
			App.Graphics.Draw(ref seg);
			seg = new Seg(regRect.BottomSegment, sprite.VertexColor, sprite.UVRect.BottomSegment);
			App.Graphics.Draw(ref seg);
		}
	}
}
