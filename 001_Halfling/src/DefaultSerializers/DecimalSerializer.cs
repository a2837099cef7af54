/*
 * Converts decimal values to and from three formats: raw binary, the data stream of an object-bits
 * node, and the text of an object-text field node. Each Write has a matching Read for the same
 * format. The text form uses the invariant culture, so 1.5 is stored as "1.5" in every locale.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.Utility.Reflection;
using System;
using System.IO;
using System.Linq;
using System.Globalization;

namespace Halfling.Serialization.DefaultSerializers
{
	[DefaultSerializer]
	public class DecimalSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type)
		{
			return type == typeof(decimal);
		}
		public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			// BinaryWriter stores a decimal as 16 bytes, which ReadDecimal reads back in the same
			// order.
			writer.Write((decimal)obj);
		}
		public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			using (var stream = node.GetDataWriter())
				stream.Write((decimal)obj);
		}
		public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			OTFieldNode.Replace(node, ((decimal)obj).ToString(CultureInfo.InvariantCulture));
		}

		public bool CanRead(Type type)
		{
			return type == typeof(decimal);
		}
		public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
		{
			return reader.ReadDecimal();
		}
		public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
		{
			return node.GetDataReader().ReadDecimal();
		}
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			var val = node as OTFieldNode;
			if (val != null)
			{
				string str = val.Value, replace = str;
				// Text ending in "%" is read as a percentage: the sign is cut off before parsing
				// and the result is divided by 100, so "12.5%" gives 0.125. Write never adds the
				// sign.
				bool negate = str.EndsWith("%");
				if (negate)
				{
					replace = replace.Substring(0, replace.Length - 1);
				}

				// Text that is not a valid number makes decimal.Parse throw rather than return a
				// default.
				decimal ret = decimal.Parse(replace, CultureInfo.InvariantCulture);

				if (negate)
				{
					ret /= 100;
				}

				return ret;
			}
			else
			{
				throw new DeserializeException(string.Format("Cannot read decimal from non-Field node at path \"{0}\".", node.PathWithFile));
			}
		}
	}
}
