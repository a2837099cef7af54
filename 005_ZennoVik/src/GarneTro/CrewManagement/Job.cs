/*
 * Base for a unit of work that crewmen are assigned to on a ship. Membership lives in an RPC list;
 * whether a crewman is added locally or by request, the list's ItemAdded and ItemRemoved events
 * call the crewman's OnAssigned or OnUnassigned and then raise this job's own events. Arrival runs
 * OnArrivedRpc directly or through the RPC invoker when networked arrival is on. Subclasses supply
 * destinations, priorities and the search origin, and WriteTo and ReadFrom save and restore the
 * assigned crew.
 */
using System;
using System.Collections.ObjectModel;
using Halfling;
using Halfling.Geometry;
using Halfling.Network.Rpc;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Crew.Jobs
{
	abstract class Job
	{
		private readonly int _maxCrew;
		private readonly bool _networkedArrival;

		public event EventHandler<EventArgs> AddedToShip;
		public event EventHandler<EventArgs> RemovingFromShip;
		public event Action<Job, Crewman> CrewmanAssigned;
		public event Action<Job, Crewman> CrewmanUnassigned;
		public event Action<Job, Crewman> CrewmanArrived;

		public Ship Ship { get; private set; }
		public ReadOnlyCollection<Crewman> AssignedCrew { get; private set; }

		/// <summary>
		/// Compares against the list's current count, e.g. maxCrew 2 with one crewman assigned
		/// gives true and with two gives false.
		/// </summary>
		public virtual bool DesiresCrew { get { return _maxCrew > _assignedCrew.Count; } }

		[RpcObject] private readonly RpcList<Crewman> _assignedCrew = new RpcList<Crewman>(RpcAccessibility.Local);
		[RpcInvoker("OnArrivedRpc")] private RpcActionInvoker<Crewman> _onArrivedRpc;

		public abstract float AssignPriority { get; }


		protected Job(int maxCrew, bool networkedArrival = false)
		{
			_maxCrew = maxCrew;
			_networkedArrival = networkedArrival;

			// Subscribing here makes every later add or remove, local or requested, go through the
			// same crewman notification.
			AssignedCrew = _assignedCrew.BackingCollection.AsReadOnly();
			_assignedCrew.ItemAdded += OnCrewmanAssigned;
			_assignedCrew.ItemRemoved += OnCrewmanUnassigned;
		}


		public void OnAdded(Ship ship)
		{
			Ship = ship;
			InvokeAddedToShip();
		}
		public void OnRemoving()
		{
			// Raised while Ship is still set so handlers can reach the ship being left.
			InvokeRemovingFromShip();
			Ship = null;
		}

		public virtual bool IsCurrentlyValidFor(Crewman crewman) { return true; }
		public abstract Destination? GetDestination(Crewman crewman);
		/// <summary>
		/// The base only checks its arguments; JobHandler calls this on each update while the
		/// crewman already has a destination, letting subclasses adjust it.
		/// </summary>
		public virtual void UpdateDestinationOf(Crewman crewman, DestinationHandler destHandler)
		{
			if (crewman == null) { throw new ArgumentNullException("crewman"); }
			if (destHandler == null) { throw new ArgumentNullException("destHandler"); }
		}
        public void OnCrewmanArrived(Crewman crewman)
        {
			if (crewman == null) { throw new ArgumentNullException("crewman"); }

			// Networked arrival sends the call through the RPC invoker; otherwise the same handler
			// runs locally at once.
			if (_networkedArrival)
			{
				_onArrivedRpc.Invoke(crewman);
			}
			else
			{
				OnArrivedRpc(crewman);
			}
        }
		virtual protected void OnArrived(Crewman crewman) { }

		public void AssignCrewman(Crewman crewman, bool localOnly = false)
		{
			if (crewman == null) { throw new ArgumentNullException("crewman"); }
			// A crewman with any job, including this one, is rejected, so duplicate assignment
			// throws.
			if (crewman.Job != null) { throw new InvalidOperationException("The specified crewman already has a job."); }

			// A local add fires ItemAdded immediately; a request defers notification until the
			// list actually adds the crewman.
			if (localOnly)
			{
				_assignedCrew.AddLocal(crewman);
			}
			else
			{
				_assignedCrew.RequestAdd(crewman);
			}
		}
		public void UnassignCrewman(Crewman crewman, bool localOnly = false)
		{
			if (crewman == null) { throw new ArgumentNullException("crewman"); }
			// Only the crewman's current job may unassign it.
			if (crewman.Job != this) { throw new InvalidOperationException("The specified crewman is not assigned to this job."); }

			if (localOnly)
			{
				_assignedCrew.RemoveLocal(crewman);
			}
			else
			{
				_assignedCrew.RequestRemove(crewman);
			}
		}
		public abstract IntRect GetSearchOrigin();
		public abstract float GetUnassignPriorityFor(Crewman crewman);

		private void OnCrewmanAssigned(object sender, CollectionItemEventArgs<Crewman> e)
		{
			var crewman = e.Item;

			crewman.OnAssigned(this);
			InvokeCrewmanAssigned(crewman);
		}
		private void OnCrewmanUnassigned(object sender, CollectionItemEventArgs<Crewman> e)
		{
			var crewman = e.Item;

			crewman.OnUnassigned();
			InvokeCrewmanUnassigned(crewman);
		}

		public virtual void WriteTo(GenericSerialWriter writer)
		{
			if (writer == null) { throw new ArgumentNullException("writer"); }

			writer.Write("AssignedCrew", _assignedCrew.BackingCollection);
		}
		public virtual void ReadFrom(GenericSerialReader reader)
		{
			if (reader == null) { throw new ArgumentNullException("reader"); }

			// Restores each saved crewman with localOnly set, so no requests are sent; a crewman
			// that already has a job makes AssignCrewman throw.
			var assignedCrew = reader.Read<Crewman[]>("AssignedCrew");
			for (int i = 0; i < assignedCrew.Length; i++)
			{
				AssignCrewman(assignedCrew[i], true);
			}
		}

		/// <summary>
		/// The subclass OnArrived hook runs before the CrewmanArrived event is raised.
		/// </summary>
		[Rpc(Accessibility = RpcAccessibility.Local)]
		private void OnArrivedRpc(Crewman crewman)
		{
			OnArrived(crewman);
			InvokeCrewmanArrived(crewman);
		}

		private void InvokeAddedToShip() { if (AddedToShip != null) { AddedToShip(this, EventArgs.Empty); } }
		private void InvokeRemovingFromShip() { if (RemovingFromShip != null) { RemovingFromShip(this, EventArgs.Empty); } }
		private void InvokeCrewmanAssigned(Crewman crewman) { if (CrewmanAssigned != null) { CrewmanAssigned(this, crewman); } }
		private void InvokeCrewmanUnassigned(Crewman crewman) { if (CrewmanUnassigned != null) { CrewmanUnassigned(this, crewman); } }
		private void InvokeCrewmanArrived(Crewman crewman) { if (CrewmanArrived != null) { CrewmanArrived(this, crewman); } }
	}
}
