using Halfling;
using Halfling.Geometry;
using Halfling.Input;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
	/// <summary>
	/// The selection state that removes doors.
	/// </summary>
	internal class RemoveDoorState : BaseShipBuildState
	{
		public RemoveDoorState(SandboxEditor editor) : base(editor)
		{
		}

		protected override void DrawOverlay()
		{
			// Within close proximity to a ship?
			Ship close = GetCloseShip(_worldMouseLoc, IntVector2D.One);
			if (close != null && close.IsPlayerShip)
			{
				DoorLocation? doorLoc = GetDoorLocation(close, _worldMouseLoc);
				SandboxShipInterface iface = _editor.GetSandboxInterfaceFor(close);
				if (doorLoc != null && iface.CanRemoveDoor(doorLoc.Value))
				{
					Matrix temp = App.Renderer.WorldTransform; // record world settings
					App.Renderer.WorldTransform = close.WorldTransform; // now in shiplocs
					Rect doorRect = Rect.CenteredOn(doorLoc.Value.Center, close.Rules.Doors.GetDoorSize(doorLoc.Value.Orientation));
					DrawEraseRect(doorRect);
					App.Renderer.WorldTransform = temp; // reset world settings
					return;
				}
			}
			
			// We want to show that a door CAN'T be removed.
			Halfling.Geometry.Rect rect = Halfling.Geometry.Rect.CenteredOn(_worldMouseLoc, ZennoVikApp.Rules.PlayerShips.Doors.GetDoorSize(DoorOrientation.Vertical));
			DrawEraseRect(rect);
		}

		protected override void Input()
		{
			Ship close = GetCloseShip(_worldMouseLoc, IntVector2D.One);
			// Can only remove existing doors from the player ship
			if (close == null || !close.IsPlayerShip) return;

			if (App.Mouse.ButtonIsDown(MouseButton.Left))
			{
				DoorLocation? doorLoc = GetDoorLocation(close, _worldMouseLoc);
				SandboxShipInterface iface = _editor.GetSandboxInterfaceFor(close);

				if (doorLoc != null && iface.CanRemoveDoor(doorLoc.Value))
				{
					if (close.History.HasDestroyedParts) { _editor.ShowResetHistoryDialog(close); return; }
					iface.RequestRemoveDoor(doorLoc.Value);
					_editor.GameState.SelectSingleShip(close);
				}
			}
		}
	}
}
