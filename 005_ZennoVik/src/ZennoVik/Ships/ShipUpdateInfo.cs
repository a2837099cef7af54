using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Repairs;

namespace ZennoVik.Ships
{
	/// <summary>
	/// A set of changes to ships, worked out first and applied later: blueprint parts and doors to add and remove,
	/// physical parts and doors to build, remove, repair or rebuild, and crew to hire or fire. The build tools price it
	/// (<see cref="GetTotalPhysicalCost"/>, <see cref="GetTotalBlueprintCost"/>) before applying, and the ship history
	/// keeps its <see cref="Reverse"/> for undo. Instances are pooled: get one with <see cref="Alloc"/> and dispose it.
	/// </summary>
	internal sealed class ShipUpdateInfo : IDisposable
	{
		#region Nested Types

		/// <summary>A part to add: its ship, kind, location and rotation.</summary>
		public struct PartAddInfo
		{
			public Ship Ship;
			public PartRules Rules;
			public IntVector2D Location;
			public int Rotation;

			/// <summary>Whether the part rebuilds a destroyed part (physical parts only).</summary>
			public bool FromDestroyed;

			public IntRect Rect => Rules.GetRect(Location, Rotation);
		}

		/// <summary>A door to add: its ship, kind and location.</summary>
		public struct DoorAddInfo
		{
			public Ship Ship;
			public DoorRules Rules;
			public DoorLocation Location;
		}

		#endregion

		#region Fields

		[ThreadStatic]
		private static Stack<ShipUpdateInfo> s_pool;

		private int _refCount;

		private readonly List<PartAddInfo> _blueprintPartsToAdd = new List<PartAddInfo>();
		private readonly List<BlueprintPart> _blueprintPartsToRemove = new List<BlueprintPart>();
		private readonly List<DoorAddInfo> _blueprintDoorsToAdd = new List<DoorAddInfo>();
		private readonly List<BlueprintDoor> _blueprintDoorsToRemove = new List<BlueprintDoor>();

		private readonly List<PartAddInfo> _partsToAdd = new List<PartAddInfo>();
		private readonly List<Part> _partsToRemove = new List<Part>();
		private readonly List<Part> _partsToRepair = new List<Part>();
		private readonly List<DoorAddInfo> _doorsToAdd = new List<DoorAddInfo>();
		private readonly List<Door> _doorsToRemove = new List<Door>();
		private readonly List<DestroyedPart> _destroyedPartsToRemove = new List<DestroyedPart>();
		private readonly List<DestroyedDoor> _destroyedDoorsToRemove = new List<DestroyedDoor>();

		private readonly Dictionary<Ship, int> _crewToHireOrFire = new Dictionary<Ship, int>();

		// Removals known only by data (the objects are made later, when the forward update is applied).
		private readonly List<PartAddInfo> _pendingBlueprintPartRemovals = new List<PartAddInfo>();
		private readonly List<DoorAddInfo> _pendingBlueprintDoorRemovals = new List<DoorAddInfo>();
		private readonly List<PartAddInfo> _pendingPartRemovals = new List<PartAddInfo>();
		private readonly List<DoorAddInfo> _pendingDoorRemovals = new List<DoorAddInfo>();

		#endregion

		#region Properties

		public IReadOnlyList<PartAddInfo> BlueprintPartsToAdd => _blueprintPartsToAdd;
		public IReadOnlyList<BlueprintPart> BlueprintPartsToRemove => _blueprintPartsToRemove;
		public IReadOnlyList<DoorAddInfo> BlueprintDoorsToAdd => _blueprintDoorsToAdd;
		public IReadOnlyList<BlueprintDoor> BlueprintDoorsToRemove => _blueprintDoorsToRemove;

		public IReadOnlyList<PartAddInfo> PartsToAdd => _partsToAdd;
		public IReadOnlyList<Part> PartsToRemove => _partsToRemove;
		public IReadOnlyList<Part> PartsToRepair => _partsToRepair;
		public IReadOnlyList<DoorAddInfo> DoorsToAdd => _doorsToAdd;
		public IReadOnlyList<Door> DoorsToRemove => _doorsToRemove;

		/// <summary>Crew to hire (positive) or fire (negative), per ship.</summary>
		public IReadOnlyDictionary<Ship, int> CrewToHireOrFire => _crewToHireOrFire;

		public bool HasBlueprintModifications =>
			_blueprintPartsToAdd.Count > 0 || _blueprintPartsToRemove.Count > 0 ||
			_pendingBlueprintPartRemovals.Count > 0 || _pendingBlueprintDoorRemovals.Count > 0 ||
			_blueprintDoorsToAdd.Count > 0 || _blueprintDoorsToRemove.Count > 0;

		public bool HasBlueprintAdditions => _blueprintPartsToAdd.Count > 0 || _blueprintDoorsToAdd.Count > 0;

		public bool HasPhysicalModifications =>
			_partsToAdd.Count > 0 || _partsToRemove.Count > 0 || _partsToRepair.Count > 0 ||
			_doorsToAdd.Count > 0 || _doorsToRemove.Count > 0 ||
			_pendingPartRemovals.Count > 0 || _pendingDoorRemovals.Count > 0 ||
			_destroyedPartsToRemove.Count > 0 || _destroyedDoorsToRemove.Count > 0 ||
			_crewToHireOrFire.Values.Any(v => v != 0);

