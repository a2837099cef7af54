using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Geometry
{
	public partial struct IntVector4D : IObjectTextSerializable
	{
		private static readonly string[] s_objectTextNames = { "X", "Y", "Z", "W" };

		/// <summary>
		/// Reads a list, or a group with one field per component.
		/// </summary>
		[ObjectTextConstructor]
		private IntVector4D(ObjectTextSerializer s, IOTNode node)
		{
			int[] v = ObjectTextComponents.ReadInts(s, node, nameof(IntVector4D), s_objectTextNames, 4, null);
			X = v[0];
			Y = v[1];
			Z = v[2];
			W = v[3];
		}

		/// <summary>
		/// Writes the components as a list.
		/// </summary>
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			ObjectTextComponents.WriteInts(s, node, X, Y, Z, W);
		}
	}
}
