using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Geometry
{
	public partial struct Vector3D : IObjectTextSerializable
	{
		private static readonly string[] s_objectTextNames = { "X", "Y", "Z" };

		/// <summary>
		/// Reads a list, or a group with one field per component.
		/// </summary>
		[ObjectTextConstructor]
		private Vector3D(ObjectTextSerializer s, IOTNode node)
		{
			float[] v = ObjectTextComponents.ReadFloats(s, node, nameof(Vector3D), s_objectTextNames, 3, null);
			X = v[0];
			Y = v[1];
			Z = v[2];
		}

		/// <summary>
		/// Writes the components as a list.
		/// </summary>
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			ObjectTextComponents.WriteFloats(s, node, X, Y, Z);
		}
	}
}
