using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
	/// <summary>
	/// Provides information on what features the current graphics context supports
	/// and what values it supports.
	/// </summary>
	public partial class GraphicsCapabilities
	{
		public GraphicsCapabilities(IntVector2D maxTextureSize)
		{
			MaxTextureSize = maxTextureSize;
		}
	}
}
