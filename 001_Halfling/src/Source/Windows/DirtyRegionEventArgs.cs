/*
 * Event arguments that carry one IntRect, passed to the constructor and stored in DirtyRegion.
 */
using System;
using Halfling.Geometry;

namespace Halfling.Windows
{
	public partial class DirtyRegionEventArgs : EventArgs
	{
		public DirtyRegionEventArgs(IntRect dirtyRegion)
		{
			DirtyRegion = dirtyRegion;
		}
	}
}
