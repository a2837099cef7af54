using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;
using ZennoVik.Ships.Parts.Ammo;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;

namespace ZennoVik.Ships.Parts.Graphics
{
    /// <summary>
    /// Represents the part data for a component that intelligently alters the rendering of a part
    /// based on the quantity of its ammo.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    internal class PartAmmoSpritesRules : ChainablePartComponentRules
    {
        #region Properties

        /// <summary>
        /// The name of the <see cref="Part"/> component representing the <see cref="Part"/> 's ammo storage.
        /// </summary>
        [Serial]
        public string AmmoStorage;
        
        /// <summary>
        /// The atlas sprites that will be used when rendering, determined by ammo levels.
        /// </summary>
        [Serial]
        public AtlasSprite[] AmmoLevels;
        
        /// <summary>
        /// The name of the shader layer, whose quads this <see cref="Part" /> will render into.
        /// </summary>
        [Serial]
        public String Layer;

        /// <summary>
        /// The lower bound for ammo amounts when mapping to sprites; if not specified, sprites
        /// will be mapped sequentially. Default value: 0.
        /// </summary>
        [Serial(Optional = true)]
        public Int32 RangeLow;

        /// <summary>
        /// The upper bound for ammo amounts when mapping to sprites; if not specified, sprites
        /// will be mapped sequentially. Default value: 0.
        /// </summary>
        [Serial(Optional = true)]
        public Int32 RangeHigh;

        public override IEnumerable<Type> ComponentTypes
        {
            get { yield return typeof(PartAmmoSprites); }
        }
        #endregion

        #region Methods

        public override int GetRenderOrder(ShipRules shipRules)
        {
            if (shipRules == null)
            {
                throw new ArgumentNullException("shipRules");
            }

            return shipRules.RenderLayers[Layer].UniqueBucket;
        }

        public override PartComponent CreateComponent(Part part)
        {
            return new PartAmmoSprites(part, this);
        }

        /// <summary>
        /// Given an amount of ammo, calculates the appropriate <see cref="AtlasSprite" /> to use.
        /// </summary>
        public AtlasSprite GetAtlasSpriteForAmmo(Int32 ammo, Int32 maxAmmo)
        {
            if (AmmoLevels.Length == 0)
            {
                return null;
            }

            Double num;
            if (RangeLow == 0 && RangeHigh == 0)
            {
                num = (Double)ammo / (Double)maxAmmo;
            }
            else
            {
                num = ((Double)(ammo - RangeLow + 1)) / (Double)(RangeHigh - RangeLow + 1);
            }
            Int32 index = (Int32)Math.Ceiling(num * AmmoLevels.Length) - 1;
            if (index < 0)
            {
                return null;
            }
            else if (index >= AmmoLevels.Length)
            {
                return AmmoLevels[AmmoLevels.Length - 1];
            }
            else
            {
                return AmmoLevels[index];
            }
        }

        public override IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
        {
            if (layerName == this.Layer)
            {
                foreach (AtlasSprite spr in AmmoLevels)
                {
                    yield return spr;
                }
            }
        }

        public override void DrawOverlay(
            PartRules part,
            Vector2D shipCenter,
            Vector2D rulesCenter,
            Single radians,
            Color color,
            IDictionary<String, ShipRenderLayerRules> layers,
            Shader overrideShader = null)
        {
            if (layers == null)
            {
                throw new ArgumentNullException("layers");
            }

            Vector2D state =
                this.GetTotalLocation(part) -
                rulesCenter;

            Vector2D quadLocation = shipCenter + state.Rotate(radians);
            Single quadRotation = (Single)(this.GetTotalRotation(part) + radians);

            AmmoStorageRules storageRules = (AmmoStorageRules)part.Components[AmmoStorage];
            AtlasSprite sprite = GetAtlasSpriteForAmmo(storageRules.StartingAmmo, storageRules.MaxAmmo);

            if (sprite != null)
            {
                Vector2D spriteSize = sprite.Size;
                Rect quadRect = new Rect(quadLocation - spriteSize / 2f + sprite.Offset, spriteSize);
                AtlasQuad quad = new AtlasQuad(quadRect, quadRotation, 0, sprite, 0);
                quad.MultiplyColor(color);
                App.Renderer.SetToMaterial(layers[Layer].Material);
                if (overrideShader != null)
                {
                    App.Renderer.Shader = overrideShader;
                }
                App.Renderer.Draw(ref quad);
            }
        }

        #endregion
    }
}
