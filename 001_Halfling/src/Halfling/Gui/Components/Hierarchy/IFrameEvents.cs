using System;

namespace Halfling.Gui.Components.Hierarchy
{
	/// <summary>
	/// Per-frame events of a GUI element. The "Descendents" events are raised for the element and also passed on
	/// to everything below it.
	/// </summary>
	public interface IFrameEvents
	{
		event EventHandler<EventArgs> BeforeFrameDraw;
		event EventHandler<EventArgs> BeforeFrameDrawDescendents;
		event EventHandler<EventArgs> AfterFrameDraw;
		event EventHandler<EventArgs> AfterFrameDrawDescendents;
		event EventHandler<EventArgs> BeforeFrameInput;
		event EventHandler<EventArgs> BeforeFrameInputDescendents;
		event EventHandler<EventArgs> AfterFrameInput;
		event EventHandler<EventArgs> AfterFrameInputDescendents;
	}
}
