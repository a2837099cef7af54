/*
 * Declares a single Draw method that renders through a GraphicsManager.
 */
using Halfling.Graphics;

namespace Halfling.Graphics
{
	public interface IRenderable
	{
		void Draw(GraphicsManager ren);
	}
}
