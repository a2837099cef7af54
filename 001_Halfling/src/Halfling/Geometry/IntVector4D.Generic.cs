using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Geometry
{
	public partial struct IntVector4D : IGenericSerializable
	{
		/// <summary>
		/// Reads the components by name (X, Y, Z, W).
		/// </summary>
		[GenericConstructor]
		private IntVector4D(GenericSerialReader reader)
		{
			X = reader.Read<int>("X");
			Y = reader.Read<int>("Y");
			Z = reader.Read<int>("Z");
			W = reader.Read<int>("W");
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
