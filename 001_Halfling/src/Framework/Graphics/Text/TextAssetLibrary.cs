/*
 * Keeps two process-wide registries keyed by name, one of fonts and one of sprites, filled by the
 * add methods and read by the try-get methods; each dictionary is locked on itself, so font and
 * sprite calls never block each other.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Graphics.Text
{
	/// <summary>
	/// Holds assets intended for use in text and UI rendering.
	/// </summary>
	public static class TextAssetLibrary
	{
		private static Dictionary<string, DynamicFont> _fonts;
		private static Dictionary<string, ISprite> _images;
		static TextAssetLibrary()
		{
			_fonts = new Dictionary<string, DynamicFont>();
			_images = new Dictionary<string, ISprite>();
		}

		public static void AddFont(string name, DynamicFont font)
		{
			if (font == null)
				throw new ArgumentNullException("font");

			// Dictionary.Add throws on a duplicate or null name, so each name can be registered
			// only once.
			lock (_fonts)
				_fonts.Add(name, font);
		}

		public static bool TryGetFont(string name, out DynamicFont font)
		{
			// Returns false with a null font when the name is absent.
			lock (_fonts)
				return _fonts.TryGetValue(name, out font);
		}

		public static void AddImage(string name, ISprite img)
		{
			if (img == null)
				throw new ArgumentNullException("img");

			lock (_images)
				_images.Add(name, img);
		}

		public static bool TryGetImage(string name, out ISprite img)
		{
			lock (_images)
				return _images.TryGetValue(name, out img);
		}
	}
}
