using Halfling.Geometry;

namespace Halfling.Gui.Animation
{
	public partial class OffsetInfluencer : IAnimInfluencer
	{
		private readonly InfluencerWeightFunc _weightFunc;

		/// <summary>The offset the influencer pulls the widget's render location offset toward.</summary>
		public Vector2D Offset { get; private set; }

		/// <summary>The dimensions influenced.</summary>
		public DimensionMask Mask { get; private set; }

		/// <summary>Whether the widget is drawn while this influencer is active.</summary>
		public bool ForceWidgetRendering { get; private set; }
	}
}
