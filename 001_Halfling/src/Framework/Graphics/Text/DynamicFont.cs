using Halfling.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics.Atlasing;

namespace Halfling.Graphics.Text
{
	[TrackMultipleReferences]
	/// <summary>
	/// A representation of a font that processes and extracts glyphs on-demand when loaded. Don't be misled by the word "pass" if you're unfamiliar with text rendering;
	/// you don't need to worry about multi-pass rendering just to render the thing, since DrawText and DrawChar do it for you.
	/// </summary>
	public partial class DynamicFont : IDisposable
	{
		private partial class GlyphInfo
		{
			public GlyphInfo(Rect uvRect, IntVector2D baseSize, GlyphPadding effectPadding)
			{
				UVRect = uvRect;
				BaseSize = baseSize;
				EffectPadding = effectPadding;
			}
		}

		private partial class FontInfo
		{
			public FontInfo(Font font)
			{
				KerningPairs = new Dictionary<(char, char), int>();

				Font = font;
				LineHeight = (int)Mathx.Ceiling(font.GetHeight());
			}
		}

		/// <summary>
		/// The atlas that this font's glyphs are stored in.
		/// </summary>
		public DynamicTextureAtlas<AtlasKey> Atlas
		{
			get { return _atlas; }
		}

		/// <summary>
		/// The texture at Atlas.Texture.
		/// </summary>
		public Texture Texture
		{
			get { return _atlas.Texture; }
		}

		/// <summary>
		/// The font family that glyphs are extracted from.
		/// </summary>
		public FontFamily Family
		{
			get
			{
				return _family;
			}
		}

		/// <summary>
		/// The number of iterations through the shader that's needed to render this font with DrawText and DrawChar.
		/// </summary>
		public int PassCount
		{
			get { return Mathx.Max(Passes.Count, 1); }
		}

		public DynamicFont(string filepath, DynamicTextureAtlas<AtlasKey> atlas, bool leaveTextureUndisposed)
		{
			_glyphs = new Dictionary<AtlasKey, GlyphInfo>();
			_sysFonts = new Dictionary<(int, FontStyle), FontInfo>();
			Passes = new List<FontRenderPass>();

			_atlas = atlas;
			_leaveTextureUndisposed = leaveTextureUndisposed;

			_fontCollection = new PrivateFontCollection();
			_fontCollection.AddFontFile(filepath);
			_family = _fontCollection.Families[0];
		}

		public DynamicFont(string filepath, GraphicsManager gfx) : this(filepath, new DynamicTextureAtlas<AtlasKey>(gfx, new IntVector2D(2048, 2048), 1,
			TextureSampleMode.Point, TextureUVMode.Clamp, 1, PerformanceMode.Static), false)
		{
		}

		public DynamicFont(FontFamily family, bool leaveFamilyUndisposed, DynamicTextureAtlas<AtlasKey> atlas, bool leaveTextureUndisposed)
		{
			_glyphs = new Dictionary<AtlasKey, GlyphInfo>();
			_sysFonts = new Dictionary<(int, FontStyle), FontInfo>();
			Passes = new List<FontRenderPass>();

			_atlas = atlas;
			_leaveTextureUndisposed = leaveTextureUndisposed;

			_family = family;
			_leaveFamilyUndisposed = leaveFamilyUndisposed;
		}

		public DynamicFont(FontFamily family, bool leaveFamilyUndisposed, GraphicsManager gfx) : this(family, leaveFamilyUndisposed, new DynamicTextureAtlas<AtlasKey>(gfx, new IntVector2D(2048, 2048), 1,
			TextureSampleMode.Point, TextureUVMode.Clamp, 1, PerformanceMode.Static), false)
		{
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!_leaveFamilyUndisposed)
					_family.Dispose();

				_fontCollection?.Dispose();

