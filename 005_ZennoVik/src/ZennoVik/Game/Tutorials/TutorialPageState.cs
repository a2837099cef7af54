/*
 * Lists the five display states a tutorial page can be in.
 */
namespace ZennoVik.Game.Tutorials
{
	enum TutorialPageState
	{
		NotShown,
		NotSeen,
		Seen,
		Hidden,
		Available,
	}
}
