using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;

namespace Halfling.Gui
{
	/// <summary>
	/// Something that can be the child of a widget parent (a GUI root, a children list): what parents call on it.
	/// </summary>
	public interface IChildWidget
	{
		/// <summary>Raised with the child as sender after its local rect changes.</summary>
		event EventHandler<RectEventArgs> LocalRectChanged;

		/// <summary>Raised with the child as sender after its screen rect changes.</summary>
		event EventHandler<RectEventArgs> ScreenRectChanged;

		/// <summary>Raised with the child as sender when it starts being drawn.</summary>
		event EventHandler<EventArgs> RenderingEnabled;

		/// <summary>Raised with the child as sender when it stops being drawn.</summary>
		event EventHandler<EventArgs> RenderingDisabled;

		/// <summary>Raised with the child as sender when <see cref="HasIdentityTransform"/> changes.</summary>
		event EventHandler<EventArgs> HasIdentityTransformChanged;

		/// <summary>The child's status; its events are raised with the child as sender.</summary>
		IWidgetStatus Status { get; }

		/// <summary>The rect relative to the parent's rect.</summary>
		Rect LocalRect { get; }

		/// <summary>The rect in UI space.</summary>
		Rect ScreenRect { get; }

		/// <summary>The child's own rect provider.</summary>
		IRectProvider RectProvider { get; }

		bool IsActive { get; }

		/// <summary>True if the child is drawn without an extra transform (so that its screen rect bounds what it draws).</summary>
		bool HasIdentityTransform { get; }

		/// <summary>The render tree node that draws the child.</summary>
		IRenderTreeNode GetRenderNode();

		void SetParent(IWidgetParent parent);
		void UnsetParent();
		void SetRootRecursive(IGuiRoot root);

		void OnUIScaleChanged(float newScale);

		/// <summary>Processes the mouse for this frame, while the mouse is inside the parent.</summary>
		/// <param name="suppressed">True if something in front already took the mouse.</param>
		/// <returns>True if this child (or something in it) takes the mouse.</returns>
		bool OnMouseInParent(bool suppressed);

		/// <summary>Called when the mouse left the parent.</summary>
		void OnMouseLeftParent();

		/// <summary>True if the child must be drawn even while inactive.</summary>
		bool ShouldForceWidgetRenderingWhenInactive(bool includeSelf);

		IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null);
	}
}
