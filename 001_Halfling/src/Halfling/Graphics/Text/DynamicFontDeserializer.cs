/*
 * Builds a DynamicFont from an object-text group node. The font source is chosen by checking the
 * keys File, Name and GenericType in that order, and the generic sans-serif family is used when
 * none is present. After that, the font's render passes are filled from an optional Passes node.
 * Every branch creates the font with its own default atlas from the graphics manager stored at
 * construction.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics.Text
{
    /// <summary>
    /// Implements ObjectTextSerializer logic for dynamic fonts.
    /// </summary>
    public partial class DynamicFontDeserializer
    {
        public DynamicFontDeserializer(GraphicsManager gfx)
        {
            _gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
        }

        public bool CanRead(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return type == typeof(DynamicFont);
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            if (node == null) throw new ArgumentNullException(nameof(node));

            // The cast throws InvalidCastException when the node is not a group node.
            var nodeAsGroup = (OTGroupNode)node;

            DynamicFont font;

            // Only the first matching key counts, so a node with both File and Name loads the file
            // and ignores Name.
            if (nodeAsGroup.Contains("File"))
            {
                // load file
                var path = (string)(Path)s.Read<AbsolutePath>(nodeAsGroup["File"], ReadFlags.None);

                // This constructor passes leaveTextureUndisposed as false, so disposing the font
                // also disposes the atlas texture.
                font = new DynamicFont(path, _gfx);
            }
            else if (nodeAsGroup.Contains("Name"))
            {
                // load system font
                var name = s.Read<string>(nodeAsGroup["Name"], ReadFlags.None);

                var family = new FontFamily(name);

                // The font takes ownership of the family and disposes it together with itself.
                font = new DynamicFont(family, leaveFamilyUndisposed: false, _gfx);
            }
            else if (nodeAsGroup.Contains("GenericType"))
            {
                // load generic font family
                var genericType = s.Read<GenericFontFamilies>(nodeAsGroup["GenericType"], ReadFlags.None);

                var family = new FontFamily(genericType);

                font = new DynamicFont(family, leaveFamilyUndisposed: false, _gfx);
            }
            else
            {
                // load default sans-serif font family
                var family = new FontFamily(GenericFontFamilies.SansSerif);

                font = new DynamicFont(family, leaveFamilyUndisposed: false, _gfx);
            }

            // Passes are read into the font's existing list after construction. Without this node
            // the list stays empty, and the font still draws once because PassCount is at least 1.
            if (nodeAsGroup.Contains("Passes"))
            {
                s.ReadContent(nodeAsGroup["Passes"], font.Passes);
            }

            return font;
        }
    }
}
