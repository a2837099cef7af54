namespace Halfling.Graphics
{
	/// <summary>
	/// The basic primitive that a custom primitive (see <see cref="CustomPrimitiveAttribute"/>) is drawn as.
	/// </summary>
	public enum UnderlyingPrimitiveType
	{
		Point,
		Line,
		Triangle,
	}
}
