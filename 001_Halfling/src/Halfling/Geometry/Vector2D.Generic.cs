using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Geometry
{
	public partial struct Vector2D : IGenericSerializable
	{
		/// <summary>
		/// Reads the components by name (X, Y).
		/// </summary>
		[GenericConstructor]
		private Vector2D(GenericSerialReader reader)
		{
			X = reader.Read<float>("X");
			Y = reader.Read<float>("Y");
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
