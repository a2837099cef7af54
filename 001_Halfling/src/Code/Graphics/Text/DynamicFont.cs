using Halfling.Geometry;
using Halfling.Graphics.Atlasing;
using Halfling.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;

namespace Halfling.Graphics.Text
{
	/// <summary>A dynamic (on-demand, rendered at runtime) text font. Its glyphs are cached in an atlas as it's requested.
	/// It can render them in multiple passes to create effects like borders or shadows.</summary>
	[TrackMultipleReferences]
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
				KerningPairs = new Dictionary<(char c1, char c2), int>();
				Font = font;
				LineHeight = (int)Mathx.Ceiling(font.GetHeight());
			}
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
				return other is AtlasKey ak && Equals(ak);
			}
			public bool Equals(AtlasKey other) { return Char == other.Char && Pass == other.Pass && DynamicFont == other.DynamicFont && PixelSize == other.PixelSize && Style == other.Style; }
			public override int GetHashCode()
			{
				unchecked
				{
					int hash = 17;
					hash = hash * 23 + Char.GetHashCode();
					hash = hash * 23 + Pass.GetHashCode();
					hash = hash * 23 + (DynamicFont?.GetHashCode() ?? 0);
					hash = hash * 23 + PixelSize.GetHashCode();
					hash = hash * 23 + Style.GetHashCode();
					return hash;
				}
			}

			public static bool operator ==(AtlasKey left, AtlasKey right) => left.Equals(right);
			public static bool operator !=(AtlasKey left, AtlasKey right) => !left.Equals(right);
		}

		/// <summary>The texture atlas used by this <see cref="DynamicFont"/>.</summary>
		public DynamicTextureAtlas<AtlasKey> Atlas => _atlas;
		/// <summary>The <see cref="Atlas"/>'s texture.</summary>
		public Texture Texture => _atlas.Texture;
		/// <summary>The font family used by this <see cref="DynamicFont"/>.</summary>
		public FontFamily Family => _family;
		/// <summary>The number of rendering passes this font requires. Always at least 1 (equal to <see cref="Passes"/>' count, with 0 mapping to 1).</summary>
		public int PassCount => Mathx.Max(Passes.Count, 1);

		/// <param name="filepath">The font file to load.</param>
		/// <param name="atlas">The <see cref="Atlas"/>. Cannot be null.</param>
		/// <param name="leaveTextureUndisposed">If true, the <see cref="Texture"/> will not be disposed when this <see cref="DynamicFont"/>
		/// is disposed. Otherwise, it will be.</param>
		public DynamicFont(string filepath, DynamicTextureAtlas<AtlasKey> atlas, bool leaveTextureUndisposed)
		{
			_fontCollection = new PrivateFontCollection();
			_fontCollection.AddFontFile(filepath);
			_family = _fontCollection.Families[0];
			_atlas = atlas;
			_leaveTextureUndisposed = leaveTextureUndisposed;
		}
		/// <param name="filepath">The font file to load.</param>
		/// <param name="gfx">The <see cref="GraphicsManager"/> to create a default atlas from
		/// (a 2048x2048 atlas with <see cref="TextureSampleMode.Point"/>, <see cref="TextureUVMode.Clamp"/>
		/// and <see cref="PerformanceMode.Static"/>). Cannot be null. The texture will be disposed when
		/// this <see cref="DynamicFont"/> is.</param>
		public DynamicFont(string filepath, GraphicsManager gfx)
			: this(filepath, new DynamicTextureAtlas<AtlasKey>(gfx, new IntVector2D(2048, 2048),
				1, TextureSampleMode.Point, TextureUVMode.Clamp, TextureUVMode.Clamp, 1,
				PerformanceMode.Static), leaveTextureUndisposed: false)
		{ }
		/// <param name="family">The <see cref="FontFamily"/> to use. Cannot be null.</param>
		/// <param name="leaveFamilyUndisposed">If true, the <paramref name="family"/> will not be disposed
		/// when this <see cref="DynamicFont"/> is disposed. Otherwise, it will be.</param>
		/// <param name="atlas">The <see cref="Atlas"/>. Cannot be null.</param>
		/// <param name="leaveTextureUndisposed">If true, the <see cref="Texture"/> will not be disposed when this <see cref="DynamicFont"/>
		/// is disposed. Otherwise, it will be.</param>
		public DynamicFont(FontFamily family, bool leaveFamilyUndisposed, DynamicTextureAtlas<AtlasKey> atlas, bool leaveTextureUndisposed)
		{
			_atlas = atlas;
			_leaveTextureUndisposed = leaveTextureUndisposed;
			_family = family;
			_leaveFamilyUndisposed = leaveFamilyUndisposed;
		}
		/// <param name="family">The <see cref="FontFamily"/> to use. Cannot be null.</param>
		/// <param name="leaveFamilyUndisposed">If true, the <paramref name="family"/> will not be disposed
		/// when this <see cref="DynamicFont"/> is disposed. Otherwise, it will be.</param>
		/// <param name="gfx">The <see cref="GraphicsManager"/> to create a default atlas from
		/// (a 2048x2048 atlas with <see cref="TextureSampleMode.Point"/>, <see cref="TextureUVMode.Clamp"/>
		/// and <see cref="PerformanceMode.Static"/>). Cannot be null. The texture will be disposed when
		/// this <see cref="DynamicFont"/> is.</param>
		public DynamicFont(FontFamily family, bool leaveFamilyUndisposed, GraphicsManager gfx)
			: this(family, leaveFamilyUndisposed, new DynamicTextureAtlas<AtlasKey>(gfx, new IntVector2D(2048, 2048),
				1, TextureSampleMode.Point, TextureUVMode.Clamp, TextureUVMode.Clamp, 1,
				PerformanceMode.Static), leaveTextureUndisposed: false)
		{ }

		/// <summary>Disposes anything associated with this <see cref="DynamicFont"/> that needs to be disposed.</summary>
		public void Dispose() { Dispose(true); }
		/// <summary>Dispose pattern child boilerplate.</summary>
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

		/// <summary>Preloads many common characters (A-Z, a-z, 0-9) of this font into its atlas for given
		/// pixel size and style. Optional. The exact characters preloaded are unspecified.</summary>
		public void PreloadDefaultCharacters(int pixelSize, FontStyle style)
			=> PreloadCharacters(GetDefaultPreloadCharacters(), pixelSize, style);

		/// <summary>Preloads given characters of this font into its atlas for given pixel size and style.
		/// The kerning values of every pair of the given characters are computed as well, for each pass.</summary>
		/// <exception cref="ArgumentNullException"><paramref name="chars"/> is null.</exception>
		public void PreloadCharacters(IEnumerable<char> chars, int pixelSize, FontStyle style)
		{
			if (chars == null) throw new ArgumentNullException(nameof(chars));

			for (int p = 0; p < PassCount; p++)
				foreach (char c1 in chars)
					foreach (char c2 in chars)
						GetKerningValue(p, c1, c2, pixelSize, style);
		}

		/// <summary>Draws a single character at a given location, in every pass of this font.</summary>
		/// <param name="gfx">The <see cref="GraphicsManager"/> to use.</param>
		/// <param name="c">Which character to draw.</param>
		/// <param name="loc">Where to begin drawing.</param>
		/// <param name="color">What color to draw the text, combined with the font's texture.</param>
		/// <param name="backColor">If <see cref="Color.A"/> is greater than 0, renders a background color
		/// for the entire text area (ignoring the actual glyph's pixel content) as a solid quad (color
		/// is not combined with any material).</param>
		/// <param name="depth">The depth (Z) of the drawn quads.</param>
		/// <param name="orthographic">If true, the <see cref="GraphicsManager.Transform"/> will
		/// be temporarily set to a screen-space orthographic projection.</param>
		/// <returns>The full rect that contains the area the text was rendered to.</returns>
		public Rect DrawChar(GraphicsManager gfx, char c, Vector2D loc, Color color, Color backColor = default,
			int pixelSize = 16, FontStyle style = FontStyle.Regular, float depth = 0, bool orthographic = false)
		{
			if (gfx == null) throw new ArgumentNullException(nameof(gfx));

			if (orthographic)
			{
				gfx.PushTransform();
				gfx.Transform = Matrix.ProjectionOrthographic(App.Graphics);
			}

			Rect ret = Rect.Zero;
			for (int pass = 0; pass < PassCount; pass++)
			{
				GetCharacterInfo(pass, c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding padding, out IntVector2D offset, pixelSize, style);
				int lineHeight = GetLineHeight(pixelSize, style);
				Rect vertRect = padding.ExtendRect(new Rect(loc, baseSize));
				if (pass == 0)
					ret = vertRect;
				else
					ret = Rect.BoundRects(ret, vertRect);

				if (pass == 0 && backColor.A > 0)
				{
					// Draw background color
					gfx.SetToMaterial(null);
					Rect backColorRect = new Rect(loc, new Vector2D(baseSize.X, lineHeight));
					var backQuad = new Quad(backColorRect, backColor, uvRect);
					backQuad.SetZ(depth);
					gfx.Draw(backQuad);
				}
				// Draw glyph
				gfx.SetToMaterial(Texture);
				var quad = new Quad(new Rect(vertRect.Location + (Vector2D)offset, vertRect.Size), color, uvRect);
				quad.SetZ(depth);
				gfx.Draw(quad);
			}

			if (orthographic)
				gfx.PopTransform();
			return ret;
		}
		/// <summary>Draws a string of text at a given location, in every pass of this font.
		/// Includes kerning values between characters.</summary>
		/// <param name="gfx">The <see cref="GraphicsManager"/> to use.</param>
		/// <param name="loc">Where to begin drawing.</param>
		/// <param name="color">What color to draw the text, combined with the font's texture.</param>
		/// <param name="backColor">If <see cref="Color.A"/> is greater than 0, renders a background color
		/// for the entire text area (ignoring the actual glyph's pixel content) as a solid rect (color
		/// is not combined with any material).</param>
		/// <param name="depth">The depth (Z) of the drawn quads.</param>
		/// <param name="orthographic">If true, the <see cref="GraphicsManager.Transform"/> will
		/// be temporarily set to a screen-space orthographic projection.</param>
		/// <returns>The full rect that contains the area the text was rendered to.</returns>
		public Rect DrawText(GraphicsManager gfx, string text, Vector2D loc, Color color, Color backColor = default,
					int pixelSize = 16, FontStyle style = FontStyle.Regular, float depth = 0, bool orthographic = false)
		{
			if (text == null) throw new ArgumentNullException(nameof(text));

			if (orthographic)
			{
				gfx.PushTransform();
				gfx.Transform = Matrix.ProjectionOrthographic(App.Graphics);
			}

			int lineHeight = GetLineHeight(pixelSize, style);
			Rect globalRect = IntRect.Zero;
			for (int pass = 0; pass < PassCount; pass++)
			{
				if (backColor.A > 0)
				{
					// Draw background color
					gfx.SetToMaterial(null);
					Rect backColorRect = new Rect(loc.X, loc.Y, 0, lineHeight); // For whitespace's height, use the line height.

					// Render background color
					char? prevChar = null;
					foreach (char c in text)
					{
						if (c == '\n')
						{
							backColorRect.Y += lineHeight;
							backColorRect.X = loc.X;
							backColorRect.Width = 0;
							prevChar = null;
						}
						else
						{
							GetCharacterInfo(pass, c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding padding, out IntVector2D offset, pixelSize, style);
							int kerning = GetKerningValue(pass, prevChar, c, pixelSize, style);
							backColorRect.X = backColorRect.Right;
							backColorRect.Width = baseSize.X + kerning;

							var backQuad = new Quad(backColorRect, backColor, uvRect);
							backQuad.SetZ(depth);
							gfx.Draw(backQuad);

							prevChar = c;
						}
					}
				}
				// Draw glyphs
				gfx.SetToMaterial(Texture);
				Rect rect = new Rect(loc.X, loc.Y, 0, lineHeight);
				Rect passRect = rect;
				{
					char? prevChar = null;
					foreach (char c in text)
					{
						if (c == '\n') // Newline handling here instead of in GetCharacterInfo to make it handle line height more easily.
						{
							rect.Y += lineHeight;
							rect.X = loc.X;
							rect.Width = 0;
							rect.Height = lineHeight;
							if (rect.Bottom > passRect.Bottom)
								passRect.Bottom = rect.Bottom;
							prevChar = null;
						}
						else
						{
							GetCharacterInfo(pass, c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding padding, out IntVector2D offset, pixelSize, style);
							int kerning = GetKerningValue(pass, prevChar, c, pixelSize, style);
							rect.X = rect.Right + kerning;
							rect.Width = baseSize.X;
							if (rect.Right > passRect.Right)
								passRect.Right = rect.Right;
							rect.Height = baseSize.Y;
							Rect vertRect = padding.ExtendRect(new Rect(rect.Location + (Vector2D)offset, rect.Size));
							var quad = new Quad(vertRect, color, uvRect);
							quad.SetZ(depth);
							gfx.Draw(quad);

							prevChar = c;
						}
					}
				}
				if (pass == 0)
					globalRect = passRect;
				else
					globalRect = Rect.BoundRects(globalRect, passRect);
			}

			if (orthographic)
				gfx.PopTransform();
			return globalRect;
		}
		/// <summary>Gets the location of a given character in this font's texture atlas, adding it to the atlas if necessary
		/// (rendering it from scratch).</summary>
		/// <param name="c">The character to get. Zero-width characters are replaced with '�'.</param>
		/// <param name="baseSize">The size of the character, excluding effect padding, before effects are applied (so it's
		/// the raw area that the vanilla font would occupy).</param>
		/// <param name="effectPadding">The amount that would be removed from each side of the <paramref name="uvRect"/> if
		/// all effects were unapplied.</param>
		/// <param name="pixelSize">The <see cref="System.Drawing.GraphicsUnit.Pixel"/> pixel size of the character before effects.</param>
		/// <param name="offset">Translation from the glyph's location to its post-padding location.</param>
		public void GetCharacterInfo(int pass, char c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding, out IntVector2D offset,
			int pixelSize = 16, FontStyle style = FontStyle.Regular)
		{
			if (pass < 0 || pass >= PassCount) throw new ArgumentOutOfRangeException(nameof(pass));

			ReplaceProblematicChars(ref c);

			var atlasKey = new AtlasKey(c, pass, this, pixelSize, style);
			if (_glyphs.TryGetValue(atlasKey, out GlyphInfo glyph))
			{
				uvRect = glyph.UVRect;
				baseSize = glyph.BaseSize;
				effectPadding = glyph.EffectPadding;
			}
			else
			{
				AddCharacterToAtlas(c, pixelSize, style, pass, out uvRect, out baseSize, out effectPadding);
				glyph = new GlyphInfo(uvRect, baseSize, effectPadding);
				_glyphs.Add(atlasKey, glyph);
			}
			offset = Passes.Count > 0 ? (IntVector2D)(Passes[pass].SizeRelativeOffset * pixelSize) : IntVector2D.Zero;
		}
		/// <param name="c1">The character before <paramref name="c2"/>, or null if there is none. Zero-width
		/// characters are replaced with '�'.</param>
		/// <param name="c2">The character after <paramref name="c1"/>. Zero-width characters are replaced with '�'.</param>
		// Returns 0 if c1 is null or either c1 or c2 are whitespace characters, including but not limited to '\n', '\r', ' ', '\t'.
		public int GetKerningValue(int pass, char? c1, char c2, int pixelSize = 16, FontStyle style = FontStyle.Regular)
		{
			if (c1 == null || char.IsWhiteSpace(c1.Value) || char.IsWhiteSpace(c2))
				return 0;

			ReplaceProblematicChars(ref c1);
			ReplaceProblematicChars(ref c2);

			var fontInfo = GetFontInfo(pixelSize, style);
			var charPair = (c1.Value, c2);
			if (!fontInfo.KerningPairs.TryGetValue(charPair, out int kerning))
			{
				// Kerning wasn't cached, so compute it first using the cached glyph sizes
				GetCharacterInfo(pass, c1.Value, out _, out IntVector2D size1, out _, out _, pixelSize, style);
				GetCharacterInfo(pass, c2, out _, out IntVector2D size2, out _, out _, pixelSize, style);

				int expectedWidth = size1.X + size2.X;
				int actualWidth = MeasureTotalCharacterPairWidth(GetFontInfo(pixelSize, style).Font, c1.Value, c2);

				kerning = actualWidth - expectedWidth;
				fontInfo.KerningPairs.Add(charPair, kerning);
			}
			return kerning;
		}
		/// <summary>Returns the line height of this font.</summary>
		/// <param name="pixelSize">The <see cref="System.Drawing.GraphicsUnit.Pixel"/> size of the font.</param>
		/// <returns>The font's line height in pixels.</returns>
		public int GetLineHeight(int pixelSize = 16, FontStyle style = FontStyle.Regular)
		{
			FontInfo fontInfo = GetFontInfo(pixelSize, style);
			return fontInfo.LineHeight;
		}

		private static void ReplaceProblematicChars(ref char? c)
		{
			if (c != null)
			{
				char l = c.Value;
				ReplaceProblematicChars(ref l);
				c = l;
			}
		}
		private static void ReplaceProblematicChars(ref char c)
		{
			switch (c)
			{
				case '\u200B': // Zero width space
				case '\u200C': // Zero width non-joiner
				case '\u200D': // Zero width joiner
				case '\uFEFF': // Zero width non-break space
					c = '�';
					break;
			}
		}

		/// <summary>Renders a character with the effects of the given pass and adds it to this font's atlas.</summary>
		/// <param name="c">The character to add to the atlas.</param>
		/// <param name="pixelSize">Pixel size of the font.</param>
		/// <param name="uvRect">The area of the atlas where the character (after effects) now resides in.</param>
		/// <param name="baseSize">The area of the base character (before effects). (So the character is <paramref name="effectPadding"/>
		/// pixels larger than it is before effects on each side.)</param>
		private void AddCharacterToAtlas(char c, int pixelSize, FontStyle style, int pass,
			out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding)
		{
			FontRenderPass renderPass = Passes.Count == 0 ? null : Passes[pass];
			effectPadding = GlyphPadding.Zero;
			if (renderPass != null)
			{
				foreach (IFontEffect effect in renderPass.Effects)
				{
					effect.GetExtraGlyphPadding(pixelSize, out GlyphPadding extraPadding);
					effectPadding = effectPadding + extraPadding;
				}
			}

			bool visibleWhitespace = (style & (FontStyle.Underline | FontStyle.Strikeout)) != 0;
			TextureData data = RenderCharacter(GetFontInfo(pixelSize, style).Font, c, out baseSize, visibleWhitespace, effectPadding);
			IntVector2D paddedSize = baseSize;
			paddedSize.X += effectPadding.Left + effectPadding.Right;
			paddedSize.Y += effectPadding.Top + effectPadding.Bottom;
			ProcessRenderedCharAlpha(data, paddedSize);

			var rect = new IntRect(effectPadding.Left, effectPadding.Top, baseSize.X, baseSize.Y);
			// Apply effects
			if (renderPass != null)
			{
				foreach (IFontEffect effect in renderPass.Effects)
				{
					effect.GetExtraGlyphPadding(pixelSize, out GlyphPadding padding);
					effect.ApplyEffect(data, pixelSize, rect, padding);
					rect = padding.ExtendRect(rect);
				}
			}
			Debug.Assert(rect.Location == IntVector2D.Zero);
			Debug.Assert(rect.Size.X == baseSize.X + effectPadding.Left + effectPadding.Right);
			Debug.Assert(rect.Size.Y == baseSize.Y + effectPadding.Top + effectPadding.Bottom);
			// Store result in atlas
			var atlasKey = new AtlasKey(c, pass, this, pixelSize, style);
			if (!_atlas.AddImage(atlasKey, data, rect))
				throw new InvalidOperationException("Unable to add character to the font atlas. The atlas is probably full.");
			data.Dispose();
			uvRect = _atlas.GetUVRect(atlasKey);
		}
		private static TextureData RenderCharacter(Font font, char c, out IntVector2D pixelSize, bool visibleWhitespace, GlyphPadding padding)
		{
			var bmp = new Bitmap((int)(font.Size * 2) + padding.Left + padding.Right, (int)(font.Size * 2) + padding.Top + padding.Bottom); // The bitmap will have enough room for most fonts to render.
			var gfx = System.Drawing.Graphics.FromImage(bmp);
			gfx.Clear(System.Drawing.Color.Black);
			gfx.TextRenderingHint = TextRenderingHint.ClearTypeGridFit; // Causes aliasing to occur on white pixels, fixed by ProcessRenderedCharAlpha

			string text;
			if (char.IsWhiteSpace(c))
			{
				// There are actually two things that cause whitespace to not render: the entire character height and the bounding size.
				// For the figuring the character's width, provide some data after the whitespace, while having the bounding size not report any
				// visible content after the whitespace.

				switch (c)
				{
					case ' ':
						text = visibleWhitespace ? " \u200B" : " ";
						break;
					case '\t':
						text = visibleWhitespace ? "    \u200B" : " ";
						break;
					default:
						text = null;
						break;
				}
			}
			else
				text = c.ToString(CultureInfo.InvariantCulture);
			if (text != null)
			{
				gfx.DrawString(text, font, Brushes.White, padding.Left, padding.Top, StringFormat.GenericTypographic);
			}

			int charWidth, charHeight;
			if (!char.IsWhiteSpace(c) || (visibleWhitespace && text != null))
			{
				charWidth = MeasureCharWidth(bmp, padding);
				charHeight = MeasureCharHeight(bmp, padding);
			}
			else if (text != null)// Whitespace, render with fallback but use different size
			{
				SizeF textSize = gfx.MeasureString(text, font);
				charWidth = (int)Mathx.Ceiling(textSize.Width);
				charHeight = (int)Mathx.Ceiling(textSize.Height);
				if (c == '\t')
					charWidth *= 4;
			}
			else // Whitespace: All measuring functions based on glyphs report 0 since without visible entities there's no bounds to us.
			{
				charWidth = 0;
				charHeight = (int)Mathx.Ceiling(font.GetHeight());
			}

			pixelSize = new IntVector2D(charWidth, charHeight);

			// Convert to texture
			var ret = new TextureData(bmp.Width, bmp.Height, 1, TextureFormat.R8G8B8A8);
			using (var bLock = BitmapLock.LockBitmap(bmp, ImageLockMode.ReadOnly))
			{
				ret.GetMipLevelData(0, out IntPtr dstData, out IntVector2D _, out int _, out int dstStride);
				TextureData.CopyRect(bLock.Pointer, bLock.Stride, new IntRect(0, 0, bmp.Width, bmp.Height),
					dstData, dstStride, IntVector2D.Zero);
			}
			gfx.Dispose();
			bmp.Dispose();
			return ret;
		}
		private static void ProcessRenderedCharAlpha(TextureData data, IntVector2D pixelSize)
		{
			for (int y = 0; y < pixelSize.Y; y++)
			{
				for (int x = 0; x < pixelSize.X; x++)
				{
					IntColor clr = data[x, y, 0];
					int alpha = (clr.R + clr.G + clr.B) / 3;
					data[x, y, 0] = new IntColor(255, 255, 255, (byte)alpha);
				}
			}
		}
		private static int MeasureTotalCharacterPairWidth(Font font, char c1, char c2)
		{
			Debug.Assert(!char.IsWhiteSpace(c1) && !char.IsWhiteSpace(c2));

			var bmp = new Bitmap((int)font.Size * 4, (int)font.Size * 2); // The bitmap will have enough room for most fonts to render.
			var gfx = System.Drawing.Graphics.FromImage(bmp);
			gfx.Clear(System.Drawing.Color.Black);
			gfx.TextRenderingHint = TextRenderingHint.ClearTypeGridFit; // Causes aliasing to occur on white pixels, fixed by ProcessRenderedCharAlpha

			string text = c1.ToString(CultureInfo.InvariantCulture) + c2.ToString(CultureInfo.InvariantCulture);
			gfx.DrawString(text, font, Brushes.White, 0, 0, StringFormat.GenericTypographic);

			int w = MeasureCharWidth(bmp, GlyphPadding.Zero);
			gfx.Dispose();
			bmp.Dispose();
			return w;
		}

		private static int MeasureCharWidth(Bitmap bmp, GlyphPadding padding)
		{
			Debug.Assert(bmp.PixelFormat == PixelFormat.Format32bppArgb);

			int maxX = bmp.Width - padding.Right;
			int maxY = bmp.Height - padding.Bottom;
			using (BitmapLock lck = bmp.Lock(ImageLockMode.ReadOnly))
			{
				for (int x = maxX - 1; x >= 0; x--)
					for (int y = 0; y < maxY; y++)
						if (lck[x, y] != IntColor.Black)
							return x + 1 - padding.Left;
				return 0;
			}
		}
		private static int MeasureCharHeight(Bitmap bmp, GlyphPadding padding)
		{
			Debug.Assert(bmp.PixelFormat == PixelFormat.Format32bppArgb);

			int maxX = bmp.Width - padding.Right;
			int maxY = bmp.Height - padding.Bottom;
			using (BitmapLock lck = bmp.Lock(ImageLockMode.ReadOnly))
			{
				for (int y = maxY - 1; y >= 0; y--)
					for (int x = 0; x < maxX; x++)
						if (lck[x, y] != IntColor.Black)
							return y + 1 - padding.Top;
				return 0;
			}
		}

		private FontInfo GetFontInfo(int pixelSize, FontStyle style)
		{
			var key = (pixelSize, style);
			if (!_sysFonts.TryGetValue(key, out FontInfo font))
			{
				font = new FontInfo(new System.Drawing.Font(_family, pixelSize, (System.Drawing.FontStyle)style, GraphicsUnit.Pixel));
				_sysFonts.Add(key, font);
			}
			return font;
		}

		private static IEnumerable<char> GetDefaultPreloadCharacters()
		{
			for (char c = 'A'; c <= 'Z'; c++)
				yield return c;
			for (char c = 'a'; c <= 'z'; c++)
				yield return c;
			for (char c = '0'; c <= '9'; c++)
				yield return c;
		}
	}
}
