/*
 * Serialized appearance of a command widget: a sprite for each of the idle, hovered and pressed
 * states, an optional pixel offset of its center, and an optional world-size cap where zero means
 * no cap.
 */
namespace ZennoVik.Ships.Commands
{
    using Halfling.Geometry;
    using Halfling.Graphics;
    using Halfling.PortableHashing;
    using Halfling.Serialization;

    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    internal class CommandWidgetRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [Serial]
        public ISprite StateNoneSprite;

        [Serial]
        public ISprite StateOverSprite;

        [Serial]
        public ISprite StateDownSprite;

        [Serial(Optional = true)]
        public Vector2D PixelOffset;

        [Serial(Optional = true)]
        public Vector2D MaxWorldSize;
    }
}
