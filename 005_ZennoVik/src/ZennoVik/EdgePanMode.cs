/*
 * Lists the edge-panning choices: none, analog, or eight-way.
 */
namespace ZennoVik
{
	enum EdgePanMode
	{
		None,
		Analog,
		EightWay,
	}
}
