using Halfling.Geometry;

namespace Halfling.Graphics
{
	public partial class GraphicsCapabilities
	{
		/// <summary>Gets the largest texture size the device supports.</summary>
		public IntVector2D MaxTextureSize { get; private set; }
	}
}
