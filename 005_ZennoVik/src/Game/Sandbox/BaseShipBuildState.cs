using System;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Game.Gui;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
	/// <summary>
	/// A selection state that allows the player to add or remove parts from a ship.
	/// </summary>
	internal abstract class BaseShipBuildState : ISelectionState
	{
		/// <summary>
		/// The editor.
		/// </summary>
		protected readonly SandboxEditor _editor;

		/// <summary>
		/// World location of the mouse.
		/// </summary>
		protected Vector2D _worldMouseLoc;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="editor">The editor.</param>
		protected BaseShipBuildState(SandboxEditor editor)
		{
			if (editor == null) throw new ArgumentNullException("editor");
			_editor = editor;
		}

		public void DrawUnderlay(DrawEventArgs e)
		{
			DrawUnderlay();
		}

		public void DrawOverlay(DrawEventArgs e)
		{			
			DrawOverlay();
		}

		public void Input(InputEventArgs e)
		{
			App.Mouse.Enable();
			_worldMouseLoc = _editor.GameState.Viewport.TransformScreenPointToWorld(App.Mouse.Location);
			App.Mouse.Disable();

			if (App.Mouse.IsDisabled) return;

			Input();
		}

		/// <summary>
		/// Draws behind the par tools.
		/// </summary>
		protected virtual void DrawUnderlay()
		{
		}

		/// <summary>
		/// Draws in front of the part tools.
		/// </summary>
		protected virtual void DrawOverlay()
		{
		}

		/// <summary>
		/// Performs per-frame input handling.
		/// </summary>
		protected virtual void Input()
		{
		}

		/// <summary>
		/// Gets the simulated ship that intersects the given world point at the given size, or null if no ship intersects.
		/// </summary>
		/// <param name="worldPoint">The world point.</param>
		/// <param name="partSize">The part size.</param>
		/// <returns>The ship that intersects, or null.</returns>
		protected Ship GetCloseShip(Vector2D worldPoint, IntVector2D partSize)
		{
			Rect closeEnough = new Rect { Size = partSize + IntVector2D.One, Center = worldPoint }; // +1 gives the player some leeway
			return _editor.GameState.GameRoot.FindShipsIntersectingWith(closeEnough).FirstOrDefault();
		}

		/// <summary>
		/// Gets the part location given the position of the ship and dimensions of the part.
		/// </summary>
		/// <param name="shipPoint">The ship-space point in the middle of the part.</param>
		/// <param name="partSize">The size of the part.</param>
		/// <returns>The part location.</returns>
		protected IntVector2D GetPartLoc(Vector2D shipPoint, IntVector2D partSize)
		{
			Vector2D corner = shipPoint;
			corner.X += -partSize.X / 2f + 0.5f; // align to the cells
			corner.Y += -partSize.Y / 2f + 0.5f; // align to the cells
			return Ship.GetCellFromShipLoc(corner);
		}

		/// <summary>
		/// Gets the closest door where it would fit in the given area of the ship, as determined by world-space point.
		/// </summary>
		/// <param name="ship">The ship.</param>
		/// <param name="worldPoint">The world-space point.</param>
		/// <returns>The closest valid door's location, or null if none is valid.</returns>
		protected DoorLocation? GetDoorLocation(Ship ship, Vector2D worldPoint)
		{
			if (ship == null) throw new ArgumentNullException("ship");

			Vector2D shipPoint = ship.TransformPointFromWorld(worldPoint);
			IntVector2D loc = GetPartLoc(shipPoint, IntVector2D.One);
			DoorLocation horizontal = new DoorLocation(loc, DoorOrientation.Horizontal);
			DoorLocation vertical = new DoorLocation(loc, DoorOrientation.Vertical);
			DoorLocation horizontal2 = new DoorLocation(loc + new IntVector2D(0, 1), DoorOrientation.Horizontal);
			DoorLocation vertical2 = new DoorLocation(loc + new IntVector2D(1, 0), DoorOrientation.Vertical);

			return GetClosestValidDoorLoc(ship, shipPoint, horizontal, vertical, horizontal2, vertical2);
		}

		/// <summary>
		/// Gets the door that's closest to validation and closest to the given ship-space point.
		/// </summary>
		/// <param name="ship">The ship.</param>
		/// <param name="shipPoint">The ship-space point.</param>
		/// <param name="doors">The doors to investigate.</param>
		/// <returns>The ship-space door location that is closest to validation.</returns>
		static DoorLocation? GetClosestValidDoorLoc(Ship ship, Vector2D shipPoint, params DoorLocation[] doors)
		{
			DoorLocation? best = default(DoorLocation?);
			float bestDistance = float.MaxValue;

			for (int i = 0; i < doors.Length; i++)
			{
				DoorLocation curr = doors[i];
				Part one = ship.Parts[curr.Cell], two = ship.Parts[curr.OppositeCell];

				// Ignore doors that don't have parts on either side, and doors where two internal parts are facing each other.
				if (ReferenceEquals(one, two) ||
					(one == null || !one.Rules.IsWalled) &&
					(two == null || !two.Rules.IsWalled) &&
					(one == null || one.Rules.IsExternal) == (two == null || two.Rules.IsExternal)) continue;

				float distance = shipPoint.DistanceSquaredTo(curr.Center);
				if (distance < bestDistance)
				{
					best = curr;
					bestDistance = distance;
				}
			}

			return best;
		}

		/// <summary>
		/// Draws an "erase" overlay for an operation affecting the given rectangle, in world space.
		/// </summary>
		/// <param name="rect">The world-space rectangle.</param>
		protected void DrawEraseRect(Rect rect)
		{
			Color fill = _editor.Rules.RemovePartColor, line = _editor.Rules.RemovePartLineColor;

			// No texturing for quad and segment drawing
			App.Renderer.SetToMaterial(null);

			Quad quad = new Quad(rect, fill);
			App.Renderer.Draw(ref quad);
			Seg seg = new Seg(rect.LeftSegment, line);
			App.Renderer.Draw(ref seg);
			seg = new Seg(rect.TopSegment, line);
			App.Renderer.Draw(ref seg);
			seg = new Seg(rect.RightSegment, line);
			App.Renderer.Draw(ref seg);
			seg = new Seg(rect.BottomSegment, line);
			App.Renderer.Draw(ref seg);
			seg = new Seg(new Halfling.Geometry.Segment(rect.TopLeft, rect.BottomRight), line);
			App.Renderer.Draw(ref seg);
			seg = new Seg(new Halfling.Geometry.Segment(rect.TopRight, rect.BottomLeft), line);
			App.Renderer.Draw(ref seg);
		}
	}
}
