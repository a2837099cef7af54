using System;
using System.Collections.Generic;

namespace Halfling.Graphics.Text
{
	/// <summary>Provides simple global static storage for assets that are used by a variety of different objects.</summary>
	public static class TextAssetLibrary
	{
		private static readonly Dictionary<string, DynamicFont> _fonts = new Dictionary<string, DynamicFont>();
		private static readonly Dictionary<string, ISprite> _images = new Dictionary<string, ISprite>();

		/// <exception cref="ArgumentNullException"><paramref name="font"/> is null.</exception>
		public static void AddFont(string name, DynamicFont font)
		{
			if (font == null) throw new ArgumentNullException(nameof(font));
			lock (_fonts)
				_fonts.Add(name, font);
		}
		/// <param name="name">The name of the font.</param>
		/// <param name="font">Is set to the font if this method returns true, and null otherwise.</param>
		/// <returns>True if the font was found and set in <paramref name="font"/>, false otherwise.</returns>
		public static bool TryGetFont(string name, out DynamicFont font)
		{
			lock (_fonts)
				return _fonts.TryGetValue(name, out font);
		}

		/// <exception cref="ArgumentNullException"><paramref name="img"/> is null.</exception>
		public static void AddImage(string name, ISprite img)
		{
			if (img == null) throw new ArgumentNullException(nameof(img));
			lock (_images)
				_images.Add(name, img);
		}
		/// <param name="name">The name of the image.</param>
		/// <param name="img">Is set to the image if this method returns true, and null otherwise.</param>
		/// <returns>True if the image was found and set in <paramref name="img"/>, false otherwise.</returns>
		public static bool TryGetImage(string name, out ISprite img)
		{
			lock (_images)
				return _images.TryGetValue(name, out img);
		}
	}
}
