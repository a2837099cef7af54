/*
 * Byte-sized flags selecting log message kinds; All sets the five flags, 1+2+4+8+16 = 31.
 */
using System;

namespace Halfling.Logging
{
	[Flags]
	public enum LogTypes : byte
	{
		None = 0,
		Standard = 1,
		Error = 2,
		ScriptInput = 4,
		ScriptOutput = 8,
		ScriptOutputError = 16,

		All = Standard | Error | ScriptInput | ScriptOutput | ScriptOutputError
	}
}
