namespace Halfling.Application
{
	/// <summary>
	/// When the task that <see cref="Director.PushState"/> returns completes after its state is popped.
	/// </summary>
	public enum PopTaskMode
	{
		/// <summary>As soon as the state is popped.</summary>
		Immediate,
		/// <summary>When the director processes the pop at the end of the frame.</summary>
		EndOfFrame,
		/// <summary>When the state leaves limbo (at once if it does not stay in limbo).</summary>
		AfterLimbo,
	}
}
