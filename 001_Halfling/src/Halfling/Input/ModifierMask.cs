/*
 * Bit flags for modifier keys; All combines the six flags, 1+2+4+8+16+32 = 63.
 */
using System;

namespace Halfling.Input
{
	[Flags]
	public enum ModifierMask
	{
		Shift = 1,
		Ctrl  = 2,
		Alt   = 4,
		Enter = 8,
		Winkey= 16,
		Grave = 32,

		All = Shift | Ctrl | Alt | Enter | Winkey | Grave
	}
}
