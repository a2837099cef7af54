/*
 * Names nine effect slots in lower, middle and upper groups of three.
 */
namespace ZennoVik.Game.Effects
{
	enum EffectBucket
	{
		Lower1,
		Lower2,
		Lower3,
		Middle1,
		Middle2,
		Middle3,
		Upper1,
		Upper2,
		Upper3,
	}
}
