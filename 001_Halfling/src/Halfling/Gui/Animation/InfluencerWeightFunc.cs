namespace Halfling.Gui.Animation
{
	/// <summary>
	/// Gives the current weight of an influencer; <c>null</c> when the influencer is done.
	/// </summary>
	public delegate float? InfluencerWeightFunc();
}
