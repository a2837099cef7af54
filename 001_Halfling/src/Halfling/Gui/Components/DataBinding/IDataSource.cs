using System;
using System.Collections.Generic;

namespace Halfling.Gui.Components.DataBinding
{
	/// <summary>
	/// A list of items that tells its listeners which index ranges are added, updated and removed.
	/// </summary>
	/// <typeparam name="T">Type of the items.</typeparam>
	public interface IDataSource<T> : IEnumerable<T>
	{
		int Count { get; }

		T this[int index] { get; }

		event EventHandler<DataRangeEventArgs> DataRangeAdding;

		event EventHandler<DataRangeEventArgs> DataRangeAdded;

		event EventHandler<DataRangeEventArgs> DataRangeUpdating;

		event EventHandler<DataRangeEventArgs> DataRangeUpdated;

		event EventHandler<DataRangeEventArgs> DataRangeRemoving;

		event EventHandler<DataRangeEventArgs> DataRangeRemoved;
	}
}
