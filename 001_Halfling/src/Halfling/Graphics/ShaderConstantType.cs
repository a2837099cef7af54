namespace Halfling.Graphics
{
	/// <summary>
	/// The type of a shader constant.
	/// </summary>
	public enum ShaderConstantType
	{
		Bool,
		Int,
		Float,
		Vector2D,
		Vector3D,
		Vector4D,
		Color,
		Matrix,
		Texture,

		#region Alternate names
		Float2 = Vector2D,
		Vector2 = Vector2D,
		Float3 = Vector3D,
		Vector3 = Vector3D,
		Float4 = Vector4D,
		Float4x4 = Matrix,
		Matrix3x3 = Matrix,
		Sampler2D = Texture,
		#endregion
	}
}
