/*
 * Lets an input device list its generic buttons, its analog inputs and its 2D analog inputs.
 */
using System.Collections.Generic;

namespace Halfling.Input
{
	public interface IGenericInputDevice
	{
		IEnumerable<GenericButton> GetGenericButtons();
		IEnumerable<GenericAnalog> GetGenericAnalogs();
		IEnumerable<GenericAnalog2D> GetGenericAnalog2Ds();
	}
}
