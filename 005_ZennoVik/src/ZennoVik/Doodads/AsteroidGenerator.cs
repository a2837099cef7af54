/*
 * Builds a random asteroid as a Ship by growing 1x1 parts outward from cell (0,0). It keeps a
 * frontier of empty cells that touch placed parts on a side. Each step picks a random frontier
 * cell, places a random allowed part type with a random orientation, and adds that part's empty
 * side neighbours to the frontier. The part count and allowed part types come from the serialized,
 * hashed fields.
 */
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using ZennoVik.Ships;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using System.Collections.Generic;
using System.Linq;
using ZennoVik.Networking;
using ZennoVik.Game;

namespace ZennoVik.Doodads
{
    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    internal class AsteroidGenerator
    {
        /// <summary>
        /// Lower bound of the part count, passed to App.Rand.Int32 with MaxParts.
        /// </summary>
        [Serial]
        [PortableHash]
        public int MinParts;

        [Serial]
        [PortableHash]
        public int MaxParts;

        [Serial]
        [PortableHash]
        public string[] AsteroidPartTypes;

        public Ship GenerateAsteroid(ShipRules asteroidRules)
        {
            if (asteroidRules == null)
                throw new System.ArgumentNullException("asteroidRules");

            // Checks every allowed type up front: First throws if no rule has the id, and a rule
            // that is not 1x1 is rejected.
            foreach (string partTypeID in AsteroidPartTypes)
            {
                PartRules partRule = asteroidRules.Parts.First(pr => pr.IDString == partTypeID);
                if (partRule.Size != IntVector2D.One)
                    throw new System.InvalidOperationException("Asteroid part type '" + partTypeID + "' must be size 1x1.");
            }

            Ship asteroid = new Ship(asteroidRules, "", -1);
            // A count of zero yields a ship with no parts.
            int numParts = App.Rand.Int32(this.MinParts, this.MaxParts);
            List<IntVector2D> openCells = new List<IntVector2D>();

            openCells.Add(IntVector2D.Zero);
            for (int i = 0; i < numParts; i++)
            {
                // The upper bound is Count - 1, so the random call is used with an inclusive
                // maximum here.
                IntVector2D cell = openCells[App.Rand.Int32(0, openCells.Count - 1)];
                // A cell can be queued several times when it borders several parts, so all of its
                // copies are removed to stop it being reused; until then, duplicates make such
                // cells likelier picks.
                openCells.RemoveAll(p => p == cell);
                string partTypeID = AsteroidPartTypes[App.Rand.Int32(0, AsteroidPartTypes.Length - 1)];
                PartRules partRule = asteroidRules.Parts.First(pr => pr.IDString == partTypeID);
                // The inclusive range 0..3 gives four orientation indices.
                int orientationIndex = App.Rand.Int32(0, 3);
                BlueprintPart bp = asteroid.BlueprintParts.CreateBlueprintPart(partRule, cell, orientationIndex, false, ignorePartCollision: true, ignoreBPCollision: true);

                foreach (IntVector2D adjCell in bp.GetAdjacentCells(adjacency: AdjacencyFlags.Sides))
                {
                    // Occupied cells are skipped, so the frontier holds only empty positions.
                    if (!asteroid.BlueprintParts.HasPartAt(adjCell))
                        openCells.Add(adjCell);
                }
            }

            return asteroid;
        }
    }
}
