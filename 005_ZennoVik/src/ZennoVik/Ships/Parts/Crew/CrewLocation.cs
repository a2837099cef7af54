/*
 * Rules and component for a chainable part component that marks where crew can be. The rules add
 * only an EnforceRotation flag, the factory builds the component from them, and the component just
 * keeps its rules.
 */
using Halfling.Geometry;
using Halfling.Serialization;
using System.Collections.Generic;

#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1202 // Elements should be ordered by access

namespace ZennoVik.Ships.Parts.Crew
{
    [ReflectiveSerializable(Explicit = true), SerialDerivedType(TypeName = "CrewLocation")]
    internal partial class CrewLocationRules : ChainablePartComponentRules
    {
        /// <summary>
        /// DefaultValue makes a missing entry in serialized data read as true.
        /// </summary>
        [Serial(Optional = true, DefaultValue = true)]
        public bool EnforceRotation;
    }

    internal partial class CrewLocationRules
    {
        public override IEnumerable<System.Type> ComponentTypes
        {
            get
            {
                yield return typeof(CrewLocation);
            }
        }

        public override PartComponent CreateComponent(Part part) =>
            new CrewLocation(part, this);
    }

    internal class CrewLocation : ChainablePartComponent
    {
        public CrewLocation(Part part, CrewLocationRules rules)
            : base(part, rules)
        {
            Rules = rules;
        }

        public CrewLocationRules Rules { get; private set; }
    }
}
