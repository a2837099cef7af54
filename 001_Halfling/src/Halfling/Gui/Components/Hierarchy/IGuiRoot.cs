using System;
using System.Collections.Generic;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Gui.Components.DragAndDrop;

namespace Halfling.Gui.Components.Hierarchy
{
	/// <summary>
	/// The root of a GUI: owns the root widget, the UI scale and the per-frame callbacks.
	/// </summary>
	public interface IGuiRoot : IWidgetParent, IFrameEvents, IChildRaiseable
	{
		/// <summary>Raised at the end of Input(), when the GUI's reaction to the frame's input is known.</summary>
		event EventHandler<EventArgs> OutputRetrievable;

		event EventHandler<DragAndDropEventArgs> DragAndDropStarted;
		event EventHandler<DragAndDropEventArgs> DragAndDropMoved;
		event EventHandler<DragAndDropEventArgs> DragAndDropEnded;

		IChildWidget RootWidget { get; }

		/// <summary>The mouse location in UI units.</summary>
		Vector2D UIMouseLocation { get; }

		/// <summary>True if the GUI used the last frame's mouse input.</summary>
		bool Reacted { get; }

		float UIScale { get; }

		/// <summary>Audio group for GUI sounds of this root (null: the global one).</summary>
		AudioGroup DefaultAudioGroup { get; set; }

		/// <summary>An object that may filter input before widgets get it.</summary>
		object InputFilter { get; set; }

		void AddOneTimePreDrawCallback(GuiRootCallback callback, int callOrder = 0);
		void AddOneTimePreInputCallback(GuiRootCallback callback, int callOrder = 0);
		void AddOneTimePreInputOrDrawCallback(GuiRootCallback callback, int callOrder = 0);

		void AddDropTarget(IChildWidget dropTarget);
		bool RemoveDropTarget(IChildWidget dropTarget);

		float TransformToPixels(float ui);
		Vector2D TransformToPixels(Vector2D uiVector);
		Rect TransformToPixels(Rect uiRect);
		Halfling.Graphics.Quad TransformToPixels(Halfling.Graphics.Quad uiQuad);
		float TransformToUI(float pixel);
		Vector2D TransformToUI(Vector2D pixelVector);
		Rect TransformToUI(Rect pixelRect);
		Halfling.Graphics.Quad TransformToUI(Halfling.Graphics.Quad pixelQuad);

		/// <summary>All widgets under a UI point, front-most first.</summary>
		IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null);

		void OnDragAndDropStarted(Widget source, Widget target, object data);
		void OnDragAndDropMoved(Widget source, Widget target, object data);
		void OnDragAndDropCompleted(Widget source, Widget target, object data);
		void OnDragAndDropCanceled(Widget source, object data);
		void OnDragAndDropEnded(Widget source, Widget target, object data);
	}
}
