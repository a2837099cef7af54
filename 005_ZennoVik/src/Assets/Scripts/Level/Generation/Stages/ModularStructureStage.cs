/*
 * Grows a ship's structure by chaining modules outward from the origin. A pool of build points
 * starts with one centre point. Each step removes a random point and picks a weighted random
 * module that accepts that point's direction. It then yields that module's commands and adds the
 * build points the module reports back into the pool. Generation ends after the chosen number of
 * steps or when the pool runs dry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Generators.Stages.Structural;
using ZennoVik.Ships.Parts;
using Halfling.Developer.Editing;

namespace ZennoVik.Ships.Generators.Stages
{

    internal class ModularStructureStage : GeneratorStage
    {
        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, Rand rand)
        {
            // Steps that skip a point because no module accepts its direction still count, so this
            // caps attempts, not placed modules.
            int numModules = rand.SafeRange(MinModules, MaxModules);

            RouletteWheel<StructureModule> modules = new RouletteWheel<StructureModule>();
            foreach (StructureModule m in Modules.Where(m => m != null))
            {
                modules.Add(m, m.RandomWeight);
            }

            OrderedSet<BuildPoint> buildPoints = new OrderedSet<BuildPoint>();
            buildPoints.Add(new BuildPoint(IntVector2D.Zero,
                BuildPointDirection.Center));
            for (int i = 0; i < numModules && buildPoints.Count > 0; i++)
            {
                // Pick a random spot
                BuildPoint buildPoint = buildPoints[rand.Int32(0, buildPoints.Count - 1)];
                buildPoints.Remove(buildPoint);
                // GetRandomModule needs an acceptable non-null module to land on; since the point
                // is already removed, a skipped point is dropped for good.
                if (!Modules.Any(m => m != null && m.AllowsFromDirection(buildPoint.Direction)))
                    continue;

                // Pick a random module piece
                StructureModule module = GetRandomModule(modules, buildPoint.Direction, rand);
                List<BuildPoint> newBuildPoints = new List<BuildPoint>();
                
                // Generate the structure
                yield return module.GenerateStructure(currentShip, buildPoint, newBuildPoints, rand).ToMultiple();
                // New points join the pool only after the yielded command is consumed, so later
                // steps can grow from this module.
                buildPoints.AddMany(newBuildPoints);
            }


        }

        private static StructureModule GetRandomModule(RouletteWheel<StructureModule> modules,
            BuildPointDirection fromDirection, Rand rand)
        {

            StructureModule module;
            // Redraws from the whole wheel until a module accepts the direction, which keeps the
            // relative weights among the acceptable modules.
            do
            {
                module = modules.PickRandom(rand).Object;
            }
            while (!module.AllowsFromDirection(fromDirection));

            return module;
        }

        [Serial(Optional = true)]
        [Editable]
        [Ranged(1, 20, HasSlider = true, SliderInterval = 1)]
        public int MinModules = 1;

        [Serial(Optional = true)]
        [Editable]
        [Ranged(1, 20, HasSlider = true, SliderInterval = 1)]
        public int MaxModules = 1;

        [Serial(Optional = true)]
        [Editable(ElementsPolymorphic = true)]
        public StructureModule[] Modules = new StructureModule[0];
    }
}