		public bool HasModifications => HasBlueprintModifications || HasPhysicalModifications;

		#endregion

		#region Pooling

		private ShipUpdateInfo()
		{
		}

		/// <summary>
		/// Gets an empty update from the pool. Dispose it when done.
		/// </summary>
		public static ShipUpdateInfo Alloc()
		{
			if (s_pool == null) s_pool = new Stack<ShipUpdateInfo>();
			ShipUpdateInfo sui = s_pool.Count > 0 ? s_pool.Pop() : new ShipUpdateInfo();
			sui._refCount = 1;
			return sui;
		}

		/// <summary>
		/// Keeps the update alive for one more <see cref="Dispose"/> or <see cref="Release"/>.
		/// </summary>
		public ShipUpdateInfo Retain()
		{
			if (_refCount <= 0) throw new ObjectDisposedException(nameof(ShipUpdateInfo));
			_refCount++;
			return this;
		}

		/// <summary>
		/// Gives up one hold on the update; the last one returns it, emptied, to the pool.
		/// </summary>
		public void Release()
		{
			if (_refCount <= 0) throw new ObjectDisposedException(nameof(ShipUpdateInfo));
			if (--_refCount == 0)
			{
				Clear();
				if (s_pool == null) s_pool = new Stack<ShipUpdateInfo>();
				s_pool.Push(this);
			}
		}

		public void Dispose()
		{
			Release();
		}

		/// <summary>
		/// Forgets all changes.
		/// </summary>
		public void Clear()
		{
			_blueprintPartsToAdd.Clear();
			_blueprintPartsToRemove.Clear();
			_blueprintDoorsToAdd.Clear();
			_blueprintDoorsToRemove.Clear();
			_partsToAdd.Clear();
			_partsToRemove.Clear();
			_partsToRepair.Clear();
			_doorsToAdd.Clear();
			_doorsToRemove.Clear();
			_destroyedPartsToRemove.Clear();
			_destroyedDoorsToRemove.Clear();
			_crewToHireOrFire.Clear();
			_pendingBlueprintPartRemovals.Clear();
			_pendingBlueprintDoorRemovals.Clear();
			_pendingPartRemovals.Clear();
			_pendingDoorRemovals.Clear();
		}

		#endregion

		#region Blueprint Changes

		/// <summary>
		/// Adds a blueprint part when the design allows it, replacing the parts under it when overwriting is allowed,
		/// with automatic doors to its neighbours, and (when matching physical) building it and hiring its crew.
		/// </summary>
		/// <returns>False when the part cannot go there.</returns>
		public bool TryAddBlueprintPart(Ship ship, PartRules rules, IntVector2D loc, int rot, bool matchPhysical,
			bool allowOverwrite, bool autoDoors, bool autoHireCrew, bool ignoreValidity)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			if (rules == null) throw new ArgumentNullException(nameof(rules));
			if (!rules.IsRotateable) rot = 0;

			var mode = allowOverwrite ? BlueprintPartsManager.AllowOverwriteMode.FullRect
				: BlueprintPartsManager.AllowOverwriteMode.None;
			if (!ignoreValidity && !ship.BlueprintParts.IsNewPartValid(rules, loc, rot, mode, false)) return false;

			IntRect rect = rules.GetRect(loc, rot);

			// Replace what is under the new part.
			foreach (BlueprintPart old in BlueprintPartsIn(ship, rect))
			{
				if (!IsBlueprintPartRemoved(old)) RemoveBlueprintPartAndDoors(old, matchPhysical, false);
			}

			_blueprintPartsToAdd.Add(new PartAddInfo { Ship = ship, Rules = rules, Location = loc, Rotation = rot });

			if (autoDoors)
			{
				foreach (DoorLocation doorLoc in GetHypotheticalBlueprintDoorLocations(ship, rules, loc, rot, true))
				{
					BlueprintPart neighbour = ship.BlueprintParts[OutsideCell(doorLoc, rect), PartRectType.Normal];
					if (neighbour == null) continue;
					if (!rules.AutoAddDoor && !(neighbour.Rules.AutoAddDoor && !neighbour.GetBlueprintDoors().Any())) continue;
					// One door per neighbour.
					if (_blueprintDoorsToAdd.Any(d => d.Ship == ship &&
						ship.BlueprintParts[OutsideCell(d.Location, rect), PartRectType.Normal] == neighbour)) continue;
					AddBlueprintDoorInternal(ship, ship.Rules.DefaultDoor, doorLoc, matchPhysical);
				}
			}

			if (matchPhysical)
			{
				foreach (Part old in PhysicalPartsIn(ship, rect))
				{
					if (!_partsToRemove.Contains(old)) RemovePhysicalPartAndDoors(old);
				}
				_partsToAdd.Add(new PartAddInfo { Ship = ship, Rules = rules, Location = loc, Rotation = rot });
				if (autoHireCrew) AdjustCrew(ship, true, true, int.MaxValue);
			}
			return true;
		}

