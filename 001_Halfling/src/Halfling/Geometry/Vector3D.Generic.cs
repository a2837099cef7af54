using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Geometry
{
	public partial struct Vector3D : IGenericSerializable
	{
		/// <summary>
		/// Reads the components by name (X, Y, Z).
		/// </summary>
		[GenericConstructor]
		private Vector3D(GenericSerialReader reader)
		{
			X = reader.Read<float>("X");
			Y = reader.Read<float>("Y");
			Z = reader.Read<float>("Z");
		}

		/// <summary>
		/// Writes the components by name (X, Y, Z).
		/// </summary>
		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer.Write("X", X);
			writer.Write("Y", Y);
			writer.Write("Z", Z);
		}
	}
}
