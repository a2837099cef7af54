using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Geometry
{
	public partial struct IntVector2D : IObjectTextSerializable
	{
		private static readonly string[] s_objectTextNames = { "X", "Y" };

		/// <summary>
		/// Reads a list, or a group with one field per component.
		/// </summary>
		[ObjectTextConstructor]
		private IntVector2D(ObjectTextSerializer s, IOTNode node)
		{
			int[] v = ObjectTextComponents.ReadInts(s, node, nameof(IntVector2D), s_objectTextNames, 2, null);
			X = v[0];
			Y = v[1];
		}

		/// <summary>
		/// Writes the components as a list.
		/// </summary>
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			ObjectTextComponents.WriteInts(s, node, X, Y);
		}
	}
}
