namespace Halfling.Graphics
{
	/// <summary>
	/// How the two factored terms of a blend equation are combined (fits in 4 bits of TargetBlendMode).
	/// </summary>
	public enum BlendOperator : byte
	{
		/// <summary>source + destination</summary>
		Add,
		/// <summary>source - destination</summary>
		Subtract,
		/// <summary>destination - source</summary>
		ReverseSubtract,
		Minimum,
		Maximum,

		#region Alternate names
		SubtractDestFromSource = Subtract,
		SubtractSourceFromDest = ReverseSubtract,
		Min = Minimum,
		Max = Maximum,
		#endregion
	}
}
