/*
 * Grows a ship structure outward from one central build point by attaching weighted-random
 * modules. Generate draws a module count, loads the non-null Modules into a roulette wheel by
 * RandomWeight, then on each step takes a random open build point. It picks a module that accepts
 * that point's direction, yields that module's commands as one combined command, and adds the
 * openings the module reports to the pool. It stops at the module count or when no openings
 * remain.
 */
using System.Collections.Generic;
using System.Linq;

using Halfling.Collections;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Random;
using ZennoVik.Ships.Generators.Stages.Structural;

namespace ZennoVik.Ships.Generators.Stages
{
	internal class ModularStructureStage : GeneratorStage
	{
		[Editable, Serial(Optional = true), Ranged(1, 20, 1)]
		public int MinModules = 1;

		[Editable, Serial(Optional = true), Ranged(1, 20, 1)]
		public int MaxModules = 1;

		[Editable, Serial(Optional = true)]
		public StructureModule[] Modules = new StructureModule[0];

		public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
		{
			// pick a random number between min and max
			int moduleCount = rand.SafeRange(MinModules, MaxModules);

			// place modules using a "roulette" algorithm
			// see http://en.wikipedia.org/wiki/Fitness_proportionate_selection
			RouletteWheel<StructureModule> selectedModules = new RouletteWheel<StructureModule>();
			foreach (StructureModule module in Modules.Where(m => m != null))
			{
				selectedModules.Add(module, module.RandomWeight);
			}

			OrderedSet<BuildPoint> openings = new OrderedSet<BuildPoint>();
			openings.Add(new BuildPoint(IntVector2D.Zero, BuildPointDirection.Center));

			for (int i = 0; i < moduleCount && openings.Count > 0; i++)
			{
				// select an available build opening
				BuildPoint opening = openings[rand.Int32(0, openings.Count - 1)];
				// The opening is removed before the direction check, so an opening no module
				// accepts is dropped, and that step still counts toward moduleCount.
				openings.Remove(opening);

				// select a module to build
				if (!Modules.Any(m => m != null && m.AllowsFromDirection(opening.Direction)))
					continue;
				StructureModule module = GetRandomModule(selectedModules, opening.Direction, rand);

				// output commands to insert the module
				List<BuildPoint> newOpenings = new List<BuildPoint>();
				yield return module.GenerateStructure(currentShip, opening, newOpenings, rand).ToMultiple(true);
				openings.AddMany(newOpenings);
			}
		}

		/// <summary>
		/// Spins the wheel again until the module it returns accepts fromDirection; Generate calls
		/// this only after confirming that some non-null module does.
		/// </summary>
		private static StructureModule GetRandomModule(RouletteWheel<StructureModule> modules, BuildPointDirection fromDirection, IRand rand)
		{
			StructureModule module;
			do
			{
				module = modules.PickRandom(rand).Object;
			} while (!module.AllowsFromDirection(fromDirection));
			return module;
		}
	}
}
