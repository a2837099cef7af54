/*
 * Names the two ship render stages, lower and upper.
 */
namespace ZennoVik.Ships
{
	enum ShipRenderStage
	{
		Lower,
		Upper,
	}
}
