using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Geometry
{
	/// <summary>
	/// Reads and writes small fixed-size value types (vectors, colors) in ObjectText. They are written as a list,
	/// "[1, 2]", and read from a list or from a group with one field per component, "{ X = 1; Y = 2 }".
	/// </summary>
	internal static class ObjectTextComponents
	{
		/// <summary>
		/// Reads the components named <paramref name="names"/>. The first <paramref name="required"/> must be given;
		/// the others fall back to <paramref name="defaults"/>.
		/// </summary>
		public static float[] ReadFloats(ObjectTextSerializer s, IOTNode node, string typeName, string[] names, int required, float[] defaults)
		{
			var values = new float[names.Length];
			if (node is OTListNode list)
			{
				int count = list.Count;
				CheckCount(node, typeName, count, required, names.Length);
				for (int i = 0; i < names.Length; i++)
					values[i] = i < count ? s.Read<float>(list[i]) : defaults[i];
				return values;
			}
			if (node is OTGroupNode group)
			{
				for (int i = 0; i < names.Length; i++)
				{
					if (group.ExistsAtPath(names[i], false))
						values[i] = s.Read<float>(group, names[i]);
					else if (i < required)
						throw Missing(node, typeName, names[i]);
					else
						values[i] = defaults[i];
				}
				return values;
			}
			throw WrongNode(node, typeName);
		}

		/// <summary>
		/// Reads integer components; see <see cref="ReadFloats"/>.
		/// </summary>
		public static int[] ReadInts(ObjectTextSerializer s, IOTNode node, string typeName, string[] names, int required, int[] defaults)
		{
			var values = new int[names.Length];
			if (node is OTListNode list)
			{
				int count = list.Count;
				CheckCount(node, typeName, count, required, names.Length);
				for (int i = 0; i < names.Length; i++)
					values[i] = i < count ? s.Read<int>(list[i]) : defaults[i];
				return values;
			}
			if (node is OTGroupNode group)
			{
				for (int i = 0; i < names.Length; i++)
				{
					if (group.ExistsAtPath(names[i], false))
						values[i] = s.Read<int>(group, names[i]);
					else if (i < required)
						throw Missing(node, typeName, names[i]);
					else
						values[i] = defaults[i];
				}
				return values;
			}
			throw WrongNode(node, typeName);
		}

		/// <summary>
		/// Replaces <paramref name="node"/> with a list of the values.
		/// </summary>
		public static void WriteFloats(ObjectTextSerializer s, IOTNode node, params float[] values)
		{
			OTListNode list = OTListNode.Replace(node, values.Length);
			for (int i = 0; i < values.Length; i++)
				s.Write(list[i], values[i]);
		}

		/// <summary>
		/// Replaces <paramref name="node"/> with a list of the values.
		/// </summary>
		public static void WriteInts(ObjectTextSerializer s, IOTNode node, params int[] values)
		{
			OTListNode list = OTListNode.Replace(node, values.Length);
			for (int i = 0; i < values.Length; i++)
				s.Write(list[i], values[i]);
		}

		private static void CheckCount(IOTNode node, string typeName, int count, int required, int max)
		{
			if (count < required || count > max)
			{
				string expected = required == max ? required.ToString() : required + " to " + max;
				throw new DeserializeException(string.Format("A {0} needs {1} values but the list at \"{2}\" has {3}.",
					typeName, expected, node.PathWithFile, count));
			}
		}

		private static DeserializeException Missing(IOTNode node, string typeName, string name)
		{
			return new DeserializeException(string.Format("The {0} at \"{1}\" has no \"{2}\".", typeName, node.PathWithFile, name));
		}

		private static DeserializeException WrongNode(IOTNode node, string typeName)
		{
			return new DeserializeException(string.Format("A {0} must be a list or a group, but \"{1}\" is neither.",
				typeName, node.PathWithFile));
		}
	}
}
