/*
 * Keeps a part manned up to its MinCrew and tracks which assigned crew have actually arrived. It
 * raises GainedMinCrew when arrivals reach MinCrew, LostMinCrew when they drop back below it, and
 * CrewmanLeft when an arrived crewman is unassigned. Each arriving crewman takes the nearest free
 * named crew location. That location's position, and its rotation where enforced, are mirrored
 * onto his apparent transform until he leaves and the location returns to the free list. While the
 * part's prerequisite isn't anticipated, the job wants no crew and both of its priorities are 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Halfling;
using Halfling.Geometry;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts.Crew;

namespace ZennoVik.Ships.Crew.Jobs
{
    internal class PartCrewJob : Job
    {
        private readonly PartCrew _partCrew;

        public event Action<Job, Crewman> CrewmanLeft;
        public event EventHandler<EventArgs> GainedMinCrew;
        public event EventHandler<EventArgs> LostMinCrew;

        /// <summary>
        /// Example with MinCrew 3: 0 assigned gives FirstCrewJobPriority, 1 gives
        /// AdditionalCrewJobPriority, and 2 gives FullCrewJobPriority for the slot that completes
        /// the crew. With MinCrew 1, the full-crew case is checked first, so it wins at 0.
        /// </summary>
        public override float AssignPriority
        {
            get
            {
                if (!_partCrew.IsPrerequisiteBeforeCrewingAnticipated)
                    return 0;

                if (AssignedCrew.Count == _partCrew.Rules.MinCrew - 1)
                    return _partCrew.Rules.FullCrewJobPriority;
                else if (AssignedCrew.Count == 0)
                    return _partCrew.Rules.FirstCrewJobPriority;
                else
                    return _partCrew.Rules.AdditionalCrewJobPriority;
            }
        }
        public override bool DesiresCrew
        {
            get
            {
                if (!_partCrew.IsPrerequisiteBeforeCrewingAnticipated) return false;
                return base.DesiresCrew;
            }
        }

        public ReadOnlyCollection<Crewman> ArrivedCrew { get; private set; }
        private readonly List<Crewman> _arrivedCrew = new List<Crewman>();

        private readonly List<CrewLocation> _unusedCrewLocations = new List<CrewLocation>();
        /// <summary>
        /// Maps each arrived crewman to the wrapper holding his crew location. Entries are removed
        /// when he is unassigned.
        /// </summary>
        private readonly Dictionary<Crewman, CrewLocationWrapper> _usedCrewLocations =
            new Dictionary<Crewman, CrewLocationWrapper>();


        public PartCrewJob(PartCrew partCrew)
            : base(partCrew.Rules.MinCrew, true)
        {
            if (partCrew == null)
                throw new ArgumentNullException("partCrew");

            _partCrew = partCrew;
            ArrivedCrew = _arrivedCrew.AsReadOnly();

            // Listens to its own unassign event so arrived-crew bookkeeping and crew locations are
            // released.
            CrewmanUnassigned += OnCrewmanUnassigned;

            if (partCrew.Rules.CrewLocations != null)
            {
                foreach (string name in partCrew.Rules.CrewLocations)
                {
                    // Names from the rules are looked up among the part's components and cast to
                    // CrewLocation.
                    CrewLocation loc = (CrewLocation)partCrew.Part.Components[name];
                    _unusedCrewLocations.Add(loc);
                }
            }
        }

        public override Destination? GetDestination(Crewman crewman)
        {
            if (crewman == null)
                throw new ArgumentNullException("crewman");
            if (!AssignedCrew.Contains(crewman))
                throw new InvalidOperationException("The specified crewman is not assigned to this job.");

            // Arrived crew have no destination and stay put.
            if (_arrivedCrew.Contains(crewman))
                return null;
            else
            {
                // If this crewman is in the rules, then use the specified destination.
                int index = AssignedCrew.IndexOf(crewman);

                // A crewman's position in AssignedCrew selects a fixed destination from the rules.
                // Crew beyond the array get a random point inset 0.01 inside the part's rect.
                if (_partCrew.Rules.CrewDestinations != null && index >= 0 && index < _partCrew.Rules.CrewDestinations.Length)
                    return _partCrew.Part.TransformPointFromRules(_partCrew.Rules.CrewDestinations[index]);
                else
                {
                    IntRect rect = _partCrew.Part.Rect;
                    return new Vector2D(App.Rand.Single(rect.Left + 0.01f, rect.Right - 0.01f),
                                        App.Rand.Single(rect.Top + 0.01f, rect.Bottom - 0.01f));
                }
            }
        }

        public override IntRect GetSearchOrigin()
        {
            return _partCrew.Part.Rect;
        }

        /// <summary>
        /// Counts the crewman being considered, so it mirrors AssignPriority shifted by one. With
        /// MinCrew 3: 3 assigned gives Full, 2 gives Additional, and 0 or 1 gives First. Taking a
        /// crewman away is valued like refilling his slot.
        /// </summary>
        public override float GetUnassignPriorityFor(Crewman crewman)
        {
            if (!_partCrew.IsPrerequisiteBeforeCrewingAnticipated)
                return 0;

            if (AssignedCrew.Count == _partCrew.Rules.MinCrew)
                return _partCrew.Rules.FullCrewJobPriority;
            else if (AssignedCrew.Count <= 1)
                return _partCrew.Rules.FirstCrewJobPriority;
            else
                return _partCrew.Rules.AdditionalCrewJobPriority;
        }

        public override void WriteTo(GenericSerialWriter writer)
        {
            base.WriteTo(writer);
            // Only arrived crew are saved here. Reading replays OnArrived for each one, which
            // rebuilds crew locations and refires GainedMinCrew.
            writer.Write("ArrivedCrew", _arrivedCrew, false);
        }

        public override void ReadFrom(GenericSerialReader reader)
        {
            base.ReadFrom(reader);

            Crewman[] arrivedCrew = reader.Read<Crewman[]>("ArrivedCrew", false);
            foreach (Crewman crewman in arrivedCrew)
                OnArrived(crewman);
        }


        protected override void OnArrived(Crewman crewman)
        {
            _arrivedCrew.Add(crewman);

            // Fires only when the count reaches MinCrew exactly, not for crew beyond it.
            if (_arrivedCrew.Count == _partCrew.Rules.MinCrew)
                InvokeGainedMinCrew();

            // If crew locations have been specified, assign an unused one to the crewman.
            CrewLocation loc = GetBestCrewLocation(crewman.Location);
            // Null when no locations are configured or all are taken; the crewman then keeps his
            // own transform.
            if (loc != null)
            {
                _unusedCrewLocations.Remove(loc);
                _usedCrewLocations.Add(crewman, new CrewLocationWrapper(crewman, loc));
            }
        }

        private void OnCrewmanUnassigned(Job job, Crewman crewman)
        {
            // Crew who were assigned but never arrived hold no location and raise no events.
            if (_arrivedCrew.Remove(crewman))
            {
                // If crew location was occupied release it.
                CrewLocationWrapper wrapper;
                if (_usedCrewLocations.TryGetValue(crewman, out wrapper))
                {
                    _usedCrewLocations.Remove(crewman);
                    wrapper.Destroy(this);
                }

                InvokeCrewmanLeft(crewman);

                // Fires on the step from MinCrew down to MinCrew - 1.
                if (_arrivedCrew.Count == _partCrew.Rules.MinCrew - 1)
                    InvokeLostMinCrew();
            }
        }


        /// <summary>
        /// Picks the unused location nearest by squared distance. Because the comparison is strict,
        /// the earlier location in the list wins a tie. Returns null when the list is empty.
        /// </summary>
        private CrewLocation GetBestCrewLocation(Vector2D loc)
        {
            float smallest = float.MaxValue;
            CrewLocation smallestLoc = null;

            foreach (CrewLocation crewLoc in _unusedCrewLocations)
            {
                float dist = crewLoc.Location.DistanceSquaredTo(loc);
                if (dist < smallest)
                {
                    smallest = dist;
                    smallestLoc = crewLoc;
                }
            }

            return smallestLoc;
        }


        private void InvokeCrewmanLeft(Crewman crewman)
        {
            if (CrewmanLeft != null)
                CrewmanLeft(this, crewman);
        }

        private void InvokeGainedMinCrew()
        {
            if (GainedMinCrew != null)
                GainedMinCrew(this, EventArgs.Empty);
        }

        private void InvokeLostMinCrew()
        {
            if (LostMinCrew != null)
                LostMinCrew(this, EventArgs.Empty);
        }


        /// <summary>
        /// While it exists, it keeps the crewman's apparent location, and rotation if enforced,
        /// pinned to a crew location as that location moves.
        /// </summary>
        private class CrewLocationWrapper
        {
            private readonly Crewman _crewman;
            private readonly CrewLocation _crewLoc;

            public CrewLocationWrapper(Crewman crewman, CrewLocation crewLoc)
            {
                _crewman = crewman;
                _crewLoc = crewLoc;

                _crewman.OverrideApparentLocation = _crewLoc.Location;
                _crewLoc.LocationChanged += OnLocationChanged;

                if (_crewLoc.Rules.EnforceRotation)
                {
                    _crewman.OverrideApparentRotation = _crewLoc.Rotation;
                    _crewLoc.RotationChanged += OnRotationChanged;
                }
            }

            /// <summary>
            /// Undoes the overrides and subscriptions made in the constructor, then returns the
            /// location to the owning job's free list.
            /// </summary>
            public void Destroy(PartCrewJob pcj)
            {
                _crewman.OverrideApparentLocation = null;
                _crewLoc.LocationChanged -= OnLocationChanged;

                if (_crewLoc.Rules.EnforceRotation)
                {
                    _crewman.OverrideApparentRotation = null;
                    _crewLoc.RotationChanged -= OnRotationChanged;
                }

                pcj._unusedCrewLocations.Add(_crewLoc);
            }


            private void OnLocationChanged(object sender, EventArgs e)
            {
                _crewman.OverrideApparentLocation = _crewLoc.Location;
            }

            private void OnRotationChanged(object sender, EventArgs e)
            {
                _crewman.OverrideApparentRotation = _crewLoc.Rotation;
            }
        }
    }
}
