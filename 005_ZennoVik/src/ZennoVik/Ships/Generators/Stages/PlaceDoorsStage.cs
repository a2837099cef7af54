/*
 * Scans every cell of the ship's part bounding rectangle and tries a horizontal and a vertical
 * door location at each. It yields an add-door command wherever ShouldAddDoorAt accepts the
 * location.
 */
using System.Collections.Generic;

using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Random;
using ZennoVik.Ships.Crew.Pathing;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Ships.Generators.Stages
{
	internal class PlaceDoorsStage : GeneratorStage
	{
		/// <summary>
		/// A door is only added where the existing travel path between its two sides is at least
		/// MinTravelDistance long, or where no such path exists.
		/// </summary>
		[Editable, Serial(Optional = true), Ranged(2, 20, 1)]
		public int MinTravelDistance = 16;

		public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
		{
			foreach (IntVector2D cell in currentShip.Parts.BoundingRect.Value)
			{
				// Contiguity is refreshed before every check, so a check sees any change made
				// since the previous one, such as a door just yielded.
				currentShip.PathContiguity.UpdateContiguity();

				DoorLocation horizLoc = new DoorLocation(cell, DoorOrientation.Horizontal);
				if (ShouldAddDoorAt(currentShip, horizLoc))
				{
					yield return AddDoor(horizLoc);
				}

				currentShip.PathContiguity.UpdateContiguity();

				DoorLocation vertLoc = new DoorLocation(cell, DoorOrientation.Vertical);
				if (ShouldAddDoorAt(currentShip, vertLoc))
				{
					yield return AddDoor(vertLoc);
				}
			}
		}

		private bool ShouldAddDoorAt(Ship ship, DoorLocation doorLoc)
		{
			if (!ship.Doors.CanAddDoorAt(doorLoc))
				return false;

			CrewPath path = ship.Paths.FindPath(doorLoc.Cell, doorLoc.OppositeCell, false);
			if (path != null)
			{
				// Path.Count - 1 is the step count: with the default of 16, a 17-entry path
				// qualifies and a 16-entry one does not; a missing path also returns true.
				bool value = path.Path.Count - 1 >= MinTravelDistance;
				ship.Paths.ReleasePath(path);
				return value;
			}

			return true;
		}
	}
}
