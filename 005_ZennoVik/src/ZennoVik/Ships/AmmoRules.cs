/*
 * Defines a carried ammo type and prebuilds the atlas quads that draw it on a ship.
 */
using Halfling.Geometry;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;


namespace ZennoVik.Ships
{
    [ReflectiveSerializable(Explicit = true)]
    class AmmoRules
    {
        [Serial]
        public string ID;
        [Serial]
        public int MaxCarried;
        [Serial(Optional = true, DefaultValue = 1)]
        public int CarriesMultiple;
        [Serial(Optional = true, DefaultValue = 1)]
        public int MaxCarriedSprites;
        [Serial]
        public AtlasSprite CarriedSprite;
        [Serial]
        public Vector2D CarriedSpriteOffset, AdditionalCarriedSpriteCumulativeOffset;

        /// <summary>
        /// Not serialized, so this stays null until BuildBaseQuads runs after loading.
        /// </summary>
        public AtlasQuad[] BaseAmmoQuads;


        public void BuildBaseQuads()
        {
            BaseAmmoQuads = new AtlasQuad[MaxCarriedSprites];
            // Each extra sprite moves by one more cumulative step: offset (2,0) with step (3,0)
            // puts quads at (2,0), (5,0), (8,0).
            for (int i = 0; i < MaxCarriedSprites; i++)
                CreateBaseQuad(CarriedSprite, CarriedSpriteOffset + (AdditionalCarriedSpriteCumulativeOffset * i), ref BaseAmmoQuads[i]);
        }


        static void CreateBaseQuad(AtlasSprite sprite, Vector2D spriteOffset, ref AtlasQuad baseQuad)
        {
            // The quad is centred on the sprite's own offset plus the slot offset and takes the
            // sprite's size.
            var locRect = Rect.CenteredOn(sprite.Offset + spriteOffset, sprite.Size);
            baseQuad = new AtlasQuad(locRect, 0.0f, sprite, 0);
        }
    }
}
