using ZennoVik.Ships.Parts;
using System.Collections.Generic;
using Halfling.Geometry;
using System.Linq;
using Halfling.Serialization;
using Halfling.Random;
using Halfling.Errors;
using Halfling.Collections;
using System;
using Halfling.Developer.Editing;

namespace ZennoVik.Ships.Generators.Stages
{

    /// <summary>
    /// Like the Place Parts stage, but tries to place parts in proximity to certain parts.
    /// </summary>
    internal class PlacePartInProximityStage : PlacePartStage
    {
        #region Public Methods

        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, Rand rand)
        {
            // First, we make the proximate locations "in use" from the parts we are avoiding
            if(Avoid.Length > 0)
            {
                Parts.Part[] avoidParts = currentShip.Parts.Where((p) => Avoid.Contains(p.Rules)).ToArray();
                foreach(Parts.Part avoidPart in avoidParts)
                {
                    MarkPartsAsUsed(GetProximateParts(currentShip, avoidPart.Rect));
                }
            }

            foreach(GeneratorCommand command in base.Generate(currentShip, rand))
            {
                yield return command;
            }

            // Now, everything's done, we can clear the dictionary for subsequent runs of this stage.
            _usedParts.Clear();
            _cachedNetWeights.Clear();
        }

        #endregion

        #region Protected Methods

        protected override void OnPlacingPart(Ship ship, PartRules part, IntRect loc, int rot)
        {
            // Mark all the parts that we can possible "use up"
            MarkPartsAsUsed(GetProximateParts(ship, loc));
                // Clear out the net weights so that they may be recalculated
            _cachedNetWeights.Clear();           
        }

        protected override LocationComparison GetLocationComparison(Ship ship, Rand rand)
        {
            return new LocationComparison(CompareForProximity);
        }

        private int CompareForProximity(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
        {
            float aWeight = GetCachedNetWeight(ship, aLoc);
            float bWeight = GetCachedNetWeight(ship, bLoc);
            return aWeight.CompareTo(bWeight);
        }

        #endregion

        #region Private Methods

        private float GetCachedNetWeight(Ship ship, IntRect loc)
        {
            float cachedWeight;
            if (_cachedNetWeights.TryGetValue(loc, out cachedWeight))
            {
                return cachedWeight;
            }

            float weight = GetNetWeight(GetProximateParts(ship, loc));
            _cachedNetWeights.Add(loc, weight);
            return weight;
        }

        private float GetNetWeight(Dictionary<Parts.Part, float> proximateParts)
        {
            float netWeight = 0;
            foreach(KeyValuePair<Parts.Part, float> proximatePart in proximateParts)
            {
                Parts.Part part = proximatePart.Key;
                float usage = proximatePart.Value;

                // How much of this part's weight has been used up
                float usedWeight;
                if(_usedParts.TryGetValue(part, out usedWeight))
                {
                    // Subtract the amount that's been used up
                    // can't go below 0
                    usage = Math.Max(0, usage - usedWeight);
                }

                // Get the weight of this part
                float partWeight = GetPartWeight(part);
                netWeight += usage * partWeight;                
            }

            return netWeight;
        }

        private void MarkPartsAsUsed(Dictionary<Parts.Part, float> proximateParts)
        {
            foreach(KeyValuePair<Parts.Part, float> proximatePart in proximateParts)
            {
                Parts.Part part = proximatePart.Key;
                float usage = proximatePart.Value;

                // Check if a weight's already been used up for the part                
                float usedWeight;
                if(_usedParts.TryGetValue(part, out usedWeight))
                {
                    // You can use up to 100% of an apart
                    _usedParts[part] = Math.Min(1, usage + usedWeight);
                }
                else
                {
                    _usedParts.Add(part, usage);
                }
            }
        }

        private Dictionary<Parts.Part, float> GetProximateParts(Ship ship, IntRect searchOrigin)
        {
            Dictionary<Parts.Part, float> results = new Dictionary<Part, float>();
            // If the search origin is not completely buildable, can't search things near it.
            if(((IntRect)searchOrigin).Any(c => !ship.Parts.HasPartAt(c, PartRectType.Normal)))
            {
                return results;
            }

            // Gather part locations that are in proximity
            foreach (Pair<IntVector2D, int> proxLocation in ship.Paths.BreadthFirstPassabilitySearch(searchOrigin, SearchRange))
            {
                Part part = ship.Parts[proxLocation.First, PartRectType.Normal];

                // If the part has no weight, there's no use querying it
                if (GetPartWeight(part) <= 0)
                {
                    continue;
                }

                // The range factors into how "used up" this part weight is
                int range = proxLocation.Second;
                // We don't need to check against negatives here, the search range will always be positive
                float rangeUsage = 1 - ((float)range / (float)SearchRange);
                float currentUsage;
                if (!results.TryGetValue(part, out currentUsage) || rangeUsage > currentUsage)
                {
                    results[part] = rangeUsage;
                }
            }

            return results;
        }

        private float GetPartWeight(Part part)
        {
            foreach(ProximatePart proximatePart in PlaceNear)
            {
                if (proximatePart.Part == part.Rules)
                {
                    return proximatePart.Weight;
                }
            }
            
            return 0;
        }

        #endregion

        #region Other Stuff

        [Serial(Optional = true)]
        [Editable]
        public int SearchRange = 15;

        [Serial(Optional = true)]
        [Editable]
        public ProximatePart[] PlaceNear = new ProximatePart[0];

        [Serial(Optional = true)]
        [Editable]
        public PartRules[] Avoid = new PartRules[0];


        [ReflectiveSerializable(Explicit = true)]
        [ReflectiveEditable(Explicit = true)]
        public class ProximatePart
        {
            [Serial(Optional = true)]
            [Editable]
            public PartRules Part = ShipRules.Player.DefaultPart;
            [Serial(Optional = true)]
            [Editable]
            public float     Weight = 1f;
        }

        private readonly Dictionary<Parts.Part, float> _usedParts = new Dictionary<Part, float>();
        private readonly Dictionary<IntRect, float> _cachedNetWeights = new Dictionary<IntRect, float>();

        #endregion
    }
}
