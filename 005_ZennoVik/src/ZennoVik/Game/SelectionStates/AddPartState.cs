/*
 * Places the chosen PartRules part on the one selected player ship while build mode is active.
 * DrawOverlay previews the part at the cursor, snapped to the ship grid. It shades prohibited
 * cells, draws automatic door spots and shows the cost, all from a pooled ShipUpdateInfo that is
 * never applied. Input runs the same placement test and commits it through TryApplyUpdate each
 * frame the execute interaction is active. While EraseMode is on, drawing and input both go to an
 * owned RemovePartState. _addedParts holds the rects placed during one held interaction, so a drag
 * does not place overlapping copies.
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZennoVik.Game.SelectionStates
{
	internal class AddPartState: BaseBuildState
	{
		public PartRules Part { get; }
		public override bool ShowRotators { get { return Part.IsRotateable; } }

		/// <summary>
		/// One line per category of the part that has a finite maximum, as "plural noun:
		/// count/max". A line turns red once count reaches max: 3/4 stays plain, 4/4 is red. A max
		/// of int.MaxValue counts as uncapped and is skipped. The result is null when no single
		/// ship is selected.
		/// </summary>
		public override string HudInfo
		{
			get
			{
				var ship = _game.PlayerInput.SingleSelectedShip;

				if (ship == null)
					return null;

				using (var bsb = Halfling.Pooling.TempStringBuilder.Alloc())
				{
					var sb = (StringBuilder)bsb;

					foreach (var cat in Part.TypeCategories)
					{
						int max = Part.ShipRules.GetCategoryMax(cat);

						if (max < int.MaxValue)
						{
							if (sb.Length != 0)
								sb.AppendLine();

							int count = ship.BlueprintParts.GetPartsInCategory(cat).Count;
							
							if (count < max)
								sb.Append($"{Part.ShipRules.GetCategoryPluralNoun(cat)}: <b>{count}/{max}</b>");
							else
								sb.Append($"<red>{Part.ShipRules.GetCategoryPluralNoun(cat)}: <b>{count}/{max}</b></red>");
						}
					}

					return sb.ToString();
				}
			}
		}

		readonly RemovePartState _removePartState;
		/// <summary>
		/// Cleared whenever the execute interaction is not active, so each press-and-drag starts
		/// empty.
		/// </summary>
		readonly HashSet<IntRect> _addedParts = new HashSet<IntRect>();

		public AddPartState(GameRoot game, IBuildModeProvider buildModeProvider, PartRules part)
			: base(game, buildModeProvider)
		{
			if (part == null)
				throw new ArgumentNullException("part");

			Part = part;
			_removePartState = new RemovePartState(game, buildModeProvider);
		}

		public override void DrawUnderlay()
		{
			// Erase mode draws the remove state's underlay instead of this state's, which has none
			// of its own.
			if (Inputs.EraseMode)
				_removePartState.DrawUnderlay();
		}

		public override void DrawOverlay()
		{
			if (Inputs.EraseMode)
			{
				_removePartState.DrawOverlay();
				return;
			}

			var ship = _game.PlayerInput.SingleSelectedShip;

			if (ship == null || !ship.IsPlayerShip)
				return;

			// Parts that cannot rotate ignore the GUI's rotation and direction, so preview and
			// placement use rotation 0.
			int partRot = Part.IsRotateable ? _game.Gui.PartRotation : 0;
			var partDir = Part.IsRotateable ? _game.Gui.PartDirection : Direction.Zero;
			var selectionSize = Part.GetSelectionSize(partRot);
			// Offset from the selection rect's origin to the part rect's origin, measured at
			// location zero. GetPartLoc snaps by selection size, and adding this offset turns the
			// snapped point into the part's location. Example: a selection rect starting at (-1,0)
			// gives an offset of (1,0).
			var selectionSize2 = Part.GetRect(IntVector2D.Zero, partRot).Location - Part.GetSelectionRect(IntVector2D.Zero, partRot).Location;

			// Drawing uses ship-local coordinates under this transform, which is why the helpers
			// below get Vector2D.Zero as the ship location.
			using (Graphics.PushTransform(ship.WorldTransform))
			{
				var shipPoint = ship.TransformPointFromWorld(_game.WorldMouseLoc);
				var partLoc = GetPartLoc(shipPoint, selectionSize) + selectionSize2;

				DrawProhibitedZones(Vector2D.Zero, partLoc, partRot);

				using (var sui = ShipUpdateInfo.Alloc())
				{
					// Placement is only simulated here. The ShipUpdateInfo is disposed without
					// Apply, so it yields door spots and cost without changing the ship.
					if (sui.TryAddBlueprintPart(ship, Part, partLoc, partRot, !IsEditingBlueprints, Settings.BuildAllowOverwrite, Settings.BuildAutoDoors, Settings.AutoHireCrew, false))
					{
						Part.DrawBlueprint(partLoc, partDir, partRot, true);

						var autoDoors = sui.BlueprintDoorsToAdd.Select(dai => dai.Location);
						DrawDoorLocations(sui, Vector2D.Zero, Direction.Zero, ship, autoDoors, partLoc, partRot, false);

						var cost = GetCost(sui);
						DrawCostTextUnderCursor(cost);
					}
					else
					{
						Part.DrawBlueprint(partLoc, partDir, partRot, false);
						// On a failed test, auto doors are null and every hypothetical door spot
						// is drawn in the invalid-cursor colour. The cost shown is the part's base
						// cost.
						DrawDoorLocations(sui, Vector2D.Zero, Direction.Zero, ship, null, partLoc, partRot, true);
						DrawCostTextUnderCursor(Part.Cost);
					}
				}
			}
		}
		
		public override void Input()
		{
			if (Inputs.EraseMode)
			{
				_removePartState.Input();
				return;
			}

			// Notifies the remove state that it is not active whenever erase mode is off.
			_removePartState.OnDeselected();
			
			if (!ExecuteInteraction.Invoke())
				_addedParts.Clear();

			var ship = _game.PlayerInput.SingleSelectedShip;

			int partRot = Part.IsRotateable ? _game.Gui.PartRotation : 0;
			var selectionSize = Part.GetSelectionSize(partRot);
			var selectionSize2 = Part.GetRect(IntVector2D.Zero, partRot).Location - Part.GetSelectionRect(IntVector2D.Zero, partRot).Location;

			// Rotate-click rotates only when right click is not set to deselect. The check runs
			// before the ship test, so rotation changes even with no ship selected.
			if (!Settings.RightClickDeselect)
			{
				if (Part.IsRotateable && Inputs.RotateClick.WasPressed)
					_game.Gui.PartRotation++;
			}

			if (ship == null || !ship.IsPlayerShip)
				return;

			var shipPoint = ship.TransformPointFromWorld(_game.WorldMouseLoc);
			var partLoc = GetPartLoc(shipPoint, selectionSize) + selectionSize2;

			if (ExecuteInteraction.Invoke())
			{
				using (var sui = ShipUpdateInfo.Alloc())
				{
					var rect = Part.GetRect(partLoc, partRot);

					// A rect joins _addedParts only when TryApplyUpdate succeeds. Later attempts
					// in the same drag that overlap any rect already placed are refused without
					// error.
					if (!_addedParts.Any(r => r.IntersectsWith(rect)) && sui.TryAddBlueprintPart(ship, Part, partLoc, partRot, !IsEditingBlueprints, Settings.BuildAllowOverwrite, Settings.BuildAutoDoors, Settings.AutoHireCrew, false))
					{
						if (TryApplyUpdate(ship, sui, ship.TransformPointToWorld(((Rect)rect).Center)))
							_addedParts.Add(rect);
					}
					else if (_addedParts.Count == 0)
					{
						PlayErrorSound();

						// The first flash pass marks parts whose prohibitions cover the new part's
						// physical cells. The second marks parts physically sitting in cells the
						// new part prohibits.
						foreach (var physicalRectCell in Part.GetPhysicalRect(partLoc, partRot))
						{
							foreach (var part in ship.BlueprintParts.GetPartsCausingProhibition(physicalRectCell))
								FlashProhibitingPart(part, true);
						}

						foreach (var prohibitedCell in Part.GetProhibitedCells(partLoc, partRot))
						{
							var part = ship.BlueprintParts[prohibitedCell, PartRectType.Physical];

							if (part != null)
								FlashProhibitingPart(part, false);
						}

						var physicalRect = Part.GetPhysicalRect(partLoc, partRot);

						// An occupant of the new part's rect flashes when overwriting is off, or
						// when its physical rect does not meet the new physical rect. The flag is
						// true only in the non-meeting case.
						foreach (var cell in rect)
						{
							var part = ship.BlueprintParts[cell, PartRectType.Normal];

							if (part != null
								&& (!Settings.BuildAllowOverwrite || !part.PhysicalRect.IntersectsWith(physicalRect)))
							{
								FlashProhibitingPart(part, !part.PhysicalRect.IntersectsWith(physicalRect));
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Every marker uses the player's default door. Auto doors are white when valid. For walled
		/// parts, extra hypothetical spots not already among the auto doors get the valid or
		/// invalid door colour. When the cursor is invalid, all markers use the invalid-cursor
		/// colour.
		/// </summary>
		void DrawDoorLocations(ShipUpdateInfo sui, Vector2D shipLoc, Direction shipRot, Ship ship, IEnumerable<DoorLocation> autoDoors, IntVector2D partLoc, int partRot, bool isCursorInvalid)
		{
			var door = ShipRules.Player.DefaultDoor;

			if (autoDoors == null)
				autoDoors = Enumerable.Empty<DoorLocation>();

			foreach (var doorLoc in autoDoors)
				door.DrawBlueprint(shipLoc + doorLoc.Center, shipRot, doorLoc.Orientation, isCursorInvalid ? Rules.AutoDoorInvalidCursorColor : Color.White, true);

			if (Part.IsWalled)
			{
				// Draw additional valid spots where automatic doors would be placed if they weren't overwritten
				var hypoValidSpots = sui.GetHypotheticalBlueprintDoorLocations(ship, Part, partLoc, partRot, true);

				foreach (var validSpot in hypoValidSpots.Where(dl => !autoDoors.Contains(dl)))
					door.DrawBlueprint(shipLoc + validSpot.Center, shipRot, validSpot.Orientation, isCursorInvalid ? Rules.AutoDoorInvalidCursorColor : Rules.AutoDoorValidColor, true);

				// Draw additional invalid spots where automatic doors would be placed if they weren't overwritten
				var hypoInvalidSpots = sui.GetHypotheticalBlueprintDoorLocations(ship, Part, partLoc, partRot, false);

				foreach (var invalidSpot in hypoInvalidSpots.Where(dl => !autoDoors.Contains(dl)))
					door.DrawBlueprint(shipLoc + invalidSpot.Center, shipRot, invalidSpot.Orientation, isCursorInvalid ? Rules.AutoDoorInvalidCursorColor : Rules.AutoDoorInvalidColor, true);
			}
		}

		/// <summary>
		/// Shades the cells the part prohibits, plus the cells inside its normal rect but outside
		/// its physical rect. Example: a 3x3 rect with a 1x1 physical centre shades the 8 outer
		/// cells.
		/// </summary>
		void DrawProhibitedZones(Vector2D loc, IntVector2D partLoc, int partRot)
		{
			foreach (var prohibitedCell in Part.GetProhibitedCells(partLoc, partRot))
				DrawProhibitedCell(loc, prohibitedCell);

			var rect = Part.GetRect(partLoc, partRot);
			var physicalRect = Part.GetPhysicalRect(partLoc, partRot);

			if (rect != physicalRect)
			{
				foreach (var cell in (IEnumerable<IntVector2D>)rect)
				{
					if (!physicalRect.Contains(cell))
						DrawProhibitedCell(loc, cell);
				}
			}
		}

		void DrawProhibitedCell(Vector2D loc, IntVector2D cell)
		{
			// One world unit per cell, offset by loc.
			var rect = new Rect(cell + loc, Vector2D.One);
			Graphics.SetToMaterial(Rules.ProhibitedZoneSprite);
			Graphics.Draw(new Quad(rect, Rules.ProhibitedZoneSprite));
		}
	}
}
