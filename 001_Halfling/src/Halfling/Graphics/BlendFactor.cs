namespace Halfling.Graphics
{
	/// <summary>
	/// A factor of a blend equation (fits in 4 bits of TargetBlendMode).
	/// </summary>
	public enum BlendFactor : byte
	{
		Zero,
		One,
		SourceColor,
		SourceColorComplement,
		DestinationColor,
		DestinationColorComplement,
		SourceAlpha,
		SourceAlphaComplement,
		DestinationAlpha,
		DestinationAlphaComplement,

		#region Alternate names
		InverseSourceColor = SourceColorComplement,
		DestColor = DestinationColor,
		InverseDestColor = DestinationColorComplement,
		InverseSourceAlpha = SourceAlphaComplement,
		DestAlpha = DestinationAlpha,
		InverseDestAlpha = DestinationAlphaComplement,
		#endregion
	}
}
