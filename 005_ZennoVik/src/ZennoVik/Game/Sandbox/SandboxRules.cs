/*
 * Declares the data-only rule sets for sandbox mode: two colors and an interval used for invalid
 * existing parts, and a list of asteroid generator entries. Each entry pairs a display name and an
 * editor icon with the generator itself. Both classes rely on reflective serialization and
 * portable hashing instead of hand-written read and write code.
 */
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.Timing;
using ZennoVik.Doodads;

namespace ZennoVik.Game.Sandbox
{
    [ReflectiveSerializable( Explicit = true )]
    [ReflectivePortableHashable]
    class SandboxRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [Serial]
        public Color InvalidExistingPartColor1;
        [Serial]
        public Color InvalidExistingPartColor2;
        [Serial]
        public Time InvalidExistingPartInterval;

        [Serial]
        public AsteroidGeneratorRules[] AsteroidGenerators;
    }

    [ReflectivePortableHashable]
    [ReflectiveSerializable( Explicit = true )]
    class AsteroidGeneratorRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [Serial]
        public string Name;
        [Serial]
        public ISprite EditorIcon;
        /// <summary>
        /// Among the fields of both classes, only this one carries an explicit PortableHash mark.
        /// </summary>
        [Serial]
        [PortableHash]
        public AsteroidGenerator Generator;
    }
}
