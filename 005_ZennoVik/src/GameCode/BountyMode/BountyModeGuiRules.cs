using Halfling.Graphics;
using Halfling.Serialization;
using ZennoVik.Options;

namespace ZennoVik.Game.BountyMode
{
    [ReflectiveSerializable(Explicit = true)]
    class BountyModeGuiRules
    {
        [Serial] public ISprite BuyShipSprite;
    }
}