		/// <summary>
		/// Removes a blueprint part and the blueprint doors on its border, and (when matching physical) the part built
		/// for it, firing crew that no longer fits.
		/// </summary>
		/// <param name="part">The blueprint part.</param>
		/// <param name="matchPhysical">Whether the physical part goes too.</param>
		/// <param name="ignoreRestrictions">Whether to remove it even if the design then lacks a required category.</param>
		/// <returns>False when the part may not be removed.</returns>
		public bool TryRemoveBlueprintPart(BlueprintPart part, bool matchPhysical, bool ignoreRestrictions)
		{
			if (part == null) throw new ArgumentNullException(nameof(part));
			Ship ship = part.Ship;
			if (ship == null) return false;

			if (!ignoreRestrictions)
			{
				foreach (PartCategory category in part.Rules.TypeCategories)
				{
					int min = ship.Rules.GetCategoryMin(category);
					if (min > 0 && ship.BlueprintParts.CountPartsInCategory(category) - 1 < min) return false;
				}
			}

			RemoveBlueprintPartAndDoors(part, matchPhysical, true);
			if (matchPhysical) AdjustCrew(ship, false, true, 0);
			return true;
		}

		/// <summary>
		/// Removes a blueprint door, and (when matching physical) the door built for it.
		/// </summary>
		public void RemoveBlueprintDoor(BlueprintDoor door, bool matchPhysical)
		{
			if (door == null) throw new ArgumentNullException(nameof(door));
			if (!_blueprintDoorsToRemove.Contains(door)) _blueprintDoorsToRemove.Add(door);
			if (matchPhysical && door.Ship != null)
			{
				Door physical = door.Ship.Doors[door.Location];
				if (physical != null && !_doorsToRemove.Contains(physical)) _doorsToRemove.Add(physical);
			}
		}

		/// <summary>
		/// Adds a blueprint door where the parts on both sides allow it, replacing a door of another kind when
		/// overwriting is allowed.
		/// </summary>
		/// <returns>False when the door cannot go there.</returns>
		public bool TryAddBlueprintDoor(Ship ship, DoorRules rules, DoorLocation doorLoc, bool matchPhysical,
			bool allowOverwrite)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			if (rules == null) throw new ArgumentNullException(nameof(rules));

			BlueprintDoor existing = ship.BlueprintDoors[doorLoc];
			if (existing != null)
			{
				if (!allowOverwrite || ReferenceEquals(existing.Rules, rules)) return false;
			}
			if (!ship.BlueprintDoors.CanAddDoorAt(doorLoc, allowOverwrite)) return false;

