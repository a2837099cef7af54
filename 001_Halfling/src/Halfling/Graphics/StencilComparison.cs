namespace Halfling.Graphics
{
	/// <summary>
	/// How the stencil test compares the reference value with the stencil buffer.
	/// </summary>
	public enum StencilComparison
	{
		Never,
		Less,
		Equal,
		LessEqual,
		Greater,
		NotEqual,
		GreaterEqual,
		Always,

		AlwaysPass = Always,
	}
}
