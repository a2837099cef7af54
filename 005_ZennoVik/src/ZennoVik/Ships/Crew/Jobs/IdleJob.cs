using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Pooling;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Crew;

namespace ZennoVik.Ships.Crew.Jobs
{
    /// <summary>
    /// A special job that never completes, and has crew going to some kind of idle station, like a desk or a bed.
    /// </summary>
    class IdleJob : Job
    {
        public override float AssignPriority { get { return -1000f; } }

        private readonly Dictionary<Crewman, CrewIdler> _stationByCrew = new Dictionary<Crewman, CrewIdler>();
        private readonly OrderedSet<CrewIdler> _availableStations = new OrderedSet<CrewIdler>((ci1, ci2) =>
        {
            return ci1.GetHashCode().CompareTo(ci2.GetHashCode());
        });

        public IdleJob()
            : base(int.MaxValue)
        {
            CrewmanAssigned += OnCrewmanAssigned;
            CrewmanUnassigned += OnCrewmanUnassigned;
        }

        /// <summary>
        /// Notifies the info that an idle station has been added to the ship.
        /// </summary>
        /// <param name="station">The station to add.</param>
        public void AddIdleStation(CrewIdler station)
        {
            // Error Checks
            if (station == null)
                throw new ArgumentNullException("station");

            _availableStations.Add(station);
        }

        /// <summary>
        /// Notifies the info that an idle station has been removed from the ship.
        /// </summary>
        /// <param name="station">The station to remove.</param>
        public void RemoveIdleStation(CrewIdler station)
        {
            // Error Checks
            if (station == null)
                throw new ArgumentNullException("station");

            while (station.AssignedCrew.Count > 0)
                UnassignCrewman(station.AssignedCrew[station.AssignedCrew.Count - 1]);

            _availableStations.Remove(station);
        }

        /// <summary>
        /// Gets where the crewman has to go for this job.
        /// </summary>
        /// <param name="crewman">The crewman to get the destination for.</param>
        /// <returns>The destination, or <c>null</c> if the crewman should just stand still.</returns>
        public override Destination? GetDestination(Crewman crewman)
        {
            if (_stationByCrew.TryGetValue(crewman, out CrewIdler ci))
            {
                float buffer = ci.Rules.Buffer;
                Rect inflatedRect = ((Rect)ci.Part.Rect).Inflate(-buffer, -buffer);
                return new Destination(Halfling.App.Rand.PointInRect(inflatedRect));
            }
            else
            {
                Part startPart = crewman.CurrentPart;
                if (startPart == null) return null;
                using (var parts = TempList<Part>.Alloc())
                {
                    parts.AddRange(Ship.PathContiguity.SearchPartsFrom(startPart, int.MaxValue));
                    if (parts.Count == 0) return null;
                    return Halfling.App.Rand.SelectElement(parts).Rect;
                }
            }
        }

        public override void UpdateDestinationOf(Crewman crewman, DestinationHandler destHandler)
        {
            if (!_stationByCrew.ContainsKey(crewman))
            {
                if (TryAssignToStation(crewman))
                {
                    destHandler.Destination = GetDestination(crewman);
                }
            }
        }

        /// <summary>
        /// Gets where to start searching for a suitable crewman.
        /// </summary>
        /// <returns>The search origin, or <c>null</c> if there's no origin.</returns>
        public override IntRect? GetSearchOrigin()
        {
            // No search origin - could be anywhere on the ship. Idle on!
            return null;
        }

        private void OnCrewmanAssigned(Job job, Crewman crewman)
        {
            TryAssignToStation(crewman);
        }

        private void OnCrewmanUnassigned(Job job, Crewman crewman)
        {
            if (!_stationByCrew.TryGetValue(crewman, out CrewIdler ci))
                return;

            // If there was room, i.e. only maxCrew - 1
            if (ci.AssignedCrew.Count == ci.Rules.MaxCrew)
                _availableStations.Add(ci);

            ci.AssignedCrew.Remove(crewman);
            _stationByCrew.Remove(crewman);
        }

        /// <summary>
        /// Attempts to assign the crewman to a station.
        /// </summary>
        /// <param name="crewman">The crewman to assign.</param>
        /// <returns>Whether the crewman was assigned to a station.</returns>
        private bool TryAssignToStation(Crewman crewman)
        {
            if (_availableStations.Count == 0)
                return false;

            // Try stations on the crewman's current part first
            var station = crewman.CurrentPart == null ? null : crewman.CurrentPart.GetComponent<CrewIdler>();
            if (station == null || station.AssignedCrew.Count >= station.Rules.MaxCrew)
                station = _availableStations[Halfling.App.Rand.Int32(0, _availableStations.Count - 1)]; // Else, take any

            station.AssignedCrew.Add(crewman);
            _stationByCrew.Add(crewman, station);
            if (station.AssignedCrew.Count >= station.Rules.MaxCrew)
                _availableStations.Remove(station);

            return true;
        }
    }
}
