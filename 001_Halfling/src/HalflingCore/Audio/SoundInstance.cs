/*
 * Abstract base for playing sounds, which only subclasses can construct.
 */
using Halfling.Async;
using Halfling.Collections;
using Halfling.Data;
using Halfling.IO;
using Halfling.Memory;
using Halfling.Pooling;
using Halfling.Threading;
using Halfling.Timing;
using Halfling.Utility;

namespace Halfling.Audio
{
	public abstract class SoundInstance
	{
		protected SoundInstance()
		{
		}
	}
}
