using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Geometry
{
	public partial struct IntVector2D : IGenericSerializable
	{
		/// <summary>
		/// Reads the components by name (X, Y).
		/// </summary>
		[GenericConstructor]
		private IntVector2D(GenericSerialReader reader)
		{
			X = reader.Read<int>("X");
			Y = reader.Read<int>("Y");
		}

		/// <summary>
		/// Writes the components by name (X, Y).
		/// </summary>
		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer.Write("X", X);
			writer.Write("Y", Y);
		}
	}
}
