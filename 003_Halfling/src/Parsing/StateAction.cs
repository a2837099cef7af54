namespace Halfling.Parsing
{
	public enum StateAction
	{
		/// <summary>
		/// Add the current token and continue parsing.
		/// </summary>
		Add,
		/// <summary>
		/// Ignore the current token and continue parsing.
		/// </summary>
		Skip,
		/// <summary>
		/// Do not continue parsing.
		/// </summary>
		Back,
	}
}
