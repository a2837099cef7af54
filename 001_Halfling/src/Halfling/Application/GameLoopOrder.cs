namespace Halfling.Application
{
	/// <summary>
	/// The order in which the director runs input, update and draw in each frame; the frame is presented last.
	/// </summary>
	public enum GameLoopOrder
	{
		InputUpdateDrawPresent,
		UpdateInputDrawPresent,
		InputDrawUpdatePresent,
		UpdateDrawInputPresent,
		DrawInputUpdatePresent,
		DrawUpdateInputPresent,
	}
}
