/*
 * Event arguments that carry a dirty region given as an IntRect.
 */
using Halfling.Geometry;
using System;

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
