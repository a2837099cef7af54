using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Geometry
{
	public partial struct Vector4D : IGenericSerializable
	{
		/// <summary>
		/// Reads the components by name (X, Y, Z, W).
		/// </summary>
		[GenericConstructor]
		private Vector4D(GenericSerialReader reader)
		{
			X = reader.Read<float>("X");
			Y = reader.Read<float>("Y");
			Z = reader.Read<float>("Z");
			W = reader.Read<float>("W");
		}

		/// <summary>
		/// Writes the components by name (X, Y, Z, W).
		/// </summary>
		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer.Write("X", X);
			writer.Write("Y", Y);
			writer.Write("Z", Z);
			writer.Write("W", W);
		}
	}
}
