/*
 * Holds one explicitly serialized sprite field, filled by reflective serialization.
 */
using Halfling.Graphics;
using Halfling.Serialization;

namespace ZennoVik.Game.BountyMode
{
    [ReflectiveSerializable(Explicit = true)]
    class BountyModeGuiRules
    {
        [Serial] public ISprite BuyShipSprite;
    }
}
