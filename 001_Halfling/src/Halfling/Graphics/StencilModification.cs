namespace Halfling.Graphics
{
	/// <summary>
	/// What a stencil operation does to the stencil buffer.
	/// </summary>
	public enum StencilModification
	{
		Keep,
		SetToZero,
		Replace,
		IncrementClamp,
		DecrementClamp,
		Invert,
		Increment,
		Decrement,

		None = Keep,
	}
}
