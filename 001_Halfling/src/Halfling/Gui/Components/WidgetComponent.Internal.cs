using Halfling.Graphics.RenderTrees;

namespace Halfling.Gui.Components
{
	// What Widget needs of a component: its render node and the owning-widget link.
	public abstract partial class WidgetComponent
	{
		/// <summary>Changes of sizes and locations (in UI units) smaller than this are not passed on.</summary>
		protected const float SIGNIFICANT_CHANGE_DELTA = 0.001f;

		/// <summary>The node this component draws into (the widget puts it in its own render node).</summary>
		internal InternalNode RenderNode
		{
			get { return _renderNode; }
		}

		/// <summary>Sets the owning widget; called by <see cref="WidgetComponentCollection"/> only.</summary>
		internal void SetWidgetInternal(Widget widget)
		{
			_widget = widget;
		}
	}
}

namespace Halfling.Gui.Components
{
	public partial class WidgetComponentEventArgs
	{
		/// <summary>The component the event is about.</summary>
		public WidgetComponent Component { get; private set; }
	}
}
