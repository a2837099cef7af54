/*
 * Handles enums without the Flags attribute, which FlagsEnumSerializer takes instead. The generic
 * path stores the numeric value in the enum's underlying type. The text path stores the member
 * name.
 */
using Halfling.Factories;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Utility.Reflection;
using System;

namespace Halfling.Serialization.DefaultSerializers
{
	[DefaultSerializer]
	public class EnumSerializer : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
		}
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			// Converting to the underlying type lets the writer handle the value as a plain
			// integer. Read rebuilds the enum from it with Enum.ToObject.
			var val = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
			writer.Write(val);
		}
		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			var val = (Enum)obj;
			OTFieldNode.Replace(node, val.ToString());
		}

		public bool CanRead(Type type)
		{
			return type.IsSubclassOf(typeof(Enum)) && !Attribute.IsDefined(type, typeof(FlagsAttribute));
		}
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			return Enum.ToObject(type, reader.Read(Enum.GetUnderlyingType(type)));
		}
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			// Enum.Parse also accepts a number, which is what ToString produces for a value that
			// has no named member.
			return Enum.Parse(type, (string)s.Read(node, typeof(string)));
		}
	}
}
