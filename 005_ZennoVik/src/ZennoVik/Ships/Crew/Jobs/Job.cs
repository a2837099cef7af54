using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Crew.Jobs
{
    /// <summary>
    /// Work to be propagated throughout the ship, generally tied to a <see cref="Parts.Part"/>.
    /// </summary>
    abstract class Job
    {
        #region Events

        public event EventHandler<EventArgs> AddedToShip;
        public event EventHandler<EventArgs> RemovingFromShip;

        public event Action<Job, Crewman> CrewmanAssigned;
        public event Action<Job, Crewman> CrewmanUnassigned;
        public event Action<Job, Crewman> CrewmanArrived;

        #endregion Events

        /// <summary>
        /// Gets the ship with which this job is associated.
        /// </summary>
        public Ship Ship { get; private set; }

        /// <summary>
        /// Gets the priority to assign to this job.
        /// </summary>
        public abstract float AssignPriority { get; }

        /// <summary>
        /// Gets the crewmen currently assigned to this job.
        /// </summary>
        public ReadOnlyCollection<Crewman> AssignedCrew { get; }

        private readonly List<Crewman> _assignedCrew = new List<Crewman>();
        private readonly int _maxCrew;

        /// <summary>
        /// Gets the number of crewmen this job wants.
        /// </summary>
        public virtual int DesiredCrew { get { return _maxCrew - _assignedCrew.Count; } }

        protected Job(int maxCrew)
        {
            _maxCrew = maxCrew;
            AssignedCrew = _assignedCrew.AsReadOnly();
        }

        /// <summary>
        /// Called when this job is added to a ship, to notify the job.
        /// </summary>
        /// <param name="ship">The ship this job was added to.</param>
        public void OnAdded(Ship ship)
        {
            Ship = ship;
            AddedToShip?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when this job is being removed from a ship, to notify the job.
        /// </summary>
        public void OnRemoving()
        {
            RemovingFromShip?.Invoke(this, EventArgs.Empty);
            Ship = null;
        }

        /// <summary>
        /// Gets whether the specified crewman's job assignment is still valid.
        /// </summary>
        /// <param name="crewman">The crewman to check.</param>
        /// <returns>Whether the job assignment is valid.</returns>
        public virtual bool IsCurrentlyValidFor(Crewman crewman)
        {
            return true;
        }

        /// <summary>
        /// Gets where the crewman has to go for this job.
        /// </summary>
        /// <param name="crewman">The crewman to get the destination for.</param>
        /// <returns>The destination, or <c>null</c> if the crewman should just stand still.</returns>
        public abstract Destination? GetDestination(Crewman crewman);

        /// <summary>
        /// Updates the destination for the specified crewman.
        /// </summary>
        /// <param name="crewman">The crewman to update the destination for.</param>
        /// <param name="destHandler">The destination handler to be associated with the crewman.</param>
        public virtual void UpdateDestinationOf(Crewman crewman, DestinationHandler destHandler)
        {
            if (crewman == null)
            {
                throw new ArgumentNullException("crewman");
            }

            if (destHandler == null)
            {
                throw new ArgumentNullException("destHandler");
            }
        }

        /// <summary>
        /// Gets where to start searching for a suitable crewman.
        /// </summary>
        /// <returns>The search origin, or <c>null</c> if there's no origin.</returns>
        public abstract IntRect? GetSearchOrigin();

        /// <summary>
        /// Called when a crewman assigned to this job arrives at their destination.
        /// </summary>
        /// <param name="crewman">The crewman that arrived.</param>
        public void OnCrewmanArrived(Crewman crewman)
        {
            // Error Checks
            if (crewman == null)
                throw new ArgumentNullException("crewman");

            OnArrived(crewman);
            CrewmanArrived?.Invoke(this, crewman);
        }

        /// <summary>
        /// Gets the current priority of having the specified crewman unassign from the job.
        /// </summary>
        /// <param name="crewman">The crewman to get the unassign priority for.</param>
        /// <returns>The current unassign priority for the crewman.</returns>
        public virtual float GetUnassignPriorityFor(Crewman crewman)
        {
            return AssignPriority;
        }

        /// <summary>
        /// Assigns a crewman to this job.
        /// </summary>
        /// <param name="crewman">The crewman to assign to this job.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="crewman"/> is <c>null</c>.</exception>
        public void AssignCrewman(Crewman crewman)
        {
            // Error Checks
            if (crewman == null)
                throw new ArgumentNullException("crewman");
            if (crewman.Job != null)
                throw new InvalidOperationException("The specified crewman already has a job.");

            _assignedCrew.Add(crewman);
            crewman.OnAssigned(this);

            CrewmanAssigned?.Invoke(this, crewman);
        }

        /// <summary>
        /// Unassigns a crewman from this job.
        /// </summary>
        /// <param name="crewman">The crewman to unassign from this job.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="crewman"/> is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">If the specified crewman is not assigned to this job.</exception>
        public void UnassignCrewman(Crewman crewman)
        {
            // Error Checks
            if (crewman == null)
                throw new ArgumentNullException("crewman");
            if (crewman.Job != this)
                throw new InvalidOperationException("The specified crewman is not assigned to this job.");

            _assignedCrew.Remove(crewman);
            crewman.OnUnassigned();

            CrewmanUnassigned?.Invoke(this, crewman);
        }

        /// <summary>
        /// Writes this job's serial representation to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        public virtual void WriteTo(GenericSerialWriter writer)
        {
            // Error Checks
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write("AssignedCrew", _assignedCrew);
        }

        /// <summary>
        /// Initializes this job from the specified serial reader.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        public virtual void ReadFrom(GenericSerialReader reader)
        {
            // Error Checks
            if (reader == null)
                throw new ArgumentNullException("reader");

            var assignedCrew = reader.Read<Crewman[]>("AssignedCrew");
            foreach (var crew in assignedCrew)
            {
                AssignCrewman(crew);
            }
        }

        /// <summary>
        /// Gets additional debug text for this job, for when a crewman assigned to it is selected.
        /// </summary>
        /// <param name="crewman">The crewman assigned to this job.</param>
        /// <returns>The additional debug text.</returns>
        public virtual string GetDebugText(Crewman crewman)
        {
            return $"{GetType().Name}\nUnassign Priority: {GetUnassignPriorityFor(crewman)}";
        }

        /// <summary>
        /// Gets a friendly string representation of this job.
        /// </summary>
        /// <returns>The friendly string representation of this job.</returns>
        public override string ToString()
        {
            return string.Format("{0}: {1}/{2} ({3})",
                GetType().Name, AssignedCrew.Count, AssignedCrew.Count + DesiredCrew, AssignPriority);
        }

        #region Virtuals

        /// <summary>
        /// Called when a crewman assigned to this job arrives at their destination. Derived classes
        /// can perform any crewman logic here.
        /// </summary>
        /// <param name="crewman">The crewman that arrived.</param>
        protected virtual void OnArrived(Crewman crewman)
        {
        }

        #endregion Virtuals
    }
}
