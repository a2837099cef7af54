/*
 * Reports whether a prerequisite is met or anticipated and whether whole-part operation needs it.
 */
using System;

namespace ZennoVik.Ships.Parts
{
	interface IOperationalPrerequisite
	{
		event System.EventHandler<EventArgs> PrerequisiteMetChanged;

		bool IsPrerequisiteMet { get; }

		bool IsPrerequisiteAnticipated { get; }

		bool IsRequiredForWholePartOperation { get; }
	}
}
