/*
 * Holds the tuning data for one kind of ship, filled in by the reflective serializer. Once
 * deserialization ends, AfterReflectiveDeserialize turns the raw category limits into min and max
 * lookup tables and points the parts, their construction rules, the crew and the doors back at
 * this object. Part and ammo lookups search the arrays linearly by ID. Part IDs starting with "*"
 * resolve to the matching part's construction rules. The two sprite enumerators gather atlas
 * sprites from parts, doors and walls for one render layer or for blueprints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Rendering;
using ZennoVik.Ships.Commands;

namespace ZennoVik.Ships {
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class ShipRules : IAfterReflectiveDeserialize {
		/// <summary>
		/// Shortcuts to the player-ship and asteroid rule sets held in the app-wide rules object.
		/// </summary>
		public static ShipRules Player { get { return ZennoVikApp.Rules.PlayerShips; } }
		public static ShipRules Asteroids { get { return ZennoVikApp.Rules.Asteroids; } }

		[ObjectSaver] public IObjectSaver Saver;

		[Serial]										 [PortableHash] public string ID;
		[Serial]										 [PortableHash] public PartRules[] Parts;
		[Serial] [PortableHash]							public string DefaultPartID;
		[Serial] [PortableHash] public DoorRules Doors;
		[Serial] [PortableHash] public ExternalWallRules ExternalWalls;
		[Serial]										 [PortableHash] public CrewRules Crew;
		[Serial]										 [PortableHash] public AmmoRules[] Ammo;
		[Serial]										 [PortableHash] public CommandRules Commands;
		[Serial]	[PortableHash]							public IntRect MaxBorders;
		[Serial]	[PortableHash]							public float MaxAbsLinearVelocity;
		[Serial]	[PortableHash]							public float MaxAbsAngularVelocity;

		[Serial]		public Dictionary<string, ShipRenderLayerRules> RenderLayers;
		[Serial]										[PortableHash] public ShipBlueprintRules Blueprints;
		[Serial]		public Shader PartsGhostShader;
		[Serial]		public Shader PartsOverlayShader;

		[Serial]	[PortableHash]							public float LinearDamping;
		[Serial]									[PortableHash]	public float AngularDamping;
		[Serial]	[PortableHash]							public int ThrusterSolverIterations;
		[Serial]		public Vector3D ThrusterSRFFactors;

		[Serial]	[PortableHash]							public float TargetReachedDistanceSizeRatio;
		[Serial]									[PortableHash]	public float TargetResetDistanceSizeRatio;
		[Serial]	[PortableHash]							public float VelocityCalculateFactor;
		[Serial]									[PortableHash]	public float AngularVelocityCalculateFactor;
		[Serial]									[PortableHash]	public float AdjustPositionDistanceSizeRatio;
		[Serial]		[PortableHash]	public string[] CommandRequiredCategories;
		[Serial]	[PortableHash]							public int MaxTargetAcquisitionsPerFrame;
		[Serial]	[PortableHash]							public int TargetsCheckedPerAcquisition;
		[Serial]	[PortableHash]							public float TargetSearchRangeIncreasePerFailure;
		[Serial]		[PortableHash]	public int MaxPartSearchIterations;
		[Serial]		[PortableHash]	public Time SupplierSearchInterval;
		[Serial]		[PortableHash]	public float BorderGravityForceMultiplier;

		/// <summary>
		/// Limits as read from the data under the key CategoryLimits; AfterReflectiveDeserialize
		/// turns them into CategoryMinimums and CategoryMaximums.
		/// </summary>
		[Serial(Alias = "CategoryLimits")]	[PortableHash]	CategoryLimit[] _categoryLimits;
		public Dictionary<string, int> CategoryMinimums { get; private set; }
		public Dictionary<string, int> CategoryMaximums { get; private set; }

		public PartRules DefaultPart { get { return GetPartByID(this.DefaultPartID); } }
		/// <summary>
		/// A leading "*" is stripped and the lookup recurses, returning that part's
		/// ConstructionRules: "*hull" finds the part matching "hull" and returns its construction
		/// rules. With no match, First throws InvalidOperationException.
		/// </summary>
		public PartRules GetPartByID(string idString) {
			if (idString.StartsWith("*"))
				return GetPartByID(idString.Substring(1)).ConstructionRules;
			return this.Parts.First(p => p.MatchesID(idString));
		}
		/// <summary>
		/// Same resolution as GetPartByID, but it returns false with a null result instead of
		/// throwing when nothing matches.
		/// </summary>
		public bool TryGetPartByID(string idString, out PartRules partRules) {
			if (idString.StartsWith("*")) {
				// If the inner lookup fails, its out value is already null, so false is returned
				// without reading ConstructionRules.
				if (TryGetPartByID(idString.Substring(1), out partRules))
					partRules = partRules.ConstructionRules;
			} else
				partRules = this.Parts.FirstOrDefault(p => p.MatchesID(idString));
			return partRules != null;
		}
		public AmmoRules GetAmmoByID(string id) {
			return this.Ammo.First(a => a.ID == id);
		}
		public bool TryGetAmmoByID(string id, out AmmoRules ammoRules) {
			ammoRules = this.Ammo.FirstOrDefault(a => a.ID == id);
			return ammoRules != null;
		}
		/// <summary>
		/// A category with no configured limit is treated as unbounded, so the result is
		/// int.MaxValue.
		/// </summary>
		public int GetCategoryMax(string category) {
			int val;
			return CategoryMaximums.TryGetValue(category, out val) ? val : int.MaxValue;
		}
		/// <summary>
		/// A category with no configured limit has a minimum of 0.
		/// </summary>
		public int GetCategoryMin(string category) {
			int val;
			return CategoryMinimums.TryGetValue(category, out val) ? val : 0;
		}

		/// <summary>
		/// Lazily yields the sprites for one layer, in order: every part, then doors, then the
		/// ship's external walls.
		/// </summary>
		public IEnumerable<AtlasSprite> GetAtlasSprites(string layerName) {
			foreach (var s in Parts.SelectMany(p => p.GetAtlasSprites(layerName))) {
				yield return s;
			}
			foreach (var s in Doors.GetAtlasSprites(layerName)) {
				yield return s;
			}
			foreach (var s in ExternalWalls.GetAtlasSprites(layerName)) {
				yield return s;
			}
		}
		/// <summary>
		/// Unlike GetAtlasSprites, the wall sprites come from the blueprint external-wall rules,
		/// not from the ship's own ExternalWalls.
		/// </summary>
		public IEnumerable<AtlasSprite> GetBlueprintsAtlasSprites() {
			foreach (var s in Parts.SelectMany(p => p.GetBlueprintsAtlasSprites())) {
				yield return s;
			}
			foreach (var s in Doors.GetBlueprintsAtlasSprites()) {
				yield return s;
			}
			foreach (var s in Blueprints.ExternalWalls.GetAtlasSprites()) {
				yield return s;
			}
		}

		/// <summary>
		/// Runs after the fields are loaded. Until it runs, CategoryMinimums and CategoryMaximums
		/// are null, and the parts, crew and doors have no ShipRules reference.
		/// </summary>
		void IAfterReflectiveDeserialize.AfterReflectiveDeserialize() {
			CategoryMinimums = new Dictionary<string, int>();
			CategoryMaximums = new Dictionary<string, int>();
			foreach (var l in _categoryLimits) {
				// Dictionary.Add throws ArgumentException if two limits name the same category, so
				// each category may appear only once.
				CategoryMinimums.Add(l.Category, l.Min);
				CategoryMaximums.Add(l.Category, l.Max);
			}
			// Construction rules get the back-reference too, because "*" lookups hand them out as
			// standalone PartRules.
			foreach (var p in Parts) {
				p.ShipRules = this;
				p.ConstructionRules.ShipRules = this;
			}
			Crew.ShipRules = this;
			Doors.ShipRules = this;
		}

		[ReflectiveSerializable(Explicit = true)]
		[ReflectivePortableHashable]
		private struct CategoryLimit {
			[Serial]			[PortableHash]
			public readonly string Category;
			[Serial(Optional = true, DefaultValue = 0)]		[PortableHash]
			public readonly int Min;
			[Serial(Optional = true, DefaultValue = int.MaxValue)]	[PortableHash]
			public readonly int Max;
		}
	}
}
