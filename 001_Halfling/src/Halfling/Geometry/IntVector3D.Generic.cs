using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Geometry
{
	public partial struct IntVector3D : IGenericSerializable
	{
		/// <summary>
		/// Reads the components by name (X, Y, Z).
		/// </summary>
		[GenericConstructor]
		private IntVector3D(GenericSerialReader reader)
		{
			X = reader.Read<int>("X");
			Y = reader.Read<int>("Y");
			Z = reader.Read<int>("Z");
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
