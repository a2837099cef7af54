/*
 * Holds one UI scale shared by the whole program, which raises GlobalUIScaleChanged when it
 * changes. Also defines a GUI root whose default root widget is a SimpleBox that fills the bounds,
 * has no visible nine slice and lets input pass through.
 */
#region --- USINGS ---
using System;
using Halfling.Gui.Components;
#endregion

namespace Halfling.Gui {
	public partial class GuiRoot : GuiRoot<SimpleBox> {

		#region --- STATIC ---

		public static event EventHandler<ValueChangedEventArgs<float>> GlobalUIScaleChanged;
		private static float p_globalUiScale = 1;
		public static float GlobalUIScale {
			get {
				return p_globalUiScale;
			}
			set {
				// A scale of zero or less throws; setting the current value again raises nothing.
				if (value <= 0.0f) { throw new ArgumentOutOfRangeException("value"); }
				if (value != p_globalUiScale) {
					float oldVal = p_globalUiScale;
					p_globalUiScale = value;
					// The sender is null because the property is static.
					GlobalUIScaleChanged?.Invoke(null, new ValueChangedEventArgs<float>(oldVal, value));
				}
			}
		}
		#endregion


		public GuiRoot( Components.Rects.IRectProvider customBoundsProvider=null, bool initSimpleBox=true ) :
				base(customBoundsProvider) {

			if( initSimpleBox ) {
				this.RootWidget = new SimpleBox();
				this.RootWidget.AnchorRect = AnchorPresets.Fill;
				this.RootWidget.NineSlice.ComponentActive = false;
				this.RootWidget.NineSlice.Borders = new Borders(0.0f);
				this.RootWidget.BlocksInput = false;
			}
			
		}

		/// <summary>
		/// If initSimpleBox was false, RootWidget must be assigned before this is called.
		/// </summary>
		public void AddChild( Widget child ) {
			this.RootWidget.AddChild(child);
		}
	}
}
