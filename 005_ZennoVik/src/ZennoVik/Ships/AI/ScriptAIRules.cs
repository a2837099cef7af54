using Halfling.Serialization;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using ZennoVik.Ships.AI.States;

namespace ZennoVik.Ships.AI
{
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "Script")]
	class ScriptAIRules : ShipAIRules
	{
		/// <summary>
		/// Script that will be run on each AI update.
		/// </summary>
		[SerialAttribute]
		public CompiledCode Script;

		public override ShipAI CreateAI()
		{
			return new ScriptAI(this);
		}
	}
}
