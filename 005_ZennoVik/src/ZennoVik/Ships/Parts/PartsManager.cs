using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Repairs;

namespace ZennoVik.Ships.Parts
{
	/// <summary>
	/// The physical parts of a ship: creates and removes them, keeps track of damaged parts and of the parts that
	/// match no blueprint part, removes destroyed parts (leaving a destroyed part to rebuild) and saves them.
	/// </summary>
	internal class PartsManager : CommonBasePartsManager<Part>
	{
		#region Fields

		private readonly HashSet<Part> _damagedParts = new HashSet<Part>();
		private readonly HashSet<Part> _unmatchedParts = new HashSet<Part>();

		#endregion

		#region Events

		public event Action<Part> DamagedPartAdded;
		public event Action<Part> DamagedPartRemoved;
		public event Action<Part> PartMatched;
		public event Action<Part> PartUnmatched;

		#endregion

		#region Properties

		/// <summary>The parts whose health is below their maximum.</summary>
		public ICollection<Part> DamagedParts { get; }

		/// <summary>The parts that no blueprint part matches.</summary>
		public ICollection<Part> UnmatchedParts { get; }

		/// <summary>Whether every part matches a blueprint part and every blueprint part has its physical part.</summary>
		public bool MatchesBlueprints => _unmatchedParts.Count == 0 && Ship.BlueprintParts.UnmatchedParts.Count == 0;

		#endregion

		#region Constructors

		public PartsManager(Ship ship)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
			DamagedParts = _damagedParts.AsReadOnly();
			UnmatchedParts = _unmatchedParts.AsReadOnly();

			ship.ComponentsCreated += OnShipComponentsCreated;
			PartAdded += OnPartAdded;
			PartRemoving += OnPartRemoving;
		}

		#endregion

		#region Creating & Removing

		/// <summary>
		/// Creates a part and adds it to the ship.
		/// </summary>
		/// <param name="rules">The kind of part.</param>
		/// <param name="loc">Location (top-left of the rotated rect) in ship cells.</param>
		/// <param name="rot">Rotation in quarter turns to the right.</param>
		/// <param name="spawnedFromDestroyed">Whether the part rebuilds a destroyed part.</param>
		/// <param name="defaultToMinHealth">Whether the part starts with 1 health (to be built up by repairs).</param>
		/// <param name="initializeToMax">Whether its components start full (ammo, power ...).</param>
		public Part CreatePart(PartRules rules, IntVector2D loc, int rot, bool spawnedFromDestroyed = false,
			bool defaultToMinHealth = false, bool initializeToMax = false)
		{
			if (rules == null) throw new ArgumentNullException(nameof(rules));
			var part = new Part(rules, loc, rot, spawnedFromDestroyed, defaultToMinHealth);
			AddPart(part);
			if (initializeToMax) part.InitializeToMax();
			return part;
		}

		/// <summary>
		/// Adds an existing part (for example one split off from another ship).
		/// </summary>
		public new void AddPart(Part part)
		{
			base.AddPart(part);
		}

		/// <summary>
		/// Removes a part from the ship.
		/// </summary>
		/// <param name="part">The part.</param>
		/// <param name="announce">Whether the part counts as destroyed: a destroyed part is left to rebuild, unless the part suppresses it.</param>
		/// <param name="rebuildPhysics">Whether the ship's physics fixtures are updated now.</param>
		/// <param name="replaceBlueprint">Whether the matching blueprint part is removed as well (the part leaves the ship's design).</param>
		/// <param name="canMarkBlueprintContiguityNumbers">Whether blueprint contiguity may be recomputed.</param>
		public void RemovePart(Part part, bool announce = true, bool rebuildPhysics = true, bool replaceBlueprint = false,
			bool canMarkBlueprintContiguityNumbers = true)
		{
			if (part == null) throw new ArgumentNullException(nameof(part));

			BlueprintPart blueprint = part.MatchingBlueprintPart;
			base.RemovePart(part);

			if (announce && part.IsDestroyed && !part.SuppressDestroyedPartCreation &&
				!Ship.DestroyedParts.HasPartAt(part.Rect, PartRectType.Normal))
			{
				Ship.DestroyedParts.CreateDestroyedPart(part.Rules, part.Location, part.Rotation);
			}

			if (replaceBlueprint && blueprint != null && blueprint.Ship == Ship)
			{
				Ship.BlueprintParts.RemoveBlueprintPart(blueprint, true, false);
			}

			if (rebuildPhysics)
			{
				Ship.Physics.ProcessUpdatedParts();
			}
		}

		#endregion

		#region Blueprints & Repairs

		/// <summary>
		/// Makes the physical parts match the blueprints: removes parts no blueprint part matches and adds a part for
		/// each blueprint part that has none.
		/// </summary>
		/// <param name="snapshot">Whether the new parts start at full health and with full components.</param>
		public void MatchToBlueprints(bool snapshot)
		{
			foreach (Part part in _unmatchedParts.ToList())
			{
				RemovePart(part, false);
			}

			foreach (BlueprintPart bp in Ship.BlueprintParts.UnmatchedParts.ToList())
			{
				if (HasPartAt(bp.Rules.GetRect(bp.Location, bp.Rotation), PartRectType.Normal)) continue;
				CreatePart(bp.Rules, bp.Location, bp.Rotation, false, false, snapshot);
			}
		}

