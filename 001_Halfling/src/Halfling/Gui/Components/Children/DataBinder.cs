using System;
using System.Collections.Generic;
using Halfling.Gui.Components.DataBinding;

namespace Halfling.Gui.Components.Children
{
	/// <summary>
	/// Keeps a children list in step with a list of data items: one child widget per item, made by a creator callback,
	/// inserted, updated and removed as the data source reports its changes.
	/// </summary>
	/// <typeparam name="TChild">Type of the child widgets.</typeparam>
	/// <typeparam name="TData">Type of the data items.</typeparam>
	public class DataBinder<TChild, TData> : IDisposable where TChild : class, IChildWidget
	{
		#region Nested types

		/// <summary>Makes the widget for a data item.</summary>
		public delegate TChild WidgetCreator(TData data);

		/// <summary>Brings the widget of a data item up to date after the item changed.</summary>
		public delegate void WidgetUpdater(TChild widget, TData data);

		#endregion

		#region Fields

		private readonly WidgetChildren<TChild> _children;
		private readonly IDataSource<TData> _dataSource;
		private readonly WidgetCreator _creator;
		private readonly WidgetUpdater _updater;
		private readonly List<TChild> _widgets = new List<TChild>();
		private readonly List<TData> _data = new List<TData>();
		private readonly int _firstIndex;
		private bool _disposed;

		#endregion

		#region Constructors

		/// <summary>Binds to a data source that reports its changes.</summary>
		public DataBinder(WidgetChildren<TChild> children, IDataSource<TData> dataSource, WidgetCreator widgetCreator, WidgetUpdater widgetUpdater = null)
			: this(children, widgetCreator, widgetUpdater)
		{
			if (dataSource == null) throw new ArgumentNullException("dataSource");
			_dataSource = dataSource;

			for (int i = 0; i < dataSource.Count; i++)
			{
				InsertItem(i, dataSource[i]);
			}

			dataSource.DataRangeAdded += OnDataRangeAdded;
			dataSource.DataRangeUpdated += OnDataRangeUpdated;
			dataSource.DataRangeRemoving += OnDataRangeRemoving;
		}

		/// <summary>Binds to a list that doesn't change.</summary>
		public DataBinder(WidgetChildren<TChild> children, IList<TData> staticList, WidgetCreator widgetCreator, WidgetUpdater widgetUpdater = null)
			: this(children, widgetCreator, widgetUpdater)
		{
			if (staticList == null) throw new ArgumentNullException("staticList");

			for (int i = 0; i < staticList.Count; i++)
			{
				InsertItem(i, staticList[i]);
			}
		}

		private DataBinder(WidgetChildren<TChild> children, WidgetCreator widgetCreator, WidgetUpdater widgetUpdater)
		{
			if (children == null) throw new ArgumentNullException("children");
			if (widgetCreator == null) throw new ArgumentNullException("widgetCreator");

			_children = children;
			_creator = widgetCreator;
			_updater = widgetUpdater;
			_firstIndex = children.Count;
		}

		#endregion

		#region Properties

		/// <summary>The bound widgets, in data order.</summary>
		public IReadOnlyList<TChild> Widgets
		{
			get { return _widgets; }
		}

		#endregion

		#region Methods

		/// <summary>The data item a bound widget shows.</summary>
		public TData GetDataForWidget(TChild widget)
		{
			int index = _widgets.IndexOf(widget);
			if (index < 0) throw new ArgumentException("The widget is not bound by this binder.", "widget");
			return _data[index];
		}

		/// <summary>The widget that shows a data item, or null.</summary>
		public TChild GetWidgetForData(TData data)
		{
			EqualityComparer<TData> cmp = EqualityComparer<TData>.Default;
			for (int i = 0; i < _data.Count; i++)
			{
				if (cmp.Equals(_data[i], data)) return _widgets[i];
			}
			return null;
		}

		/// <summary>Whether a bound widget shows the data item.</summary>
		public bool HasWidgetForData(TData data)
		{
			EqualityComparer<TData> cmp = EqualityComparer<TData>.Default;
			for (int i = 0; i < _data.Count; i++)
			{
				if (cmp.Equals(_data[i], data)) return true;
			}
			return false;
		}

		/// <summary>Runs the updater on every bound widget.</summary>
		public void UpdateAll()
		{
			if (_updater == null) return;
			for (int i = 0; i < _widgets.Count; i++)
			{
				_updater(_widgets[i], _data[i]);
			}
		}

		/// <summary>Stops following the data source and removes the bound widgets.</summary>
		public void Dispose()
		{
			if (_disposed) return;
			_disposed = true;

			if (_dataSource != null)
			{
				_dataSource.DataRangeAdded -= OnDataRangeAdded;
				_dataSource.DataRangeUpdated -= OnDataRangeUpdated;
				_dataSource.DataRangeRemoving -= OnDataRangeRemoving;
			}

			for (int i = _widgets.Count - 1; i >= 0; i--)
			{
				_children.Remove(_widgets[i]);
			}
			_widgets.Clear();
			_data.Clear();
		}

		private void InsertItem(int index, TData data)
		{
			TChild widget = _creator(data);
			if (widget == null) throw new InvalidOperationException("The widget creator returned null.");
			_updater?.Invoke(widget, data);
			_widgets.Insert(index, widget);
			_data.Insert(index, data);
			_children.Insert(_firstIndex + index, widget);
		}

		private void OnDataRangeAdded(object sender, DataRangeEventArgs e)
		{
			for (int i = 0; i < e.Count; i++)
			{
				int index = e.StartIndex + i;
				InsertItem(index, _dataSource[index]);
			}
		}

		private void OnDataRangeUpdated(object sender, DataRangeEventArgs e)
		{
			for (int i = 0; i < e.Count; i++)
			{
				int index = e.StartIndex + i;
				TData data = _dataSource[index];
				_data[index] = data;
				if (_updater != null)
				{
					_updater(_widgets[index], data);
				}
				else
				{
					// no updater: replace the widget
					TChild old = _widgets[index];
					TChild widget = _creator(data);
					int childIndex = _children.IndexOf(old);
					_children.Remove(old);
					_children.Insert(childIndex, widget);
					_widgets[index] = widget;
				}
			}
		}

		private void OnDataRangeRemoving(object sender, DataRangeEventArgs e)
		{
			for (int i = e.StartIndex + e.Count - 1; i >= e.StartIndex; i--)
			{
				_children.Remove(_widgets[i]);
				_widgets.RemoveAt(i);
				_data.RemoveAt(i);
			}
		}

		#endregion
	}
}
