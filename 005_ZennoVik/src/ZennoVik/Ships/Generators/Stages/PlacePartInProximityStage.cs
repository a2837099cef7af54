/*
 * Places parts where they score highest for closeness to the part types listed in PlaceNear. A
 * candidate rect scores the parts reachable within SearchRange, each weighted by nearness times
 * its PlaceNear weight, minus how much that part is already "used". Parts near Avoid parts and
 * near each newly placed part are marked used, so later placements spread out. Scores are cached
 * per rect and the cache is dropped whenever the used amounts change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Halfling.Collections;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Random;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
	internal class PlacePartInProximityStage : PlacePartStage
	{
		[Editable, Serial(Optional = true)]
		public int SearchRange = 15;

		[ExplicitEditable, ReflectiveSerializable(Explicit = true)]
		public class ProximatePart
		{
			[Editable, Serial(Optional = true)]
			public PartRules Part = ShipRules.Player.DefaultPart;

			[Editable, Serial(Optional = true)]
			public float Weight = 1.0f;
		}

		[Editable, Serial(Optional = true)]
		public ProximatePart[] PlaceNear = new ProximatePart[0];

		[Editable, Serial(Optional = true)]
		public PartRules[] Avoid = new PartRules[0];

		public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
		{
			// Marks the parts near each Avoid part as used up front, so candidate spots near those
			// parts start with lower scores.
			if (this.Avoid.Length > 0)
			{
				// mark parts to avoid as used, to negate their weights
				foreach (Part part in currentShip.Parts.Where(p => this.Avoid.Contains(p.Rules)))
				{
					this.MarkPartsAsUsed(this.GetProximateParts(currentShip, part.Rect));
				}
			}

			foreach (GeneratorCommand command in base.Generate(currentShip, rand))
			{
				yield return command;
			}

			// Both dictionaries are cleared at the end so that their contents do not carry over
			// into the next Generate call.
			_usedParts.Clear();
			_cachedNetWeights.Clear();
		}

		protected override void OnPlacingPart(Ship ship, PartRules part, IntRect loc, int rot)
		{
			MarkPartsAsUsed(GetProximateParts(ship, loc));
			// The used amounts just changed, so every cached score is stale.
			_cachedNetWeights.Clear();
		}

		protected override LocationComparison GetLocationComparison(Ship ship, IRand rand)
		{
			return new LocationComparison(CompareForProximity);
		}

		private int CompareForProximity(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
		{
			float aWeight = GetCachedNetWeight(ship, aLoc);
			float bWeight = GetCachedNetWeight(ship, bLoc);

			return aWeight.CompareTo(bWeight);
		}

		private float GetCachedNetWeight(Ship ship, IntRect loc)
		{
			float weight;
			if (_cachedNetWeights.TryGetValue(loc, out weight))
				return weight;

			// Computed once per rect and reused until the next placement clears the cache.
			float locWeight = GetNetWeight(this.GetProximateParts(ship, loc));

			_cachedNetWeights.Add(loc, locWeight);

			return locWeight;
		}

		private float GetNetWeight(Dictionary<Part, float> proximateParts)
		{
			float totalLocWeight = 0;

			foreach (KeyValuePair<Part, float> kvp in proximateParts)
			{
				Part part = kvp.Key;
				float weight = kvp.Value;
				float usedWeight;
				if (_usedParts.TryGetValue(part, out usedWeight))
				{
					// Subtracts the used amount and clamps at zero: proximity 0.6 with used 0.8
					// contributes nothing, while proximity 0.9 with used 0.3 contributes 0.6 times
					// the PlaceNear weight.
					weight = Math.Max(0, weight - usedWeight);
				}

				totalLocWeight += weight * GetPartWeight(part);
			}

			return totalLocWeight;
		}

		private readonly Dictionary<Part, float> _usedParts = new Dictionary<Part, float>();

		private void MarkPartsAsUsed(Dictionary<Part, float> proximateParts)
		{
			foreach (KeyValuePair<Part, float> kvp in proximateParts)
			{
				Part part = kvp.Key;
				float weight = kvp.Value;
				float usedWeight;
				if (_usedParts.TryGetValue(part, out usedWeight))
				{
					// Used amounts add up but are capped at 1.0: 0.7 already used plus 0.5 gives
					// 1.0, after which the part adds nothing to any score.
					_usedParts[part] = Math.Min(1.0f, weight + usedWeight);
				}
				else
				{
					_usedParts.Add(part, weight);
				}
			}
		}

		private Dictionary<Part, float> GetProximateParts(Ship ship, IntRect searchOrigin)
		{
			Dictionary<Part, float> parts = new Dictionary<Part, float>();

			// if any cell of the provided rect has no part, return an empty list
			if (searchOrigin.Any(c => !ship.Parts.HasPartAt(c)))
				return parts;

			// Each pair is a reachable cell and its distance from the rect; a part covering
			// several cells can appear many times.
			foreach (Pair<IntVector2D, int> pair in ship.Paths.BreadthFirstPassabilitySearch(searchOrigin, this.SearchRange))
			{
				IntVector2D cell = pair.First;
				Part part = ship.Parts[cell];

				// Parts whose rules are not in PlaceNear have weight zero and are skipped.
				if (GetPartWeight(part) <= 0)
					continue;

				// With SearchRange 15, a part at distance 5 gets 1 - 5/15 ≈ 0.667; at distance 0
				// it gets 1. Only the highest weight seen for each part is kept.
				int distance = pair.Second;

				// world rect is the range we are searching over
				// 0 distance is 1, max search range is 0
				float weight = 1 - (distance / (float) SearchRange);

				// setting the value of the proximate parts list to the strongest value of any occurrence
				// of that particular part in range according to the multiplied weight system
				float existingWeight;
				if (!parts.TryGetValue(part, out existingWeight) || weight > existingWeight)
				{
					parts[part] = weight;
				}
			}

			return parts;
		}

		private float GetPartWeight(Part part)
		{
			// The first PlaceNear entry whose rules match wins; no match yields 0.
			foreach (ProximatePart targetPart in PlaceNear)
			{
				if (targetPart.Part == part.Rules)
				{
					return targetPart.Weight;
				}
			}

			return 0.0f;
		}

		private readonly Dictionary<IntRect, float> _cachedNetWeights = new Dictionary<IntRect, float>();
	}
}
