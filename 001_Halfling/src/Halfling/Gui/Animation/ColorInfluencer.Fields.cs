using Halfling.Graphics;

namespace Halfling.Gui.Animation
{
	public partial class ColorInfluencer : IAnimInfluencer
	{
		private readonly InfluencerWeightFunc _weightFunc;

		/// <summary>The color the influencer pulls the widget's color scale toward.</summary>
		public Color Color { get; private set; }

		/// <summary>The color channels influenced.</summary>
		public ColorChannelMask Mask { get; private set; }

		/// <summary>Whether the widget is drawn while this influencer is active.</summary>
		public bool ForceWidgetRendering { get; private set; }
	}
}
