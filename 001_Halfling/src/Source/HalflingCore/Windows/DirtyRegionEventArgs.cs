/*
 * Carries a single rectangle, the dirty region, as an event's payload.
 */
using System;
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Windows
{
	public partial class DirtyRegionEventArgs
		: EventArgs
	{
		// Constructors
		public DirtyRegionEventArgs(IntRect dirtyRegion)
		{
			this.DirtyRegion = dirtyRegion;
		}
	}
}
