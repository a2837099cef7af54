/*
 * Holds the settings for the blend sprite component and, after deserialization, builds the table
 * from eight-bit neighbour codes to sprites that PartBlendSprite queries.
 * AmbiguousBlendSprite.CreateUnambiguousSprites expands AmbiguousSprites into _unambiguousSprites,
 * which stays null until AfterReflectiveDeserialize runs. Layer selects the render layer for
 * ordering, for listing atlas sprites and for drawing the overlay.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;

namespace ZennoVik.Ships.Parts.Graphics
{
    /// <summary>
    /// Represents the part data for a blend sprite component.
    /// </summary>
    [ReflectivePortableHashable]
    [ReflectiveSerializable(Explicit = true)]
    internal class PartBlendSpriteRules : ChainablePartComponentRules, IAfterReflectiveDeserialize
    {
        #region Fields

        /// <summary>
        /// Keyed by neighbour code; filled only in AfterReflectiveDeserialize.
        /// </summary>
        Dictionary<Byte, UnambiguousBlendSprite> _unambiguousSprites;

        #endregion

        #region Properties

        [Serial]
        public AmbiguousBlendSprite[] AmbiguousSprites;
        
        [Serial]
        public String Layer;

        /// <summary>
        /// Matched against a neighbour's TypeCategories; one shared category is enough to blend.
        /// </summary>
        [Serial]
        public String[] BlendsWithCategories;

        /// <summary>
        /// Read by PartBlendSprite when the part lacks operational integrity.
        /// </summary>
        [Serial]
        public Boolean ShowWithStructure;

        /// <summary>
        /// Read by PartBlendSprite when the part has operational integrity.
        /// </summary>
        [Serial]
        public Boolean ShowWithoutStructure;

        #endregion

        #region Methods

        public override IEnumerable<Type> ComponentTypes
        {
            get { yield return typeof(PartBlendSprite); }
        }

        public UnambiguousBlendSprite GetUnambiguousSprite(Byte sitCode)
        {
            // Dictionary indexer, so a code with no entry throws KeyNotFoundException.
            return _unambiguousSprites[sitCode];
        }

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
            return new PartBlendSprite(part, this);
        }

        public override IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
        {
            if (layerName == this.Layer)
            {
                // Every damage level of every ambiguous sprite is listed, only for this layer;
                // other layer names yield nothing.
                foreach (AmbiguousBlendSprite sprite in AmbiguousSprites)
                {
                    foreach (AtlasSprite atlasSprite in sprite.DamageLevels)
                    {
                        yield return atlasSprite;
                    }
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

            // Draws the code-0 entry, the one with no blending neighbours set, since an overlay
            // has no ship neighbours to inspect.
            _unambiguousSprites[0].DrawOverlay(
                quadLocation,
                quadRotation,
                color,
                layers[this.Layer],
                overrideShader,
                0f);
        }

        //IAfterReflectiveDeserialize
        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            // A new table is built on each call, replacing any earlier one.
            _unambiguousSprites = new Dictionary<byte, UnambiguousBlendSprite>();
            AmbiguousBlendSprite.CreateUnambiguousSprites(AmbiguousSprites, _unambiguousSprites);
        }

        #endregion
    }
}
