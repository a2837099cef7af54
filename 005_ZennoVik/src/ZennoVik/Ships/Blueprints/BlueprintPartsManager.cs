using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Blueprints
{
	/// <summary>
	/// The blueprint (design) parts of a ship: what the player has drawn, which the physical parts are built to match.
	/// Checks where new parts may go, keeps each part's validity (prohibited zones, category limits) and loads and
	/// saves the design.
	/// </summary>
	internal class BlueprintPartsManager : CommonBasePartsManager<BlueprintPart>
	{
		#region Nested Types

		/// <summary>
		/// How a new blueprint part may replace existing ones.
		/// </summary>
		public enum AllowOverwriteMode
		{
			/// <summary>The new part may only go where there is nothing.</summary>
			None,

			/// <summary>The new part may replace default parts (plain hull) only.</summary>
			DefaultPartsOnly,

			/// <summary>The new part may replace any parts that lie fully inside its rect.</summary>
			FullRect,

			/// <summary>The new part may replace any parts it touches.</summary>
			Any,
		}

		#endregion

		#region Fields

		private readonly HashSet<BlueprintPart> _unmatchedParts = new HashSet<BlueprintPart>();
		private readonly Dictionary<IntVector2D, int> _prohibitedCellCounts = new Dictionary<IntVector2D, int>();
		private readonly Dictionary<IntVector2D, Action<IntVector2D>> _cellAddedHandlers = new Dictionary<IntVector2D, Action<IntVector2D>>();
		private readonly Dictionary<IntVector2D, Action<IntVector2D>> _cellRemovedHandlers = new Dictionary<IntVector2D, Action<IntVector2D>>();

		#endregion

		#region Properties

		/// <summary>The blueprint parts that have no physical part built to match.</summary>
		public ICollection<BlueprintPart> UnmatchedParts { get; }

		/// <summary>Whether every blueprint part is valid and every category has its minimum number of parts.</summary>
		public bool IsValid
		{
			get
			{
				if (this.Any(p => !p.IsValid)) return false;
				if (Ship == null) return true;
				foreach (var kv in Ship.Rules.CategoryMinimums)
				{
					if (CountPartsInCategory(kv.Key) < kv.Value) return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Crew of the design: the capacity its parts provide, against the crew its operated parts need (at least one
		/// each, ideally one per crew station).
		/// </summary>
		public PartUIStats TotalCrewUIStats
		{
			get
			{
				float min = 0, ideal = 0;
				foreach (BlueprintPart part in this)
				{
					int stations = part.Rules.CrewDestinations?.Length ?? 0;
					if (stations > 0)
					{
						min += 1;
						ideal += stations;
					}
				}
				return new PartUIStats(min, ideal, TotalCrewCapacity);
			}
		}

		/// <summary>
		/// Power of the design: what its parts supply, against what they need to operate.
		/// </summary>
		public PartUIStats TotalPowerUIStats
		{
			get
			{
				float needed = 0, supplied = 0;
				foreach (BlueprintPart part in this)
				{
					needed += part.Rules.PowerNeeded;
					supplied += part.Rules.PowerSupplied;
				}
				return new PartUIStats(needed, needed, supplied);
			}
		}

		#endregion

		#region Events

		/// <summary>Raised when a cell becomes part of some blueprint part's prohibited zone.</summary>
		public event Action<IntVector2D> ProhibitedCellAdded;

		/// <summary>Raised when a cell is no longer in any blueprint part's prohibited zone.</summary>
		public event Action<IntVector2D> ProhibitedCellRemoved;

		#endregion

		#region Constructors

		public BlueprintPartsManager(Ship ship)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			UnmatchedParts = _unmatchedParts.AsReadOnly();

			ship.ComponentsCreated += OnShipComponentsCreated;
			PartAdded += OnBlueprintPartAdded;
			PartRemoving += OnBlueprintPartRemoving;
			PartRemoved += OnBlueprintPartRemoved;
		}

		#endregion

		#region Creating & Removing

		/// <summary>
		/// Whether a new blueprint part of the given kind may be placed at the location with the rotation.
		/// </summary>
		/// <param name="rules">The kind of part.</param>
		/// <param name="loc">Location (top-left of the rotated rect).</param>
		/// <param name="rot">Rotation in quarter turns to the right.</param>
		/// <param name="allowOverwrite">Which existing parts the new one may replace.</param>
		/// <param name="ignoreProhibited">Whether prohibited zones are ignored.</param>
		public bool IsNewPartValid(PartRules rules, IntVector2D loc, int rot, AllowOverwriteMode allowOverwrite,
			bool ignoreProhibited)
		{
			if (rules == null) throw new ArgumentNullException(nameof(rules));
			if (!rules.IsRotateable && rot != 0) return false;

			IntRect rect = rules.GetRect(loc, rot);
			if (Ship != null && !Ship.Rules.MaxBorders.Contains(rect)) return false;

			foreach (BlueprintPart existing in GetOverlappingParts(rect))
			{
				if (!CanOverwrite(existing, rect, allowOverwrite)) return false;
			}

			if (!ignoreProhibited)
			{
				// The new part may not stand in another part's prohibited zone, nor prohibit cells that hold parts.
				IntRect physical = rules.GetPhysicalRect(loc, rot);
				foreach (BlueprintPart other in this)
				{
					if (rect.Contains(other.Rect.Location) && CanOverwrite(other, rect, allowOverwrite)) continue;
					foreach (IntVector2D cell in other.GetProhibitedCells())
					{
						if (physical.Contains(cell)) return false;
					}
				}
				foreach (IntVector2D cell in rules.GetProhibitedCells(loc, rot))
				{
					BlueprintPart there = this[cell, PartRectType.Physical];
					if (there != null && !(CanOverwrite(there, rect, allowOverwrite) && rect.Contains(there.Rect)))
						return false;
				}
			}

			if (Ship != null)
			{
				// Category limits, counting the parts that would be replaced.
				foreach (PartCategory category in rules.TypeCategories)
				{
					int replaced = GetOverlappingParts(rect).Count(p => p.Rules.TypeCategories.Contains(category));
					if (CountPartsInCategory(category) - replaced + 1 > Ship.Rules.GetCategoryMax(category)) return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Creates a blueprint part, replacing the parts under it when allowed.
		/// </summary>
		/// <param name="rules">The kind of part.</param>
		/// <param name="loc">Location (top-left of the rotated rect).</param>
		/// <param name="rot">Rotation in quarter turns to the right.</param>
		/// <param name="updateValidity">Whether the validity of all blueprint parts is checked again afterwards.</param>
		/// <param name="matchPhysical">Whether the physical parts are then made to match the blueprints.</param>
		/// <param name="ignorePartCollision">Whether overlapping blueprint parts are removed without checks.</param>
		/// <param name="ignoreBPCollision">Whether overlapping blueprint parts are left in place (the caller knows there are none).</param>
		public BlueprintPart CreateBlueprintPart(PartRules rules, IntVector2D loc, int rot, bool updateValidity = true,
			bool matchPhysical = false, bool ignorePartCollision = false, bool ignoreBPCollision = false)
		{
			if (rules == null) throw new ArgumentNullException(nameof(rules));
			if (!rules.IsRotateable) rot = 0;

			IntRect rect = rules.GetRect(loc, rot);
			if (!ignoreBPCollision)
			{
				List<BlueprintPart> overlapping = GetOverlappingParts(rect).ToList();
				if (!ignorePartCollision && overlapping.Any(p => !CanOverwrite(p, rect, AllowOverwriteMode.Any)))
					throw new InvalidOperationException($"Cannot place {rules.IDString} at {loc}: the cells are taken.");
				foreach (BlueprintPart old in overlapping)
				{
					RemoveBlueprintPart(old, false, false);
				}
			}

			var part = new BlueprintPart(rules, loc, rot);
			AddPart(part);

			if (updateValidity) UpdateValidity();
			if (matchPhysical) Ship.MatchPhysicalToBlueprints(true);
			return part;
		}

		/// <summary>
		/// Removes a blueprint part.
		/// </summary>
		/// <param name="part">The blueprint part.</param>
		/// <param name="updateValidity">Whether the validity of all blueprint parts is checked again afterwards.</param>
		/// <param name="matchPhysical">Whether the physical parts are then made to match the blueprints.</param>
		/// <param name="removeDoors">Whether the blueprint doors on the part's border are removed too.</param>
		public void RemoveBlueprintPart(BlueprintPart part, bool updateValidity = true, bool matchPhysical = false,
			bool removeDoors = true)
		{
			if (part == null) throw new ArgumentNullException(nameof(part));

			if (removeDoors && Ship.BlueprintDoors != null)
			{
				foreach (var doorLoc in part.GetBlueprintDoors().ToList())
				{
					Ship.BlueprintDoors.RemoveBlueprintDoor(doorLoc, false, false, true);
				}
			}

			RemovePart(part);

			if (updateValidity) UpdateValidity();
			if (matchPhysical) Ship.MatchPhysicalToBlueprints(true);
		}

		/// <summary>
		/// Removes all blueprint parts.
		/// </summary>
		public void Clear(bool updateValidity = false, bool matchPhysical = false)
		{
			while (Count > 0)
			{
				RemoveBlueprintPart(this[Count - 1], false, false);
			}
			if (updateValidity) UpdateValidity();
			if (matchPhysical) Ship.MatchPhysicalToBlueprints(true);
		}

		#endregion

		#region Save Data

		/// <summary>
		/// Adds the parts of a saved design, moved by the offset. Parts of unknown kinds, and parts that would overlap
		/// parts already placed, are skipped.
		/// </summary>
		public void LoadSaveData(PartSaveData[] saveData, IntVector2D offset = default(IntVector2D))
		{
			LoadSaveData(saveData, true, false, offset);
		}

		/// <summary>
		/// Adds the parts of a saved design, moved by the offset.
		/// </summary>
		public void LoadSaveData(PartSaveData[] saveData, bool updateValidity, bool matchPhysical, IntVector2D offset)
		{
			if (saveData == null) throw new ArgumentNullException(nameof(saveData));

			foreach (PartSaveData psd in saveData)
			{
				PartRules rules;
				if (!Ship.Rules.TryGetPartByID(psd.IDString, out rules)) continue;

				int rot = rules.IsRotateable ? psd.Rotation : 0;
				IntVector2D loc = psd.Location + offset - rules.GetSaveLocationOffset(rot);
				if (HasPartAt(rules.GetRect(loc, rot), PartRectType.Normal)) continue;

				AddPart(new BlueprintPart(rules, loc, rot));
			}

			if (updateValidity) UpdateValidity();
			if (matchPhysical) Ship.MatchPhysicalToBlueprints(true);
		}

		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			base.WriteTo(writer, pt);
			writer.Write("BlueprintParts", GetSaveData());
		}

		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			base.ReadFrom(reader, pt);
			LoadSaveData(reader.Read<PartSaveData[]>("BlueprintParts"), true, false, default(IntVector2D));
		}

		#endregion

		#region Validity

		/// <summary>
		/// Checks every blueprint part again: a part is invalid when it stands in a prohibited zone of another part,
		/// when its own prohibited zone holds parts, or when its category has more parts than allowed.
		/// </summary>
		public void UpdateValidity()
		{
			var prohibited = new HashSet<IntVector2D>();
			var prohibitedBy = new Dictionary<IntVector2D, BlueprintPart>();
			foreach (BlueprintPart part in this)
			{
				foreach (IntVector2D cell in part.GetProhibitedCells())
				{
					prohibited.Add(cell);
					prohibitedBy[cell] = part;
				}
			}

			var overLimit = new HashSet<PartCategory>();
			if (Ship != null)
			{
				foreach (BlueprintPart part in this)
				{
					foreach (PartCategory category in part.Rules.TypeCategories)
					{
						if (CountPartsInCategory(category) > Ship.Rules.GetCategoryMax(category)) overLimit.Add(category);
					}
				}
			}

			foreach (BlueprintPart part in this)
			{
				bool valid = true;
				foreach (IntVector2D cell in part.GetCells(PartRectType.Physical))
				{
					BlueprintPart by;
					if (prohibited.Contains(cell) && prohibitedBy.TryGetValue(cell, out by) && by != part)
					{
						valid = false;
						break;
					}
				}
				if (valid)
				{
					foreach (IntVector2D cell in part.GetProhibitedCells())
					{
						BlueprintPart there = this[cell, PartRectType.Physical];
						if (there != null && there != part)
						{
							valid = false;
							break;
						}
					}
				}
				if (valid && part.Rules.TypeCategories.Any(overLimit.Contains)) valid = false;
				part.IsValid = valid;
			}
		}

		#endregion

		#region Cells

		/// <summary>
		/// The blueprint parts whose prohibited zone holds the cell.
		/// </summary>
		public IEnumerable<BlueprintPart> GetPartsCausingProhibition(IntVector2D cell)
		{
			return this.Where(p => p.GetProhibitedCells().Contains(cell)).ToList();
		}

		/// <summary>
		/// Calls the handler with the cell whenever a blueprint part comes to cover the cell.
		/// </summary>
		public void RegisterCellAddedHandler(IntVector2D cell, Action<IntVector2D> handler)
		{
			AddHandler(_cellAddedHandlers, cell, handler);
		}

		public void UnregisterCellAddedHandler(IntVector2D cell, Action<IntVector2D> handler)
		{
			RemoveHandler(_cellAddedHandlers, cell, handler);
		}

		/// <summary>
		/// Calls the handler with the cell whenever the blueprint part covering the cell is removed.
		/// </summary>
		public void RegisterCellRemovedHandler(IntVector2D cell, Action<IntVector2D> handler)
		{
			AddHandler(_cellRemovedHandlers, cell, handler);
		}

		public void UnregisterCellRemovedHandler(IntVector2D cell, Action<IntVector2D> handler)
		{
			RemoveHandler(_cellRemovedHandlers, cell, handler);
		}

		private static void AddHandler(Dictionary<IntVector2D, Action<IntVector2D>> handlers, IntVector2D cell,
			Action<IntVector2D> handler)
		{
			if (handler == null) throw new ArgumentNullException(nameof(handler));
			Action<IntVector2D> existing;
			handlers.TryGetValue(cell, out existing);
			handlers[cell] = existing + handler;
		}

		private static void RemoveHandler(Dictionary<IntVector2D, Action<IntVector2D>> handlers, IntVector2D cell,
			Action<IntVector2D> handler)
		{
			Action<IntVector2D> existing;
			if (!handlers.TryGetValue(cell, out existing)) return;
			existing -= handler;
			if (existing == null) handlers.Remove(cell);
			else handlers[cell] = existing;
		}

		private void RaiseCellHandlers(Dictionary<IntVector2D, Action<IntVector2D>> handlers, BlueprintPart part)
		{
			foreach (IntVector2D cell in part.GetCells(PartRectType.Normal))
			{
				Action<IntVector2D> handler;
				if (handlers.TryGetValue(cell, out handler)) handler(cell);
			}
		}

		private void CountProhibitedCells(BlueprintPart part, int delta)
		{
			foreach (IntVector2D cell in part.GetProhibitedCells())
			{
				int count;
				_prohibitedCellCounts.TryGetValue(cell, out count);
				count += delta;
				if (count > 0) _prohibitedCellCounts[cell] = count;
				else _prohibitedCellCounts.Remove(cell);

				if (delta > 0 && count == 1) ProhibitedCellAdded?.Invoke(cell);
				else if (delta < 0 && count == 0) ProhibitedCellRemoved?.Invoke(cell);
			}
		}

		#endregion

		#region Private Methods

		private IEnumerable<BlueprintPart> GetOverlappingParts(IntRect rect)
		{
			var found = new HashSet<BlueprintPart>();
			for (int y = rect.Top; y < rect.Bottom; y++)
			{
				for (int x = rect.Left; x < rect.Right; x++)
				{
					BlueprintPart p = this[x, y, PartRectType.Normal];
					if (p != null && found.Add(p)) yield return p;
				}
			}
		}

		private bool CanOverwrite(BlueprintPart existing, IntRect newRect, AllowOverwriteMode mode)
		{
			switch (mode)
			{
				case AllowOverwriteMode.DefaultPartsOnly:
					return Ship != null && ReferenceEquals(existing.Rules, Ship.Rules.DefaultPart);
				case AllowOverwriteMode.FullRect:
					return newRect.Contains(existing.Rect);
				case AllowOverwriteMode.Any:
					return true;
				default:
					return false;
			}
		}

		private void OnShipComponentsCreated(object sender, EventArgs e)
		{
			Ship.Parts.PartAdded += OnPhysicalPartAdded;
			Ship.Parts.PartRemoving += OnPhysicalPartRemoving;
		}

		private void OnBlueprintPartAdded(BlueprintPart part)
		{
			CountProhibitedCells(part, 1);
			RaiseCellHandlers(_cellAddedHandlers, part);
			if (Ship.Parts.GetExactPart(part.Rules, part.Location, part.Rotation) == null)
				_unmatchedParts.Add(part);
		}

		private void OnBlueprintPartRemoving(BlueprintPart part)
		{
			_unmatchedParts.Remove(part);
			CountProhibitedCells(part, -1);
		}

		private void OnBlueprintPartRemoved(BlueprintPart part)
		{
			RaiseCellHandlers(_cellRemovedHandlers, part);
		}

		private void OnPhysicalPartAdded(Part part)
		{
			BlueprintPart bp = GetExactPart(part.Rules, part.Location, part.Rotation);
			if (bp != null) _unmatchedParts.Remove(bp);
		}

		private void OnPhysicalPartRemoving(Part part)
		{
			BlueprintPart bp = GetExactPart(part.Rules, part.Location, part.Rotation);
			if (bp != null) _unmatchedParts.Add(bp);
		}

		#endregion
	}
}
