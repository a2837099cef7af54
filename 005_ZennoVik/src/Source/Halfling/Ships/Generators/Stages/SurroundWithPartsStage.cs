/*
 * Grows rings of PartToAdd around every existing part whose rules are PartToSurround, one ring per
 * layer up to Layers. Matching parts are copied into a list before anything is yielded, so parts
 * added during enumeration are never surrounded themselves. Each part is expanded breadth-first
 * from its adjacent cells. A new part is added only where IsNewPartLocationValid allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
    internal class SurroundWithPartsStage : BasePlacePartsStage
    {
        [Editable]
        [Serial(Optional = true)]
        public PartRules PartToAdd = ShipRules.Player.DefaultPart;

        [Editable]
        [Serial(Optional = true)]
        public PartRules PartToSurround = ShipRules.Player.DefaultPart;

        [Editable]
        [Ranged(1, 10)]
        [Serial(Optional = true)]
        public int Layers = 1;

        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
        {
            List<Part> toSurround = new List<Part>(
                currentShip.Parts.Where(p => p.Rules == PartToSurround));

            foreach (Part part in toSurround)
            {
                foreach (GeneratorCommand command in SurroundPart(part))
                    yield return command;
            }
        }

        private IEnumerable<GeneratorCommand> SurroundPart(Part partToSurround)
        {
            IntRect rect = partToSurround.Rect;
            // The processed set starts with the part's own cells and its first ring, so the
            // expansion never queues them again.
            HashSet<IntVector2D> processed = new HashSet<IntVector2D>(rect.Union(rect.GetAdjacentCells(true)));
            Queue<IntVector2D> currentLayer = new Queue<IntVector2D>(rect.GetAdjacentCells(true));
            Queue<IntVector2D> nextLayer = new Queue<IntVector2D>();
            // Each pass drains currentLayer, tries to place a part at every cell and queues
            // unvisited neighbours as the next ring.
            for (int l = 0; l < Layers; ++l)
            {
                while (currentLayer.Count > 0)
                {
                    IntVector2D pos = currentLayer.Dequeue();
                    // Cells that fail the check still expand outward, so a ring continues past
                    // occupied or invalid spots.
                    if (IsNewPartLocationValid(partToSurround.Ship, PartToAdd, pos))
                        yield return AddPart(PartToAdd, pos, 0, true, true, true);

                    foreach (IntVector2D p in new IntRect(pos, IntVector2D.One).GetAdjacentCells(true))
                        if (!processed.Contains(p))
                        {
                            processed.Add(p);
                            nextLayer.Enqueue(p);
                        }
                }
                // The while loop has just drained currentLayer, so after the swap nextLayer starts
                // out empty and is reused as the buffer.
                Queue<IntVector2D> tmp = currentLayer;
                currentLayer = nextLayer;
                nextLayer = tmp;
            }
        }
    }
}
