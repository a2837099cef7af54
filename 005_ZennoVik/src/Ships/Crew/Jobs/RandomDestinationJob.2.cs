/*
 * Idle wandering job: while the ship has any crew, it sends a crewman to a random part contiguous
 * with the one he is in. Its assign and unassign priorities are both float.MinValue. Under
 * JobManager's strict comparison, any job with a higher priority can take its crew, and it can
 * pull away only idle crew.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Crew.Jobs
{
    internal class RandomDestinationJob : Job
    {
        public override float AssignPriority => float.MinValue;
        public override bool DesiresCrew => (Ship.Crew.Count > 0);

        /// <summary>
        /// Scratch list reused between calls and cleared after each pick.
        /// </summary>
        private readonly List<Part> _tempPartsList = new List<Part>();


        public RandomDestinationJob()
            : base(int.MaxValue, false)
        {
        }

        public override Destination? GetDestination(Crewman crewman)
        {
            Part currentPart = crewman.CurrentPart;
            // Crew outside any part get no destination.
            if (currentPart == null)
                return null;

            // Find all contiguous parts.
            _tempPartsList.AddRange(Ship.PathContiguity.SearchPartsFrom(currentPart, int.MaxValue));

            if (_tempPartsList.Count == 0)
                return null;

            // Select one randomly.
            currentPart = App.Rand.SelectElement(_tempPartsList);
            _tempPartsList.Clear();
            return currentPart.Rect;
        }

        public override IntRect GetSearchOrigin()
        {
            if (Ship.Crew.Count > 0)
            {
                int i = App.Rand.Int32(0, Ship.Crew.Count - 1);
                Crewman crewMember = Ship.Crew[i];

                if (crewMember.CurrentPart != null)
                    return crewMember.CurrentPart.Rect;
            }

            // Returned when the ship has no crew, or when the chosen crewman is not in a part.
            return IntRect.Zero;
        }

        public override float GetUnassignPriorityFor(Crewman crewman)
        {
            return float.MinValue;
        }
    }
}
