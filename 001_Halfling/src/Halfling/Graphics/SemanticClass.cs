namespace Halfling.Graphics
{
	/// <summary>
	/// The meaning of a vertex field (see <see cref="VertexFieldAttribute"/>); a backend passes it to the shader as the
	/// input semantic of the same name (Position -> POSITION).
	/// </summary>
	public enum SemanticClass
	{
		Position,
		Color,
		TexCoord,
		Normal,
		Tangent,
		Binormal,
		BlendIndices,
		BlendWeight,
		PointSize,
	}
}
