/*
 * Draws a ship part as up to seven stacked quads (floor, walls, operational lighting, and doodads
 * for the operational, non-operational, toggled-on and toggled-off states), each taking its sprite
 * from a damage-indexed list. PartGraphicsRules holds the serialized settings for each slot and
 * creates a PartGraphics for a part. When the part attaches, the component builds one quad per
 * configured slot. It then re-chooses every sprite whenever the part's health or operational state
 * changes, or when the named toggle component changes. Location and rotation changes are copied
 * onto every existing quad. On detach the sprites are cleared, the quads dropped and all handlers
 * removed, so attach and detach must be paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using ZennoVik.Ships.Rendering;
using Halfling.Serialization;
using Microsoft.Xna.Framework;

namespace ZennoVik.Ships.Parts.Graphics
{
    internal class PartGraphics : ChainablePartComponent
    {
        public PartGraphicsRules Rules { get; private set; }

        // optional component for asking whether or not to use toggleOn or toggleOff doodads
        private readonly IPartComponentToggle _doodadToggle;

        /// <summary>
        /// Each quad field is non-null only while the part is attached and the matching
        /// DamageLevelSprites in Rules is set. UpdateSprites relies on this to read Rules.Floor,
        /// Rules.Walls and the others without a null check.
        /// </summary>
        private ManagedShipQuad _floor;
        private ManagedShipQuad _operationalDoodad;
        private ManagedShipQuad _nonOperationalDoodad;
        private ManagedShipQuad _toggleOnDoodad;
        private ManagedShipQuad _toggleOffDoodad;
        private ManagedShipQuad _operationalLighting;
        private ManagedShipQuad _walls;

        public PartGraphics(Part part, PartGraphicsRules rules)
            : base(part, rules)
        {
            Rules = rules;

            // DoodadToggle names another component of the same part. The cast throws
            // InvalidCastException if that component does not implement IPartComponentToggle.
            // Without a name, both toggle doodads stay blank (see UpdateSprites).
            if (Rules.DoodadToggle != null)
                _doodadToggle = (IPartComponentToggle)part.Components[Rules.DoodadToggle];
        }

        public override void OnPartAttached()
        {
            // The handlers are hooked before the quads exist. Each handler only calls
            // UpdateSprites, which null-checks every quad, so an event arriving early draws
            // nothing.
            Part.HealthChanged += OnPartHealthChanged;
            Part.BecameOperational += OnPartOperationalChanged;
            Part.BecameNonOperational += OnPartOperationalChanged;
            if (_doodadToggle != null)
            {
                _doodadToggle.ToggleChanged += OnDoodadToggleChanged;
            }

            // CreateQuads must run first, because UpdateSprites only assigns sprites to quads that
            // already exist.
            CreateQuads();
            UpdateSprites();
        }

        public override void OnPartDetaching()
        {
            // Sprites are blanked before the references are dropped, so the quads stop drawing.
            // After that, the location, rotation and sprite methods find null fields and do
            // nothing.
            ClearSprites();

            _floor = null;
            _operationalDoodad = null;
            _nonOperationalDoodad = null;
            _toggleOnDoodad = null;
            _toggleOffDoodad = null;
            _operationalLighting = null;
            _walls = null;

            // Each -= mirrors a += in OnPartAttached; one handler serves both operational events.
            Part.HealthChanged -= OnPartHealthChanged;
            Part.BecameOperational -= OnPartOperationalChanged;
            Part.BecameNonOperational -= OnPartOperationalChanged;
            if (_doodadToggle != null)
                _doodadToggle.ToggleChanged -= OnDoodadToggleChanged;
        }

        private void OnPartHealthChanged(object sender, EventArgs e)
        {
            UpdateSprites();
        }

        /// <summary>
        /// Both BecameOperational and BecameNonOperational land here. UpdateSprites reads
        /// Part.IsOperational itself, so the handler does not need to know which event fired.
        /// </summary>
        private void OnPartOperationalChanged(object sender, EventArgs e)
        {
            UpdateSprites();
        }

        private void OnDoodadToggleChanged(object sender, EventArgs e)
        {
            UpdateSprites();
        }

        /// <summary>
        /// Copies the component's Location onto every quad that exists. The null checks cover both
        /// unconfigured slots and the detached state.
        /// </summary>
        protected override void OnLocationChanged()
        {
            if (_floor != null)
                _floor.Location = Location;
            if (_operationalDoodad != null)
                _operationalDoodad.Location = Location;
            if (_nonOperationalDoodad != null)
                _nonOperationalDoodad.Location = Location;
            if (_toggleOnDoodad != null)
                _toggleOnDoodad.Location = Location;
            if (_toggleOffDoodad != null)
                _toggleOffDoodad.Location = Location;
            if (_operationalLighting != null)
                _operationalLighting.Location = Location;
            if (_walls != null)
                _walls.Location = Location;
        }

        /// <summary>
        /// Same pattern as OnLocationChanged, applied to Rotation.
        /// </summary>
        protected override void OnRotationChanged()
        {
            if (_floor != null)
                _floor.Rotation = Rotation;
            if (_operationalDoodad != null)
                _operationalDoodad.Rotation = Rotation;
            if (_nonOperationalDoodad != null)
                _nonOperationalDoodad.Rotation = Rotation;
            if (_toggleOnDoodad != null)
                _toggleOnDoodad.Rotation = Rotation;
            if (_toggleOffDoodad != null)
                _toggleOffDoodad.Rotation = Rotation;
            if (_operationalLighting != null)
                _operationalLighting.Rotation = Rotation;
            if (_walls != null)
                _walls.Rotation = Rotation;
        }

        /// <summary>
        /// Only used on detach. It blanks the sprites but keeps the quad objects, which
        /// OnPartDetaching then drops.
        /// </summary>
        private void ClearSprites()
        {
            if (_floor != null)
                _floor.Sprite = null;
            if (_operationalDoodad != null)
                _operationalDoodad.Sprite = null;
            if (_nonOperationalDoodad != null)
                _nonOperationalDoodad.Sprite = null;
            if (_toggleOnDoodad != null)
                _toggleOnDoodad.Sprite = null;
            if (_toggleOffDoodad != null)
                _toggleOffDoodad.Sprite = null;
            if (_operationalLighting != null)
                _operationalLighting.Sprite = null;
            if (_walls != null)
                _walls.Sprite = null;
        }

        /// <summary>
        /// Each slot gets the ship renderer's quad collection for its layer, its RandomUVRotation
        /// flag and Offset, the current Location and Rotation, and the root node's clock (null when
        /// the part has no root node). The second argument is null for every slot; UpdateSprites
        /// assigns the sprites afterwards.
        /// </summary>
        private void CreateQuads()
        {
            if (Rules.Floor != null)
            {
                _floor = new ManagedShipQuad(
                    Ship.Renderer.GetLayerQuads(Rules.Floor.Layer),
                    null,
                    Rules.Floor.RandomUVRotation,
                    Location,
                    Rules.Floor.Offset,
                    Rotation,
                    Part.RootNode?.Clock);
            }

            if (Rules.OperationalDoodad != null)
            {
                _operationalDoodad = new ManagedShipQuad(
                    Ship.Renderer.GetLayerQuads(Rules.OperationalDoodad.Layer),
                    null,
                    Rules.OperationalDoodad.RandomUVRotation,
                    Location,
                    Rules.OperationalDoodad.Offset,
                    Rotation,
                    Part.RootNode?.Clock);
            }

            if (Rules.NonOperationalDoodad != null)
            {
                _nonOperationalDoodad = new ManagedShipQuad(
                    Ship.Renderer.GetLayerQuads(Rules.NonOperationalDoodad.Layer),
                    null,
                    Rules.NonOperationalDoodad.RandomUVRotation,
                    Location,
                    Rules.NonOperationalDoodad.Offset,
                    Rotation,
                    Part.RootNode?.Clock);
            }

            if (Rules.ToggleOnDoodad != null)
            {
                _toggleOnDoodad = new ManagedShipQuad(
                    Ship.Renderer.GetLayerQuads(Rules.ToggleOnDoodad.Layer),
                    null,
                    Rules.ToggleOnDoodad.RandomUVRotation,
                    Location,
                    Rules.ToggleOnDoodad.Offset,
                    Rotation,
                    Part.RootNode?.Clock);
            }

            if (Rules.ToggleOffDoodad != null)
            {
                _toggleOffDoodad = new ManagedShipQuad(
                    Ship.Renderer.GetLayerQuads(Rules.ToggleOffDoodad.Layer),
                    null,
                    Rules.ToggleOffDoodad.RandomUVRotation,
                    Location,
                    Rules.ToggleOffDoodad.Offset,
                    Rotation,
                    Part.RootNode?.Clock);
            }

            if (Rules.OperationalLighting != null)
            {
                _operationalLighting = new ManagedShipQuad(
                    Ship.Renderer.GetLayerQuads(Rules.OperationalLighting.Layer),
                    null,
                    Rules.OperationalLighting.RandomUVRotation,
                    Location,
                    Rules.OperationalLighting.Offset,
                    Rotation,
                    Part.RootNode?.Clock);
            }

            if (Rules.Walls != null)
            {
                _walls = new ManagedShipQuad(
                    Ship.Renderer.GetLayerQuads(Rules.Walls.Layer),
                    null,
                    Rules.Walls.RandomUVRotation,
                    Location,
                    Rules.Walls.Offset,
                    Rotation,
                    Part.RootNode?.Clock);
            }
        }

        /// <summary>
        /// Recomputes every slot from the current state. The floor and walls always take their
        /// damage sprite. The operational doodad and lighting show only while IsOperational is
        /// true, and the non-operational doodad only while it is false. A shown slot can still end
        /// up with a null sprite when GetAtlasSpriteForDamage returns null, for example when damage
        /// exceeds that slot's MaxDamageFraction.
        /// </summary>
        private void UpdateSprites()
        {
            // Rules.Floor is non-null whenever _floor is, because CreateQuads only builds quads
            // for configured slots.
            _floor?.SetSprite(
                Rules.Floor.GetAtlasSpriteForDamage(Part.DamageFraction),
                Part.RootNode?.Clock);
            if (_operationalDoodad != null)
            {
                if (Part.IsOperational == true)
                {
                    _operationalDoodad.SetSprite(
                        Rules.OperationalDoodad.GetAtlasSpriteForDamage(Part.DamageFraction),
                        Part.RootNode?.Clock);
                }
                else
                {
                    _operationalDoodad.Sprite = null;
                }
            }

            if (_nonOperationalDoodad != null)
            {
                if (Part.IsOperational == false)
                {
                    _nonOperationalDoodad.SetSprite(
                        Rules.NonOperationalDoodad.GetAtlasSpriteForDamage(Part.DamageFraction),
                        Part.RootNode?.Clock);
                }
                else
                {
                    _nonOperationalDoodad.Sprite = null;
                }
            }

            // The on-doodad is drawn only when a toggle component exists and reports on, and the
            // part is either operational or ShowToggledDoodadsWhenNotOperational is set. With no
            // toggle component, _doodadToggle?.IsToggleOn is null. That makes both this test and
            // the == false test below fail, so both toggle doodads are blanked.
            if (_toggleOnDoodad != null && ( _doodadToggle?.IsToggleOn == true && (Rules.ShowToggledDoodadsWhenNotOperational || Part.IsOperational)))
            {
                _toggleOnDoodad.SetSprite(
                    Rules.ToggleOnDoodad.GetAtlasSpriteForDamage(Part.DamageFraction),
                    Part.RootNode?.Clock);
            }
            else if (_toggleOnDoodad != null)
            {
                _toggleOnDoodad.Sprite = null;
            }
            if (_toggleOffDoodad != null && (_doodadToggle?.IsToggleOn == false && (Rules.ShowToggledDoodadsWhenNotOperational || Part.IsOperational)))
            {
                _toggleOffDoodad.SetSprite(
                    Rules.ToggleOffDoodad.GetAtlasSpriteForDamage(Part.DamageFraction),
                    Part.RootNode?.Clock);
            }
            else if (_toggleOffDoodad != null)
            {
                _toggleOffDoodad.Sprite = null;
            }

            if (_operationalLighting != null)
            {
                if (Part.IsOperational == true)
                {
                    _operationalLighting.SetSprite(
                        Rules.OperationalLighting.GetAtlasSpriteForDamage(Part.DamageFraction),
                        Part.RootNode?.Clock);
                }
                else
                {
                    _operationalLighting.Sprite = null;
                }
            }
            _walls?.SetSprite(
                Rules.Walls.GetAtlasSpriteForDamage(Part.DamageFraction),
                Part.RootNode?.Clock);
        }
    }

    /// <summary>
    /// Serialized rule block named Graphics. Every sprite slot is optional, and a slot left out
    /// gets no quad.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    [SerialDerivedType(TypeName = "Graphics")]
    internal class PartGraphicsRules : ChainablePartComponentRules
    {
        /// <summary>
        /// Tells the rules system which component type these rules produce.
        /// </summary>
        public override IEnumerable<Type> ComponentTypes
        {
            get
            {
                yield return typeof(PartGraphics);
            }
        }

        /// <summary>
        /// Settings for one sprite slot: its sprites ordered by increasing damage, the render
        /// layer, an offset, whether to randomize UV rotation, and the damage range the sprites are
        /// spread across.
        /// </summary>
        [ReflectiveSerializable(Explicit = true)]
        public class DamageLevelSprites
        {
            [Serial(Optional = false)]
            public AtlasSprite[] DamageLevels;
            [Serial(Optional = false)]
            public string Layer;
            [Serial(Optional = true)]
            public Vector2D Offset;
            [Serial(Optional = true)]
            public bool RandomUVRotation;
            [Serial(Optional = true, DefaultValue = 0f)]
            public float MinDamageFraction;
            [Serial(Optional = true, DefaultValue = 1f)]
            public float MaxDamageFraction;

            /// <summary>
            /// Returns null when the list is empty or damage is above MaxDamageFraction, which
            /// hides the slot. Otherwise the damage is passed through InverseLerp over Min..Max and
            /// scaled by the sprite count. With four sprites, a mapped value of 0.6 gives (int)2.4
            /// = 2. A mapped value of 1 gives 4, which Math.Min clamps to the last index, 3.
            /// </summary>
            public AtlasSprite GetAtlasSpriteForDamage(float damageFraction)
            {
                if (DamageLevels.Length == 0 || damageFraction > MaxDamageFraction)
                    return null;

                damageFraction = Mathx.InverseLerp(MinDamageFraction, MaxDamageFraction, damageFraction);
                int spriteIndex = (int)(damageFraction * DamageLevels.Length);
                spriteIndex = Math.Min(DamageLevels.Length - 1, spriteIndex);

                return DamageLevels[spriteIndex];
            }
        }

            /// <summary>
            /// Name of another component on the same part that implements IPartComponentToggle;
            /// PartGraphics' constructor resolves it.
            /// </summary>
            [Serial( Optional=true)]
            public string DoodadToggle;
            /// <summary>
            /// When false, a toggled doodad is also required to have an operational part before it
            /// is drawn.
            /// </summary>
            [Serial( Optional=true)]
            public bool ShowToggledDoodadsWhenNotOperational;
            [Serial( Optional = true)]
            public DamageLevelSprites Floor;
            [Serial( Optional = true)]
            public DamageLevelSprites OperationalDoodad;
            [Serial( Optional = true)]
            public DamageLevelSprites NonOperationalDoodad;
            [Serial( Optional = true)]
            public DamageLevelSprites ToggleOnDoodad;
            [Serial( Optional = true)]
            public DamageLevelSprites ToggleOffDoodad;
            [Serial( Optional = true)]
            public DamageLevelSprites OperationalLighting;
            [Serial( Optional = true)]
            public DamageLevelSprites Walls;
        /// <summary>
        /// Orders this component by the Floor layer's UniqueBucket; with no floor it returns 0.
        /// </summary>
        public override int GetRenderOrder(ShipRules shipRules)
        {
            if (shipRules == null) throw new ArgumentNullException(nameof(shipRules));
            if (Floor == null)
                return 0;
            return shipRules.RenderLayers[Floor.Layer].UniqueBucket;
        }

        public override ZennoVik.Ships.Parts.PartComponent CreateComponent(Part part)
        {
            return new PartGraphics(part, this);
        }

        /// <summary>
        /// Yields every damage-level sprite of each slot drawn on layerName. Slots sharing a layer
        /// each contribute their full list, so a sprite used by two such slots is yielded twice.
        /// </summary>
        public override IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
        {
            if (Floor != null && layerName == Floor.Layer)
            {
                foreach (var sprite in Floor.DamageLevels)
                    yield return sprite;
            }
            if (OperationalDoodad != null && layerName == OperationalDoodad.Layer)
            {
                foreach (var sprite in OperationalDoodad.DamageLevels)
                    yield return sprite;
            }
            if (NonOperationalDoodad != null && layerName == NonOperationalDoodad.Layer)
            {
                foreach (var sprite in NonOperationalDoodad.DamageLevels)
                    yield return sprite;
            }
            if (ToggleOnDoodad != null && layerName == ToggleOnDoodad.Layer)
            {
                foreach (var sprite in ToggleOnDoodad.DamageLevels)
                    yield return sprite;
            }
            if (ToggleOffDoodad != null && layerName == ToggleOffDoodad.Layer)
            {
                foreach (var sprite in ToggleOffDoodad.DamageLevels)
                    yield return sprite;
            }
            if (OperationalLighting != null && layerName == OperationalLighting.Layer)
            {
                foreach (var sprite in OperationalLighting.DamageLevels)
                    yield return sprite;
            }
            if (Walls != null && layerName == Walls.Layer)
            {
                foreach (var sprite in Walls.DamageLevels)
                    yield return sprite;
            }
        }
    }
}
