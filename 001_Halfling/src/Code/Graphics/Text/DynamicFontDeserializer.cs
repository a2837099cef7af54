using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;

using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;
using Halfling.Media;
using Halfling.IO;
using Halfling.Serialization;

namespace Halfling.Graphics.Text
{
	/// <summary>Deserializes <see cref="DynamicFont"/> objects.</summary>
	public partial class DynamicFontDeserializer
	{
		/// <param name="gfx">The <see cref="GraphicsManager"/> to use.</param>
		public DynamicFontDeserializer(GraphicsManager gfx)
		{
			if (gfx == null) throw new ArgumentNullException(nameof(gfx));
			_gfx = gfx;
		}

		/// <summary>Returns true if <paramref name="type"/> is <see cref="DynamicFont"/>.</summary>
		public bool CanRead(Type type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));
			return type == typeof(DynamicFont);
		}

		/// <summary>Reads a <see cref="DynamicFont"/> from a given node.
		/// Supported values are:
		/// <para><c>File</c>: Path to a font file to load.</para>
		/// <para><c>Name</c>: Font family name.</para>
		/// <para><c>GenericType</c>: Generic font family to use (<see cref="GenericFontFamilies"/>).</para>
		/// <para><c>Passes</c>: Collection to read into <see cref="DynamicFont.Passes"/>.</para>
		/// If none of <c>File</c>, <c>Name</c> and <c>GenericType</c> is given, the generic sans serif family is used.
		/// </summary>
		public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			if (s == null) throw new ArgumentNullException(nameof(s));
			if (node == null) throw new ArgumentNullException(nameof(node));
			var n = (OTGroupNode)node;

			DynamicFont font;
			if (n.Contains("File"))
			{
				AbsolutePath path = s.Read<AbsolutePath>(n["File"], progressTracker: null);
				font = new DynamicFont((string)path, gfx: _gfx);
			}
			else if (n.Contains("Name"))
			{
				string fontName = s.Read<string>(n["Name"], progressTracker: null);
				var family = new FontFamily(fontName);
				font = new DynamicFont(family, leaveFamilyUndisposed: false, gfx: _gfx);
			}
			else if (n.Contains("GenericType"))
			{
				var genericFont = s.Read<GenericFontFamilies>(n["GenericType"], progressTracker: null);
				var family = new FontFamily(genericFont);
				font = new DynamicFont(family, leaveFamilyUndisposed: false, gfx: _gfx);
			}
			else
			{
				var family = new FontFamily(GenericFontFamilies.SansSerif);
				font = new DynamicFont(family, leaveFamilyUndisposed: false, gfx: _gfx);
			}
			if (n.Contains("Passes"))
				s.ReadContent(n["Passes"], font.Passes, progressTracker: null);
			return font;
		}
	}
}
