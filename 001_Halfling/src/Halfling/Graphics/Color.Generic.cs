using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Graphics
{
	public partial struct Color : IGenericSerializable
	{
		/// <summary>
		/// Reads the components by name (R, G, B, A).
		/// </summary>
		[GenericConstructor]
		private Color(GenericSerialReader reader)
		{
			R = reader.Read<float>("R");
			G = reader.Read<float>("G");
			B = reader.Read<float>("B");
			A = reader.Read<float>("A");
		}

		/// <summary>
		/// Writes the components by name (R, G, B, A).
		/// </summary>
		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer.Write("R", R);
			writer.Write("G", G);
			writer.Write("B", B);
			writer.Write("A", A);
		}
	}
}
