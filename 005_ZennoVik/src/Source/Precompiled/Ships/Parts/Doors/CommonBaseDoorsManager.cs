/*
 * Keeps one door per location on top of a parts manager. It also provides placement checks, lookup
 * by cell and travel direction, a running total cost, and paired before and after events.
 * Subclasses supply the door object and call AddDoor or RemoveDoor. Each of these raises the
 * specific and then the general "changing" event, updates the dictionary and cost, runs an
 * optional callback, and raises the "changed" events. Enumerating the manager yields the door
 * locations.
 */
using System;
using System.Collections.Generic;

namespace ZennoVik.Ships.Parts.Doors
{
	internal abstract class CommonBaseDoorsManager<TDoor, TPart> : ShipComponent, IEnumerable<DoorLocation>
		where TDoor : CommonBaseDoor
		where TPart : CommonBasePart
	{
		private readonly CommonBasePartsManager<TPart> _parts;
		private readonly Dictionary<DoorLocation, TDoor> _doors =
			new Dictionary<DoorLocation, TDoor>();

		public event Action<DoorLocation> DoorAdding;
		public event Action<DoorLocation> DoorAdded;
		public event Action<DoorLocation> DoorRemoving;
		public event Action<DoorLocation> DoorRemoved;
		public event EventHandler<EventArgs> DoorsChanging;
		public event EventHandler<EventArgs> DoorsChanged;

		public int Count
		{
			get { return _doors.Count; }
		}

		/// <summary>
		/// Raised or lowered by the current Rules.Cost on each add and remove.
		/// </summary>
		public int TotalCost { get; private set; }

		public DoorRules Rules
		{
			get { return Ship.Rules.Doors; }
		}

		public TDoor this[DoorLocation doorLoc]
		{
			get
			{
				TDoor door;
				// A location with no door gives null rather than throwing.
				return _doors.TryGetValue(doorLoc, out door) ? door : null;
			}
		}


		protected CommonBaseDoorsManager(CommonBasePartsManager<TPart> parts, bool enableNetworking = false)
			: base(enableNetworking)
		{
			if (parts == null) throw new ArgumentNullException("parts");

			_parts = parts;
		}


		/// <summary>
		/// A door spans the edge between Cell and OppositeCell. Placing one needs a free location,
		/// two different parts in those cells, a wall between them, and both parts' rules allowing
		/// a door toward the other cell.
		/// </summary>
		public bool CanAddDoorAt(DoorLocation doorLoc)
		{
			if (HasDoorAt(doorLoc))
				return false;

			TPart partA = _parts[doorLoc.Cell];
			TPart partB = _parts[doorLoc.OppositeCell];
			// An empty cell comes back from the parts indexer as null, and two cells of the same
			// part need no door.
			if (partA == null || partB == null || partA == partB)
				return false;
			if (!partA.Rules.IsWalled && !partB.Rules.IsWalled && partA.Rules.IsExternal == partB.Rules.IsExternal)
				return false;

			return partA.AllowsDoorAt(doorLoc.OppositeCell) && partB.AllowsDoorAt(doorLoc.Cell);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		public IEnumerator<DoorLocation> GetEnumerator()
		{
			return _doors.Keys.GetEnumerator();
		}

		public bool HasDoorAt(DoorLocation doorLoc)
		{
			return _doors.ContainsKey(doorLoc);
		}

		/// <summary>
		/// Doors sit on a cell's left edge (vertical) or top edge (horizontal), so Right and Down
		/// check the neighbour. From (3,5), Right checks a vertical door at (4,5) and Down a
		/// horizontal one at (3,6); other values return false.
		/// </summary>
		public bool HasDoorAt(Halfling.Geometry.IntVector2D cell, Crew.TravelDirection dir)
		{
			switch (dir)
			{
				case Crew.TravelDirection.Left:
					return HasDoorAt(new DoorLocation(cell, DoorOrientation.Vertical));

				case Crew.TravelDirection.Up:
					return HasDoorAt(new DoorLocation(cell, DoorOrientation.Horizontal));

				case Crew.TravelDirection.Right:
					return HasDoorAt(new DoorLocation(
						new Halfling.Geometry.IntVector2D(cell.X + 1, cell.Y), DoorOrientation.Vertical));

				case Crew.TravelDirection.Down:
					return HasDoorAt(new DoorLocation(
						new Halfling.Geometry.IntVector2D(cell.X, cell.Y + 1), DoorOrientation.Horizontal));
			}
			return false;
		}


		protected TDoor AddDoor(DoorLocation doorLoc, Action onAddedBeforeEvents = null)
		{
			// The Adding events fire before any change, so a throwing handler leaves no door
			// added.
			InvokeDoorAdding(doorLoc);
			{
				TDoor door = CreateDoorObject(doorLoc);
				// Dictionary.Add throws on a duplicate location after the Adding events have
				// fired; CanAddDoorAt is the check that avoids this.
				_doors.Add(doorLoc, door);
				TotalCost += Rules.Cost;

				if (onAddedBeforeEvents != null)
					onAddedBeforeEvents();

				InvokeDoorAdded(doorLoc);
				return door;
			}
		}

		protected void RemoveDoor(DoorLocation doorLoc, Action onRemovedBeforeEvents = null)
		{
			InvokeDoorRemoving(doorLoc);
			{
				// The Removing events fire first, and the location must hold a door, because the
				// indexer lookup throws for an absent key.
				TotalCost -= Rules.Cost;
				TDoor door = _doors[doorLoc];
				_doors.Remove(doorLoc);
				// The door is notified only after it has left the dictionary.
				door.OnRemoved();

				if (onRemovedBeforeEvents != null)
					onRemovedBeforeEvents();

				InvokeDoorRemoved(doorLoc);
			}
		}

		protected abstract TDoor CreateDoorObject(DoorLocation doorLoc);


		private void InvokeDoorAdding(DoorLocation doorLoc)
		{
			// The specific event fires before the general DoorsChanging, and each event is skipped
			// when it has no subscribers.
			if (DoorAdding != null)
				DoorAdding(doorLoc);

			if (DoorsChanging != null)
				DoorsChanging(this, EventArgs.Empty);
		}

		private void InvokeDoorAdded(DoorLocation doorLoc)
		{
			if (DoorAdded != null)
				DoorAdded(doorLoc);

			if (DoorsChanged != null)
				DoorsChanged(this, EventArgs.Empty);
		}

		private void InvokeDoorRemoving(DoorLocation doorLoc)
		{
			if (DoorRemoving != null)
				DoorRemoving(doorLoc);

			if (DoorsChanging != null)
				DoorsChanging(this, EventArgs.Empty);
		}

		private void InvokeDoorRemoved(DoorLocation doorLoc)
		{
			if (DoorRemoved != null)
				DoorRemoved(doorLoc);

			if (DoorsChanged != null)
				DoorsChanged(this, EventArgs.Empty);
		}
	}
}
