using Halfling.ObjectText;
using Halfling.Scripting;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Microsoft.Scripting.Hosting;
using Xunit;

namespace Halfling.Tests.ObjectText
{
	[ReflectiveSerializable(Explicit = true)]
	public class ScriptedTestRules
	{
		[Serial]
		public CompiledCode Condition;

		[Serial(Optional = true)]
		public CompiledCode OnStart;
	}

	/// <summary>
	/// Rules members of type CompiledCode (conditions, AI scripts) read from ObjectText through the script manager, as
	/// the app registers it with its ObjectText serializer: "?" starts an expression, "&gt;" a statement.
	/// </summary>
	public class CompiledCodeTests
	{
		[Fact]
		public void ExpressionsAndStatementsAreCompiledFromText()
		{
			var scripts = new ScriptManager();
			var ots = new ObjectTextSerializer(true);
			ots.RegisterCustomDeserializer((IObjectTextDeserializer)scripts);

			OTFile file = OTFile.FromText("Rules { Condition = \"?3 * 4 > 10\"; OnStart = \">x = 5\" }");
			ScriptedTestRules rules = ots.Read<ScriptedTestRules>(file, "Rules");

			Assert.Equal(true, scripts.ExecuteScript(rules.Condition));
			ScriptScope scope = scripts.CreateScope();
			scripts.ExecuteScript(rules.OnStart, scope);
			Assert.Equal(5, scope.GetVariable<int>("x"));
		}
	}
}
