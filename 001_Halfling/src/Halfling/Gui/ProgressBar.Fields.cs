using System;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
	public partial class ProgressBar
	{
		private static ProgressBar p_default;

		private float p_value;
		private float p_emptyValue;
		private float p_fullValue;

		private EventHandler<ValueChangedEventArgs<float>> p_minValueChanged;
		private EventHandler<ValueChangedEventArgs<float>> p_maxValueChanged;

		/// <summary>
		/// The part of the bar's rect that the current value fills.
		/// </summary>
		public FilledRectProvider Fill { get; private set; }

		/// <summary>
		/// The nine-slice drawn over the filled part of the bar.
		/// </summary>
		public WidgetNineSlice ProgressNineSlice { get; private set; }

		/// <summary>
		/// Crops the progress sprite's UVs to the filled part (when enabled).
		/// </summary>
		public WidgetSpriteUVManager ProgressSpriteUVs { get; private set; }

		/// <summary>
		/// The sprite drawn over the filled part of the bar (the center of <see cref="ProgressNineSlice"/>).
		/// </summary>
		public GuiSprite ProgressSprite => ProgressNineSlice.CenterSprite;
	}
}
