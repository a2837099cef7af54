using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Halfling;
using Halfling.Geometry;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts.Crew;

namespace ZennoVik.Ships.Crew.Jobs
{
    /// <summary>
    /// A job that involves manning a <see cref="PartCrew"/> component.
    /// </summary>
    class PartCrewJob : Job
    {
        public event Action<Job, Crewman> CrewmanLeft;
        public event EventHandler<EventArgs> GainedMinCrew;
        public event EventHandler<EventArgs> LostMinCrew;

        public override float AssignPriority
        {
            get
            {
                if (!_partCrew.IsPrerequisiteBeforeCrewingAnticipated)
                    return 0;
                if (AssignedCrew.Count == _partCrew.Rules.MinCrew - 1)
                    return _partCrew.Rules.FullCrewJobPriority;
                if (AssignedCrew.Count == 0)
                    return _partCrew.Rules.FirstCrewJobPriority;
                return _partCrew.Rules.AdditionalCrewJobPriority;
            }
        }

        public override int DesiredCrew
        {
            get
            {
                // If we not necessarily expecting crew on this part, we don't need any,
                // even if we're under minCrew
                if (!_partCrew.IsPrerequisiteBeforeCrewingAnticipated)
                    return 0;

                return base.DesiredCrew;
            }
        }

        public ReadOnlyCollection<Crewman> ArrivedCrew { get; private set; }

        private readonly PartCrew _partCrew;

        private readonly List<Crewman> _arrivedCrew = new List<Crewman>();

        // CrewLocation bindings
        private readonly List<CrewLocation> _unusedCrewLocations = new List<CrewLocation>();
        private readonly Dictionary<Crewman, CrewLocationWrapper> _usedCrewLocations
            = new Dictionary<Crewman, CrewLocationWrapper>();

        public PartCrewJob(PartCrew partCrew)
            : base(partCrew.Rules.MinCrew)
        {
            // Error checks
            if (partCrew == null)
                throw new ArgumentNullException("partCrew");
            _partCrew = partCrew;

            ArrivedCrew = _arrivedCrew.AsReadOnly();

            CrewmanUnassigned += OnCrewmanUnassigned;

            if (partCrew.Rules.CrewLocations != null)
            {
                foreach (string cl in partCrew.Rules.CrewLocations)
                {
                    var crewLoc = (CrewLocation) partCrew.Part.Components[cl];
                    _unusedCrewLocations.Add(crewLoc);
                }
            }
        }

        /// <summary>
        /// Gets where a crewman assigned to this job should go.
        /// </summary>
        /// <param name="crewman">The crewman moving.</param>
        /// <returns>The destination, or <c>null</c> if the crewman can just stay idle.</returns>
        public override Destination? GetDestination(Crewman crewman)
        {
            // Error checks
            if (crewman == null)
                throw new ArgumentNullException("crewman");
            if (!AssignedCrew.Contains(crewman))
                throw new InvalidOperationException("The specified crewman is not assigned to this job.");

            // If the crewman is already at the part, we don't need to do anything, return immediately!
            if (_arrivedCrew.Contains(crewman))
                return null;

            int index = AssignedCrew.IndexOf(crewman);
            if (_partCrew.Rules.CrewDestinations != null
                && index >= 0
                && index < _partCrew.Rules.CrewDestinations.Length)
            {
                // Crew are seated specifically in their destinations - let's check the crewDest rules
                return _partCrew.Part.TransformPointFromRules(_partCrew.Rules.CrewDestinations[index]);
            }
            else
            {
                // Simply return a random point in the part rect
                var rect = _partCrew.Part.Rect;
                // Random crew positions should never be distinguishable by the player, so extend the
                // search to be edge to edge
                return new Vector2D(
                    Halfling.App.Rand.Single(rect.Left + 0.01f, rect.Right - 0.01f),
                    Halfling.App.Rand.Single(rect.Top + 0.01f, rect.Bottom - 0.01f));
            }
        }

        /// <summary>
        /// Gets where to start searching for a suitable crewman.
        /// </summary>
        /// <returns>The search origin, or <c>null</c> if there's no origin.</returns>
        public override IntRect? GetSearchOrigin()
        {
            return _partCrew.Part.Rect;
        }

        public override float GetUnassignPriorityFor(Crewman crewman)
        {
            // If we not necessarily expecting crew on this part, we don't need any
            if (!_partCrew.IsPrerequisiteBeforeCrewingAnticipated)
                return 0;

            if (AssignedCrew.Count == _partCrew.Rules.MinCrew)
                return _partCrew.Rules.FullCrewJobPriority;
            if (AssignedCrew.Count <= 1)
                return _partCrew.Rules.FirstCrewJobPriority;
            return _partCrew.Rules.AdditionalCrewJobPriority;
        }

        public override void WriteTo(GenericSerialWriter writer)
        {
            base.WriteTo(writer);
            writer.Write("ArrivedCrew", _arrivedCrew);
        }

        public override void ReadFrom(GenericSerialReader reader)
        {
            base.ReadFrom(reader);
            var arrivedCrew = reader.Read<Crewman[]>("ArrivedCrew");
            foreach (var crewman in arrivedCrew)
                OnArrived(crewman);
        }

        protected override void OnArrived(Crewman crewman)
        {
            _arrivedCrew.Add(crewman);

            if (_arrivedCrew.Count == _partCrew.Rules.MinCrew)
                GainedMinCrew?.Invoke(this, EventArgs.Empty);

            // Adapt the crewman to the best unused crew bind point
            var bindPoint = GetBestCrewLocation(crewman.Location);
            if (bindPoint != null)
            {
                _unusedCrewLocations.Remove(bindPoint);
                _usedCrewLocations.Add(crewman, new CrewLocationWrapper(crewman, bindPoint));
            }
        }

        private void OnCrewmanUnassigned(Job job, Crewman crewman)
        {
            if (_arrivedCrew.Remove(crewman))
            {
                // Any bound crewmen need to be unbound
                if (_usedCrewLocations.TryGetValue(crewman, out CrewLocationWrapper wrapper))
                {
                    _usedCrewLocations.Remove(crewman);
                    wrapper.Destroy(this);
                }

                CrewmanLeft?.Invoke(this, crewman);
                if (_arrivedCrew.Count == _partCrew.Rules.MinCrew - 1)
                    LostMinCrew?.Invoke(this, EventArgs.Empty);
            }
        }

        private CrewLocation GetBestCrewLocation(Vector2D loc)
        {
            // Get the nearest one
            float nearestDist = float.MaxValue;
            CrewLocation nearest = null;
            foreach (var cl in _unusedCrewLocations)
            {
                float dist = cl.Location.DistanceSquaredTo(loc);
                if (dist < nearestDist)
                {
                    nearestDist = dist;
                    nearest = cl;
                }
            }
            return nearest;
        }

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
