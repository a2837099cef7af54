namespace Halfling.Platforms
{
	/// <summary>
	/// Kinds of exception that a platform can recognise as its own.
	/// </summary>
	public enum PlatformExceptionType
	{
		None,
	}
}
