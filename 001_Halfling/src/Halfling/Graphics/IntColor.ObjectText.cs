using Halfling.Geometry;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
	public partial struct IntColor : IObjectTextSerializable
	{
		private static readonly string[] s_objectTextNames = { "R", "G", "B", "A" };

		/// <summary>
		/// Reads a list, or a group with one field per component.
		/// </summary>
		[ObjectTextConstructor]
		private IntColor(ObjectTextSerializer s, IOTNode node)
		{
			int[] v = ObjectTextComponents.ReadInts(s, node, nameof(IntColor), s_objectTextNames, 3, new int[] { 0, 0, 0, 255 });
			R = (byte)v[0];
			G = (byte)v[1];
			B = (byte)v[2];
			A = (byte)v[3];
		}

		/// <summary>
		/// Writes the components as a list.
		/// </summary>
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			ObjectTextComponents.WriteInts(s, node, R, G, B, A);
		}
	}
}
