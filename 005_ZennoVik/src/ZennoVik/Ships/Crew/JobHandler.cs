namespace ZennoVik.Ships.Crew {
	using System;
	using ZennoVik.Ships.Crew.Jobs;
	using ZennoVik.Ships.Parts;

	/// <summary>A class to encapsulate the crewman's job business logic.</summary>
	internal class JobHandler {
		#region Events
		/// <summary>An event fired when the crewman is assigned to a job.</summary>
		public event EventHandler<EventArgs> JobAssigned;
		/// <summary>An event fired when the crewman is unassigned from the job.</summary>
		public event EventHandler<EventArgs> JobUnassigned;
		#endregion

		#region Private Members
		/// <summary>The crewman this job handler is part of.</summary>
		private readonly Crewman _crewman;
		/// <summary>The destination handler that helps to run this job.</summary>
		private readonly DestinationHandler _destHandler;
		#endregion

		#region Public Properties
		/// <summary>Gets the job this crewman is assigned to, if he is assigned to any job.</summary>
		public Job Job {
			get; private set;
		}
		#endregion

		#region Public Functions
		/// <summary>Creates a new <see cref="JobHandler"/> instance.</summary>
		/// <param name="crewman">The crewman this job handler is part of.</param>
		public JobHandler(Crewman crewman, DestinationHandler destHandler) {
			if (crewman == null) {
				throw new ArgumentNullException("crewman");
			}
			if (destHandler == null) {
				throw new ArgumentNullException("destHandler");
			}

			this._crewman = crewman;
			this._destHandler = destHandler;
			this._destHandler.Arrived += this.OnArrived;
			this._destHandler.Invalidated += this.OnDestinationInvalidated;
		}

		/// <summary>Runs this job on the crewman.</summary>
		public void Update() {
			// First validate that we're still assigned to our job if we have one
			if (this.Job != null && !(this.Job.Ship == this._crewman.Ship && this.Job.IsCurrentlyValidFor(this._crewman))) {
				this.Job.UnassignCrewman(this._crewman);
			}

			// Now make sure we have a destination
			// NOTE: If the job has no destination, as in return to station, we'll end up just having a null destination.
			if (this.Job != null && this._destHandler.Destination == null) {
				this._destHandler.Destination = this.Job.GetDestination(this._crewman);
			} else if (this.Job != null) {
				this.Job.UpdateDestinationOf(this._crewman, this._destHandler);
			} else {
				// No job to have a destination for
				this._destHandler.Destination = null;
			}
		}

		/// <summary>
		/// Called either from this crewman agreeing to a job or from the game logic manually forcing a crewman into a job.
		/// Fires the appropriate associated event as well.
		/// </summary>
		/// <param name="job">The job this crewman is being assigned to.</param>
		/// <exception cref="ArgumentNullException"><paramref name="job"/> is <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The crewman is already assigned to a job.</exception>
		public void OnAssigned(Job job) {
			if (job == null) {
				throw new ArgumentNullException("job");
			}
			if (this.Job != null) {
				throw new InvalidOperationException("This crewman is already assigned to a job.");
			}

			this.Job = job;
			this.JobAssigned?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Called when this crewman is unassigned from his job.  Removes the job reference and fires the appropriate event.</summary>
		/// <exception cref="InvalidOperationException">The crewman is not currently assigned to a job.</exception>
		public void OnUnassigned() {
			if (this.Job == null) {
				throw new InvalidOperationException("This crewman is not assigned to a job.");
			}

			this.Job = null;
			this._destHandler.Destination = null;

			this.JobUnassigned?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region Private Functions
		/// <summary>Called when the destination handler has arrived to where it was heading.</summary>
		/// <param name="sender">Unused.</param>
		/// <param name="e">Unused.</param>
		private void OnArrived(object sender, EventArgs e) {
			// Call the current job
			this.Job.OnCrewmanArrived(this._crewman);

			// Reset our destination to wherever the job wants us
			if (this.Job != null) {
				this._destHandler.Destination = this.Job.GetDestination(this._crewman);
			} else {
				// No job to have a destination for
				this._destHandler.Destination = null;
			}
		}

		/// <summary>Called when the destination has become invalidated.</summary>
		/// <param name="sender">Unused.</param>
		/// <param name="e">Unused.</param>
		private void OnDestinationInvalidated(object sender, EventArgs e) {
			this.Job.UnassignCrewman(this._crewman);
		}
		#endregion
	}
}
