/*
 * Handles enums marked with the Flags attribute. The generic path stores the raw number. The text
 * path stores the names of the members whose bits are all set, as one string or as a list, and
 * Read ORs those names back together.
 */
using Halfling.Factories;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Utility.Reflection;
using System;
using System.Collections.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
	[DefaultSerializer]
	public class FlagsEnumSerializer : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
		}
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			var val = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
			writer.Write(val);
		}
		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			var val = Convert.ToInt64(obj);
			var definedFlags = new List<string>();

			foreach (var enumVal in Enum.GetValues(type))
			{
				var numVal = Convert.ToInt64(enumVal);
				// A member matches when all of its bits are set, so a zero-valued member always
				// matches and combined members are listed too: with None=0, A=1 and B=2, the value
				// 3 writes None, A and B.
				if ((val & numVal) == numVal)
					definedFlags.Add(Enum.GetName(type, enumVal));
			}

			// Exactly one name is written as a plain string; zero or several names are written as
			// a list.
			if (definedFlags.Count != 1)
				s.Write(node, definedFlags);
			else
				s.Write(node, definedFlags[0]);
		}

		public bool CanRead(Type type)
		{
			return type.IsSubclassOf(typeof(Enum)) && Attribute.IsDefined(type, typeof(FlagsAttribute));
		}
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			return Enum.ToObject(type, reader.Read(Enum.GetUnderlyingType(type)));
		}
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			string[] definedFlags;
			try
			{
				definedFlags = s.Read<string[]>(node);
			}
			catch (Exception)
			{
				// A single name is stored as one string.
				definedFlags = new string[] { s.Read<string>(node) };
			}

			long ret = 0;
			for (int i = 0; i < definedFlags.Length; i++)
			{
				var flag = Enum.Parse(type, definedFlags[i]);
				var num = Convert.ToInt64(flag);
				// Because the names are combined with OR, repeated names do no harm, and an empty
				// list gives 0.
				ret |= num;
			}

			return Enum.ToObject(type, ret);
		}
	}
}
