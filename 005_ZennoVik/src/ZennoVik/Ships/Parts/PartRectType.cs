/*
 * Names three kinds of part rectangle: normal, physical and selection.
 */
namespace ZennoVik.Ships.Parts
{
	public enum PartRectType
	{
		Normal,
		Physical,
		Selection
	}
}
