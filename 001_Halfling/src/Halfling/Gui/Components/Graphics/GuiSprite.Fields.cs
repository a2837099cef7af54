using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui.Components.Graphics
{
	// State of the sprite whose members are in Halfling/src/HalflingGuiCore/Components/Graphics/GuiSprite.cs.
	public partial class GuiSprite
	{
		private readonly QuadNode _quadNode;
		private readonly IRectProvider _rectProvider;
		private Borders p_bleed;
	}
}
