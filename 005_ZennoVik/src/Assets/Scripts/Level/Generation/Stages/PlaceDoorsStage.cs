/*
 * Scans every cell of the ship's part bounds and, for each cell, considers a horizontal door and
 * then a vertical one. A door is added only where the door rules permit it and where walking
 * around it would otherwise be long. ShouldAddDoorAt asks the path finder for a route between the
 * door's two sides. It compares that route's step count with MinTravelDistance, and treats a
 * missing route as reason enough for a door.
 */
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Crew.Pathing;
using ZennoVik.Ships.Parts.Doors;
using Halfling.Developer.Editing;

namespace ZennoVik.Ships.Generators.Stages
{

    internal class PlaceDoorsStage : GeneratorStage
    {
        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, Rand rand)
        {
            IntRect bounds = currentShip.Parts.BoundingRect.Value;

            // Contiguity is refreshed before every check, even between the two orientations of one
            // cell, because a door yielded just before may change it.
            foreach(IntVector2D cell in bounds)
            {
                // Check horizontal door placement
                currentShip.PathContiguity.UpdateContiguity();
                DoorLocation doorLoc = new DoorLocation(cell, DoorOrientation.Horizontal);
                if (ShouldAddDoorAt(currentShip, doorLoc))
                {
                    yield return AddDoor(Door, doorLoc);
                }

                // Check vertical door placement
                currentShip.PathContiguity.UpdateContiguity();
                doorLoc = new DoorLocation(cell, DoorOrientation.Vertical);
                if (ShouldAddDoorAt(currentShip, doorLoc))
                {
                    yield return AddDoor(Door, doorLoc);
                }
            }
            
        }

        private bool ShouldAddDoorAt(Ship ship, DoorLocation doorLoc)
        {
            // If the door cannot be placed there
            if(!ship.Doors.CanAddDoorAt(doorLoc))
            {
                return false;
            }
            // Let's check the shortest direct path distance it'd take to travel through
            CrewPath path = ship.Paths.FindPath(doorLoc.Cell, doorLoc.OppositeCell);
            if(path != null)
            {
                // Count - 1 is the step count: with MinTravelDistance 16, a 17-cell path (16
                // steps) gets a door and a 16-cell path does not.
                bool hasRequiredDistance = path.Path.Count - 1 >= MinTravelDistance;
                ship.Paths.ReleasePath(path);

                return hasRequiredDistance;
            }

            // A null path means no possible route around
            // otherwise we already checked for path length
            return true;
        }

        [Serial(Optional = true)]
        [Editable]
        public DoorRules Door = ShipRules.Player.DefaultDoor;
        /// <summary>
        /// At the minimum of 2, a door is refused wherever its two sides are a single step apart.
        /// </summary>
        [Serial(Optional = true)]
        [Editable]
        [Ranged(2, 20, HasSlider = true, SliderInterval = 1)]
        public int MinTravelDistance = 16;
    }
}
