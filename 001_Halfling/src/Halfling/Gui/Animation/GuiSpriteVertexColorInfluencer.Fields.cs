using Halfling.Graphics;

namespace Halfling.Gui.Animation
{
	public partial class GuiSpriteVertexColorInfluencer : IAnimInfluencer
	{
		private readonly InfluencerWeightFunc _weightFunc;
		private readonly AnimProps.GuiSpriteVertexRed _redProp;
		private readonly AnimProps.GuiSpriteVertexGreen _greenProp;
		private readonly AnimProps.GuiSpriteVertexBlue _blueProp;
		private readonly AnimProps.GuiSpriteVertexAlpha _alphaProp;

		/// <summary>The color the influencer pulls the sprite's vertex color toward.</summary>
		public Color Color { get; private set; }

		/// <summary>The color channels influenced.</summary>
		public ColorChannelMask Mask { get; private set; }

		/// <summary>Whether the widget is drawn while this influencer is active.</summary>
		public bool ForceWidgetRendering { get; private set; }
	}
}
