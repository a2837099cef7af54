using Halfling.Geometry;

namespace Halfling.Gui.Animation
{
	public partial class ScaleInfluencer
	{
		private readonly InfluencerWeightFunc _weightFunc;

		/// <summary>The scale the influencer pulls the widget's render scale factor toward.</summary>
		public Vector2D Scale { get; private set; }

		/// <summary>The dimensions influenced.</summary>
		public DimensionMask Mask { get; private set; }

		/// <summary>Whether the widget is drawn while this influencer is active.</summary>
		public bool ForceWidgetRendering { get; private set; }
	}
}
