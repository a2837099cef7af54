/*
 * Holds the deserialized rules that make up a ship type: parts, doors, walls, crew, ammo, render
 * layers and blueprint/redprint settings. Once deserialization finishes,
 * AfterReflectiveDeserialize builds the category limit tables, gives parts, doors and crew a link
 * back to these rules, and builds texture atlases from the sprites the sub-rules expose. It also
 * files each render layer into the lower or upper list, sorted by UniqueBucket. The ID lookups use
 * First, which throws InvalidOperationException when nothing matches, while the Try variants
 * return false instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using static Halfling.App;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Rendering;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Repairs;
using Halfling.Logging;

namespace ZennoVik.Ships
{
    [ReflectiveSerializable(Explicit = true)]
    class ShipRules : IAfterReflectiveDeserialize
    {
        [Serial] public string ID;

        [Serial] public PartRules[] Parts;
        [Serial] public string DefaultPartID;

        [Serial] public DoorRules[] Doors;
        [Serial] public string DefaultDoorID;
        [Serial] public string HoleDoorID;

        [Serial] public ExternalWallRules ExternalWalls;

        [Serial] public CrewRules Crew;

        [Serial] public AmmoRules[] Ammo;

        [Serial] public CommandRules Commands;

        [Serial] public IntRect MaxBorders;
        [Serial] public float MaxAbsLinearVelocity;
        [Serial] public float MaxAbsAngularVelocity;

        [Serial] public Dictionary<string, ShipRenderLayerRules> RenderLayers;

        [Serial] public ShipBlueprintRules Blueprints;
        [Serial] public ShipRedprintRules Redprints;

        [Serial] public Shader PartsGhostShader;

        [Serial] public float LinearDamping;
        [Serial] public float AngularDamping;

        [Serial] public int ThrusterSolverIterations;
        [Serial] public Vector3D ThrusterSRFFactors;

        [Serial] public Time UncommandedThrusterShutdownDelay;

        [Serial] public float TargetReachedDistanceSizeRatio;
        [Serial] public float TargetResetDistanceSizeRatio;
        [Serial] public float VelocityCalculateFactor;
        [Serial] public float AngularVelocityCalculateFactor;
        [Serial] public float AdjustPositionDistanceSizeRatio;
        
        [Serial] public PartCategory[] CommandRequiredCategories;
        
        [Serial] public float TargetAcquisitionRate;

        [Serial] public int MaxPartSearchIterations;
        [Serial] public Time SupplierSearchInterval;

        [Serial] public float BorderGravityForceMultiplier;
        [Serial] public float SelfDestructForce;

        /// <summary>
        /// Private raw data. The serialized names come from Alias, and the lists are turned into
        /// the lookups below after deserialization.
        /// </summary>
        [Serial(Alias = "CategoryLimits")] 
        CategoryLimit[] _categoryLimits;

        [Serial(Alias = "CategoryNouns")] 
        CategoryNounData[] _categoryNouns;

        #region Helper Properties
        public static ShipRules Player => ZennoVikApp.Rules.PlayerShips;
        public static ShipRules Asteroids => ZennoVikApp.Rules.Asteroids;

        /// <summary>
        /// Filled only in AfterReflectiveDeserialize, and null before it has run.
        /// </summary>
        public Dictionary<PartCategory, int> CategoryMinimums { get; private set; }
        public Dictionary<PartCategory, int> CategoryMaximums { get; private set; }

        /// <summary>
        /// Throws when DefaultPartID matches no part.
        /// </summary>
        public PartRules DefaultPart => GetPartByID(DefaultPartID);
        public DoorRules DefaultDoor => GetDoorByID(DefaultDoorID);

        /// <summary>
        /// A null HoleDoorID gives null, but an ID that matches no door still throws.
        /// </summary>
        public DoorRules HoleDoor
        {
            get
            {
                if (HoleDoorID == null)
                {
                    return null;
                }
                return GetDoorByID(HoleDoorID);
            }
        }

        public int MaxCarriedAmmoSprites { get; private set; }
        #endregion
        #region Methods
        /// <summary>
        /// Matching is left to each part's MatchesID, and the first match in array order wins.
        /// </summary>
        public PartRules GetPartByID(string idString)
        {
            return Parts.First(p => p.MatchesID(idString));
        }

        public bool TryGetPartByID(string idString, out PartRules partRules)
        {
            partRules = Parts.FirstOrDefault(p => p.MatchesID(idString));
            return partRules != null;
        }

        public DoorRules GetDoorByID(string idString)
        {
            return Doors.First(d => d.MatchesID(idString));
        }

        public bool TryGetDoorByID(string idString, out DoorRules doorRules)
        {
            doorRules = Doors.FirstOrDefault(d => d.MatchesID(idString));
            return doorRules != null;
        }

        /// <summary>
        /// Ammo is matched by exact, case-sensitive ID equality, unlike parts and doors.
        /// </summary>
        public AmmoRules GetAmmoByID(string id)
        {
            return Ammo.First(a => a.ID == id);
        }

        public bool TryGetAmmoByID(string id, out AmmoRules ammoRules)
        {
            ammoRules = Ammo.FirstOrDefault(a => a.ID == id);
            return ammoRules != null;
        }

        /// <summary>
        /// A category with no limit entry gets int.MaxValue, the same value CategoryLimit.Max
        /// defaults to when it is omitted.
        /// </summary>
        public int GetCategoryMax(PartCategory category)
        {
            int cMax;
            if (CategoryMaximums.TryGetValue(category, out cMax))
            {
                return cMax;
            }
            return int.MaxValue;
        }

        /// <summary>
        /// A category with no limit entry gets 0, the same value CategoryLimit.Min defaults to when
        /// it is omitted.
        /// </summary>
        public int GetCategoryMin(PartCategory category)
        {
            int cMin;
            if (CategoryMinimums.TryGetValue(category, out cMin))
            {
                return cMin;
            }
            return 0;
        }

        /// <summary>
        /// Without a noun entry for the category, the enum member's name is used instead.
        /// </summary>
        public string GetCategorySingularNoun(PartCategory category)
        {
            var cnd = _categoryNouns.FirstOrDefault(cnd2 => cnd2.Category == category);
            return cnd?.Singular ?? category.ToString();
        }

        public string GetCategoryPluralNoun(PartCategory category)
        {
            var cnd = _categoryNouns.FirstOrDefault(cnd2 => cnd2.Category == category);
            return cnd?.Plural ?? category.ToString();
        }

        /// <summary>
        /// Lazily yields the layer's sprites in a fixed order: all parts, then all doors, then the
        /// external walls. This sequence is what the layer's atlas is built from.
        /// </summary>
        public IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
        {
            foreach (var sprite in Parts.SelectMany(p => p.GetAtlasSprites(layerName)))
            {
                yield return sprite;
            }

            foreach (var sprite in Doors.SelectMany(d => d.GetAtlasSprites(layerName)))
            {
                yield return sprite;
            }

            foreach (var sprite in ExternalWalls.GetAtlasSprites(layerName))
            {
                yield return sprite;
            }
        }
        /// <summary>
        /// Same order as GetAtlasSprites, but the walls come from Blueprints.ExternalWalls instead
        /// of ExternalWalls.
        /// </summary>
        public IEnumerable<AtlasSprite> GetBlueprintsAtlasSprites()
        {
            foreach (var sprite in Parts.SelectMany(p => p.GetBlueprintsAtlasSprites()))
            {
                yield return sprite;
            }

            foreach (var sprite in Doors.SelectMany(d => d.GetBlueprintsAtlasSprites()))
            {
                yield return sprite;
            }

            foreach (var sprite in Blueprints.ExternalWalls.GetAtlasSprites())
            {
                yield return sprite;
            }
        }
        #endregion
        #region IReflectiveSerializable Implementation
        /// <summary>
        /// Must run after every serial field is set. Ammo, Parts, Doors, RenderLayers, Crew,
        /// Blueprints, Redprints and both limit/noun arrays are all dereferenced here.
        /// </summary>
        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            // Max over a value-typed selector throws on an empty Ammo array, so at least one ammo
            // entry is required.
            MaxCarriedAmmoSprites = Ammo.Max(a => a.MaxCarriedSprites);

            // Dictionary.Add throws ArgumentException when a category appears twice in
            // CategoryLimits.
            CategoryMinimums = new Dictionary<PartCategory, int>();
            CategoryMaximums = new Dictionary<PartCategory, int>();
            foreach (var limit in _categoryLimits)
            {
                CategoryMinimums.Add(limit.Category, limit.Min);
                CategoryMaximums.Add(limit.Category, limit.Max);
            }

            // The back-links to these rules are set before any atlas is built or Crew.BuildAtlas
            // is called.
            foreach (var p in Parts)
            {
                p.ShipRules = this;
            }

            foreach (var d in Doors)
            {
                d.ShipRules = this;
            }

            Crew.ShipRules = this;

            // Each render layer gets its own atlas, holding only the sprites that parts, doors and
            // walls provide for that layer's name.
            foreach(var kv in RenderLayers)
            {
                var layerName = kv.Key;
                var layerRules = kv.Value;
                layerRules.Material.Texture = AtlasTools.BuildAtlas(GetAtlasSprites(layerName), layerRules.AtlasTextureParams);
            }

            Crew.BuildAtlas();

            foreach(var a in Ammo)
            {
                a.BuildBaseQuads();
            }

            // A single blueprint atlas texture is shared by the blueprint material, the invalid
            // blueprint material and the redprint material.
            Blueprints.Material.Texture = AtlasTools.BuildAtlas(GetBlueprintsAtlasSprites(), Blueprints.AtlasTextureParams);
            Blueprints.InvalidMaterial.Texture = Blueprints.Material.Texture;
            Redprints.Material.Texture = Blueprints.Material.Texture;
            // The indicators atlas is built from one sprite, RepairIndicatorSprite.
            Redprints.IndicatorsMaterial.Texture = AtlasTools.BuildAtlas(Redprints.GetIndicatorsAtlasSprites(), Redprints.RepairIndicatorAtlasTextureParams);

            // Ghost materials are made after the layer textures are assigned, and use a new
            // Material built from the layer's material with the ghost shader swapped in.
            foreach (var rules in RenderLayers.Values)
            {
                if (rules.DrawWithShipGhost)
                {
                    rules.GhostMaterial = new Material(rules.Material);
                    rules.GhostMaterial.Shader = PartsGhostShader;
                }
            }

            // Layers are added to LowerRenderLayers or UpperRenderLayers, which stay sorted by
            // UniqueBucket. These lists are not cleared first.
            foreach (var rules in RenderLayers.Values)
            {
                switch (rules.RenderStage)
                {
                    case ShipRenderStage.Lower:
                        {
                            // A negative result is the complement of the insertion point. For
                            // example, with buckets [1, 5], adding 3 returns ~1, so i becomes 1
                            // and the list becomes [1, 3, 5]. When the bucket is already present,
                            // the found index is used and the new layer goes before the existing
                            // one.
                            var i = LowerRenderLayers.BinarySearch(rules);
                            if (i < 0)
                            {
                                i = ~i;
                            }
                            LowerRenderLayers.Insert(i, rules);
                        }
                        break;
                    case ShipRenderStage.Upper:
                        {
                            var i = UpperRenderLayers.BinarySearch(rules);
                            if (i < 0)
                            {
                                i = ~i;
                            }
                            UpperRenderLayers.Insert(i, rules);
                        }
                        break;
                    // Any RenderStage other than Lower or Upper makes deserialization fail.
                    default:
                        throw new NotSupportedException(string.Format("Unknown ShipRenderStage '{0}'.", rules.RenderStage));
                }
            }

        }
        #endregion
        /// <summary>
        /// Filled by AfterReflectiveDeserialize in ascending UniqueBucket order.
        /// </summary>
        public readonly List<ShipRenderLayerRules> LowerRenderLayers = new List<ShipRenderLayerRules>();
        public readonly List<ShipRenderLayerRules> UpperRenderLayers = new List<ShipRenderLayerRules>();

        #region SerialHelper Classes
        /// <summary>
        /// One entry of CategoryLimits. An omitted Min or Max means no lower or upper bound.
        /// </summary>
        [ReflectiveSerializable(Explicit = true)]
        private class CategoryLimit
        {
            [Serial] public readonly PartCategory Category;
            [Serial(Optional = true, DefaultValue = 0)] public readonly int Min;
            [Serial(Optional = true, DefaultValue = int.MaxValue)] public readonly int Max;
        }

        [ReflectiveSerializable(Explicit = true)]
        private class CategoryNounData
        {
            [Serial] public readonly PartCategory Category;
            [Serial] public readonly string Singular;
            [Serial] public readonly string Plural;
        }
        #endregion
    }
    
    /// <summary>
    /// Settings for one named render layer. CompareTo orders layers by UniqueBucket, which is the
    /// order used by ShipRules' sorted layer lists.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    class ShipRenderLayerRules : IComparable<ShipRenderLayerRules>
    {
        [Serial] public int UniqueBucket;
        [Serial] public ShipRenderStage RenderStage;
        [Serial] public AtlasTextureParams AtlasTextureParams;
        [Serial] public Material Material;
        [Serial] public bool DrawWithShipGhost = false;
        /// <summary>
        /// Unlike the required fields above, these may be left out of the data and then keep their
        /// initializer value, false.
        /// </summary>
        [Serial(Optional = true)] public bool DrawToStencilTexture = false;
        [Serial(Optional = true)] public bool DrawForLocalPlayerOnly = false;
        [Serial(Optional = true)] public bool IsIndicators = false;

        /// <summary>
        /// Not serialized. ShipRules sets it only for layers with DrawWithShipGhost, and it stays
        /// null otherwise.
        /// </summary>
        public Material GhostMaterial;

        /// <summary>
        /// Negative when this layer's bucket is lower. For example, buckets 2 and 7 give -5, so
        /// bucket 2 sorts first.
        /// </summary>
        int IComparable<ShipRenderLayerRules>.CompareTo(ShipRenderLayerRules other)
        {
            return (UniqueBucket - other.UniqueBucket);
        }
    }

    /// <summary>
    /// The material and texture parameters used for the blueprint atlas. ShipRules assigns its
    /// texture to both Material and InvalidMaterial.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    class ShipBlueprintRules
    {
        [Serial] public AtlasTextureParams AtlasTextureParams;
        [Serial] public Material Material;
        [Serial] public Material InvalidMaterial;
        [Serial] public ExternalBlueprintWallRules ExternalWalls;

    }

    /// <summary>
    /// Material is given the blueprint atlas texture by ShipRules. IndicatorsMaterial gets its own
    /// atlas, built from the repair indicator sprite.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    class ShipRedprintRules
    {
        [Serial] public Material Material;
        [Serial] public AtlasTextureParams RepairIndicatorAtlasTextureParams;
        [Serial] public Material IndicatorsMaterial;
        
        [Serial] public AtlasSprite RepairIndicatorSprite;

        /// <summary>
        /// Yields exactly one sprite, so the indicators atlas holds only RepairIndicatorSprite.
        /// </summary>
        public IEnumerable<AtlasSprite> GetIndicatorsAtlasSprites()
        {
            yield return RepairIndicatorSprite;
        }
    }
}
