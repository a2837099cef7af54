/*
 * Places a filled disc of parts whose radius is drawn at random between MinRadius and MaxRadius
 * and positioned from the incoming build point. It then adds up to four exit build points on the
 * disc's edges, omitting the side that faces back toward the build point. Commands are yielded
 * lazily, so outBuildPoints is only filled once the caller enumerates the sequence to its end.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Generators.Stages.Structural
{
    internal class CircleModule : StructureModule
    {
        [Editable]
        [Serial(Optional = true)]
        [Ranged(1, 20, 1)]
        public float MinRadius = 1;

        [Editable]
        [Serial(Optional = true)]
        [Ranged(1, 20, 1)]
        public float MaxRadius = 1;

        public override IEnumerable<GeneratorCommand> GenerateStructure(
            Ship ship, BuildPoint buildPoint, List<BuildPoint> outBuildPoints, IRand rand)
        {
            float radius = rand.Single(MinRadius, MaxRadius);
            // The floored radius sizes the module for GetModuleCenter, so a radius of 2.7 gives
            // intRadius 2 and a 4x4 footprint.
            int intRadius = (int)Math.Floor(radius);
            IntVector2D center = GetModuleCenter(new IntVector2D(intRadius * 2, intRadius * 2), buildPoint);
            // The bounding box is rounded inward to whole cells: center (10,10) with radius 2.7
            // gives Left 8 (ceiling of 7.3) and Right 12 (floor of 12.7), both inclusive.
            IntRect rect = new IntRect()
            {
                Left = (int)Math.Ceiling(center.X - radius),
                Right = (int)Math.Floor(center.X + radius),
                Top = (int)Math.Ceiling(center.Y - radius),
                Bottom = (int)Math.Floor(center.Y + radius)
            };
            for (int y = rect.Top; y <= rect.Bottom; ++y)
                for (int x = rect.Left; x <= rect.Right; ++x)
                {
                    Vector2D pos = new Vector2D(x, y);
                    // The comparison is inclusive, so cells lying exactly on the circle are kept.
                    // Comparing squared values avoids a square root.
                    if (!(pos.DistanceSquaredTo((Vector2D)center) <= radius * radius))
                        continue;
                    yield return AddPart(Part, new IntVector2D(x, y));
                }

            // A build point heading Right means the disc grew rightwards from existing structure,
            // so no Left exit is added there. The other three checks work the same way.
            if (buildPoint.Direction != BuildPointDirection.Right)
                outBuildPoints.Add(new BuildPoint(rect.Left, center.Y, BuildPointDirection.Left));
            if (buildPoint.Direction != BuildPointDirection.Left)
                outBuildPoints.Add(new BuildPoint(rect.Right, center.Y, BuildPointDirection.Right));

            if (buildPoint.Direction != BuildPointDirection.Down)
                outBuildPoints.Add(new BuildPoint(center.X, rect.Top, BuildPointDirection.Up));
            if (buildPoint.Direction != BuildPointDirection.Up)
                outBuildPoints.Add(new BuildPoint(center.X, rect.Bottom, BuildPointDirection.Down));
        }
    }
}