		/// <summary>
		/// Restores every damaged part to full health.
		/// </summary>
		public void RepairAllParts()
		{
			foreach (Part part in _damagedParts.ToList())
			{
				part.Health = part.Rules.MaxHealth;
			}
		}

		/// <summary>
		/// The money it takes to repair all damaged parts.
		/// </summary>
		public int GetTotalCostToRepairDamagedParts()
		{
			int total = 0;
			foreach (Part part in _damagedParts) total += part.CostToRepair;
			return total;
		}

		/// <summary>
		/// Whether, for each category, the ship has an operational part in it.
		/// </summary>
		public bool HasOperationalPartsInCategories(params PartCategory[] categories)
		{
			if (categories == null) return true;
			foreach (PartCategory category in categories)
			{
				if (!HasPartsInCategory(category, p => p.IsOperational)) return false;
			}
			return true;
		}

		/// <summary>
		/// All cells where the ship's parts prohibit other parts.
		/// </summary>
		public IEnumerable<IntVector2D> GetProhibitedCells()
		{
			return this.SelectMany(p => p.GetProhibitedCells());
		}

		/// <summary>
		/// Whether any of the ship's parts (their physics fixtures) intersect the shape, given in world space.
		/// </summary>
		public bool IntersectsWithWorldShape(I2DShape worldShape)
		{
			return Ship.Physics.IntersectsWithWorldShape(worldShape);
		}

		/// <summary>
		/// Checks the matching of every part against the blueprints again.
		/// </summary>
		public void UpdateValidity()
		{
			foreach (Part part in this)
			{
				UpdateMatch(part);
			}
		}

		#endregion

		#region Serialization

		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			base.WriteTo(writer, pt);
			writer.Write("Parts", this.ToArray());
		}

		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			base.ReadFrom(reader, pt);
			Part[] parts = reader.Read<Part[]>("Parts");
			foreach (Part part in parts)
			{
				AddPart(part);
			}
			if (reader.HasValueAt("DestroyedParts"))
			{
				Ship.DestroyedParts.LoadSaveData(reader.Read<PartSaveData[]>("DestroyedParts"));
			}
		}

		#endregion

		#region Private Methods

		private void OnShipComponentsCreated(object sender, EventArgs e)
		{
			Ship.BlueprintParts.PartAdded += OnBlueprintPartAdded;
			Ship.BlueprintParts.PartRemoving += OnBlueprintPartRemoving;
		}

		private void OnPartAdded(Part part)
		{
			part.HealthChanged += OnPartHealthChanged;
			part.Destroyed += OnPartDestroyed;
			if (part.Health < part.Rules.MaxHealth) AddDamaged(part);
			UpdateMatch(part);
		}

		private void OnPartRemoving(Part part)
		{
			part.HealthChanged -= OnPartHealthChanged;
			part.Destroyed -= OnPartDestroyed;
			RemoveDamaged(part);
			_unmatchedParts.Remove(part);
			if (part.MatchingBlueprintPart != null) part.OnUnmatched();
		}

		private void OnPartHealthChanged(object sender, EventArgs e)
		{
			var part = (Part)sender;
			if (part.Health < part.Rules.MaxHealth) AddDamaged(part);
			else RemoveDamaged(part);
		}

		private void OnPartDestroyed(object sender, EventArgs e)
		{
			var part = (Part)sender;
			if (part.Ship == Ship) RemovePart(part, true);
		}

		private void AddDamaged(Part part)
		{
			if (_damagedParts.Add(part)) DamagedPartAdded?.Invoke(part);
		}

		private void RemoveDamaged(Part part)
		{
			if (_damagedParts.Remove(part)) DamagedPartRemoved?.Invoke(part);
		}

		private void OnBlueprintPartAdded(BlueprintPart blueprint)
		{
			Part part = GetExactPart(blueprint.Rules, blueprint.Location, blueprint.Rotation);
			if (part != null) UpdateMatch(part);
		}

		private void OnBlueprintPartRemoving(BlueprintPart blueprint)
		{
			Part part = GetExactPart(blueprint.Rules, blueprint.Location, blueprint.Rotation);
			if (part != null && part.MatchingBlueprintPart == blueprint)
			{
				part.OnUnmatched();
				_unmatchedParts.Add(part);
				PartUnmatched?.Invoke(part);
			}
		}

		private void UpdateMatch(Part part)
		{
			BlueprintPart blueprint = Ship?.BlueprintParts?.GetExactPart(part.Rules, part.Location, part.Rotation);
			if (blueprint != null)
			{
				if (part.MatchingBlueprintPart != blueprint)
				{
					_unmatchedParts.Remove(part);
					part.OnMatched(blueprint);
					PartMatched?.Invoke(part);
				}
			}
			else if (_unmatchedParts.Add(part))
			{
				if (part.MatchingBlueprintPart != null) part.OnUnmatched();
				PartUnmatched?.Invoke(part);
			}
		}

		#endregion
	}
}
