/*
 * Represents any source that raises a Triggered event carrying plain EventArgs.
 */
using System;

namespace Halfling
{
	public interface ITrigger
	{
		event EventHandler<EventArgs> Triggered;
	}
}
