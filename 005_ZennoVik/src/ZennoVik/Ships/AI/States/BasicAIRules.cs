using Halfling.Serialization;
using Microsoft.Scripting.Hosting;

namespace ZennoVik.Ships.AI.States
{
	/// <summary>
	/// Rules of the basic AI: patrol around where it started, attack the nearest enemy in range, and flee while a
	/// script condition holds.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "Basic")]
	internal class BasicAIRules : ShipAIRules
	{
		/// <summary>Enemies within this range become targets.</summary>
		[Serial]
		public float TargetAcquireRange;

		/// <summary>A target this far away is given up.</summary>
		[Serial]
		public float TargetAbandonRange;

		/// <summary>Radius around the patrol origin in which patrol destinations are chosen.</summary>
		[Serial]
		public float PatrolRadius;

		/// <summary>Chance per update of choosing a new patrol destination early.</summary>
		[Serial(Optional = true)]
		public float PatrolDestinationChangeChance;

		/// <summary>Chance per update of attacking from a new angle.</summary>
		[Serial(Optional = true)]
		public float AttackAngleChangeChance;

		/// <summary>Radius around the target in which flee destinations are chosen.</summary>
		[Serial(Optional = true)]
		public float FleeRadius;

		/// <summary>Chance per update of choosing a new flee destination early.</summary>
		[Serial(Optional = true)]
		public float FleeDestinationChangeChance;

		/// <summary>Script deciding whether to flee (it sees the ship's script access as 'ship').</summary>
		[Serial]
		public CompiledCode FleeCondition;

		public override ShipAI CreateAI()
		{
			return new BasicAI(this);
		}
	}
}
