/*
 * Process-wide registry that maps names to fonts and to images. Each dictionary is guarded by its
 * own lock, so registration and lookup can run from several threads.
 */
using System.Collections.Generic;

namespace Halfling.Graphics.Text
{
    public static partial class TextAssetLibrary
    {
        static TextAssetLibrary()
        {
            _fonts = new Dictionary<string, DynamicFont>();
            _images = new Dictionary<string, ISprite>();
        }

        /// <summary>
        /// A null font is rejected before locking. A duplicate or null name makes Dictionary.Add
        /// throw.
        /// </summary>
        public static void AddFont(string name, DynamicFont font)
        {
            if (font == null) throw new System.ArgumentNullException(nameof(font));
            lock (_fonts)
            {
                _fonts.Add(name, font);
            }
        }

        /// <summary>
        /// When the name is missing, this returns false and leaves font null.
        /// </summary>
        public static bool TryGetFont(string name, out DynamicFont font)
        {
            lock (_fonts)
            {
                return _fonts.TryGetValue(name, out font);
            }
        }

        public static void AddImage(string name, ISprite img)
        {
            if (img == null) throw new System.ArgumentNullException(nameof(img));
            lock (_images)
            {
                _images.Add(name, img);
            }
        }

        public static bool TryGetImage(string name, out ISprite img)
        {
            lock (_images)
            {
                return _images.TryGetValue(name, out img);
            }
        }
    }
}
