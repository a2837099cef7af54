using Halfling.Geometry;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
	public partial struct Color : IObjectTextSerializable
	{
		private static readonly string[] s_objectTextNames = { "R", "G", "B", "A" };

		/// <summary>
		/// Reads a list, or a group with one field per component.
		/// </summary>
		[ObjectTextConstructor]
		private Color(ObjectTextSerializer s, IOTNode node)
		{
			float[] v = ObjectTextComponents.ReadFloats(s, node, nameof(Color), s_objectTextNames, 3, new float[] { 0f, 0f, 0f, 1f });
			R = v[0];
			G = v[1];
			B = v[2];
			A = v[3];
		}

		/// <summary>
		/// Writes the components as a list.
		/// </summary>
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			ObjectTextComponents.WriteFloats(s, node, R, G, B, A);
		}
	}
}
