using Halfling;
using Halfling.Geometry;
using Halfling.Input;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
	/// <summary>
	/// The selection state that removes parts from a ship.
	/// </summary>
	internal class RemovePartState : BaseShipBuildState
	{
		public IntVector2D EraserSize { get { return _eraserSize; } set { _eraserSize = value; } }

		private IntVector2D _eraserSize;

		public RemovePartState(SandboxEditor editor, IntVector2D eraserSize) : base(editor)
		{
			EraserSize = eraserSize;
		}

		protected override void DrawOverlay()
		{
			// Within close proximity to a ship?
			Ship close = GetCloseShip(_worldMouseLoc, EraserSize);

			if (close == null)
			{
				Rect rect = Rect.CenteredOn(_worldMouseLoc, EraserSize);
				DrawEraseRect(rect);
				return;
			}
			else if (close.IsPlayerShip)
			{
				Matrix temp = App.Renderer.WorldTransform; // record world settings
				App.Renderer.WorldTransform = close.WorldTransform; // now in shiplocs

				Vector2D shipLoc = close.TransformPointFromWorld(_worldMouseLoc);
				IntVector2D partLoc = GetPartLoc(shipLoc, EraserSize);
				Rect rect = new Rect(partLoc, EraserSize);
				DrawEraseRect(rect);

				App.Renderer.WorldTransform = temp; // reset world settings
			}
		}

		protected override void Input()
		{
			Ship close = GetCloseShip(_worldMouseLoc, EraserSize);

			// Can only remove existing parts from the player ship
			if (close == null || !close.IsPlayerShip) return;

			if (App.Mouse.ButtonIsDown(MouseButton.Left))
			{
				// Only remove cells that exist
				Vector2D shipLoc = close.TransformPointFromWorld(_worldMouseLoc);
				IntVector2D partLoc = GetPartLoc(shipLoc, EraserSize);

				SandboxShipInterface iface = _editor.GetSandboxInterfaceFor(close);
				IntRect partRect = new IntRect(partLoc, EraserSize);
				if (iface.CanRemoveParts(partRect))
				{
					if (close.History.HasDestroyedParts) { _editor.ShowResetHistoryDialog(close); return; }
					iface.RequestRemoveParts(partRect);
					_editor.GameState.SelectSingleShip(close);
				}
			}
		}
	}
}
