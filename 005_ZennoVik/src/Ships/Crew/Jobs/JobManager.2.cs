/*
 * Holds the ship's jobs and, on each unpaused update on the owning side, works through them in
 * turn. Up to MaxJobAssignmentsPerFrame jobs are taken from the front of the list. Each job that
 * wants crew gets at most one crewman, and each job is then moved to the back so later frames
 * reach the rest. Crew are searched outward from each job's search origin: first by a capped path
 * search, then by an uncapped contiguity search if the capped one hit its limit. A crewman already
 * busy elsewhere is taken only when his current job's unassign priority is below the new job's
 * assign priority. A built-in random-destination job is added on attach and saved under its own
 * path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Crew.Jobs
{
    internal class JobManager : ShipComponent, IEnumerable<Job>
    {
        public event Action<Job> JobAdded;
        public event Action<Job> JobRemoved;

        public int Count => _jobs.Count;
        public CrewRules Rules => Ship.Rules.Crew;

        /// <summary>
        /// A linked list lets the loop in Update move a node from the front to the back without
        /// allocating.
        /// </summary>
        private readonly LinkedList<Job> _jobs = new LinkedList<Job>();
        private readonly RandomDestinationJob _randomDestJob = new RandomDestinationJob();


        public JobManager()
            : base(true)
        {
            UpdateBucket = 9;
        }


        public void AddJob(Job job)
        {
            if (job == null)
                throw new ArgumentNullException("job");
            // A job can belong to only one ship. OnAdded runs after the job is in the list, and
            // before listeners hear of it.
            if (job.Ship != null)
                throw new InvalidOperationException("The specified job already belongs to a ship.");

            _jobs.AddLast(job);
            job.OnAdded(Ship);
            InvokeJobAdded(job);
        }

        public void RemoveJob(Job job)
        {
            if (job == null)
                throw new ArgumentNullException("job");
            if (job.Ship != Ship)
                throw new InvalidOperationException("The specified job does not belong to the ship.");

            // OnRemoving runs while the job is still listed and attached; listeners are told only
            // after the job is removed.
            job.OnRemoving();
            _jobs.Remove(job);
            InvokeJobRemoved(job);
        }

        public IEnumerator<Job> GetEnumerator() => _jobs.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public override void WriteTo(GenericSerialWriter writer, Halfling.Serialization.ProgressTracker pt = null)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            base.WriteTo(writer, pt);
            // Besides the base data, only the built-in random-destination job is written, under
            // "RandomDestJob".
            _randomDestJob.WriteTo(writer.GetWriterAtPath("RandomDestJob"));
        }

        public override void ReadFrom(GenericSerialReader reader, Halfling.Serialization.ProgressTracker pt = null)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            base.ReadFrom(reader, pt);
            _randomDestJob.ReadFrom(reader.GetReaderAtPath("RandomDestJob"));
        }


        protected override void OnComponentAttached(Node node)
        {
            RegisterRpcsFor(_randomDestJob, "RandomDestJob.");
            // The job is registered for RPCs with a matching prefix before it enters the list.
            AddJob(_randomDestJob);
        }

        protected override void Update(SceneRoot root)
        {
            if (GameRoot.Clock.Paused)
                return;

            if (!IsOwned)
                return;

            // Get the first X jobs and assign them to nearby crew.
            int assignmentCount = Rules.MaxJobAssignmentsPerFrame;

            // The count limits visits, not distinct jobs. With a limit of 5 and 2 jobs, the loop
            // runs 5 times, so one job is visited three times and the other twice.
            while (assignmentCount-- > 0 && _jobs.Count > 0)
            {
                LinkedListNode<Job> node = _jobs.First;
                Job job = node.Value;

                _jobs.RemoveFirst();

                float jobPriority = job.AssignPriority;

                // Jobs that want no crew are still rotated to the back.
                if (job.DesiresCrew)
                {
                    IntRect searchOrigin = job.GetSearchOrigin();
                    Crewman crewman = FindAvailableCrewman(searchOrigin, job, jobPriority);

                    if (crewman != null)
                    {
                        // The crewman leaves his old job before joining the new one, so he is
                        // never on two jobs.
                        if (crewman.Job != null)
                            crewman.Job.UnassignCrewman(crewman, false);

                        job.AssignCrewman(crewman, false);
                    }
                }

                // Re-adds the same node taken off the front.
                _jobs.AddLast(node);
            }
        }


        private Crewman FindAvailableCrewman(IntRect searchOrigin, Job job, float jobPriority)
        {
            // Search parts from origin and find the first crewman that satisfies the search parameters.
            Crewman crewman =
                Ship.Paths.SearchCrewFrom(searchOrigin, Rules.MaxCrewSearchIterations)
                    .FirstOrDefault(c => IsCrewmanAssignable(c, job, jobPriority));

            // If we can't find any and the max path finding iterations was reached
            // do the contiguity check.
            if (crewman == null && Ship.Paths.DidReachMaxIterations)
            {
                // The fallback starts from the origin's top-left cell and has no iteration cap.
                return
                    Ship.PathContiguity.SearchCrewFrom(searchOrigin.TopLeft, int.MaxValue)
                        .FirstOrDefault(c => IsCrewmanAssignable(c, job, jobPriority));
            }

            return crewman;
        }

        private bool IsCrewmanAssignable(Crewman crewman, Job job, float jobPriority)
        {
            // A crewman is assignable if he is idle. A busy one qualifies only if his job is on
            // this ship, is not this same job, and values keeping him below jobPriority.
            return crewman.Job == null ||
                    (crewman.Job.Ship == Ship && crewman.Job != job && crewman.Job.GetUnassignPriorityFor(crewman) < jobPriority);
        }


        private void InvokeJobAdded(Job job)
        {
            if (JobAdded != null)
                JobAdded(job);
        }

        private void InvokeJobRemoved(Job job)
        {
            if (JobRemoved != null)
                JobRemoved(job);
        }
    }
}
