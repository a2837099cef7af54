using System;
using Halfling.Windows;

namespace Halfling.Gui.Components.Rects
{
	// State of the rect provider whose members are in Lib/Gui/Components/Rects/ScreenRects.cs.
	public partial class FullWindowRectProvider
	{
		private readonly SimpleRectProvider _srp;
		private Window p_window;
		private EventHandler<EventArgs> _onWindowResized;
	}
}
