using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Ships.Blueprints
{
	/// <summary>
	/// The blueprint (design) doors of a ship: placed between blueprint parts, matched against the physical doors,
	/// checked for validity and saved with the design.
	/// </summary>
	/// <remarks>
	/// This is the ZennoVik version, on <see cref="CommonBaseDoorsManager{TDoor,TPart}"/> with <see cref="BlueprintDoor"/>s
	/// that have door rules. The older networked version (Source/Precompiled/Ships/Blueprints/BlueprintDoorsManager.cs)
	/// keeps bare door locations and remote calls and is out of the build.
	/// </remarks>
	internal class BlueprintDoorsManager : CommonBaseDoorsManager<BlueprintDoor, BlueprintPart>
	{
		#region Fields

		private readonly HashSet<BlueprintDoor> _unmatchedDoors = new HashSet<BlueprintDoor>();

		#endregion

		#region Properties

		/// <summary>The blueprint doors that have no physical door built to match.</summary>
		public ICollection<BlueprintDoor> UnmatchedDoors { get; }

		/// <summary>Whether every blueprint door is valid.</summary>
		public bool IsValid => this.All(d => d.IsValid);

		#endregion

		#region Constructors

		public BlueprintDoorsManager(Ship ship)
			: base(ship.BlueprintParts)
		{
			UnmatchedDoors = _unmatchedDoors.AsReadOnly();

			ship.ComponentsCreated += OnShipComponentsCreated;
			DoorAdded += OnBlueprintDoorAdded;
			DoorRemoving += OnBlueprintDoorRemoving;
		}

		#endregion

		#region Creating & Removing

		/// <summary>
		/// Creates a blueprint door.
		/// </summary>
		/// <param name="rules">The kind of door.</param>
		/// <param name="doorLoc">Where it goes.</param>
		/// <param name="updateValidity">Whether door validity is checked again afterwards.</param>
		/// <param name="matchPhysical">Whether the physical doors are then made to match the blueprints.</param>
		public BlueprintDoor CreateBlueprintDoor(DoorRules rules, DoorLocation doorLoc, bool updateValidity = true,
			bool matchPhysical = false)
		{
			if (rules == null) throw new ArgumentNullException(nameof(rules));
			if (HasDoorAt(doorLoc)) throw new InvalidOperationException($"There is already a blueprint door at {doorLoc.Cell}.");

			var door = new BlueprintDoor(rules, doorLoc);
			AddDoor(door);

			if (updateValidity) UpdateValidity();
			if (matchPhysical) Ship.MatchPhysicalToBlueprints(true);
			return door;
		}

		/// <summary>
		/// Creates a blueprint door of the ship's default kind.
		/// </summary>
		public BlueprintDoor AddBlueprintDoor(DoorLocation doorLoc, bool updateValidity, bool matchPhysical,
			bool localOnly = false)
		{
			if (!CanAddDoorAt(doorLoc)) throw new InvalidOperationException("Attempting to build a door at a non-allowed location.");
			return CreateBlueprintDoor(Ship.Rules.DefaultDoor, doorLoc, updateValidity, matchPhysical);
		}

		/// <summary>
		/// Removes a blueprint door.
		/// </summary>
		public void RemoveBlueprintDoor(BlueprintDoor door, bool updateValidity = true, bool matchPhysical = false)
		{
			if (door == null) throw new ArgumentNullException(nameof(door));
			RemoveDoor(door);

			if (updateValidity) UpdateValidity();
			if (matchPhysical) Ship.MatchPhysicalToBlueprints(true);
		}

		/// <summary>
		/// Removes the blueprint door at the location, if there is one.
		/// </summary>
		public void RemoveBlueprintDoor(DoorLocation doorLoc, bool updateValidity, bool matchPhysical, bool localOnly = false)
		{
			BlueprintDoor door = this[doorLoc];
			if (door != null) RemoveBlueprintDoor(door, updateValidity, matchPhysical);
		}

		/// <summary>
		/// Removes all blueprint doors.
		/// </summary>
		public void Clear(bool updateValidity = false, bool matchPhysical = false)
		{
			foreach (BlueprintDoor door in this.ToList())
			{
				RemoveDoor(door);
			}
			if (updateValidity) UpdateValidity();
			if (matchPhysical) Ship.MatchPhysicalToBlueprints(true);
		}

		/// <summary>
		/// The blueprint door that a physical door was built for, or null.
		/// </summary>
		public BlueprintDoor GetMatchingBlueprintDoor(Door door)
		{
			if (door == null) throw new ArgumentNullException(nameof(door));
			return GetExactDoor(door.Rules, door.Location);
		}

		/// <summary>
		/// Every location between two blueprint parts where a new door is allowed.
		/// </summary>
		public IEnumerable<DoorLocation> GetAllValidDoorLocations()
		{
			var seen = new HashSet<DoorLocation>();
			foreach (BlueprintPart part in Ship.BlueprintParts)
			{
				foreach (DoorLocation doorLoc in DoorsManager.GetAllDoorLocationsFor(part.Rect))
				{
					if (seen.Add(doorLoc) && CanAddDoorAt(doorLoc)) yield return doorLoc;
				}
			}
		}

		#endregion

		#region Save Data

		/// <summary>
		/// Adds the doors of a saved design, moved by the offset; doors of unknown kinds or at places where no door is
		/// allowed are skipped.
		/// </summary>
		public void LoadSaveData(DoorSaveData[] saveData, IntVector2D offset = default(IntVector2D))
		{
			LoadSaveData(saveData, true, false, offset);
		}

		public void LoadSaveData(DoorSaveData[] saveData, bool updateValidity, bool matchPhysical, IntVector2D offset)
		{
			if (saveData == null) throw new ArgumentNullException(nameof(saveData));

			foreach (DoorSaveData dsd in saveData)
			{
				DoorRules rules;
				if (dsd.IDString == null) rules = Ship.Rules.DefaultDoor;
				else if (!Ship.Rules.TryGetDoorByID(dsd.IDString, out rules)) continue;

				var doorLoc = new DoorLocation(dsd.Location.Cell + offset, dsd.Location.Orientation);
				if (!CanAddDoorAt(doorLoc)) continue;
				AddDoor(new BlueprintDoor(rules, doorLoc));
			}

			if (updateValidity) UpdateValidity();
			if (matchPhysical) Ship.MatchPhysicalToBlueprints(true);
		}

		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			base.WriteTo(writer, pt);
			writer.Write("BlueprintDoors", GetSaveData());
		}

		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			base.ReadFrom(reader, pt);
			LoadSaveData(reader.Read<DoorSaveData[]>("BlueprintDoors"), true, false, default(IntVector2D));
		}

		#endregion

		#region Validity

		/// <summary>
		/// A blueprint door is valid while the blueprint parts on both its sides allow it.
		/// </summary>
		public void UpdateValidity()
		{
			foreach (BlueprintDoor door in this)
			{
				BlueprintPart p1 = Ship.BlueprintParts[door.Location.Cell, PartRectType.Normal];
				BlueprintPart p2 = Ship.BlueprintParts[door.Location.OppositeCell, PartRectType.Normal];
				door.IsValid = p1 != null && p2 != null && p1 != p2 && PartRules.AllowsDoorBetween(door.Location,
					p1.Rules, p1.Location, p1.Rotation, p2.Rules, p2.Location, p2.Rotation);
			}
		}

		#endregion

		#region Private Methods

		private void OnShipComponentsCreated(object sender, EventArgs e)
		{
			Ship.Doors.DoorAdded += OnPhysicalDoorAdded;
			Ship.Doors.DoorRemoving += OnPhysicalDoorRemoving;
		}

		private void OnBlueprintDoorAdded(BlueprintDoor door)
		{
			Door physical = Ship.Doors.GetExactDoor(door.Rules, door.Location);
			if (physical == null)
			{
				_unmatchedDoors.Add(door);
			}
			else
			{
				door.OnMatched(physical);
			}
		}

		private void OnBlueprintDoorRemoving(BlueprintDoor door)
		{
			_unmatchedDoors.Remove(door);
		}

		private void OnPhysicalDoorAdded(Door door)
		{
			BlueprintDoor bd = GetMatchingBlueprintDoor(door);
			if (bd != null)
			{
				_unmatchedDoors.Remove(bd);
				bd.OnMatched(door);
			}
		}

		private void OnPhysicalDoorRemoving(Door door)
		{
			BlueprintDoor bd = GetMatchingBlueprintDoor(door);
			if (bd != null)
			{
				_unmatchedDoors.Add(bd);
				bd.OnUnmatched();
			}
		}

		#endregion
	}
}
