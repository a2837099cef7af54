using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using ZennoVik.Game;
using ZennoVik.Game.Gui;

namespace ZennoVik.Ships.Parts.Doors {
	/// <summary>
	/// A door on a <see cref="ZennoVik.Ships.Ship"/>.
	/// </summary>
	internal abstract class CommonBaseDoor : ShipComponent, IGameObjectToolTip {

		#region Properties

		/// <summary>
		/// Gets the location of this Door on the Ship.
		/// </summary>
		public DoorLocation Location { get; }

		/// <summary>
		/// Gets the center of this door, in local coordinates.
		/// </summary>
		public Vector2D LocalCenter {
			get { return Location.Center; }
		}

		/// <summary>
		/// Gets the center of this door, in world coordinates.
		/// </summary>
		public Vector2D WorldCenter {
			get { return Ship.TransformPointToWorld(LocalCenter); }
		}

		/// <summary>
		/// Gets the <see cref="DoorRules"/> for this door.
		/// </summary>
		public DoorRules Rules { get; }

		#endregion
		#region Constructors

		protected CommonBaseDoor(DoorRules rules, DoorLocation loc) {

			if(rules == null) {
				throw new ArgumentNullException("rules");
			}

			Location = loc;
			Rules = rules;
		}

		#endregion
		#region Casting

		public override string ToString() {
			return String.Format("{{{0}; Location={1}}}", Rules.IDString, Location);
		}

		#endregion
		#region IGameObjectToolTip Members

		string IGameObjectToolTip.ToolTipText {
			get { return Rules.GetTooltipText(); }
		}
		Halfling.Geometry.Rect IGameObjectToolTip.WorldRect {
			get {
				return Rect.CenteredOn(Ship.TransformPointToWorld(Location.Center), Vector2D.One);
			}
		}

		bool IGameObjectToolTip.IsValid {
			get {
				return Game != null;
			}
		}

		#endregion
	}

	/// <summary>
	/// A manager for the <see cref="CommonBaseDoor"/>s on a <see cref="ZennoVik.Ships.Ship"/>.
	/// </summary>
	internal abstract class CommonBaseDoorsManager<TDoor, TPart> : ShipComponent, IEnumerable<TDoor>
		where TDoor : CommonBaseDoor
		where TPart : CommonBasePart {

		#region Events

		/// <summary>
		/// Occurs when a Door is about to be added to this manager.
		/// </summary>
		public event Action<TDoor> DoorAdding;

		/// <summary>
		/// Occurs after a Door has been added to this manager.
		/// </summary>
		public event Action<TDoor> DoorAdded;

		/// <summary>
		/// Occurs when a Door is about to be removed from this manager.
		/// </summary>
		public event Action<TDoor> DoorRemoving;

		/// <summary>
		/// Occurs after a Door has been removed from this manager.
		/// </summary>
		public event Action<TDoor> DoorRemoved;

		/// <summary>
		/// Occurs when the Doors in this manager are about to change.
		/// </summary>
		public event EventHandler<EventArgs> DoorsChanging;

		/// <summary>
		/// Occurs when the Doors in this manager have changed.
		/// </summary>
		public event EventHandler<EventArgs> DoorsChanged;

		#endregion
		#region Fields

		private readonly CommonBasePartsManager<TPart> _parts;
		private readonly Dictionary<DoorLocation, TDoor> _doors = new Dictionary<DoorLocation, TDoor>();

		#endregion
		#region Properties

		/// <summary>
		/// Gets the number of <see cref="CommonBaseDoor"/>s this manager contains.
		/// </summary>
		public int Count {
			get {
				return _doors.Count;
			}
		}

		/// <summary>
		/// Gets the total money value of all of the Doors on this Ship, i.e. the sum of all of their individual Costs.
		/// </summary>
		public int TotalMoneyValue { get; private set; }

		#endregion
		#region Indexing

		public TDoor this[DoorLocation doorLoc] {
			get {
				TDoor door;
				if(_doors.TryGetValue(doorLoc, out door)) {
					return door;
				}
				return default(TDoor);
			}
		}

		#endregion
		#region Constructors

		protected CommonBaseDoorsManager(CommonBasePartsManager<TPart> parts) {

			if(parts == null) {
				throw new ArgumentNullException("parts");
			}

			_parts = parts;

		}

		#endregion
		#region Methods

		public bool CanAddDoorAt(DoorLocation doorLoc, bool allowOverwrite = false) {
			if(!allowOverwrite && HasDoorAt(doorLoc)) {
				return false;
			}

			TPart p1 = _parts[doorLoc.Cell];
			TPart p2 = _parts[doorLoc.OppositeCell];
			return PartRules.AllowsDoorBetween(doorLoc, p1?.Rules, p1?.Location ?? IntVector2D.Zero, p1?.Rotation ?? 0, p2?.Rules, p2?.Location ?? IntVector2D.Zero, p2?.Rotation ?? 0);
		}

		#endregion

		#region IEnumerable<CommonBaseDoor> Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		public IEnumerator<TDoor> GetEnumerator() {
			return _doors.Values.GetEnumerator();
		}

		/// <summary>
		/// Gets any Door.
		/// </summary>
		/// <returns>Any Door.</returns>
		public TDoor GetAnyDoor() {
			return _doors.Values.First();
		}

