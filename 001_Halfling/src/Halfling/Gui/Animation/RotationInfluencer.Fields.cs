using Halfling.Geometry;

namespace Halfling.Gui.Animation
{
	public partial class RotationInfluencer : IAnimInfluencer
	{
		private readonly InfluencerWeightFunc _weightFunc;

		/// <summary>The rotation the influencer pulls the widget's render rotation toward.</summary>
		public Angle Rotation { get; private set; }

		/// <summary>Whether the widget is drawn while this influencer is active.</summary>
		public bool ForceWidgetRendering { get; private set; }
	}
}
