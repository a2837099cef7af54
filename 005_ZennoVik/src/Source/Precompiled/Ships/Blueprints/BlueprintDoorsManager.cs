/*
 * Keeps the blueprint's door locations on top of the shared door manager, using the ship's
 * blueprint parts, and tracks which blueprint doors have no physical door at the same place.
 * Changes go through AddBlueprintDoor and RemoveBlueprintDoor. Each one checks ownership, can push
 * the inverse step onto the blueprint undo history, sends the change to other peers by RPC unless
 * localOnly is set, and can ask the ship to rebuild its physical parts to match. The unmatched set
 * is updated by handlers on the blueprint's own door events and on the physical door events, which
 * are hooked only once the ship raises ComponentsCreated. Save data and serialization carry only
 * door locations and replay them locally, with no undo and no matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Network.Rpc;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Blueprints
{
	using Parts.Doors;

	internal class BlueprintDoorsManager : CommonBaseDoorsManager<BlueprintDoor, BlueprintPart>
	{
		/// <summary>
		/// Blueprint door locations with no physical door there, kept current only by the four door
		/// event handlers below.
		/// </summary>
		private readonly HashSet<DoorLocation> _unmatchedDoors = new HashSet<DoorLocation>();
		public ICollection<DoorLocation> UnmatchedDoors { get; private set; }
		/// <summary>
		/// True only when both sides agree: every blueprint door has a physical door, and the
		/// physical manager reports no unmatched doors of its own.
		/// </summary>
		public bool MatchesPhysical { get { return (_unmatchedDoors.Count == 0 && Ship.Doors.UnmatchedDoors.Count == 0); } }


		public BlueprintDoorsManager(Ship ship)
			: base(ship.BlueprintParts, true)
		{
			UnmatchedDoors = _unmatchedDoors.AsReadOnly();

			// Physical door subscriptions are deferred to ComponentsCreated, so physical changes
			// before that event do not touch the unmatched set.
			ship.ComponentsCreated += OnShipComponentsCreated;
			DoorAdded += OnBlueprintDoorAdded;
			DoorRemoving += OnBlueprintDoorRemoving;
		}


		public void LoadSaveData(DoorLocation[] saveData, bool undoable, bool matchPhysical)
		{
			if (saveData == null) throw new ArgumentNullException("saveData");

			foreach (DoorLocation doorLoc in saveData)
			{
				// Locations that are already taken, or not allowed by the current parts, are
				// skipped here instead of making AddBlueprintDoor throw.
				if (!CanAddDoorAt(doorLoc))
					continue;

				// With localOnly set to true, loading needs no ownership and sends no RPC.
				AddBlueprintDoor(doorLoc, undoable, matchPhysical, true);
			}
		}

		public DoorLocation[] GetSaveData()
		{
			return this.ToArray();
		}


		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			base.WriteTo(writer, pt);

			writer.Write("BlueprintDoors", this.ToArray());
		}
		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			base.ReadFrom(reader, pt);

			DoorLocation[] doorLocs = reader.Read<DoorLocation[]>("BlueprintDoors");
			// Unlike LoadSaveData, there is no CanAddDoorAt check here, so a taken or disallowed
			// location makes AddBlueprintDoor throw.
			foreach (DoorLocation doorLoc in doorLocs)
				AddBlueprintDoor(doorLoc, false, false, true);
		}


		public BlueprintDoor AddBlueprintDoor(DoorLocation doorLoc, bool undoable, bool matchPhysical, bool localOnly = false)
		{
			if (!localOnly && !IsOwned)
				throw new InvalidOperationException("Cannot add a door to a non-owned ship.");
			if (!CanAddDoorAt(doorLoc))
				throw new InvalidOperationException("Attempting to build a door to a non-allowed location.");
			{
				// The callback runs after the door is stored but before DoorAdded fires. The undo
				// entry, a removal of the same location, is therefore on the history before any
				// listener reacts.
				BlueprintDoor door = AddDoor(doorLoc, () =>
				{
					if (undoable)
						Ship.BlueprintHistory.PushUndo(GetRemoveDoorAction(doorLoc, matchPhysical));
				});

				if (!localOnly)
					_addBlueprintDoorRpc.Invoke(doorLoc, undoable, RpcReceivers.Others);
				if (matchPhysical)
					Ship.MatchPhysicalToBlueprints(localOnly);
				return door;
			}
		}

		public void RemoveBlueprintDoor(DoorLocation doorLoc, bool undoable, bool matchPhysical, bool localOnly = false)
		{
			if (!localOnly && !IsOwned)
				throw new InvalidOperationException("Cannot remove a door from a non-owned ship.");

			// The location must already hold a door, because the base removal looks it up directly
			// rather than checking first.
			RemoveDoor(doorLoc, () =>
			{
				if (undoable)
					Ship.BlueprintHistory.PushUndo(GetAddDoorAction(doorLoc, matchPhysical));
			});

			if (!localOnly)
				_removeBlueprintDoorRpc.Invoke(doorLoc, undoable, RpcReceivers.Others);
			if (matchPhysical)
				Ship.MatchPhysicalToBlueprints(localOnly);
		}

		public void MatchToPhysical(bool undoable, bool localOnly = false)
		{
			// The set is copied because each removal fires DoorRemoving, which deletes from
			// _unmatchedDoors during the loop.
			foreach (DoorLocation doorLoc in new List<DoorLocation>(_unmatchedDoors))
				RemoveBlueprintDoor(doorLoc, undoable, false, localOnly);

			foreach (DoorLocation doorLoc in new List<DoorLocation>(Ship.Doors.UnmatchedDoors))
			{
				// A physical door that the blueprint parts do not allow is left without a
				// blueprint door.
				if (CanAddDoorAt(doorLoc))
					AddBlueprintDoor(doorLoc, undoable, false, localOnly);
			}
		}


		private void OnShipComponentsCreated(object sender, EventArgs e)
		{
			Ship.Doors.DoorAdded += OnPhysicalDoorAdded;
			Ship.Doors.DoorRemoving += OnPhysicalDoorRemoving;
		}

		private void OnPhysicalDoorAdded(DoorLocation doorLoc)
		{
			_unmatchedDoors.Remove(doorLoc);
		}

		private void OnPhysicalDoorRemoving(DoorLocation doorLoc)
		{
			// This fires before the physical door goes away, and only locations that also hold a
			// blueprint door become unmatched.
			if (HasDoorAt(doorLoc))
				_unmatchedDoors.Add(doorLoc);
		}

		private void OnBlueprintDoorAdded(DoorLocation doorLoc)
		{
			// This runs after the door is in the blueprint; with no physical door there yet, the
			// location counts as unmatched.
			if (!Ship.Doors.HasDoorAt(doorLoc))
				_unmatchedDoors.Add(doorLoc);
		}

		private void OnBlueprintDoorRemoving(DoorLocation doorLoc)
		{
			_unmatchedDoors.Remove(doorLoc);
		}


		protected override BlueprintDoor CreateDoorObject(DoorLocation doorLoc)
		{
			return new BlueprintDoor(doorLoc, Ship);
		}

		/// <summary>
		/// Running the action adds the door without pushing undo and returns the matching removal,
		/// so undo and redo keep alternating. For example, undoing an add at L removes L and yields
		/// Add(L) for redo.
		/// </summary>
		private ReversibleAction GetAddDoorAction(DoorLocation doorLoc, bool matchPhysical)
		{
			return new ReversibleAction(() =>
			{
				// localOnly keeps its default of false, so undo and redo steps require ownership
				// and are sent to peers.
				AddBlueprintDoor(doorLoc, false, matchPhysical);
				return GetRemoveDoorAction(doorLoc, matchPhysical);
			});
		}

		private ReversibleAction GetRemoveDoorAction(DoorLocation doorLoc, bool matchPhysical)
		{
			return new ReversibleAction(() =>
			{
				RemoveBlueprintDoor(doorLoc, false, matchPhysical);
				return GetAddDoorAction(doorLoc, matchPhysical);
			});
		}


		[RpcInvoker("AddBlueprintDoorRpc")]
		private readonly RpcActionInvoker<DoorLocation, bool> _addBlueprintDoorRpc;
		/// <summary>
		/// Only the owner may invoke this; it applies the change locally, with no RPC echo and no
		/// physical matching.
		/// </summary>
		[Rpc(Accessibility = RpcAccessibility.OwnerOnly)]
		private void AddBlueprintDoorRpc(DoorLocation doorLoc, bool undoable)
		{
			AddBlueprintDoor(doorLoc, undoable, false, true);
		}

		[RpcInvoker("RemoveBlueprintDoorRpc")]
		private readonly RpcActionInvoker<DoorLocation, bool> _removeBlueprintDoorRpc;
		[Rpc(Accessibility = RpcAccessibility.OwnerOnly)]
		private void RemoveBlueprintDoorRpc(DoorLocation doorLoc, bool undoable)
		{
			RemoveBlueprintDoor(doorLoc, undoable, false, true);
		}
	}
}
