/*
 * Holds a maximum texture size and whether textures need power-of-two dimensions, both passed to
 * the constructor.
 */
using Halfling.Geometry;

namespace Halfling.Graphics
{
    public partial class GraphicsCapabilities
    {
        public GraphicsCapabilities(IntVector2D maxTextureSize, bool requiresPowerOf2Textures)
        {
            MaxTextureSize = maxTextureSize;
            RequiresPowerOf2Textures = requiresPowerOf2Textures;
        }
    }
}
