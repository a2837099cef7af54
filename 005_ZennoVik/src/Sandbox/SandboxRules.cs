/*
 * Serialized sandbox settings holding asteroid generator entries, each pairing a name and an
 * editor icon with the generator it uses.
 */
using Halfling.Graphics;
using Halfling.Serialization;
using ZennoVik.Doodads;

namespace ZennoVik.Game.Sandbox
{
    [ReflectiveSerializable(Explicit = true)]
    class SandboxRules
    {
        [Serial]
        public AsteroidGeneratorRules[] AsteroidGenerators;
    }

    [ReflectiveSerializable(Explicit = true)]
    class AsteroidGeneratorRules
    {
        [Serial]
        public string Name;

        [Serial]
        public ISprite EditorIcon;

        [Serial]
        public AsteroidGenerator Generator;
    }
}