				if (!_leaveTextureUndisposed)
					_atlas.Texture.Dispose();
			}
		}

		/// <summary>
		/// Manually extracts the common characters from the font. This is useful when preparing texture atlases in bulk.
		/// </summary>
		/// <param name="pixelSize">The pixel size to use when extracting.</param>
		public void PreloadDefaultCharacters(int pixelSize, FontStyle style)
		{
			PreloadCharacters(GetDefaultPreloadCharacters(), pixelSize, style);
		}

		/// <summary>
		/// Manually extracts the specified characters from the font. This is useful when preparing texture atlases in bulk.
		/// </summary>
		/// <param name="chars">The characters to preload.</param>
		/// <param name="pixelSize">The pixel size to use when extracting.</param>
		public void PreloadCharacters(IEnumerable<char> chars, int pixelSize, FontStyle style)
		{
			if (chars == null)
				throw new ArgumentNullException("chars");

			for (int pass = 0; pass < PassCount; pass++)
				foreach (char c in chars)
					foreach (char c2 in chars)
						GetKerningValue(pass, c, c2, pixelSize, style);
		}

		/// <summary>
		/// Draws a single character.
		/// </summary>
		/// <param name="gfx">The GraphicsManager object to use.</param>
		/// <param name="c">The character to draw.</param>
		/// <param name="loc">The 2D coordinates of the top-left corner at which to draw the character.</param>
		/// <param name="color">The color with which to tint the character.</param>
		/// <param name="backColor">The background color, extending over the character's bounds.</param>
		/// <param name="pixelSize">The pixel size to use when drawing the character.</param>
		/// <param name="depth">The depth value to apply to the string's Z coordinate.</param>
		public Rect DrawChar(GraphicsManager gfx, char c, Vector2D loc, Color color, Color backColor = default(Color), int pixelSize = 16, FontStyle style = FontStyle.Regular, float depth = 0, bool orthographic = false)
		{
			if (gfx == null)
				throw new ArgumentNullException("gfx");

			if (orthographic)
			{
				gfx.PushTransform();
				gfx.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1);
			}

			var drawRect = Rect.Zero;
			for (int pass = 0; pass < PassCount; pass++)
			{
				GetCharacterInfo(pass, c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding, out IntVector2D offset, pixelSize, style);
				int lineHeight = GetLineHeight(pixelSize, style);

				var rect = effectPadding.ExtendRect(new Rect(loc, baseSize));
				if (pass == 0)
					drawRect = rect;
				else
					drawRect = Rect.BoundRects(drawRect, rect);
				
				//If the back color is specified, draw it first
				if (pass == 0 && backColor.A > 0)
				{
					gfx.SetToMaterial(null);
					Rect charRect = new Rect(loc, new Vector2D(baseSize.X, lineHeight));
					var quad = new Quad(charRect, backColor, uvRect);
					quad.SetZ(depth);
					gfx.Draw(ref quad);
				}
				
				//Draw the character
				gfx.SetToMaterial(Texture);
				var quad2 = new Quad(new Rect(rect.Location + offset, rect.Size), color, uvRect);
				quad2.SetZ(depth);
				gfx.Draw(ref quad2);
			}

			if (orthographic)
				gfx.PopTransform();

			return drawRect;
		}

		/// <summary>
		/// Draws a string.
		/// </summary>
		/// <param name="gfx">The GraphicsManager object to use.</param>
		/// <param name="text">The string to draw.</param>
		/// <param name="loc">The 2D coordinates of the top-left corner at which to draw the string.</param>
		/// <param name="color">The color with which to tint the characters.</param>
		/// <param name="backColor">The background color, extending over the characters' bounds.</param>
		/// <param name="pixelSize">The pixel size to use when drawing the string.</param>
		/// <param name="depth">The depth value to apply to the string's Z coordinate.</param>
		public Rect DrawText(GraphicsManager gfx, string text, Vector2D loc, Color color, Color backColor = default(Color), int pixelSize = 16, FontStyle style = FontStyle.Regular, float depth = 0, bool orthographic = false)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			if (orthographic)
			{
				gfx.PushTransform();
				gfx.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1);
			}

			var lineHeight = GetLineHeight(pixelSize, style);
			Rect ret = IntRect.Zero;
			for (int pass = 0; pass < PassCount; pass++)
			{
				//Draw the background rects first if a background color is specified
				if (pass == 0 && backColor.A > 0)
				{
					gfx.SetToMaterial(null);

					//Draw the background rect first if a background color is specified
					Rect rect = new Rect(loc.X, loc.Y, 0, lineHeight);
					char? lastChar = null;
					foreach (char c in text)
					{
						if (c == '\n')
						{
							rect.Y += lineHeight;
							rect.X = loc.X;
							rect.Width = 0;
							lastChar = null;
						}
						else
						{
							GetCharacterInfo(pass, c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding, out IntVector2D offset, pixelSize, style);
							int kerning = GetKerningValue(pass, lastChar, c, pixelSize, style);
							rect.X = rect.Right;
							rect.Width = baseSize.X + kerning;
							var quad = new Quad(rect, backColor, uvRect);
							quad.SetZ(depth);
							gfx.Draw(ref quad);
						
							lastChar = c;
						}
					}
				}
				
				//Draw the characters themselves on top
				gfx.SetToMaterial(Texture);

				//Use a Rect instead of IntRect since we want to be able to round coordinates ourselves later on
				Rect charDivision = new Rect(loc.X, loc.Y, 0, lineHeight);
				Rect bounds = charDivision; //NOTE: this rect is used for tracking the total rect of the string when drawing, and thus *MUST NOT* have its coords rounded(except for bottom and right). Doesn't account for effect padding!
				char? charInFront = null;
				foreach (char charInBack in text)
				{
					if (charInBack == '\n')
					{
						charDivision.Y += lineHeight;
						charDivision.X = loc.X;
						charDivision.Width = 0;
						charDivision.Height = lineHeight;

						if (charDivision.Bottom > bounds.Bottom)
							bounds.Bottom = charDivision.Bottom;

						charInFront = null;
					}
					else
					{
						GetCharacterInfo(pass, charInBack, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding, out IntVector2D offset, pixelSize, style);
						int kerning = GetKerningValue(pass, charInFront, charInBack, pixelSize, style);
						charDivision.X = charDivision.Right + kerning;
						charDivision.Width = baseSize.X;

						if (charDivision.Right > bounds.Right)
							bounds.Right = charDivision.Right;

						charDivision.Height = baseSize.Y;
						Rect charRect = effectPadding.ExtendRect(new Rect(charDivision.Location + offset, charDivision.Size));

						var quad = new Quad(charRect, color, uvRect);
						quad.SetZ(depth);
						gfx.Draw(ref quad);

						charInFront = charInBack;
					}
				}

				if (pass == 0)
					ret = bounds;
				else
					ret = Rect.BoundRects(ret, bounds);
			}

			if (orthographic)
				gfx.PopTransform();

			return ret;
		}

		/// <summary>
		/// Gets the relevant information relating to a character for use in drawing yourself.
		/// Deals with character extraction if necessary. Don't worry about calling it more than once (if applicable) for a 
		/// single character, since this method handles extraction fail-safes with dictionaries(this is why I kept the out parameters, they're from the dictionaries).
		/// NOTE: this is what you should use if you're drawing something outside of the GraphicsManager class(i.e. with your own buffers).
		/// </summary>
		/// <param name="pass">The pass of the character to get information about(corresponds with consecutive indices into gfx.EffectStage).</param>
		/// <param name="c">The character to get information about.</param>
		/// <param name="uvRect">Contains the uv coordinates to draw on this character's texture.</param>
		/// <param name="baseSize">The base pixel dimensions of the character when drawn - without effect padding.</param>
		/// <param name="effectPadding">The amount of padding around the edges of the glyph due to the fact that it has effects applied.
		/// Am experiment if you're passing a shader that doesn't expect this property as a parameter.</param>
		/// <param name="offset">The translation offset of this character for when drawing it on pass(index) pass. If you don't have
		/// the same ShaderPass for different passes exclusively set to Passes, then this may not produce desired results. This should
		/// be considered experimental.</param>
		/// <param name="style">The font style to use.</param>
		public void GetCharacterInfo(int pass, char c, out Rect uvRect, out IntVector2D baseSize,
			out GlyphPadding effectPadding, out IntVector2D offset, int pixelSize = 16, FontStyle style = FontStyle.Regular)
		{
			if (pass < 0 || pass >= PassCount)
				throw new ArgumentNullException("pass");

			var key = new AtlasKey(c, pass, this, pixelSize, style);
			if (_glyphs.TryGetValue(key, out GlyphInfo glyphInfo))
			{
				uvRect = glyphInfo.UVRect;
				baseSize = glyphInfo.BaseSize;
				effectPadding = glyphInfo.EffectPadding;
			}
			else
			{
				AddCharacterToAtlas(c, pixelSize, style, pass, out uvRect, out baseSize, out effectPadding);
				glyphInfo = new GlyphInfo(uvRect, baseSize, effectPadding);
				_glyphs.Add(key, glyphInfo);
			}
			
			offset = Passes.Count > 0 ? (IntVector2D)(Passes[pass].SizeRelativeOffset * pixelSize) : IntVector2D.Zero;
		}

		public int GetKerningValue(int pass, char? c1, char c2, int pixelSize = 16, FontStyle style = FontStyle.Regular)
		{
			if (c1 == null || char.IsWhiteSpace(c1.Value) || char.IsWhiteSpace(c2))
				return 0;

			var fontInfo = GetFontInfo(pixelSize, style);
			var key = (c1.Value, c2);
			if (!fontInfo.KerningPairs.TryGetValue(key, out int kerningValue))
			{
				//Don't measure the two characters together,
				//because we need to be able to reuse character widths from the atlas
				//Instead, get the widths individually and subtract them from the total pair width
				GetCharacterInfo(pass, c1.Value, out Rect uv, out IntVector2D w1, out GlyphPadding pad1, out IntVector2D off1, pixelSize, style);
				GetCharacterInfo(pass, c2, out Rect uv2, out IntVector2D w2, out GlyphPadding pad2, out IntVector2D off2, pixelSize, style);
				int totalWidthIndividually = w1.X + w2.X;
				int totalWidthTogether = MeasureTotalCharacterPairWidth(GetFontInfo(pixelSize, style).Font, c1.Value, c2);
				
				kerningValue = totalWidthTogether - totalWidthIndividually;
				fontInfo.KerningPairs.Add(key, kerningValue);
			}

			return kerningValue;
		}

		public int GetLineHeight(int pixelSize = 16, FontStyle style = FontStyle.Regular)
		{
			return GetFontInfo(pixelSize, style).LineHeight;
		}

		private void AddCharacterToAtlas(char c, int pixelSize, FontStyle style, int pass, out Rect uvRect,
			out IntVector2D baseSize, out GlyphPadding effectPadding)
		{
			//Draw the character
			var effect = Passes.Count == 0 ? null : Passes[pass];

			//Effects will add more glyph padding(especially things like drop shadows)
			effectPadding = GlyphPadding.Zero;
			if (effect != null)
				for (int i = 0; i < effect.Effects.Count; i++)
				{
					var effectAtPass = effect.Effects[i];
					effectAtPass.GetExtraGlyphPadding(pixelSize, out GlyphPadding extraPadding);
					effectPadding += extraPadding;
				}

			bool isVisible = (style & (FontStyle.Underline | FontStyle.Strikeout)) != 0;
			using (var bmp = RenderCharacter(GetFontInfo(pixelSize, style).Font, c, out baseSize, isVisible, effectPadding))
			{
				IntVector2D withPadding = baseSize;
				withPadding.X += effectPadding.Left + effectPadding.Right;
				withPadding.Y += effectPadding.Top + effectPadding.Bottom;
				ProcessRenderedCharAlpha(bmp, withPadding);

				//Apply the pass effect if it exists
				IntRect relInnerRect = new IntRect(effectPadding.Left, effectPadding.Top, baseSize.X, baseSize.Y);
				if (effect != null)
					for (int i = 0; i < effect.Effects.Count; i++)
					{
						var effectAtPass = effect.Effects[i];
						effectAtPass.GetExtraGlyphPadding(pixelSize, out GlyphPadding extraPadding);
						effectAtPass.ApplyEffect(bmp, pixelSize, relInnerRect, extraPadding);
					
						//Update the relative inner rect to reflect extra padding gained from the effect
						relInnerRect = extraPadding.ExtendRect(relInnerRect);
					}

				var key = new AtlasKey(c, pass, this, pixelSize, style);
				if (!_atlas.AddImage(key, bmp, relInnerRect))
					throw new InvalidOperationException("Unable to add character to the font atlas. The atlas is probably full.");
				uvRect = _atlas.GetUVRect(key);
			}
		}

		private static Bitmap RenderCharacter(Font font, char c, out IntVector2D pixelSize, bool visibleWhitespace, GlyphPadding padding)
		{
			Bitmap bmp = new Bitmap((int)(font.Size * 2) + padding.Left + padding.Right, (int)(font.Size * 2) + padding.Top + padding.Bottom);
			using (var graphics = System.Drawing.Graphics.FromImage(bmp))
			{
				graphics.Clear(System.Drawing.Color.Black);
				graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

				string str;
				switch (c)
				{
					case ' ':
						str = visibleWhitespace ? " "+ '\u200B' : " ";
						break;
					case '\t':
						str = visibleWhitespace ? "    " + '\u200B' : " ";
						break;

					default:
						str = char.IsWhiteSpace(c) ? null : c.ToString(CultureInfo.InvariantCulture);
						break;
				}

				if (str != null)
					graphics.DrawString(str, font, Brushes.White, padding.Left, padding.Top, StringFormat.GenericTypographic);
				if (!char.IsWhiteSpace(c) || visibleWhitespace && str != null)
				{
					pixelSize = new IntVector2D(MeasureCharWidth(bmp, padding), MeasureCharHeight(bmp, padding));
				}
				else
				{

					if (str != null)
					{
						SizeF measure = graphics.MeasureString(str, font);
						int incr = c == '\t' ? 3 : 0;
						pixelSize = new IntVector2D((int)Mathx.Ceiling(measure.Width) * (incr + 1), (int)Mathx.Ceiling(measure.Height));
					}
					else
					{
						pixelSize = new IntVector2D(0, (int)Mathx.Ceiling(font.GetHeight()));
					}
				}
			}

			return bmp;
		}

		private static void ProcessRenderedCharAlpha(Bitmap bmp, IntVector2D pixelSize)
		{
			using (var locker = bmp.Lock(ImageLockMode.ReadOnly))
				for (int y = 0; y < pixelSize.Y; y++)
					for (int x = 0; x < pixelSize.X; x++)
					{
						var color = (IntColor)locker[x,y];
						int averageRGB = (color.R+color.G+color.B)/3;
						locker[x, y] = new IntColor(255, 255, 255, (byte)averageRGB);
					}
		}

		private static int MeasureTotalCharacterPairWidth(Font font, char c1, char c2)
		{
			Bitmap bmp = new Bitmap((int)font.Size * 4, (int)(font.Size) * 2);
			using (var graphics = System.Drawing.Graphics.FromImage(bmp))
			{
				graphics.Clear(System.Drawing.Color.Black);
				graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

				string str = c1.ToString(CultureInfo.InvariantCulture) + c2.ToString(CultureInfo.InvariantCulture);
				graphics.DrawString(str, font, Brushes.White, 0, 0, StringFormat.GenericTypographic);
				int width = MeasureCharWidth(bmp, GlyphPadding.Zero);
				bmp.Dispose();
				
				return width;
			}
		}

		private static int MeasureCharWidth(Bitmap bmp, GlyphPadding padding)
		{
			int endX = bmp.Width - padding.Right;
			int endY = bmp.Height - padding.Bottom;
			using (var locker = bmp.Lock(ImageLockMode.ReadOnly))
				for (int x = endX - 1; x >= 0; x--)
					for (int y = 0; y < endY; y++)
					{
						if (locker[x, y] != IntColor.Black)
							return (x + 1) - padding.Left;
					}

			//Unexpected - the bitmap is entirely black
			return 0;
		}

		private static int MeasureCharHeight(Bitmap bmp, GlyphPadding padding)
		{
			int endX = bmp.Width - padding.Right;
			int endY = bmp.Height - padding.Bottom;
			using (var locker = bmp.Lock(ImageLockMode.ReadOnly))
				for (int y = endY - 1; y >= 0; y--)
					for (int x = 0; x < endX; x++)
					{
						if (locker[x, y] != IntColor.Black)
							return (y + 1) - padding.Top;
					}

			return 0; //Unexpected - the bitmap is entirely black
		}

		private FontInfo GetFontInfo(int pixelSize, FontStyle style)
		{
			var key = (pixelSize, style);
			if (!_sysFonts.TryGetValue(key, out FontInfo info))
			{
				info = new FontInfo(new Font(_family, pixelSize, style, GraphicsUnit.Pixel));
				_sysFonts.Add(key, info);
			}

			return info;
		}

		private static IEnumerable<char> GetDefaultPreloadCharacters()
		{
			//Uppercase letters
			for (char c = 'A'; c <= 'Z'; c++)
				yield return c;

			//Lowercase letters
			for (char c = 'a'; c <= 'z'; c++)
				yield return c;

			//Digits
			for (char c = '0'; c <= '9'; c++)
				yield return c;
		}

		public partial struct AtlasKey
		{
			public AtlasKey(char chr, int pass, DynamicFont dynamicFont, int pixelSize, FontStyle style)
			{
				Char = chr;
				Pass = pass;
				DynamicFont = dynamicFont;
				PixelSize = pixelSize;
				Style = style;
			}

			public override bool Equals(object other)
			{
				return other is AtlasKey key && Equals(key);
			}

			public bool Equals(AtlasKey other)
			{
				return Char == other.Char && Pass == other.Pass && DynamicFont == other.DynamicFont
					&& PixelSize == other.PixelSize && Style == other.Style;
			}

			public override int GetHashCode()
			{
				unchecked
				{
					int hash = 17;
					hash = hash * 23 + Char.GetHashCode();
					hash = hash * 23 + Pass.GetHashCode();
					hash = hash * 23 + (DynamicFont?.GetHashCode() ?? 0);
					hash = hash * 23 + PixelSize.GetHashCode();
					hash = hash * 23 + ((int)Style).GetHashCode();

					return hash;
				}
			}

			public static bool operator ==(AtlasKey left, AtlasKey right)
			{
				return left.Equals(right);
			}

			public static bool operator !=(AtlasKey left, AtlasKey right)
			{
				return !left.Equals(right);
			}
		}
	}

	public partial class DynamicFontDeserializer
	{
		public DynamicFontDeserializer(GraphicsManager gfx)
		{
			if (gfx == null)
				throw new ArgumentNullException("gfx");

			_gfx = gfx;
		}

		public bool CanRead(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");

			return type == typeof(DynamicFont);
		}

		public object Read(Halfling.Serialization.ObjectText.ObjectTextSerializer s, Halfling.ObjectText.IOTNode node,
			Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException("s");
			if (node == null)
				throw new ArgumentNullException("node");

			var obj = (Halfling.ObjectText.OTGroupNode)node;
			DynamicFont font;
			if (obj.Contains("File"))
			{
				var absPath = s.Read<Halfling.IO.AbsolutePath>(obj["File"]);
				font = new DynamicFont((string)absPath, _gfx);
			}
			else if (obj.Contains("Name"))
			{
				var name = s.Read<string>(obj["Name"]);
				var family = new FontFamily(name);
				font = new DynamicFont(family, false, _gfx);
			}
			else if (obj.Contains("GenericType"))
			{
				var genericType = s.Read<GenericFontFamilies>(obj["GenericType"]);
				var family = new FontFamily(genericType);
				font = new DynamicFont(family, false, _gfx);
			}
			else
			{
				var family = new FontFamily(GenericFontFamilies.SansSerif);
				font = new DynamicFont(family, false, _gfx);
			}

			if (obj.Contains("Passes"))
				s.ReadContent((Halfling.ObjectText.OTGroupNode)obj["Passes"], font.Passes);

			return font;
		}
	}
}
