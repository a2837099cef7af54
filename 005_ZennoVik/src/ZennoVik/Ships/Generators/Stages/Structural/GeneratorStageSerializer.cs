using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Generators.Stages.Structural
{
	/// <summary>
	/// Writes and reads <see cref="GeneratorStage"/>s of any kind: the concrete stage's class name goes in a "Type"
	/// field next to its fields, and reading makes a stage of that class.
	/// </summary>
	internal class GeneratorStageSerializer : IGenericSerializer, IGenericDeserializer
	{
		private static Dictionary<string, Type> s_stageTypes;

		public bool CanWrite(Type type)
		{
			return type == typeof(GeneratorStage);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			writer.Write("Type", obj.GetType().Name);
			writer.Write(obj);
		}

		public bool CanRead(Type type)
		{
			return type == typeof(GeneratorStage);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			string typeName = reader.Read<string>("Type");
			Type stageType;
			if (!GetStageTypes().TryGetValue(typeName, out stageType))
				throw new SerializeException($"Unknown generator stage type '{typeName}'.");
			return reader.Read(stageType);
		}

		/// <summary>
		/// The concrete generator stage classes of the game, by name.
		/// </summary>
		private static Dictionary<string, Type> GetStageTypes()
		{
			if (s_stageTypes == null)
			{
				s_stageTypes = typeof(GeneratorStage).Assembly.GetTypes()
					.Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(GeneratorStage)))
					.GroupBy(t => t.Name)
					.ToDictionary(g => g.Key, g => g.First());
			}
			return s_stageTypes;
		}
	}
}
