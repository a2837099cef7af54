using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Graphics.RenderTrees;

namespace Halfling.Gui.Components
{
	/// <summary>
	/// The ordered components of a widget. Adding a component attaches it to the widget and puts its render node in the
	/// widget's render node at the same position, so components draw in list order.
	/// </summary>
	public class WidgetComponentCollection : IList<WidgetComponent>
	{
		#region Fields

		private readonly Widget _widget;
		private readonly InternalNode _renderNode;
		private readonly List<WidgetComponent> _components = new List<WidgetComponent>();

		#endregion

		#region Events

		/// <summary>Raised after a component was attached.</summary>
		public event EventHandler<WidgetComponentEventArgs> ComponentAdded;

		/// <summary>Raised after a component was detached.</summary>
		public event EventHandler<WidgetComponentEventArgs> ComponentRemoved;

		#endregion

		#region Constructor

		internal WidgetComponentCollection(Widget widget, InternalNode renderNode)
		{
			_widget = widget;
			_renderNode = renderNode;
		}

		#endregion

		#region Properties

		public int Count
		{
			get { return _components.Count; }
		}

		bool ICollection<WidgetComponent>.IsReadOnly
		{
			get { return false; }
		}

		public WidgetComponent this[int index]
		{
			get { return _components[index]; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (value != _components[index])
				{
					RemoveAt(index);
					Insert(index, value);
				}
			}
		}

		#endregion

		#region Methods

		public void Add(WidgetComponent component)
		{
			Insert(_components.Count, component);
		}

		public void Insert(int index, WidgetComponent component)
		{
			if (component == null) throw new ArgumentNullException("component");
			if (index < 0 || index > _components.Count) throw new ArgumentOutOfRangeException("index");
			if (component.Widget == _widget) throw new InvalidOperationException("The component is already attached to this widget.");

			if (component.Widget != null)
			{
				component.Widget.Components.Remove(component);
			}

			component.InvokeAttaching(_widget);
			component.SetWidgetInternal(_widget);
			_components.Insert(index, component);
			_renderNode.Insert(index, component.RenderNode);
			component.InvokeAttached(_widget);

			_widget.OnComponentAddedInternal(component);
			ComponentAdded?.Invoke(_widget, new WidgetComponentEventArgs(component));
		}

		public bool Remove(WidgetComponent component)
		{
			int index = _components.IndexOf(component);
			if (index < 0) return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			WidgetComponent component = _components[index];

			component.InvokeDetaching(_widget);
			_components.RemoveAt(index);
			_renderNode.Remove(component.RenderNode);
			component.SetWidgetInternal(null);
			component.InvokeDetached(_widget);

			_widget.OnComponentRemovedInternal(component);
			ComponentRemoved?.Invoke(_widget, new WidgetComponentEventArgs(component));
		}

		public void Clear()
		{
			while (_components.Count > 0)
			{
				RemoveAt(_components.Count - 1);
			}
		}

		public bool Contains(WidgetComponent component)
		{
			return _components.Contains(component);
		}

		public int IndexOf(WidgetComponent component)
		{
			return _components.IndexOf(component);
		}

		/// <summary>The first component of the given type, or null.</summary>
		public T Get<T>() where T : class
		{
			foreach (WidgetComponent c in _components)
			{
				T t = c as T;
				if (t != null) return t;
			}
			return null;
		}

		public bool TryGet<T>(out T component) where T : class
		{
			component = Get<T>();
			return component != null;
		}

		/// <summary>All components of the given type, in order.</summary>
		public IEnumerable<T> GetAll<T>() where T : class
		{
			for (int i = 0; i < _components.Count; i++)
			{
				T t = _components[i] as T;
				if (t != null) yield return t;
			}
		}

		public void CopyTo(WidgetComponent[] array, int arrayIndex)
		{
			_components.CopyTo(array, arrayIndex);
		}

		public List<WidgetComponent>.Enumerator GetEnumerator()
		{
			return _components.GetEnumerator();
		}

		IEnumerator<WidgetComponent> IEnumerable<WidgetComponent>.GetEnumerator()
		{
			return _components.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _components.GetEnumerator();
		}

		#endregion
	}
}
