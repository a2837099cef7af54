using System;
using Halfling.Events;
using Halfling.Gui.Components.Rects;
using Halfling.Serialization;

namespace Halfling.Gui
{
	/// <summary>
	/// A root GUI class for the system; provides a quick and simple way to get going with Halfling.GUI; 
	/// the GUI root provides the basic shell/engine code for the system without containing a specific root widget type, this is the convenience 'write and go' class
	/// </summary>
	public partial class GuiRoot : GuiRoot<SimpleBox>
	{
		/// <summary>
		/// An event raised every time the global UI scale changes
		/// </summary>
		public static event EventHandler<ValueChangedEventArgs<float>> GlobalUIScaleChanged;

		/// <summary>
		/// Gets or sets the global UI scale; this is a single global UI scale for all GUI roots; this is a global for them all, because all huds share the same size screen effectively
		/// </summary>
		public static float GlobalUIScale
		{
			get
			{
				// get global ui scale value
				return p_globalUiScale;
			}
			set
			{
				// range restrict
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value");

				// if the value changes, then announce the change too
				if (!value.Equals(p_globalUiScale))
				{
					// store old, and set new
					float oldValue = p_globalUiScale;
					p_globalUiScale = value;

					// raise changed
					GlobalUIScaleChanged?.Invoke(null, new ValueChangedEventArgs<float>(oldValue, value));
				}
			}
		}

		/// <summary>
		/// Static ctor, the global UI scale starts at 1
		/// </summary>
		static GuiRoot()
		{
			p_globalUiScale = 1.0f;
		}

		/// <summary>
		/// Gui root ctor, with an optional custom bounds provider; optionally creates a fullscreen simple box as the root widget
		/// </summary>
		public GuiRoot(IRectProvider customBoundsProvider = null, bool initSimpleBox = true) : base(customBoundsProvider)
		{
			if (initSimpleBox)
			{
				// make default fullscreen SimpleBox root widget at the top level
				this.RootWidget = new SimpleBox(null);
				this.RootWidget.AnchorRect = AnchorPresets.Fill;
				this.RootWidget.NineSlice.SelfActive = false;
				this.RootWidget.NineSlice.Flags = NineSliceFlags.None;
				this.RootWidget.NineSlice.Borders = new Borders(0);
				this.RootWidget.BlocksInput = false;
			}
		}

		/// <summary>
		/// Add a child widget to the top/root-level widget
		/// </summary>
		/// <param name="child">The child to add; cannot be null</param>
		public void AddChild(Widget child)
		{
			// add child to top level/simple box
			this.RootWidget.AddChild(child);
		}
	}
}
