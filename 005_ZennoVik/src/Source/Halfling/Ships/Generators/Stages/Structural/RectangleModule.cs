/*
 * Fills a rectangle of parts with a random width and height, placed by GetModuleRect from the
 * incoming build point. It then adds exit build points at the edge midpoints, skipping the side it
 * grew from. As with the other modules, outBuildPoints is only filled after the yielded commands
 * have all been enumerated.
 */
using System.Collections.Generic;
using Halfling;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Generators.Stages.Structural
{
    internal class RectangleModule : StructureModule
    {
        [Editable]
        [Serial(Optional = true)]
        [Ranged(1, 40, 1)]
        public int MinWidth = 1;

        [Editable]
        [Serial(Optional = true)]
        [Ranged(1, 40, 1)]
        public int MaxWidth = 1;

        [Editable]
        [Serial(Optional = true)]
        [Ranged(1, 40, 1)]
        public int MinHeight = 1;

        [Editable]
        [Serial(Optional = true)]
        [Ranged(1, 40, 1)]
        public int MaxHeight = 1;

        public override IEnumerable<GeneratorCommand> GenerateStructure(
            Ship ship, BuildPoint buildPoint, List<BuildPoint> outBuildPoints, IRand rand)
        {
            int width = rand.SafeRange(MinWidth, MaxWidth);
            int height = rand.SafeRange(MinHeight, MaxHeight);

            IntRect rect = GetModuleRect(new IntVector2D(width, height), buildPoint);
            // Right and Bottom are exclusive here, unlike CircleModule: a width of 3 starting at
            // Left 5 covers x from 5 to 7.
            for (int y = rect.Top; y < rect.Bottom; ++y)
                for (int x = rect.Left; x < rect.Right; ++x)
                    yield return AddPart(Part, new IntVector2D(x, y));

            if (buildPoint.Direction != BuildPointDirection.Right)
                outBuildPoints.Add(new BuildPoint(rect.Left, rect.Center.Y, BuildPointDirection.Left));
            // Right - 1 places the exit on the last filled column rather than one past it. Bottom
            // - 1 below does the same for rows.
            if (buildPoint.Direction != BuildPointDirection.Left)
                outBuildPoints.Add(new BuildPoint(
                    rect.Right - 1, rect.Center.Y, BuildPointDirection.Right));

            if (buildPoint.Direction != BuildPointDirection.Down)
                outBuildPoints.Add(new BuildPoint(rect.Center.X, rect.Top, BuildPointDirection.Up));
            if (buildPoint.Direction != BuildPointDirection.Up)
                outBuildPoints.Add(new BuildPoint(rect.Center.X, rect.Bottom - 1, BuildPointDirection.Down));
        }
    }
}
