/*
 * Shared machinery for the build and selection tools. BaseSelectionState holds the game reference.
 * It routes ISelectionState.Input to Input or NoInput depending on whether world mouse input is
 * enabled. It also supplies helpers for snapping a ship point to a part cell or door wall, drawing
 * rectangles and cursor text, and flashing offending parts. BaseBuildState adds build-mode
 * behaviour: it picks physical or blueprint pricing, and TryApplyUpdate checks legality and funds,
 * charges money, records history, applies the update and plays sounds. TryApplyUpdate then raises
 * Executed, which GrabPartState listens to. ExecuteInteraction is a settable delegate, so an
 * owning state can redefine when an input counts as a click.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Graphics;
using Halfling.Gui;
using ZennoVik.Game.Gui;
using ZennoVik.Ships.Parts;
using Halfling.Geometry;
using ZennoVik.Ships;
using Halfling.Graphics.Text;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Parts.Weapons;
using ZennoVik.Ships.Blueprints; 

namespace ZennoVik.Game.SelectionStates {

	internal abstract class BaseBuildState : BaseSelectionState {

		/// <summary>
		/// Raised at the end of every TryApplyUpdate that returns true, including when the update
		/// held no modifications.
		/// </summary>
		public event EventHandler<EventArgs> Executed;

		public BuildGuiRules Rules => _game.Rules.GameGui.Build;

		/// <summary>
		/// Blueprint mode applies when the provider says so or when the singly selected ship needs
		/// a rebuild.
		/// </summary>
		public bool IsEditingBlueprints => _buildModeProvider.IsEditingBlueprints || (_game.PlayerInput.SingleSelectedShip?.NeedsRebuild ?? false);

		public virtual bool ShowRotators => false;

		/// <summary>
		/// Defaults to the execute input; GrabPartState replaces it on the states it creates.
		/// </summary>
		public Func<bool> ExecuteInteraction { get; set; } = () => Inputs.ExecuteSelectionState;

		protected readonly IBuildModeProvider _buildModeProvider;

		protected BaseBuildState (GameRoot game, IBuildModeProvider buildModeProvider) : base (game) {
			#region Contract
			if (game == null) throw new ArgumentNullException(nameof(game));
			if (buildModeProvider == null) throw new ArgumentNullException(nameof(buildModeProvider));
			#endregion
			_buildModeProvider = buildModeProvider;
		}

		public virtual string HudInfo => null;

		/// <summary>
		/// Returns false, applying nothing, when a physical change is illegal or unaffordable.
		/// Otherwise it charges, records, applies, refreshes validity, shows floating cost text,
		/// plays a sound and raises Executed.
		/// </summary>
		protected bool TryApplyUpdate (Ship ship, ShipUpdateInfo sui, Vector2D worldCenter) {
			#region Contract
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			if (sui == null) throw new ArgumentNullException(nameof(sui));
			#endregion

			// An update with no modifications skips straight to Executed and still counts as
			// success.
			if (sui.HasModifications) {
				if (sui.HasPhysicalModifications) {
					// Illegal construction is refused silently here; callers decide on any error
					// feedback.
					if (!ship.IsConstructionLegal) return false;
				}
				var cost = this.GetCost(sui);
				// Funds are checked only outside blueprint mode and only for positive cost. For
				// example, cost 120 with Money 100 fails with sound and flash. Cost -50 passes and
				// raises Money by 50 below.
				if (!this.IsEditingBlueprints && cost > 0 && cost > _game.PlayerState.Money) {
					this.PlayErrorSound();
					_game.Gui.ShipGui.BuildToolbox.FlashInsufficientFunds();
					return false;
				}
               
				if (!this.IsEditingBlueprints) _game.PlayerState.Money -= cost;
				// History registration comes before Apply, and validity is refreshed after it.
				ship.History.RegisterUpdate(sui);
				sui.Apply();
				ship.UpdateBlueprintValidity();
				this.CreateFloatingCostText(cost, worldCenter);
				// Outside blueprint mode the build sound plays; in blueprint mode the add or
				// delete sound depends on whether the update added blueprints.
				if (!this.IsEditingBlueprints) {
					App.Audio.Play(this.Rules.BuildSound);
				}
				else if (sui.HasBlueprintAdditions) {
					App.Audio.Play(this.Rules.BlueprintAddSound, AudioGroups.Interface);
				}
				else {
					App.Audio.Play(this.Rules.BlueprintDeleteSound, AudioGroups.Interface);
				}
			}
			Executed?.Invoke(this, EventArgs.Empty);
			return true;
		}

		protected int GetCost (ShipUpdateInfo sui) {
			#region Contract
			if (sui == null) throw new ArgumentNullException(nameof(sui));
			#endregion
			// Outside blueprint mode the price is the physical cost; otherwise it is the blueprint
			// cost.
			if (!this.IsEditingBlueprints) return sui.GetTotalPhysicalCost();
			else return sui.GetTotalBlueprintCost();
		}

		/// <summary>
		/// Insufficient-funds marking is requested only outside blueprint mode.
		/// </summary>
		protected void DrawCostTextUnderCursor (int cost) => this.DrawCostTextUnderCursor(cost, !this.IsEditingBlueprints);
	}

	internal abstract class BaseSelectionState : ISelectionState {

		/// <summary>Parts currently flashing for some type of error.</summary>
		/// <remarks>
		/// This is here instead of the BuildParts class because multiple instances of the same
		/// BuildPart type may be instanced at once, and the flashing should apply to all such instances.
		/// </remarks>
		private static readonly HashSet<CommonBasePart> s_flashingParts = new HashSet<CommonBasePart>();
		/// <summary>
		/// Static like s_flashingParts, so a door already flashing is not flashed again by another
		/// state instance.
		/// </summary>
		private static readonly HashSet<CommonBaseDoor> s_flashingDoors = new HashSet<CommonBaseDoor>();

		/// <summary>
		/// One renderer is shared by all states; DrawText rewrites its text, rect, scale and
		/// alignment before each draw.
		/// </summary>
		private static readonly TextRenderer s_textRenderer = new TextRenderer("", IntRect.Zero, PerformanceMode.Dynamic) {
			AutoWrap = false,
			BackgroundColor = new Color(0f, 0f, 0f, 0.75f),
			FontSize = 16,
			XmlFormatting = true,
			UseOrthographicTransforms = true
		};

		protected readonly GameRoot _game;

		public virtual bool ClearOnEscape => true;

		protected BaseSelectionState (GameRoot game) {
			#region Contract
			if (game == null) throw new ArgumentNullException(nameof(game));
			#endregion
			_game = game;
		}

		public virtual void OnSelected() { }

		public virtual void OnDeselected() { }

		public virtual void DrawUnderlay() { }

		public virtual void DrawOverlay() { }

		void ISelectionState.Input() {
			// When world mouse input is disabled, NoInput runs instead of Input.
			if (Inputs.WorldMouseInputEnabled) this.Input();
			else this.NoInput();
		}

		public virtual void Input() { }

		public virtual void NoInput() { }

		/// <summary>
		/// Shifts the point by half the part size minus 0.5 before taking the cell, so a multi-cell
		/// part lands centred on the point. Size (1,1) gives no shift. Size (3,2) shifts X by -1
		/// and Y by -0.5.
		/// </summary>
		protected IntVector2D GetPartLoc (Vector2D shipPoint, IntVector2D partSize) {

			Vector2D shipPointTemp = shipPoint;
			shipPointTemp.X += (-partSize.X / 2.0f) + 0.5f;
			shipPointTemp.Y += (-partSize.Y / 2.0f) + 0.5f;
			return Ship.GetCellFromShipLoc(shipPointTemp);
		}

		/// <summary>
		/// Four candidate walls are tried: horizontal and vertical at the cursor cell, plus the
		/// horizontal one at the +Y neighbour and the vertical one at the +X neighbour.
		/// </summary>
		protected DoorLocation? GetBlueprintDoorLocation (Ship ship, Vector2D worldPoint) {
			#region Contract
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			#endregion

			Vector2D shipPoint = ship.TransformPointFromWorld(worldPoint);
			IntVector2D partCell = this.GetPartLoc(shipPoint, IntVector2D.One);
			var wallH = new DoorLocation(partCell, DoorOrientation.Horizontal);
			var wallV = new DoorLocation(partCell, DoorOrientation.Vertical);
			var wallHAlt = new DoorLocation(partCell + new IntVector2D(0, 1), DoorOrientation.Horizontal);
			var wallVAlt = new DoorLocation(partCell + new IntVector2D(1, 0), DoorOrientation.Vertical);

			return GetClosestValidBlueprintDoorLoc(ship, shipPoint, wallH, wallV, wallHAlt, wallVAlt);
		}

		/// <summary>
		/// Picks the nearest candidate that separates two different parts (or a part and nothing),
		/// where one side is walled or exactly one side is external or empty. A wall inside a
		/// single multi-cell part is rejected because both cells return the same part. Ties keep
		/// the earlier candidate, and null means none qualified.
		/// </summary>
		private static DoorLocation? GetClosestValidBlueprintDoorLoc (Ship ship, Vector2D shipPoint, params DoorLocation[] doors) {

			DoorLocation? closestDoor = null;
			// The threshold is a squared distance: only doors whose center lies within 0.3 ship
			// units of the point qualify.
			float closestDistance = 0.09f;
			for (int i = 0; i < doors.Length; ++i) {
				DoorLocation door = doors[i];
				var partA = ship.BlueprintParts[door.Cell, PartRectType.Normal];
				var partB = ship.BlueprintParts[door.OppositeCell, PartRectType.Normal];
				if (partA != null || partB != null) {

					// Make sure the two cells are different
					if (partA != partB) {

						// Make sure at least one of the cells is walled, or one of the cells is external and the other is not
						if ((partA != null && partA.Rules.IsWalled) || (partB != null && partB.Rules.IsWalled)
							|| (partA == null || partA.Rules.IsExternal) != (partB == null || partB.Rules.IsExternal)) {

							float dist = shipPoint.DistanceSquaredTo(door.Center);
							if (dist < closestDistance) {
								closestDoor = door;
								closestDistance = dist;
							}
						}
					}
				}
			}
			return closestDoor;
		}

		protected void CreateFloatingCostText (int cost, Vector2D pos) {
			// Positive cost is shown green, a refund is shown cyan with a leading plus, and zero
			// shows nothing.
			if (cost > 0) _game.Gui.CreateFloatingText(cost.ToMoneyString(), pos, Color.Green, 1f, new Vector2D(0f, -50f));
			else if (cost < 0) _game.Gui.CreateFloatingText($"+{(-cost).ToMoneyString()}", pos, Color.Cyan, 1f, new Vector2D(0f, -50f));
		}

		protected void DrawRect (Rect rect, Color borderColor, Color fillColor) {

			App.Graphics.SetToMaterial(null);

			// Draw the quad
			var quad = new Quad(rect, fillColor);
			App.Graphics.Draw(ref quad);

			// Draw the border
			var l = new Seg(rect.LeftSegment, borderColor);
			App.Graphics.Draw(ref l);
			var t = new Seg(rect.TopSegment, borderColor);
			App.Graphics.Draw(ref t);
			var r = new Seg(rect.RightSegment, borderColor);
			App.Graphics.Draw(ref r);
			var b = new Seg(rect.BottomSegment, borderColor);
			App.Graphics.Draw(ref b);
		}

		/// <summary>
		/// Draws the bordered rectangle and then both diagonals in the border colour.
		/// </summary>
		protected void DrawXRect (Rect rect, Color borderColor, Color fillColor) {

			this.DrawRect(rect, borderColor, fillColor);

			// Draw the line
			var x1 = new Seg(new Segment(rect.TopLeft, rect.BottomRight), borderColor);
			App.Graphics.Draw(ref x1);

			// Draw the line
			var x2 = new Seg(new Segment(rect.TopRight, rect.BottomLeft), borderColor);
			App.Graphics.Draw(ref x2);
		}

		protected void DrawText (Vector2D screenLoc, string text, HAlignment hAlignment = HAlignment.Left, VAlignment vAlignment = VAlignment.Top) {

			s_textRenderer.Text = text;
			s_textRenderer.Rect = new IntRect((IntVector2D)screenLoc, IntVector2D.Zero);
			s_textRenderer.FontScale = GuiRoot.GlobalUIScale;
			s_textRenderer.HAlignment = hAlignment;
			s_textRenderer.VAlignment = vAlignment;
			s_textRenderer.Draw();
		}

		protected void DrawTextUnderCursor (string text) {
			// The text sits 5 by 32 units below and right of the mouse, scaled by the global UI
			// scale.
			this.DrawText(App.Mouse.Location + new Vector2D(5, 32) * GuiRoot.GlobalUIScale, text);
		}

		protected void DrawCostText (Vector2D screenLoc, int cost, bool showInsufficient = true, HAlignment hAlignment = HAlignment.Left, VAlignment vAlignment = VAlignment.Top) {

			// Only when showInsufficient is set is the game passed to the cost formatter.
			var costString = showInsufficient ? cost.ToXmlCostString(_game) : cost.ToXmlCostString();
			this.DrawText(screenLoc, costString, hAlignment, vAlignment);
		}

		protected void DrawCostTextUnderCursor (int cost, bool showInsufficient = true) {
			this.DrawCostText(App.Mouse.Location + new Vector2D(5, 32) * GuiRoot.GlobalUIScale, cost, showInsufficient);
		}

		/// <summary>
		/// HashSet.Add returns false for a part already flashing, so repeat requests are ignored
		/// until the awaited flash ends and the part is removed.
		/// </summary>
		protected async void FlashProhibitingPart (CommonBasePart part, bool flashProhibitedZone) {
			if (s_flashingParts.Add(part)) {
				await BlueprintRenderer.FlashInvalidPart(part, _game.Rules.GameGui.Build.ErrorFlashCount, _game.Rules.GameGui.Build.ErrorFlashInterval, flashProhibitedZone);
				s_flashingParts.Remove(part);
			}
		}

		protected async void FlashProhibitingDoor (CommonBaseDoor door) {
			if (s_flashingDoors.Add(door)) {
				await BlueprintRenderer.FlashInvalidDoor(door, _game.Rules.GameGui.Build.ErrorFlashCount, _game.Rules.GameGui.Build.ErrorFlashInterval);
				s_flashingDoors.Remove(door);
			}
		}

		protected void PlayErrorSound () {
			_game.Gui.PlayBuildErrorSound();
		}
	}
}
