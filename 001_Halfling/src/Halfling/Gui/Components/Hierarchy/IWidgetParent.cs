using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.ToolTips;

namespace Halfling.Gui.Components.Hierarchy
{
	/// <summary>
	/// What a widget sees of its parent: the rect it is laid out in, the parent's status and frame events.
	/// </summary>
	public interface IWidgetParent
	{
		/// <summary>The rect children are positioned in.</summary>
		IRectProvider RectProvider { get; }

		/// <summary>The status children inherit.</summary>
		IWidgetStatus WidgetStatus { get; }

		/// <summary>Frame events children receive.</summary>
		IFrameEvents FrameEvents { get; }

		/// <summary>The widget this parent belongs to, or null for a GUI root.</summary>
		Widget Widget { get; }

		/// <summary>Where children show their tool tips (may be null).</summary>
		IToolTipDisplay ToolTipDisplay { get; }

		/// <summary>True if the parent sizes this child's width itself (its own auto width is ignored).</summary>
		bool SuppressChildAutoWidth(Widget widget);

		/// <summary>True if the parent sizes this child's height itself (its own auto height is ignored).</summary>
		bool SuppressChildAutoHeight(Widget widget);
	}
}