		/// <summary>
		/// Gets a value indicating whether this manager contains the specified <see cref="CommonBaseDoor"/>.
		/// </summary>
		/// <param name="door">The Door to check for.</param>
		/// <returns>True if the manager contains the Door, or false otherwise.</returns>
		public bool HasDoor(TDoor door) {

			if(door == null) {
				throw new ArgumentNullException("door");
			}

			TDoor found;
			return (_doors.TryGetValue(door.Location, out found) && found == door);
		}

		/// <summary>
		/// Gets a value indicating whether this manager contains any door in the specified location.
		/// </summary>
		/// <param name="doorLoc">The location to check for.</param>
		/// <returns>True if the manager contains any door at the location, or false otherwise.</returns>
		public bool HasDoorAt(DoorLocation doorLoc) {
			return _doors.ContainsKey(doorLoc);
		}

		public bool HasDoorAt(IntVector2D cell, Ships.Crew.TravelDirection dir) {

			switch(dir) {

				case Ships.Crew.TravelDirection.Left:
					return HasDoorAt(new DoorLocation(cell, DoorOrientation.Vertical));

				case Ships.Crew.TravelDirection.Up:
					return HasDoorAt(new DoorLocation(cell, DoorOrientation.Horizontal));

				case Ships.Crew.TravelDirection.Right:
					return HasDoorAt(new DoorLocation(new IntVector2D(cell.X + 1, cell.Y), DoorOrientation.Vertical));

				case Ships.Crew.TravelDirection.Down:
					return HasDoorAt(new DoorLocation(new IntVector2D(cell.X, cell.Y + 1), DoorOrientation.Horizontal));

				default:
					return false;
			}
		}

		public TDoor GetExactDoor(DoorRules rules, DoorLocation loc) {

			if(rules == null) {
				throw new ArgumentNullException("rules");
			}

			TDoor door = this[loc];
			if(door != null && door.Rules == rules) {
				return door;
			}

			return default(TDoor);
		}

		public TDoor GetDoorUnderWorldPoint(Vector2D worldPoint) {
			return GetDoorUnderShipPoint(Ship.TransformPointFromWorld(worldPoint));
		}

		public TDoor GetDoorUnderShipPoint(Vector2D shipPoint) {

			IntVector2D cell = Ship.GetCellFromShipLoc(shipPoint);
			const float MaxDistFromLine = 0.3f;
			float closestDist = MaxDistFromLine;
			TDoor closestDoor = default(TDoor);

			float xd = shipPoint.X - cell.X;
			if(xd < closestDist) {
				var d = this[new DoorLocation(cell, DoorOrientation.Vertical)];
				if(d != null) {
					closestDist = xd;
					closestDoor = d;
				}
			}

			float yd = shipPoint.Y - cell.Y;
			if(yd < closestDist) {
				var d = this[new DoorLocation(cell, DoorOrientation.Horizontal)];
				if(d != null) {
					closestDist = yd;
					closestDoor = d;
				}
			}

			float px = (cell.X + 1) - shipPoint.X;
			if(px < closestDist) {
				var d = this[new DoorLocation(new IntVector2D(cell.X + 1, cell.Y), DoorOrientation.Vertical)];
				if(d != null) {
					closestDist = px;
					closestDoor = d;
				}
			}

			float py = (cell.Y + 1) - shipPoint.Y;
			if(py < closestDist) {
				var d = this[new DoorLocation(new IntVector2D(cell.X, cell.Y + 1), DoorOrientation.Horizontal)];
				if(d != null) {
					closestDist = py;
					closestDoor = d;
				}
			}

			return closestDoor;
		}

		public Blueprints.DoorSaveData[] GetSaveData() {
			var datum = new Blueprints.DoorSaveData[Count];
			int i = 0;
			foreach(var door in this) {
				datum[i++] = new Blueprints.DoorSaveData(door);
			}
			return datum;
		}

		#endregion
		#region Protected Management

		protected void AddDoor(TDoor door, Action onAddedBeforeEvents = null) {

			if(door == null) {
				throw new ArgumentNullException("door");
			}
			if(door.Ship != null) {
				throw new InvalidOperationException("The specified door already belongs to a ship.");
			}

			DoorAdding?.Invoke(door);
			DoorsChanging?.Invoke(this, EventArgs.Empty);

			_doors.Add(door.Location, door);
			Ship.Components.Add(door);
			TotalMoneyValue += door.Rules.Cost;

			if(onAddedBeforeEvents != null) {
				onAddedBeforeEvents();
			}

			DoorAdded?.Invoke(door);
			DoorsChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void RemoveDoor(TDoor door, Action onRemovedBeforeEvents = null) {

			if(door == null) {
				throw new ArgumentNullException("door");
			}
			if(door.Ship != Ship) {
				throw new InvalidOperationException("The specified door does not belong to the ship.");
			}

			DoorRemoving?.Invoke(door);
			DoorsChanging?.Invoke(this, EventArgs.Empty);

			TotalMoneyValue -= door.Rules.Cost;
			Ship.Components.Remove(door);
			_doors.Remove(door.Location);

			if(onRemovedBeforeEvents != null) {
				onRemovedBeforeEvents();
			}

			DoorRemoved?.Invoke(door);
			DoorsChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

	}

}
