using System;
using System.Collections;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts.Crew;

namespace ZennoVik.Ships.Crew.Jobs
{
    /// <summary>
    /// Dispatches jobs to crew on a ship.
    /// </summary>
    class JobManager : ShipComponent, IEnumerable<Job>
    {
        public event Action<Job> JobAdded;
        public event Action<Job> JobRemoved;

        public int Count { get { return _jobs.Count; } }

        public CrewRules Rules { get { return Ship.Rules.Crew; } }

        private readonly LinkedList<Job> _jobs = new LinkedList<Job>();
        private readonly IdleJob _idleJob = new IdleJob();

        private float _accumulatedAssignments;

        public JobManager()
        {
            UpdateBucket = UpdateBuckets.Jobs;
        }

        /// <summary>
        /// Adds a job into the manager.
        /// </summary>
        /// <param name="job">The job to add.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="job"/> is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">If the job is already in a manager.</exception>
        public void AddJob(Job job)
        {
            // Error Checks
            if (job == null)
                throw new ArgumentNullException("job");
            if (job.Ship != null)
                throw new InvalidOperationException("The specified job already belongs to a ship.");

            _jobs.AddFirst(job);
            job.OnAdded(Ship);
            JobAdded?.Invoke(job);
        }

        /// <summary>
        /// Removes a job from the manager.
        /// </summary>
        /// <param name="job">The job to remove.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="job"/> is <c>null</c>.</exception>
        /// <exception cref="InvalidOperationException">If the job belongs to a different ship.</exception>
        public void RemoveJob(Job job)
        {
            // Error checks
            if (job == null)
                throw new ArgumentNullException("job");
            if (job.Ship != Ship)
                throw new InvalidOperationException("The specified job does not belong to the ship.");

            job.OnRemoving();
            _jobs.Remove(job);
            JobRemoved?.Invoke(job);
        }

        /// <summary>
        /// Notifies the info that an idle station has been added to the ship.
        /// </summary>
        /// <param name="station">The station to add.</param>
        public void AddIdleStation(CrewIdler station)
        {
            _idleJob.AddIdleStation(station);
        }

        /// <summary>
        /// Notifies the info that an idle station has been removed from the ship.
        /// </summary>
        /// <param name="station">The station to remove.</param>
        public void RemoveIdleStation(CrewIdler station)
        {
            _idleJob.RemoveIdleStation(station);
        }

        public IEnumerator<Job> GetEnumerator()
        {
            return _jobs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
        {
            // Error Checks
            if (writer == null)
                throw new ArgumentNullException("writer");

            base.WriteTo(writer, pt);

            // We don't need to write the "list" of jobs, as jobs get written by their associated components.
            // We still write the idle job though.
            _idleJob.WriteTo(writer.GetWriterAtPath("IdleJob"));
        }

        public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
        {
            // Error Checks
            if (reader == null)
                throw new ArgumentNullException("reader");

            base.ReadFrom(reader, pt);

            if (reader.HasValueAt("IdleJob"))
                _idleJob.ReadFrom(reader.GetReaderAtPath("IdleJob"));
        }

        protected override void OnComponentAttached(Node node)
        {
            AddJob(_idleJob);
        }

        protected override void Update(SceneRoot root)
        {
            if (Game.Clock.Paused)
                return;

            _accumulatedAssignments += (_jobs.Count * Rules.JobAssignmentRate) * (float) root.Clock.DeltaTime;
            while (_accumulatedAssignments >= 1)
            {
                // Job Scheduling!
                var jobNode = _jobs.First;
                _jobs.RemoveFirst();
                var job = jobNode.Value;
                int desiredCrewToAssign = job.DesiredCrew;
                if (desiredCrewToAssign > 0)
                {
                    float jobPriority = job.AssignPriority;

                    IntRect? searchOriginNullable = job.GetSearchOrigin();
                    if (searchOriginNullable.HasValue)
                    {
                        // Search from search origin
                        foreach (var node in Ship.Paths.SearchCrewFrom(searchOriginNullable.Value,
                            Rules.MaxCrewSearchIterations))
                        {
                            if (IsCrewmanAssignable(node, job, jobPriority))
                            {
                                node.Job?.UnassignCrewman(node);

                                job.AssignCrewman(node);

                                desiredCrewToAssign--;
                                if (desiredCrewToAssign <= 0)
                                    break;

                                // Recalculate in case this job changes its assign priority when new crewmen arrive
                                jobPriority = job.AssignPriority;
                            }
                        }

                        // Fallback: was there any crew that didn't get assigned because there were so many?
                        // This algorithm is O(number of crewmen needed * number of crewmen)
                        if (desiredCrewToAssign > 0 && Ship.Paths.DidReachMaxIterations)
                        {
                            foreach (var node in Ship.PathContiguity
                                .SearchCrewFrom(searchOriginNullable.Value.TopLeft, int.MaxValue))
                            {
                                if (IsCrewmanAssignable(node, job, jobPriority))
                                {
                                    node.Job?.UnassignCrewman(node);

                                    job.AssignCrewman(node);

                                    desiredCrewToAssign--;
                                    if (desiredCrewToAssign <= 0)
                                        break;

                                    // Recalculate in case this job changes its assign priority when new crewmen arrive
                                    jobPriority = job.AssignPriority;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No search origin - just look through all crewmen directly
                        int crewCount = Ship.Crew.Count;
                        int offset = Halfling.App.Rand.Int32(0, crewCount);
                        for (int i = 0; i < crewCount; i++)
                        {
                            int j = (i + offset) % crewCount;
                            var crew = Ship.Crew[j];
                            if (IsCrewmanAssignable(crew, job, jobPriority))
                            {
                                crew.Job?.UnassignCrewman(crew);

                                job.AssignCrewman(crew);

                                desiredCrewToAssign--;
                                if (desiredCrewToAssign <= 0)
                                    break;

                                // Recalculate in case this job changes its assign priority when new crewmen arrive
                                jobPriority = job.AssignPriority;
                            }
                        }
                    }
                }
                _jobs.AddLast(jobNode);

                _accumulatedAssignments -= 1;
            }
        }

        private bool IsCrewmanAssignable(Crewman crewman, Job job, float jobPriority)
        {
            var crewJob = crewman.Job;
            return crewJob == null || (crewJob != job && crewJob.Ship == Ship
                && crewman.UnassignJobPriority < jobPriority);
        }
    }
}
