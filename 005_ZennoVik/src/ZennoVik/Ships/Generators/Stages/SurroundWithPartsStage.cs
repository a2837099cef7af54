/*
 * Adds copies of one part in rings around every existing part of another type, growing outward by
 * one ring per layer up to Layers rings. Each cell is accepted only where the base stage's
 * location check allows it.
 */
namespace ZennoVik.Ships.Generators.Stages {
	using Halfling.Developer.Editing;
	using Halfling.Geometry;
	using Halfling.Serialization;
	using ZennoVik.Ships.Parts;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using H = Halfling;
	using HS = Halfling.Serialization;
	// SurroundWithPartsStage
	internal class SurroundWithPartsStage : BasePlacePartsStage {
		#region Fields
		[SerialOptional]
		[Editable]
		public PartRules PartToAdd = ShipRules.Player.DefaultPart;

		[SerialOptional]
		[Editable]
		public PartRules PartToSurround = ShipRules.Player.DefaultPart;

		[SerialOptional]
		[Editable]
		[Ranged(1, 10)]
		public int Layers = 1;
		#endregion Fields

		#region Methods
		public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, H.Random.Rand rand) {
			// The parts are copied into a list before any command is yielded, so only parts
			// present at the start are surrounded.
			var partsToSurround = new List<Part>(currentShip.Parts.Where(p => p.Rules == PartToSurround));
			foreach (var part in partsToSurround) {
				foreach (var command in SurroundPart(part)) {
					yield return command;
				}
			}
		}

		private IEnumerable<GeneratorCommand> SurroundPart(Part partToSurround) {
			var rect = partToSurround.Rect;
			// Cells in or touching the part are marked visited up front, so later layers never
			// re-queue them.
			var alreadyIncluded = new HashSet<IntVector2D>(rect.Union(rect.GetAdjacentCells(true)));
			var cellsToTry = new Queue<IntVector2D>(rect.GetAdjacentCells(true));
			var cellsToTryNext = new Queue<IntVector2D>();
			for (int layer = 0; layer < Layers; layer++) {
				IntVector2D cell;
				while (cellsToTry.Count > 0) {
					cell = cellsToTry.Dequeue();
					bool valid = IsNewPartLocationValid(partToSurround.Ship, PartToAdd, cell, 0);
					if (valid) {
						yield return AddPart(PartToAdd, cell, 0);
					}
					// Neighbours of each tried cell form the next ring, and the visited set keeps
					// any cell from being queued twice.
					foreach (var a in cell.ToRect(IntVector2D.One).GetAdjacentCells(false)) {
						if (!alreadyIncluded.Contains(a)) {
							alreadyIncluded.Add(a);
							cellsToTryNext.Enqueue(a);
						}
					}
				}
				// Swap the queues if we still have layers to set.
				if (layer + 1 < Layers) H.Util.Swap(ref cellsToTry, ref cellsToTryNext);
			}
		}
		#endregion Methods
	} // SurroundWithParts
} // ZennoVik.Ships.Generators.Stages
