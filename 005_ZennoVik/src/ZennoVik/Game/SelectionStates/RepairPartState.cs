/*
 * Repairs objects on the selected ships: it rebuilds a destroyed part or door, or repairs a
 * damaged part under the cursor. GetRepairableObjectUnderCursor picks at most one target.
 * DrawOverlay outlines that target, shows a health bar for damaged parts, and previews the
 * physical cost from a simulated update. Input repeats the same checks and hands successful
 * updates to ApplyRepairs, which charges money only after the debt check passes. When the target's
 * ship forbids construction, a combat message replaces the cost and input does nothing. Escape
 * does not clear this state.
 */
using Halfling;
using static Halfling.App;
using Halfling.Geometry;
using Halfling.Graphics;
using ZennoVik.Game.Gui;
using ZennoVik.Ships;
using ZennoVik.Ships.Repairs;
using System;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game.SelectionStates
{
	internal class RepairPartState: BaseSelectionState
	{
		public RepairGuiRules Rules { get { return _game.Rules.GameGui.Repairs; } }
		public override bool ClearOnEscape { get { return false; } }

		public RepairPartState(GameRoot game)
			: base(game)
		{ }

		public override void DrawOverlay()
		{
			DestroyedPart destroyedPart;
			DestroyedDoor destroyedDoor;
			Part damagedPart;

			GetRepairableObjectUnderCursor(out destroyedPart, out destroyedDoor, out damagedPart);

			// Only one of the three targets is non-null, so at most one branch runs per frame.
			if (destroyedPart != null)
			{
				if (destroyedPart.Ship.IsConstructionLegal)
				{
					if (Settings.PartToolTips)
						_game.Gui.GameObjectForToolTip = destroyedPart;

					using (Graphics.PushTransform(destroyedPart.Ship.WorldTransform))
						DrawRect(destroyedPart.Rect, Rules.PartBorderColor, Rules.PartFillColor);

					using (var sui = ShipUpdateInfo.Alloc())
					{
						sui.TryRebuildPart(destroyedPart, Settings.RepairAutoDoors, Settings.AutoHireCrew, true);
						var cost = sui.GetTotalPhysicalCost();
						DrawCostTextUnderCursor(cost, false);
					}
				}
				else
				{
					DrawCombatText();
					return;
				}
			}
			else if (destroyedDoor != null)
			{
				if (destroyedDoor.Ship.IsConstructionLegal)
				{
					if (Settings.PartToolTips)
						_game.Gui.GameObjectForToolTip = destroyedDoor;

					using (Graphics.PushTransform(destroyedDoor.Ship.WorldTransform))
					{
						var rect = Rect.CenteredOn(destroyedDoor.Location.Center,
							destroyedDoor.Rules.GetDoorSize(destroyedDoor.Location.Orientation));
						DrawRect(rect, Rules.PartBorderColor, Rules.PartFillColor);
					}

					using (var sui = ShipUpdateInfo.Alloc())
					{
						sui.TryRebuildDoor(destroyedDoor, true);
						var cost = sui.GetTotalPhysicalCost();
						DrawCostTextUnderCursor(cost, false);
					}
				}
				else
				{
					DrawCombatText();
					return;
				}
			}
			else if (damagedPart != null)
			{
				if (damagedPart.Ship.IsConstructionLegal)
				{
					if (Settings.PartToolTips)
						_game.Gui.GameObjectForToolTip = damagedPart;

					using (Graphics.PushTransform(damagedPart.Ship.WorldTransform))
						DrawRect(damagedPart.Rect, Rules.PartBorderColor, Rules.PartFillColor);
				}

				// The health bar is drawn even when construction is not legal, so the combat
				// message shows beside it.
				_game.Gui.DrawHealthBarFor(damagedPart);
				
				if (damagedPart.Ship.IsConstructionLegal)
				{
					using (var sui = ShipUpdateInfo.Alloc())
					{
						sui.RepairPart(damagedPart);
						var cost = sui.GetTotalPhysicalCost();
						DrawCostTextUnderCursor(cost, false);
					}
				}
				else
				{
					DrawCombatText();
				}
			}
		}

		public override void Input()
		{
			App.Window.Cursors.CurrentCursor = Rules.Cursor;

			// Repairs are attempted every frame the input is held. Error feedback only fires on
			// the frame it was pressed, so a held button does not repeat it.
			if (Inputs.ExecuteSelectionState)
			{
				DestroyedPart destroyedPart;
				DestroyedDoor destroyedDoor;
				Part damagedPart;

				GetRepairableObjectUnderCursor(out destroyedPart, out destroyedDoor, out damagedPart);

				if (destroyedPart != null)
				{
					if (destroyedPart.Ship.IsConstructionLegal)
					{
						using (var sui = ShipUpdateInfo.Alloc())
						{
							if (sui.TryRebuildPart(destroyedPart, Settings.RepairAutoDoors, Settings.AutoHireCrew, false))
								ApplyRepairs(sui, destroyedPart.WorldCenter);
							else if (Inputs.ExecuteSelectionState.WasPressed)
							{
								PlayErrorSound();
								FlashProhibitingPart(destroyedPart, false);
							}
						}
					}
				}
				else if (destroyedDoor != null)
				{
					if (destroyedDoor.Ship.IsConstructionLegal)
					{
						using (var sui = ShipUpdateInfo.Alloc())
						{
							if (sui.TryRebuildDoor(destroyedDoor, false))
								ApplyRepairs(sui, destroyedDoor.WorldCenter);
							else if (Inputs.ExecuteSelectionState.WasPressed)
							{
								PlayErrorSound();
								FlashProhibitingDoor(destroyedDoor);
							}
						}
					}
				}
				else if (damagedPart != null)
				{
					if (damagedPart.Ship.IsConstructionLegal)
					{
						using (var sui = ShipUpdateInfo.Alloc())
						{
							// RepairPart gives no failure result, so the update is always passed
							// on to ApplyRepairs.
							sui.RepairPart(damagedPart);
							ApplyRepairs(sui, damagedPart.WorldCenter);
						}
					}
				}
			}
		}

		void DrawCombatText()
		{
			DrawTextUnderCursor("<red>CAN'T REPAIR\nDURING COMBAT</red>");
		}

		/// <summary>
		/// The caller's using block disposes sui as soon as this method reaches its await, so
		/// sui.Retain is taken first and held across it. If ValidateRepairDebt returns false,
		/// nothing is charged or applied. Otherwise money is deducted before the update is applied,
		/// then the floating text and the sound play.
		/// </summary>
		async void ApplyRepairs(ShipUpdateInfo sui, Vector2D worldCenter)
		{
			using (sui.Retain())
			{
				var totalCost = sui.GetTotalPhysicalCost();

				if (!await _game.Gui.ValidateRepairDebt(totalCost))
					return;

				_game.PlayerState.Money -= totalCost;

				sui.Apply(true, false);
				CreateFloatingCostText(totalCost, worldCenter);

				Audio.Play(Rules.RepairSound, AudioGroups.Effects, false);
			}
		}

		/// <summary>
		/// All three outputs start null and stay null if nothing matches. Ships are searched in
		/// selection order, and the first match ends the search. With RepairAutoDoors on, a
		/// destroyed part wins over a destroyed door at the same point; otherwise the door is
		/// checked first.
		/// </summary>
		void GetRepairableObjectUnderCursor(out DestroyedPart destroyedPart, out DestroyedDoor destroyedDoor, out Part damagedPart)
		{
			destroyedPart = null;
			destroyedDoor = null;
			damagedPart = null;

			foreach (var ship in _game.PlayerInput.SelectedShips)
			{
				var shipPoint = ship.TransformPointFromWorld(_game.WorldMouseLoc);

				if (Settings.RepairAutoDoors)
				{
					destroyedPart = ship.DestroyedParts.GetPartUnderShipPoint(shipPoint, PartRectType.Normal);

					if (destroyedPart != null)
						return;

					destroyedDoor = ship.DestroyedDoors.GetDoorUnderShipPoint(shipPoint);

					if (destroyedDoor != null)
						return;
				}
				else
				{
					destroyedDoor = ship.DestroyedDoors.GetDoorUnderShipPoint(shipPoint);

					if (destroyedDoor != null)
						return;

					destroyedPart = ship.DestroyedParts.GetPartUnderShipPoint(shipPoint, PartRectType.Normal);

					if (destroyedPart != null)
						return;
				}

				var part = ship.Parts.GetPartUnderShipPoint(shipPoint, PartRectType.Selection);

				// Only damaged parts not spawned from a destroyed part count. Example:
				// DamageFraction 0 is skipped, 0.3 qualifies.
				if (part != null && part.DamageFraction > 0f && !part.SpawnedFromDestroyed)
				{
					damagedPart = part;
					return;
				}
			}
		}
	}
}
