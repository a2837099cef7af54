using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Graphics.Atlasing
{
	public partial class DynamicTextureAtlas<TKey>
	{
		#region Fields

		private readonly LinkedList<IntRect> _availableRects;
		private readonly Dictionary<TKey, IntRect> _imageRects;

		#endregion

		#region Properties

		/// <summary>
		/// The texture that holds the atlas images.
		/// </summary>
		public Texture Texture { get; }
		/// <summary>
		/// Pixels kept free around every image.
		/// </summary>
		public int Padding { get; }
		/// <summary>
		/// How far (in pixels) UV rects are shrunk so that filtering does not bleed in the neighbouring images.
		/// </summary>
		public float EdgeBleedProtection { get; set; }

		#endregion
	}
}
