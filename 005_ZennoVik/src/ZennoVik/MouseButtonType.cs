namespace ZennoVik
{
	/// <summary>
	/// The mouse buttons an input binding (<see cref="Inputs"/>) can name.
	/// </summary>
	public enum MouseButtonType
	{
		LeftButton,
		RightButton,
		MiddleButton
	}
}
