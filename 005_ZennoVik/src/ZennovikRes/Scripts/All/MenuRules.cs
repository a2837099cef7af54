/*
 * Serializable menu settings: a Background sprite, which MultiplayerMenu applies to its root box,
 * plus an object saver field.
 */
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace ZennoVik.Menus
{
    [ReflectiveSerializable (Explicit =true)]
    [ReflectivePortableHashable]
    class MenuRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [Serial]
        public ISprite Background;        
    }
}
