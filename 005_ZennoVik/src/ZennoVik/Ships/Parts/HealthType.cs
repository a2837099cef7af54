/*
 * Names two kinds of health: operational and structural.
 */
namespace ZennoVik.Ships.Parts
{
	enum HealthType
	{
		Operational,
		Structural
	}
}
