namespace Halfling.Windows
{
	/// <summary>
	/// The cursors that the operating system provides.
	/// </summary>
	public enum OSCursor
	{
		Arrow,
		IBeam,
		SizeWE,
		SizeNS,
		SizeNWSE,
		SizeNESW,
	}
}
