namespace Halfling.Particles
{
	/// <summary>
	/// The type of one per-particle data field (its size is given by ParticleDataSchema's SizeInBytes).
	/// </summary>
	public enum ParticleDataType
	{
		Float,
		Vector2D,
		Vector3D,
		Vector4D,
		Int,
		IntVector2D,
		IntVector3D,
		IntVector4D,
		Color,
		Angle,
	}
}
