/*
 * Places doors on the player's ship in the sandbox editor, and while left Control is held it
 * passes drawing and input to an internal RemoveDoorState instead. The cursor door is drawn at the
 * nearest valid door location in ship space, with a pulsing invalid overlay when the ship's
 * sandbox interface refuses it; with no such location it is drawn at the mouse point and always
 * marked invalid. A left click asks the ship interface to add the door, unless the ship has
 * destroyed parts, in which case the reset-history dialog is shown.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
	internal class AddDoorState : BaseShipBuildState
	{
		private readonly RemoveDoorState _removeDoorState;
		private readonly DoorRules _rules;

		public AddDoorState(SandboxEditor editor, DoorRules rules) : base(editor)
		{
			if (rules == null) throw new ArgumentNullException("rules");
			// The delegate shares this editor. Its public Input and DrawOverlay ignore their
			// argument, so passing null works, and it recomputes its own mouse location.
			_removeDoorState = new RemoveDoorState(editor);
			_rules = rules;
		}

		protected override void DrawOverlay()
		{
			// Holding left Control switches both drawing and input to door removal.
			if (App.Keyboard.KeyIsDown(Key.LControl))
			{
				_removeDoorState.DrawOverlay(null);
				return;
			}

			// Within close proximity to a ship?
			Ship close = GetCloseShip(_worldMouseLoc, IntVector2D.One);
			if (close != null && close.IsPlayerShip)
			{
				DoorLocation? doorLoc = GetDoorLocation(close, _worldMouseLoc);
				if (doorLoc != null)
				{
					// Door centres from GetDoorLocation are in ship space, so the renderer uses
					// the ship transform until the saved one is restored.
					Matrix temp = App.Renderer.WorldTransform; // record world settings
					App.Renderer.WorldTransform = close.WorldTransform;
					_rules.DrawOverlay(doorLoc.Value.Center, 0, doorLoc.Value.Orientation, _editor.Rules.CursorDoorColor, ZennoVikApp.Rules.PlayerShips.RenderLayers, null);
					SandboxShipInterface iface = _editor.GetSandboxInterfaceFor(close);
					if (!iface.CanAddDoor(doorLoc.Value)) DrawInvalidOverlay(doorLoc.Value.Center, 0, doorLoc.Value.Orientation);
					App.Renderer.WorldTransform = temp; // reset world settings
					return;
				}
			}

			// We want to show that a door CAN'T go here, so draw it anyway.
			_rules.DrawOverlay(_worldMouseLoc, 0, DoorOrientation.Vertical, _editor.Rules.CursorDoorColor, ZennoVikApp.Rules.PlayerShips.RenderLayers, null);
			DrawInvalidOverlay(_worldMouseLoc, 0, DoorOrientation.Vertical);
		}

		protected override void Input()
		{
			if (App.Keyboard.KeyIsDown(Key.LControl))
			{
				_removeDoorState.Input(null);
				return;
			}

			// Can only place door within close proximity to an existing ship
			Ship close = GetCloseShip(_worldMouseLoc, IntVector2D.One);
			if (close == null || !close.IsPlayerShip) return;
			
			// Add door if we clicked a valid location
			if (App.Mouse.ButtonIsDown(MouseButton.Left))
			{
				DoorLocation? doorLoc = GetDoorLocation(close, _worldMouseLoc);
				SandboxShipInterface iface = _editor.GetSandboxInterfaceFor(close);

				if (doorLoc != null && iface.CanAddDoor(doorLoc.Value))
				{
					// History cannot be modified while destroyed parts exist, because PushUndo
					// throws then, so the dialog is shown in place of the edit.
					if (close.History.HasDestroyedParts) { _editor.ShowResetHistoryDialog(close); return; }
					iface.RequestAddDoor(doorLoc.Value);
					_editor.GameState.SelectSingleShip(close);
				}
			}
		}

		private void DrawInvalidOverlay(Vector2D worldPoint, float radians, DoorOrientation orientation)
		{
			TargetBlendMode oldBlend = App.Renderer.TargetBlendMode;
			// The wave value from clock time and the configured interval blends the two invalid
			// colours, so the overlay pulses.
			float t = Mathx.Wave((float)((Clock)App.Clock).Time, (float)_editor.Rules.InvalidCursorDoorInterval);
			Color invalid = Color.Lerp(_editor.Rules.InvalidCursorDoorColor1, _editor.Rules.InvalidCursorDoorColor2, t);
			Shader sh = ZennoVikApp.Rules.PlayerShips.PartsOverlayShader;
			_rules.DrawOverlay(worldPoint, radians, orientation, invalid, ZennoVikApp.Rules.PlayerShips.RenderLayers, sh);
			App.Renderer.TargetBlendMode = oldBlend;
		}
	}
}
