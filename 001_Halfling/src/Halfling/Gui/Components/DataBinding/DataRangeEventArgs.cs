/*
 * Event data carrying a start index and item count that describe a data range.
 */
using System;

using Halfling.Geometry;

namespace Halfling.Gui.Components.DataBinding
{
	public partial class DataRangeEventArgs : EventArgs
	{
		/// <summary>
		/// Both values are stored as given, with no range checks.
		/// </summary>
		public DataRangeEventArgs(int startIndex, int count)
		{
			StartIndex = startIndex;
			Count = count;
		}
	}
}
