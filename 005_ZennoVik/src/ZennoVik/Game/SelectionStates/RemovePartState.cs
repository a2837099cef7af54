/*
 * Removes the blueprint door or part under the cursor on the one selected player ship. A door
 * under the cursor takes precedence, and the part lookup then never runs. DrawOverlay marks the
 * target with an X and shows the cost of a simulated removal that is never applied. Input applies
 * the removal while the execute interaction is active.
 */
using Halfling;
using static Halfling.App;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using ZennoVik.Game.Gui;
using ZennoVik.Ships;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.SelectionStates
{
	internal class RemovePartState: BaseBuildState
	{
		/// <summary>
		/// Set after a door is removed and kept while the interaction stays held. This stops the
		/// same hold from going on to remove the part under the door. It is cleared on release or
		/// once the part branch runs.
		/// </summary>
		bool _removedDoor;

		public RemovePartState(GameRoot game, IBuildModeProvider buildModeProvider)
			: base(game, buildModeProvider)
		{ }
		
		public override void DrawOverlay()
		{
			var ship = _game.PlayerInput.SingleSelectedShip;

			if (ship == null || !ship.IsPlayerShip)
				return;

			using (Graphics.PushTransform(ship.WorldTransform))
			{
				var door = ship.BlueprintDoors.GetDoorUnderWorldPoint(_game.WorldMouseLoc);

				if (door != null)
				{
					var rect = Rect.CenteredOn(door.Location.Center,
						door.Rules.GetDoorSize(door.Location.Orientation));
					DrawXRect(rect, Rules.RemovePartLineColor, Rules.RemovePartColor);

					using (var sui = ShipUpdateInfo.Alloc())
					{
						sui.RemoveBlueprintDoor(door, !IsEditingBlueprints);
						var cost = GetCost(sui);
						DrawCostTextUnderCursor(cost);
					}
				}
				else if (!_removedDoor)
				{
					var shipPoint = ship.TransformPointFromWorld(_game.WorldMouseLoc);
					// A one-cell selection size snaps the cursor to single cells, so any cell of a
					// part's selection rect finds it.
					var partLoc = GetPartLoc(shipPoint, IntVector2D.One);
					var part = ship.BlueprintParts[partLoc, PartRectType.Selection];

					if (part != null)
					{
						DrawXRect(part.SelectionRect, Rules.RemovePartLineColor, Rules.RemovePartColor);

						using (var sui = ShipUpdateInfo.Alloc())
						{
							sui.TryRemoveBlueprintPart(part, !IsEditingBlueprints, true);
							var cost = GetCost(sui);
							DrawCostTextUnderCursor(cost);
						}
					}
				}
			}
		}

		public override void Input()
		{
			// The cursor is set every input frame, even when no valid ship is selected.
			App.Window.Cursors.CurrentCursor = Rules.RemovePartCursor;

			var ship = _game.PlayerInput.SingleSelectedShip;

			if (ship == null || !ship.IsPlayerShip)
				return;

			var door = ship.BlueprintDoors.GetDoorUnderWorldPoint(_game.WorldMouseLoc);
			var shipPoint = ship.TransformPointFromWorld(_game.WorldMouseLoc);
			var partLoc = GetPartLoc(shipPoint, IntVector2D.One);
			// Parts are looked up only when no door is under the cursor, which keeps the tooltip
			// and the removal on the door.
			var part = door == null ? ship.BlueprintParts[partLoc, PartRectType.Selection] : null;

			if (Settings.PartToolTips)
				_game.Gui.GameObjectForToolTip = door ?? (IGameObjectToolTip)part;

			if (ExecuteInteraction.Invoke())
			{
				if (door != null)
				{
					using (var sui = ShipUpdateInfo.Alloc())
					{
						sui.RemoveBlueprintDoor(door, !IsEditingBlueprints);
						TryApplyUpdate(ship, sui, door.WorldCenter);
					}

					_removedDoor = true;
				}
				else if (!_removedDoor)
				{
					if (part != null)
					{
						using (var sui = ShipUpdateInfo.Alloc())
						{
							if (sui.TryRemoveBlueprintPart(part, !IsEditingBlueprints, false))
								TryApplyUpdate(ship, sui, part.WorldCenter);
							else
							{
								// A refused removal flashes the part itself and plays the error
								// sound. Because this happens every held frame, the feedback
								// repeats while the button is down.
								FlashProhibitingPart(part, false);
								PlayErrorSound();
							}
						}
					}

					_removedDoor = false;
				}
			}
			else
				_removedDoor = false;
		}
	}
}
