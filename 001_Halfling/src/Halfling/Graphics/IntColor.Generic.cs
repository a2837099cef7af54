using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Graphics
{
	public partial struct IntColor : IGenericSerializable
	{
		/// <summary>
		/// Reads the components by name (R, G, B, A).
		/// </summary>
		[GenericConstructor]
		private IntColor(GenericSerialReader reader)
		{
			R = reader.Read<byte>("R");
			G = reader.Read<byte>("G");
			B = reader.Read<byte>("B");
			A = reader.Read<byte>("A");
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
