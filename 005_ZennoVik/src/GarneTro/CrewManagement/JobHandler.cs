/*
 * Holds a crewman's current job and feeds its DestinationHandler from it. Update, called
 * repeatedly, drops the job through the local unassign RPC when the job is on another ship or no
 * longer valid for the crewman. It then asks the job for a destination when none is set, or lets
 * the job adjust the current one, and clears the destination when there is no job. Arrival is
 * reported to the job before the next destination is fetched, and an invalidated destination
 * unassigns the job.
 */
using System;
using Halfling.Network.Rpc;
using ZennoVik.Ships.Crew.Jobs;

namespace ZennoVik.Ships.Crew
{
	internal class JobHandler
	{
		private readonly Crewman _crewman;
		private readonly DestinationHandler _destHandler;
		
		public event EventHandler<EventArgs> JobAssigned;
		public event EventHandler<EventArgs> JobUnassigned;

		public Job Job { get; private set; }

		[RpcInvoker("UnassignLocalJobRpc")] private RpcActionInvoker _unassignLocalJobRpc;

		public JobHandler(Crewman crewman, DestinationHandler destHandler)
		{
			if (crewman == null) { throw new ArgumentNullException("crewman"); }
			if (destHandler == null) { throw new ArgumentNullException("destHandler"); }

			_crewman = crewman;
			_destHandler = destHandler;
			_destHandler.Arrived += OnArrived;
			_destHandler.Invalidated += OnDestinationInvalidated;
		}

		public void Update()
		{
			if (Job != null)
			{
				if (Job.Ship != _crewman.Ship || !Job.IsCurrentlyValidFor(_crewman))
				{
					_unassignLocalJobRpc.Invoke();
				}
			}

			// Job is checked again because the unassign above may already have cleared it.
			if (Job != null)
			{
				if (_destHandler.Destination == null)
				{
					_destHandler.Destination = Job.GetDestination(_crewman);
				}
				else
				{
					Job.UpdateDestinationOf(_crewman, _destHandler);
				}
			}
			else
			{
				_destHandler.Destination = null;
			}
		}

        public void OnAssigned(Job job)
        {
            if (job == null) { throw new ArgumentNullException("job"); }
            if (Job != null) { throw new InvalidOperationException("This crewman is already assigned to a job."); }

            Job = job;
            InvokeJobAssigned();
        }
		public void OnUnassigned()
		{
			if (Job == null) { throw new InvalidOperationException("This crewman is not assigned to a job."); }

			Job = null;
			// Clearing the destination also releases any path and unhooks the destination part.
			_destHandler.Destination = null;
            InvokeJobUnassigned();
		}

		private void OnArrived(object sender, EventArgs e)
		{
			// The job's arrival handling may unassign this crewman, so Job is tested again before
			// asking for the next destination.
			Job.OnCrewmanArrived(_crewman);
			if (Job != null)
			{
				_destHandler.Destination = Job.GetDestination(_crewman);
			}
			else
			{
				_destHandler.Destination = null;
			}
		}
		private void OnDestinationInvalidated(object sender, EventArgs e)
		{
			// A destination that became unreachable or unusable ends the job for this crewman.
			_unassignLocalJobRpc.Invoke();
		}

        [Rpc(Accessibility = RpcAccessibility.Local)]
        private void UnassignLocalJobRpc()
        {
			// A local removal fires the job's ItemRemoved handling, which notifies the crewman
			// through OnUnassigned.
			Job.UnassignCrewman(_crewman, true);
        }

		private void InvokeJobAssigned() { if (JobAssigned != null) { JobAssigned(this, EventArgs.Empty); } }
		private void InvokeJobUnassigned() { if (JobUnassigned != null) { JobUnassigned(this, EventArgs.Empty); } }
	}
}
