/*
 * Rules and component that register the part as an idle station with the ship's job system while
 * the part is attached. The rules' MaxCrew and Buffer are read by the serializer; the component
 * keeps the rules and a list of crewmen, and neither is read by the code here.
 */
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Jobs;
using System.Collections.Generic;

#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1202 // Elements should be ordered by access

namespace ZennoVik.Ships.Parts.Crew
{
    [ReflectiveSerializable(Explicit = true), SerialDerivedType(TypeName = "CrewIdler")]
    internal partial class CrewIdlerRules : PartComponentRules
    {
        [Serial]
        public int MaxCrew;

        [Serial]
        public float Buffer;
    }

    internal partial class CrewIdlerRules
    {
        public override IEnumerable<System.Type> ComponentTypes
        {
            get
            {
                yield return typeof(CrewIdler);
            }
        }

        public override PartComponent CreateComponent(Part part) =>
            new CrewIdler(part, this);
    }

    internal class CrewIdler : PartComponent
    {
        public CrewIdler(Part part, CrewIdlerRules rules)
            : base(part, rules)
        {
            Rules = rules;
        }

        public CrewIdlerRules Rules { get; }

        /// <summary>
        /// The list instance is fixed for the component's lifetime; only its contents can change.
        /// </summary>
        public List<Crewman> AssignedCrew { get; } =
            new List<Crewman>();

        /// <summary>
        /// Registration follows attachment and is undone on detaching, so a detached part is not
        /// offered as an idle station.
        /// </summary>
        public override void OnPartAttached()
        {
            Ship.Jobs.AddIdleStation(this);
        }

        public override void OnPartDetaching()
        {
            Ship.Jobs.RemoveIdleStation(this);
        }
    }
}