			if (existing != null) RemoveBlueprintDoor(existing, matchPhysical);
			AddBlueprintDoorInternal(ship, rules, doorLoc, matchPhysical);
			return true;
		}

		/// <summary>
		/// Removes every blueprint part and door of the ship.
		/// </summary>
		public void ClearBlueprints(Ship ship)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			foreach (BlueprintDoor door in ship.BlueprintDoors)
			{
				if (!_blueprintDoorsToRemove.Contains(door)) _blueprintDoorsToRemove.Add(door);
			}
			foreach (BlueprintPart part in ship.BlueprintParts)
			{
				if (!_blueprintPartsToRemove.Contains(part)) _blueprintPartsToRemove.Add(part);
			}
		}

		/// <summary>
		/// Replaces the ship's blueprints with saved ones.
		/// </summary>
		public void LoadBlueprintSaveData(Ship ship, PartSaveData[] parts, DoorSaveData[] doors)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			if (parts == null) throw new ArgumentNullException(nameof(parts));
			ClearBlueprints(ship);

			var taken = new HashSet<IntVector2D>();
			foreach (PartSaveData psd in parts)
			{
				PartRules rules;
				if (!ship.Rules.TryGetPartByID(psd.IDString, out rules)) continue;
				int rot = rules.IsRotateable ? psd.Rotation : 0;
				IntVector2D loc = psd.Location - rules.GetSaveLocationOffset(rot);
				IntRect rect = rules.GetRect(loc, rot);
				if (CellsOf(rect).Any(taken.Contains)) continue;
				foreach (IntVector2D cell in CellsOf(rect)) taken.Add(cell);
				_blueprintPartsToAdd.Add(new PartAddInfo { Ship = ship, Rules = rules, Location = loc, Rotation = rot });
			}

			if (doors != null)
			{
				foreach (DoorSaveData dsd in doors)
				{
					DoorRules rules;
					if (dsd.IDString == null) rules = ship.Rules.DefaultDoor;
					else if (!ship.Rules.TryGetDoorByID(dsd.IDString, out rules)) continue;
					if (_blueprintDoorsToAdd.Any(d => d.Ship == ship && d.Location.Equals(dsd.Location))) continue;
					_blueprintDoorsToAdd.Add(new DoorAddInfo { Ship = ship, Rules = rules, Location = dsd.Location });
				}
			}
		}

		/// <summary>
		/// Replaces the ship's blueprints with those of another ship (a saved design).
		/// </summary>
		public void CopyBlueprintsFromShip(Ship ship, Ship source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			LoadBlueprintSaveData(ship, source.BlueprintParts.GetSaveData(), source.BlueprintDoors.GetSaveData());
		}

		/// <summary>
		/// Makes the blueprints what is physically built: removes blueprints nothing matches and adds blueprints for
		/// unmatched physical parts and doors. With matchDestroyed, destroyed parts and doors keep (or get) blueprints.
		/// </summary>
		public void MatchBlueprintsToPhysical(Ship ship, bool matchDestroyed)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));

			foreach (BlueprintPart bp in ship.BlueprintParts.UnmatchedParts)
			{
				if (matchDestroyed && ship.DestroyedParts.GetExactPart(bp.Rules, bp.Location, bp.Rotation) != null) continue;
				RemoveBlueprintPartAndDoors(bp, false, true);
			}
			foreach (Part part in ship.Parts.UnmatchedParts)
			{
				_blueprintPartsToAdd.Add(new PartAddInfo
				{
					Ship = ship, Rules = part.Rules, Location = part.Location, Rotation = part.Rotation,
				});
			}
			if (matchDestroyed)
			{
				foreach (DestroyedPart dp in ship.DestroyedParts)
				{
					if (ship.BlueprintParts.GetExactPart(dp.Rules, dp.Location, dp.Rotation) != null) continue;
					if (BlueprintPartsIn(ship, dp.Rect).Any(p => !IsBlueprintPartRemoved(p))) continue;
					_blueprintPartsToAdd.Add(new PartAddInfo
					{
						Ship = ship, Rules = dp.Rules, Location = dp.Location, Rotation = dp.Rotation,
					});
				}
			}

			foreach (BlueprintDoor door in ship.BlueprintDoors)
			{
				if (ship.Doors.GetExactDoor(door.Rules, door.Location) != null) continue;
				if (matchDestroyed && ship.DestroyedDoors.GetExactDoor(door.Rules, door.Location) != null) continue;
				if (!_blueprintDoorsToRemove.Contains(door)) _blueprintDoorsToRemove.Add(door);
			}
			foreach (Door door in ship.Doors.UnmatchedDoors)
			{
				_blueprintDoorsToAdd.Add(new DoorAddInfo { Ship = ship, Rules = door.Rules, Location = door.Location });
			}
			if (matchDestroyed)
			{
				foreach (DestroyedDoor dd in ship.DestroyedDoors)
				{
					if (ship.BlueprintDoors[dd.Location] != null) continue;
					_blueprintDoorsToAdd.Add(new DoorAddInfo { Ship = ship, Rules = dd.Rules, Location = dd.Location });
				}
			}
		}

		/// <summary>
		/// The door locations around a part placed at the location where a door to a neighbouring blueprint part
		/// would be allowed (valid) or that a neighbour touches but no door is allowed (not valid).
		/// </summary>
		public IEnumerable<DoorLocation> GetHypotheticalBlueprintDoorLocations(Ship ship, PartRules rules,
			IntVector2D loc, int rot, bool valid)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			if (rules == null) throw new ArgumentNullException(nameof(rules));

			IntRect rect = rules.GetRect(loc, rot);
			foreach (DoorLocation doorLoc in DoorsManager.GetAllDoorLocationsFor(rect))
			{
				IntVector2D outside = OutsideCell(doorLoc, rect);
				IntVector2D inside = doorLoc.Cell.Equals(outside) ? doorLoc.OppositeCell : doorLoc.Cell;
				BlueprintPart neighbour = ship.BlueprintParts[outside, PartRectType.Normal];
				if (neighbour == null || IsBlueprintPartRemoved(neighbour)) continue;
				if (!rules.IsWalledAgainst(neighbour.Rules)) continue;

				bool allowed = rules.AllowsDoorAt(outside, loc, rot) && neighbour.AllowsDoorAt(inside);
				if (allowed == valid) yield return doorLoc;
			}
		}

		#endregion

		#region Physical Changes

		/// <summary>
		/// Repairs a damaged part to full health.
		/// </summary>
		public void RepairPart(Part part)
		{
			if (part == null) throw new ArgumentNullException(nameof(part));
			if (part.Health < part.Rules.MaxHealth && !_partsToRepair.Contains(part)) _partsToRepair.Add(part);
		}

		/// <summary>
		/// Rebuilds a destroyed part, with its destroyed doors to built neighbours and its crew.
		/// </summary>
		/// <param name="destroyed">The destroyed part.</param>
		/// <param name="autoDoors">Whether destroyed doors on its border are rebuilt too.</param>
		/// <param name="autoHireCrew">Whether crew is hired for it.</param>
		/// <param name="ignoreRestrictions">Whether to rebuild even where a physical part now stands (it is replaced).</param>
		/// <returns>False when something else stands there.</returns>
		public bool TryRebuildPart(DestroyedPart destroyed, bool autoDoors, bool autoHireCrew, bool ignoreRestrictions)
		{
			if (destroyed == null) throw new ArgumentNullException(nameof(destroyed));
			Ship ship = destroyed.Ship;
			if (ship == null) return false;

			List<Part> inTheWay = PhysicalPartsIn(ship, destroyed.Rect).ToList();
			if (inTheWay.Count > 0 && !ignoreRestrictions) return false;
			foreach (Part p in inTheWay)
			{
				if (!_partsToRemove.Contains(p)) RemovePhysicalPartAndDoors(p);
			}

			if (!_destroyedPartsToRemove.Contains(destroyed)) _destroyedPartsToRemove.Add(destroyed);
			_partsToAdd.Add(new PartAddInfo
			{
				Ship = ship, Rules = destroyed.Rules, Location = destroyed.Location, Rotation = destroyed.Rotation,
				FromDestroyed = true,
			});

			if (autoDoors)
			{
				foreach (DestroyedDoor dd in destroyed.GetDestroyedDoors())
				{
					IntVector2D outside = OutsideCell(dd.Location, destroyed.Rect);
					if (ship.Parts[outside, PartRectType.Normal] != null || _partsToAdd.Any(a => a.Ship == ship && a.Rect.Contains(outside)))
						TryRebuildDoor(dd, true);
				}
			}

			if (autoHireCrew) AdjustCrew(ship, true, false, int.MaxValue);
			return true;
		}

		/// <summary>
		/// Rebuilds a destroyed door when there are parts on both its sides (built or being rebuilt).
		/// </summary>
		public bool TryRebuildDoor(DestroyedDoor destroyed, bool ignoreRestrictions)
		{
			if (destroyed == null) throw new ArgumentNullException(nameof(destroyed));
			Ship ship = destroyed.Ship;
			if (ship == null) return false;

			bool sideA = HasPhysicalPartAfterUpdate(ship, destroyed.Location.Cell);
			bool sideB = HasPhysicalPartAfterUpdate(ship, destroyed.Location.OppositeCell);
			if (!(sideA && sideB) && !ignoreRestrictions) return false;
			if (ship.Doors[destroyed.Location] != null) return false;

			if (!_destroyedDoorsToRemove.Contains(destroyed)) _destroyedDoorsToRemove.Add(destroyed);
			if (!_doorsToAdd.Any(d => d.Ship == ship && d.Location.Equals(destroyed.Location)))
				_doorsToAdd.Add(new DoorAddInfo { Ship = ship, Rules = destroyed.Rules, Location = destroyed.Location });
			return true;
		}

		/// <summary>
		/// Works out what building a ship's blueprints takes, as the flags ask: repairs, rebuilding destroyed parts,
		/// matching the blueprints, and hiring or firing crew (hiring at most maxCrewToHire).
		/// </summary>
		public void Construct(Ship ship, ConstructionFlags flags, int maxCrewToHire = int.MaxValue)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));

			if ((flags & ConstructionFlags.RepairExisting) != 0)
			{
				foreach (Part part in ship.Parts.DamagedParts) RepairPart(part);
			}

			if ((flags & ConstructionFlags.RebuildDestroyed) != 0)
			{
				foreach (DestroyedPart dp in ship.DestroyedParts) TryRebuildPart(dp, false, false, false);
				foreach (DestroyedDoor dd in ship.DestroyedDoors) TryRebuildDoor(dd, false);
			}

			if ((flags & ConstructionFlags.MatchBlueprints) != 0)
			{
				AddPhysicalMatchingChanges(ship, true);
			}

			AdjustCrew(ship, (flags & ConstructionFlags.HireCrew) != 0, (flags & ConstructionFlags.FireCrew) != 0,
				maxCrewToHire);
		}

		/// <summary>
		/// Makes what is physically built match the blueprints, at no cost: used when a design is loaded.
		/// </summary>
		public void MatchPhysicalToBlueprints(Ship ship)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			AddPhysicalMatchingChanges(ship, false);
		}

		#endregion

		#region Costs

		/// <summary>
		/// Money the physical changes cost: new parts and doors, repairs (also of removed parts), hired crew, less the
		/// refunds for sold parts, doors and fired crew.
		/// </summary>
		public int GetTotalPhysicalCost()
		{
			int cost = 0;
			foreach (PartAddInfo p in _partsToAdd) cost += p.Rules.Cost;
			foreach (DoorAddInfo d in _doorsToAdd)
			{
				if (!d.Rules.IsHole) cost += d.Rules.Cost;
			}
			foreach (Part p in _partsToRepair)
			{
				if (!_partsToRemove.Contains(p)) cost += p.CostToRepair;
			}
			foreach (Part p in _partsToRemove)
			{
				cost += p.CostToRepair;
				if (!p.SpawnedFromDestroyed) cost -= p.Rules.SaleRefund;
			}
			foreach (Door d in _doorsToRemove)
			{
				if (!d.Rules.IsHole) cost -= d.Rules.SaleRefund;
			}
			foreach (PartAddInfo p in _pendingPartRemovals) cost -= p.Rules.SaleRefund;
			foreach (DoorAddInfo d in _pendingDoorRemovals)
			{
				if (!d.Rules.IsHole) cost -= d.Rules.SaleRefund;
			}
			foreach (var kv in _crewToHireOrFire)
			{
				if (kv.Value > 0) cost += kv.Value * kv.Key.Rules.Crew.CostPerCrewman;
				else cost += kv.Value * kv.Key.Rules.Crew.RefundPerCrewman;
			}
			return cost;
		}

		/// <summary>
		/// The change in the design's value: blueprints added less blueprints removed.
		/// </summary>
		public int GetTotalBlueprintCost()
		{
			int cost = 0;
			foreach (PartAddInfo p in _blueprintPartsToAdd) cost += p.Rules.Cost;
			foreach (DoorAddInfo d in _blueprintDoorsToAdd) cost += d.Rules.Cost;
			foreach (BlueprintPart p in _blueprintPartsToRemove) cost -= p.Rules.Cost;
			foreach (BlueprintDoor d in _blueprintDoorsToRemove) cost -= d.Rules.Cost;
			return cost;
		}

		#endregion

		#region Apply & Reverse

		/// <summary>
		/// The update that undoes this one: its blueprint and physical additions and removals, and its crew hired or
		/// fired (repairs are not undone).
		/// </summary>
		public ShipUpdateInfo Reverse()
		{
			ShipUpdateInfo reverse = Alloc();
			foreach (BlueprintPart bp in _blueprintPartsToRemove)
			{
				if (bp.Ship == null) continue;
				reverse._blueprintPartsToAdd.Add(new PartAddInfo
				{
					Ship = bp.Ship, Rules = bp.Rules, Location = bp.Location, Rotation = bp.Rotation,
				});
			}
			foreach (BlueprintDoor bd in _blueprintDoorsToRemove)
			{
				if (bd.Ship == null) continue;
				reverse._blueprintDoorsToAdd.Add(new DoorAddInfo { Ship = bd.Ship, Rules = bd.Rules, Location = bd.Location });
			}
			foreach (PartAddInfo add in _blueprintPartsToAdd)
			{
				reverse._pendingBlueprintPartRemovals.Add(add);
			}
			foreach (DoorAddInfo add in _blueprintDoorsToAdd)
			{
				reverse._pendingBlueprintDoorRemovals.Add(add);
			}
			// Removals not yet resolved (this update was itself made by Reverse) come back as additions.
			reverse._blueprintPartsToAdd.AddRange(_pendingBlueprintPartRemovals);
			reverse._blueprintDoorsToAdd.AddRange(_pendingBlueprintDoorRemovals);

			foreach (Part part in _partsToRemove)
			{
				if (part.Ship == null) continue;
				reverse._partsToAdd.Add(new PartAddInfo
				{
					Ship = part.Ship, Rules = part.Rules, Location = part.Location, Rotation = part.Rotation,
				});
			}
			foreach (Door door in _doorsToRemove)
			{
				if (door.Ship == null) continue;
				reverse._doorsToAdd.Add(new DoorAddInfo { Ship = door.Ship, Rules = door.Rules, Location = door.Location });
			}
			reverse._pendingPartRemovals.AddRange(_partsToAdd);
			reverse._pendingDoorRemovals.AddRange(_doorsToAdd);
			reverse._partsToAdd.AddRange(_pendingPartRemovals);
			reverse._doorsToAdd.AddRange(_pendingDoorRemovals);
			foreach (var kv in _crewToHireOrFire)
			{
				if (kv.Value != 0) reverse._crewToHireOrFire[kv.Key] = -kv.Value;
			}
			return reverse;
		}

		/// <summary>
		/// Applies all changes to the ships.
		/// </summary>
		/// <param name="recalc">Whether blueprint validity and crew are brought up to date afterwards.</param>
		/// <param name="addNextHistoryStep">Whether the change is recorded in the ships' undo history first.</param>
		public void Apply(bool recalc = true, bool addNextHistoryStep = false)
		{
			var ships = new HashSet<Ship>();

			if (addNextHistoryStep)
			{
				foreach (Ship s in AffectedShips()) s.History.RegisterUpdate(this);
			}

			// Resolve removals known by data.
			foreach (PartAddInfo info in _pendingBlueprintPartRemovals)
			{
				BlueprintPart bp = info.Ship.BlueprintParts.GetExactPart(info.Rules, info.Location, info.Rotation);
				if (bp != null && !_blueprintPartsToRemove.Contains(bp)) _blueprintPartsToRemove.Add(bp);
			}
			foreach (DoorAddInfo info in _pendingBlueprintDoorRemovals)
			{
				BlueprintDoor bd = info.Ship.BlueprintDoors.GetExactDoor(info.Rules, info.Location);
				if (bd != null && !_blueprintDoorsToRemove.Contains(bd)) _blueprintDoorsToRemove.Add(bd);
			}
			foreach (PartAddInfo info in _pendingPartRemovals)
			{
				Part part = info.Ship.Parts.GetExactPart(info.Rules, info.Location, info.Rotation);
				if (part != null && !_partsToRemove.Contains(part)) _partsToRemove.Add(part);
			}
			foreach (DoorAddInfo info in _pendingDoorRemovals)
			{
				Door door = info.Ship.Doors.GetExactDoor(info.Rules, info.Location);
				if (door != null && !_doorsToRemove.Contains(door)) _doorsToRemove.Add(door);
			}
			_pendingBlueprintPartRemovals.Clear();
			_pendingBlueprintDoorRemovals.Clear();
			_pendingPartRemovals.Clear();
			_pendingDoorRemovals.Clear();

			// Blueprints.
			foreach (BlueprintDoor bd in _blueprintDoorsToRemove)
			{
				Ship s = bd.Ship;
				if (s == null) continue;
				s.BlueprintDoors.RemoveBlueprintDoor(bd);
				ships.Add(s);
			}
			foreach (BlueprintPart bp in _blueprintPartsToRemove)
			{
				Ship s = bp.Ship;
				if (s == null) continue;
				s.BlueprintParts.RemoveBlueprintPart(bp, false, false, true);
				ships.Add(s);
			}
			foreach (PartAddInfo add in _blueprintPartsToAdd)
			{
				if (add.Ship.BlueprintParts.HasPartAt(add.Rect, PartRectType.Normal)) continue;
				add.Ship.BlueprintParts.CreateBlueprintPart(add.Rules, add.Location, add.Rotation, false, false, true, true);
				ships.Add(add.Ship);
			}
			foreach (DoorAddInfo add in _blueprintDoorsToAdd)
			{
				if (add.Ship.BlueprintDoors[add.Location] != null || !add.Ship.BlueprintDoors.CanAddDoorAt(add.Location)) continue;
				add.Ship.BlueprintDoors.CreateBlueprintDoor(add.Rules, add.Location);
				ships.Add(add.Ship);
			}

			// Physical.
			foreach (Door door in _doorsToRemove)
			{
				Ship s = door.Ship;
				if (s == null) continue;
				s.Doors.RemoveDoor(door, false);
				ships.Add(s);
			}
			foreach (Part part in _partsToRemove)
			{
				Ship s = part.Ship;
				if (s == null) continue;
				s.Parts.RemovePart(part, false);
				ships.Add(s);
			}
			foreach (DestroyedDoor dd in _destroyedDoorsToRemove)
			{
				dd.Ship?.DestroyedDoors.RemoveDestroyedDoor(dd);
			}
			foreach (DestroyedPart dp in _destroyedPartsToRemove)
			{
				dp.Ship?.DestroyedParts.RemoveDestroyedPart(dp);
			}
			foreach (PartAddInfo add in _partsToAdd)
			{
				if (add.Ship.Parts.HasPartAt(add.Rect, PartRectType.Normal)) continue;
				add.Ship.Parts.CreatePart(add.Rules, add.Location, add.Rotation, add.FromDestroyed, false, false);
				ships.Add(add.Ship);
			}
			foreach (DoorAddInfo add in _doorsToAdd)
			{
				if (add.Ship.Doors[add.Location] != null || !add.Ship.Doors.CanAddDoorAt(add.Location)) continue;
				add.Ship.Doors.CreateDoor(add.Rules, add.Location);
				ships.Add(add.Ship);
			}
			foreach (Part part in _partsToRepair)
			{
				if (part.Ship == null) continue;
				part.Health = part.Rules.MaxHealth;
				ships.Add(part.Ship);
			}
			foreach (var kv in _crewToHireOrFire)
			{
				if (kv.Value > 0) kv.Key.Crew.CreateCrewmenAtRandomParts(Math.Min(kv.Value, Math.Max(0, kv.Key.Crew.RemainingCrewCapacity)));
				else if (kv.Value < 0) kv.Key.Crew.RemoveRandomCrew(Math.Min(-kv.Value, kv.Key.Crew.Count));
				ships.Add(kv.Key);
			}

			foreach (Ship s in ships)
			{
				s.Physics.ProcessUpdatedParts();
				if (recalc) s.UpdateBlueprintValidity();
			}
		}

		#endregion

		#region Private Methods

		private IEnumerable<Ship> AffectedShips()
		{
			return _blueprintPartsToAdd.Select(a => a.Ship)
				.Concat(_blueprintPartsToRemove.Select(p => p.Ship))
				.Concat(_blueprintDoorsToAdd.Select(d => d.Ship))
				.Concat(_blueprintDoorsToRemove.Select(d => d.Ship))
				.Where(s => s != null)
				.Distinct();
		}

		private void AddPhysicalMatchingChanges(Ship ship, bool useDestroyed)
		{
			foreach (Part part in ship.Parts.UnmatchedParts)
			{
				if (!_partsToRemove.Contains(part)) RemovePhysicalPartAndDoors(part);
			}
			foreach (Door door in ship.Doors.UnmatchedDoors)
			{
				if (!_doorsToRemove.Contains(door)) _doorsToRemove.Add(door);
			}
			foreach (BlueprintPart bp in ship.BlueprintParts.UnmatchedParts)
			{
				DestroyedPart dp = useDestroyed ? ship.DestroyedParts.GetExactPart(bp.Rules, bp.Location, bp.Rotation) : null;
				if (dp != null)
				{
					if (!_destroyedPartsToRemove.Contains(dp)) _destroyedPartsToRemove.Add(dp);
				}
				if (_partsToAdd.Any(a => a.Ship == ship && a.Rect.IntersectsWith(bp.Rect))) continue;
				_partsToAdd.Add(new PartAddInfo
				{
					Ship = ship, Rules = bp.Rules, Location = bp.Location, Rotation = bp.Rotation, FromDestroyed = dp != null,
				});
			}
			foreach (BlueprintDoor bd in ship.BlueprintDoors)
			{
				if (ship.Doors.GetExactDoor(bd.Rules, bd.Location) != null) continue;
				if (_doorsToAdd.Any(d => d.Ship == ship && d.Location.Equals(bd.Location))) continue;
				DestroyedDoor dd = useDestroyed ? ship.DestroyedDoors.GetExactDoor(bd.Rules, bd.Location) : null;
				if (dd != null && !_destroyedDoorsToRemove.Contains(dd)) _destroyedDoorsToRemove.Add(dd);
				_doorsToAdd.Add(new DoorAddInfo { Ship = ship, Rules = bd.Rules, Location = bd.Location });
			}
		}

		private void AddBlueprintDoorInternal(Ship ship, DoorRules rules, DoorLocation doorLoc, bool matchPhysical)
		{
			_blueprintDoorsToAdd.Add(new DoorAddInfo { Ship = ship, Rules = rules, Location = doorLoc });
			if (matchPhysical)
			{
				_doorsToAdd.Add(new DoorAddInfo { Ship = ship, Rules = rules, Location = doorLoc });
			}
		}

		private void RemoveBlueprintPartAndDoors(BlueprintPart part, bool matchPhysical, bool removePhysicalMatch)
		{
			if (!_blueprintPartsToRemove.Contains(part)) _blueprintPartsToRemove.Add(part);
			foreach (DoorLocation doorLoc in part.GetBlueprintDoors())
			{
				BlueprintDoor door = part.Ship.BlueprintDoors[doorLoc];
				if (door != null) RemoveBlueprintDoor(door, matchPhysical);
			}
			if (matchPhysical && removePhysicalMatch)
			{
				Part physical = part.Ship.Parts.GetExactPart(part.Rules, part.Location, part.Rotation);
				if (physical != null && !_partsToRemove.Contains(physical)) RemovePhysicalPartAndDoors(physical);
			}
		}

		private void RemovePhysicalPartAndDoors(Part part)
		{
			_partsToRemove.Add(part);
			foreach (Door door in part.GetDoors())
			{
				if (!_doorsToRemove.Contains(door)) _doorsToRemove.Add(door);
			}
		}

		/// <summary>
		/// Sets the crew to hire or fire for the ship so that the crew fills the capacity the ship will have.
		/// </summary>
		private void AdjustCrew(Ship ship, bool hire, bool fire, int maxToHire)
		{
			int capacity = ship.Parts.TotalCrewCapacity;
			foreach (PartAddInfo add in _partsToAdd)
			{
				if (add.Ship == ship) capacity += add.Rules.CrewCapacity;
			}
			foreach (Part removed in _partsToRemove)
			{
				if (removed.Ship == ship) capacity -= removed.Rules.CrewCapacity;
			}

			int delta = capacity - ship.Crew.Count;
			int change = 0;
			if (delta > 0 && hire) change = Math.Min(delta, Math.Max(0, maxToHire));
			else if (delta < 0 && fire) change = delta;

			if (change != 0) _crewToHireOrFire[ship] = change;
			else _crewToHireOrFire.Remove(ship);
		}

		private bool IsBlueprintPartRemoved(BlueprintPart part)
		{
			return _blueprintPartsToRemove.Contains(part);
		}

		private bool HasPhysicalPartAfterUpdate(Ship ship, IntVector2D cell)
		{
			Part there = ship.Parts[cell, PartRectType.Normal];
			if (there != null && !_partsToRemove.Contains(there)) return true;
			return _partsToAdd.Any(a => a.Ship == ship && a.Rect.Contains(cell));
		}

		private static IEnumerable<BlueprintPart> BlueprintPartsIn(Ship ship, IntRect rect)
		{
			var found = new HashSet<BlueprintPart>();
			foreach (IntVector2D cell in CellsOf(rect))
			{
				BlueprintPart p = ship.BlueprintParts[cell, PartRectType.Normal];
				if (p != null && found.Add(p)) yield return p;
			}
		}

		private static IEnumerable<Part> PhysicalPartsIn(Ship ship, IntRect rect)
		{
			var found = new HashSet<Part>();
			foreach (IntVector2D cell in CellsOf(rect))
			{
				Part p = ship.Parts[cell, PartRectType.Normal];
				if (p != null && found.Add(p)) yield return p;
			}
		}

		private static IEnumerable<IntVector2D> CellsOf(IntRect rect)
		{
			for (int y = rect.Top; y < rect.Bottom; y++)
			{
				for (int x = rect.Left; x < rect.Right; x++)
				{
					yield return new IntVector2D(x, y);
				}
			}
		}

		/// <summary>The cell of a door location that lies outside the rect.</summary>
		private static IntVector2D OutsideCell(DoorLocation doorLoc, IntRect rect)
		{
			return rect.Contains(doorLoc.Cell) ? doorLoc.OppositeCell : doorLoc.Cell;
		}

		#endregion
	}
}
