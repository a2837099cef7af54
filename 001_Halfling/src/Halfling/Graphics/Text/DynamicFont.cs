using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Graphics.Atlasing;
using Halfling.Serialization;

namespace Halfling.Graphics.Text
{
    /// <summary>
    /// Represents a font, leveraging system fonts so that non-ascii characters can be used.
    /// </summary>
    [TrackMultipleReferences]
    public partial class DynamicFont : IDisposable
    {
        /// <summary>
        /// The texture atlas that holds the font characters.
        /// </summary>
        public DynamicTextureAtlas<AtlasKey> Atlas => _atlas;

        /// <summary>
        /// The texture on which the characters are drawn.
        /// </summary>
        public Texture Texture => _atlas.Texture;

        /// <summary>
        /// The system font family this font is based on.
        /// </summary>
        public FontFamily Family => _family;

        /// <summary>
        /// How many rendering passes the font.
        /// </summary>
        public int PassCount => Mathx.Max(Passes.Count, 1);

        /// <summary>
        /// Creates a new font from the specified file, assuming that the file contains exactly one font family.
        /// </summary>
        /// <param name="filepath">The file to load the font from.</param>
        /// <param name="atlas">The atlas into which the font characters will be rendered.</param>
        /// <param name="leaveTextureUndisposed">If this is false, the font will dispose the atlas's texture as well.</param>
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

        /// <summary>
        /// Creates a new font from the specified file, assuming that the file contains exactly one font family.
        /// The font will create and manage its own texture atlas with default settings.
        /// </summary>
        /// <param name="filepath">The file to load the font from.</param>
        /// <param name="gfx">The graphics manager to create the default atlas with.</param>
        public DynamicFont(string filepath, GraphicsManager gfx) : this(filepath, new DynamicTextureAtlas<AtlasKey>(gfx, new IntVector2D(2048, 2048), 1, TextureSampleMode.Point, TextureUVMode.Clamp, TextureUVMode.Clamp, 1, PerformanceMode.Static), false)
        {
        }

        /// <summary>
        /// Creates a new font based on the specified font family.
        /// </summary>
        /// <param name="family">The font family to use.</param>
        /// <param name="leaveFamilyUndisposed">If this is false, the font will dispose the font family as well.</param>
        /// <param name="atlas">The atlas into which the font characters will be rendered.</param>
        /// <param name="leaveTextureUndisposed">If this is false, the font will dispose the atlas's texture as well.</param>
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

        /// <summary>
        /// Creates a new font based on the specified font family.
        /// The font will create and manage its own texture atlas with default settings.
        /// </summary>
        /// <param name="family">The font family to use.</param>
        /// <param name="leaveFamilyUndisposed">If this is false, the font will dispose the font family as well.</param>
        /// <param name="gfx">The graphics manager to create the default atlas with.</param>
        public DynamicFont(FontFamily family, bool leaveFamilyUndisposed, GraphicsManager gfx) : this(family, leaveFamilyUndisposed, new DynamicTextureAtlas<AtlasKey>(gfx, new IntVector2D(2048, 2048), 1, TextureSampleMode.Point, TextureUVMode.Clamp, TextureUVMode.Clamp, 1, PerformanceMode.Static), false)
        {
        }

        /// <summary>
        /// Disposes the font and its resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the font and its resources.
        /// </summary>
        /// <param name="disposing">Whether this instance is being disposed (as opposed to finalized).</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!_leaveFamilyUndisposed) _family.Dispose();

                _fontCollection?.Dispose();

                if (!_leaveTextureUndisposed) _atlas.Texture.Dispose();
            }
        }

        /// <summary>
        /// Preloads all of the default ASCII characters for the specified pixel size and font style.
        /// </summary>
        /// <param name="pixelSize">The font pixel size that will be drawn.</param>
        /// <param name="style">The font style that will be drawn.</param>
        public void PreloadDefaultCharacters(int pixelSize, FontStyle style)
        {
            PreloadCharacters(GetDefaultPreloadCharacters(), pixelSize, style);
        }

        /// <summary>
        /// Preloads the specified characters.
        /// </summary>
        /// <param name="chars">
        /// The characters to load.
        /// Control characters and white-space characters are not added to the font atlas.
        /// </param>
        /// <param name="pixelSize">The font size that will be drawn.</param>
        /// <param name="style">The font style that will be drawn.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void PreloadCharacters(IEnumerable<char> chars, int pixelSize, FontStyle style)
        {
            if (chars == null) throw new ArgumentNullException(nameof(chars));

            for (int p = 0; p < PassCount; p++)
            {
                foreach (char c1 in chars)
                {
                    foreach (char c2 in chars)
                    {
                        GetKerningValue(p, c1, c2, pixelSize, style);
                    }
                }
            }
        }

        /// <summary>
        /// Renders the specified character at the specified location.
        /// </summary>
        /// <param name="gfx">The graphics manager to use to render the character.</param>
        /// <param name="c">The character to render.</param>
        /// <param name="loc">The location to render the character at.</param>
        /// <param name="color">The color of the character.</param>
        /// <param name="backColor">A background color to draw behind the character.</param>
        /// <param name="pixelSize">The pixel size of the font to render.</param>
        /// <param name="style">The style of the font to render.</param>
        /// <param name="depth">The depth to render the character at.</param>
        /// <param name="orthographic">
        /// This should be true in a GUI-type context, where each pixel of
        /// the font texture should be aligned to each pixel of the screen.
        /// </param>
        /// <returns>The region occupied by the glyph's quad.</returns>
        public Rect DrawChar(GraphicsManager gfx, char c, Vector2D loc, Color color, Color backColor = default(Color), int pixelSize = 16, FontStyle style = FontStyle.Regular, float depth = 0, bool orthographic = false)
        {
            if (gfx == null) throw new ArgumentNullException(nameof(gfx));
            if (orthographic)
            {
                gfx.PushTransform();
                gfx.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1);
            }

            var result = Rect.Zero;
            for (int p = 0; p < PassCount; p++)
            {
                GetCharacterInfo(p, c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding, out IntVector2D offset, pixelSize, style);

                var lineHeight = GetLineHeight(pixelSize, style);
                var quadRect = effectPadding.ExtendRect(new Rect(loc, baseSize));

                if (p == 0) result = quadRect;
                else result = Rect.BoundRects(result, quadRect);

                // draw back rect
                if (p == 0 && backColor.A > 0)
                {
                    gfx.SetToMaterial(null);

                    var back = new Rect(loc, new Vector2D(baseSize.X, lineHeight));
                    var backQuad = new Quad(back, backColor, uvRect);
                    backQuad.SetZ(depth);

                    gfx.Draw(in backQuad);
                }

                // draw font rect
                gfx.SetToMaterial(Texture);

                var quad = new Quad(new Rect(quadRect.Location + offset, quadRect.Size), color, uvRect);
                quad.SetZ(depth);

                gfx.Draw(in quad);
            }

            if (orthographic) gfx.PopTransform();

            return result;
        }

        /// <summary>
        /// Renders the specified text at the specified location.
        /// </summary>
        /// <param name="gfx">The graphics manager to use to render the text.</param>
        /// <param name="text">The text to render.</param>
        /// <param name="loc">The location to render the text at.</param>
        /// <param name="color">The color of the text.</param>
        /// <param name="backColor">A background color to draw behind the text.</param>
        /// <param name="pixelSize">The pixel size of the font to render.</param>
        /// <param name="style">The style of the font to render.</param>
        /// <param name="depth">The depth to render the text at.</param>
        /// <param name="orthographic">
        /// This should be true in a GUI-type context, where each pixel of
        /// the font texture should be aligned to each pixel of the screen.
        /// </param>
        /// <returns>The region occupied by the entirety of the text.</returns>
        public Rect DrawText(GraphicsManager gfx, string text, Vector2D loc, Color color, Color backColor = default(Color), int pixelSize = 16, FontStyle style = FontStyle.Regular, float depth = 0, bool orthographic = false)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            if (orthographic)
            {
                gfx.PushTransform();
                gfx.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1);
            }

            var lineHeight = GetLineHeight(pixelSize, style);
            var result = Rect.Zero;
            for (int p = 0; p < PassCount; p++)
            {
                // draw back rect
                if (p == 0 && backColor.A > 0)
                {
                    gfx.SetToMaterial(null);

                    Rect back = new Rect(loc.X, loc.Y, 0, lineHeight);
                    char? prevChar = null;
                    foreach (char c in text)
                    {
                        if (c == '\n')
                        {
                            back.Y += lineHeight;
                            back.X = loc.X;
                            back.Width = 0;
                            prevChar = null;
                            continue;
                        }

                        GetCharacterInfo(p, c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding, out IntVector2D offset, pixelSize, style);

                        int extraKerningValue = GetKerningValue(p, prevChar, c, pixelSize, style);

                        back.X = back.Right;
                        back.Width = baseSize.X + extraKerningValue;

                        var backQuad = new Quad(back, backColor, uvRect);
                        backQuad.SetZ(depth);

                        gfx.Draw(in backQuad);

                        prevChar = c;
                    }
                }

                // draw font rect
                gfx.SetToMaterial(Texture);

                Rect pos = new Rect(loc.X, loc.Y, 0, lineHeight);
                var lineRect = pos;
                char? prevGlyph = null;
                foreach (char glyph in text)
                {
                    if (glyph == '\n')
                    {
                        pos.Y += lineHeight;
                        pos.X = loc.X;
                        pos.Width = 0;
                        pos.Height = lineHeight;
                        if (pos.Bottom > lineRect.Bottom) lineRect.Bottom = pos.Bottom;
                        prevGlyph = null;
                        continue;
                    }

                    GetCharacterInfo(p, glyph, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding, out IntVector2D offset, pixelSize, style);

                    int extraKerningValue = GetKerningValue(p, prevGlyph, glyph, pixelSize, style);

                    pos.X = pos.Right + extraKerningValue;
                    pos.Width = baseSize.X;

                    if (pos.Right > lineRect.Right) lineRect.Right = pos.Right;

                    pos.Height = baseSize.Y;

                    var quadRect = effectPadding.ExtendRect(new Rect(pos.Location + offset, pos.Size));

                    var quad = new Quad(quadRect, color, uvRect);
                    quad.SetZ(depth);

                    gfx.Draw(in quad);

                    prevGlyph = glyph;
                }

                if (p == 0) result = lineRect;
                else result = Rect.BoundRects(result, lineRect);
            }

            if (orthographic) gfx.PopTransform();

            return result;
        }

        /// <summary>
        /// Gets information about how to draw the specified character.
        /// This will cause the character to be preloaded into the texture atlas if necessary.
        /// </summary>
        /// <param name="pass">The font pass to use.</param>
        /// <param name="c">The character to get information for.</param>
        /// <param name="uvRect">The texture region of the character.</param>
        /// <param name="baseSize">The size of the character excluding all effect padding.</param>
        /// <param name="effectPadding">The padding to add to the glyph's quad to account for effects.</param>
        /// <param name="offset">
        /// If the font has no passes, this will be the zero vector.
        /// Otherwise, it will be the offset that the specified pass specifies.
        /// </param>
        /// <param name="pixelSize">The pixel size of the font to render.</param>
        /// <param name="style">The style of the font to render.</param>
        public void GetCharacterInfo(int pass, char c, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding, out IntVector2D offset, int pixelSize = 16, FontStyle style = FontStyle.Regular)
        {
            if (pass < 0 || pass >= PassCount) throw new ArgumentOutOfRangeException(nameof(pass));

            ReplaceProblematicChars(ref c);

            var key = new AtlasKey(c, pass, this, pixelSize, style);

            if (_glyphs.TryGetValue(key, out GlyphInfo info))
            {
                uvRect = info.UVRect;
                baseSize = info.BaseSize;
                effectPadding = info.EffectPadding;
            }
            else
            {
                AddCharacterToAtlas(c, pixelSize, style, pass, out uvRect, out baseSize, out effectPadding);

                info = new GlyphInfo(uvRect, baseSize, effectPadding);
                _glyphs.Add(key, info);
            }

            offset = 
                Passes.Count > 0 
                ? (IntVector2D)(Passes[pass].SizeRelativeOffset * pixelSize) 
                : IntVector2D.Zero;
        }

        /// <summary>
        /// Gets the kerning value to add to the second character's advance width when it follows
        /// the first character.
        /// </summary>
        /// <param name="pass">The font pass to use.</param>
        /// <param name="c1">The first character.</param>
        /// <param name="c2">The second character.</param>
        /// <param name="pixelSize">The font pixel size to measure the characters at.</param>
        /// <param name="style">The font style to measure the characters at.</param>
        /// <returns>
        /// Zero if either character is a whitespace character or the first character is null.
        /// Otherwise, the kerning value.
        /// </returns>
        public int GetKerningValue(int pass, char? c1, char c2, int pixelSize = 16, FontStyle style = FontStyle.Regular)
        {
            if (c1 == null || char.IsWhiteSpace(c1.Value) || char.IsWhiteSpace(c2))
                return 0;

            ReplaceProblematicChars(ref c1);
            ReplaceProblematicChars(ref c2);

            var fontInfo = GetFontInfo(pixelSize, style);

            var pair = (c1.Value, c2);

            if (!fontInfo.KerningPairs.TryGetValue(pair, out int kerning))
            {
                GetCharacterInfo(pass, c1.Value, out Rect uvRect, out IntVector2D charSize1, out GlyphPadding effectPadding, out IntVector2D offset, pixelSize, style);
                GetCharacterInfo(pass, c2, out uvRect, out IntVector2D charSize2, out effectPadding, out offset, pixelSize, style);

                int glyphWidth = charSize1.X + charSize2.X;

                int pairWidth = MeasureTotalCharacterPairWidth(GetFontInfo(pixelSize, style).Font, c1.Value, c2);

                kerning = pairWidth - glyphWidth;
                fontInfo.KerningPairs.Add(pair, kerning);
            }

            return kerning;
        }

        /// <summary>
        /// Gets the height of a single line of the font including blank space.
        /// </summary>
        /// <param name="pixelSize">The pixel size of the font.</param>
        /// <param name="style">The font style.</param>
        /// <returns></returns>
        public int GetLineHeight(int pixelSize = 16, FontStyle style = FontStyle.Regular)
        {
            return GetFontInfo(pixelSize, style).LineHeight;
        }

        /// <summary>
        /// Replaces certain characters with other versions of themselves in certain
        /// situations; e.g. replacing some zero-width characters with the
        /// unknown character symbol when they would cause rendering problems.
        /// </summary>
        private static void ReplaceProblematicChars(ref char? c)
        {
            if (c.HasValue)
            {
                char cAux = c.Value;
                ReplaceProblematicChars(ref cAux);
                c = cAux;
            }
        }

        /// <summary>
        /// Replaces certain characters with other versions of themselves in certain
        /// situations; e.g. replacing some zero-width characters with the
        /// unknown character symbol when they would cause rendering problems.
        /// </summary>
        private static void ReplaceProblematicChars(ref char c)
        {
            switch (c)
            {
                case '\u200B': // zero-width space
                case '\u200C': // zero-width non-joiner
                case '\u200D': // zero-width joiner
                case '\uFEFF': // zero-width no-break space
                    c = '\uFFFD';
                    break;
            }
        }

        /// <summary>
        /// Adds a character to the font atlas, including all effects in the current pass.
        /// </summary>
        /// <param name="c">The character to add.</param>
        /// <param name="pixelSize">The font size to add the character at.</param>
        /// <param name="style">The font style to add the character with.</param>
        /// <param name="pass">The pass that the character is being added to.</param>
        /// <param name="uvRect">The location of the character in the texture atlas.</param>
        /// <param name="baseSize">The size of the character without any extra padding from effects.</param>
        /// <param name="effectPadding">The extra space added to the quad for this character when rendered with the pass's effects.</param>
        private void AddCharacterToAtlas(char c, int pixelSize, FontStyle style, int pass, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding)
        {
            FontRenderPass passInfo = (Passes.Count == 0) ? null : Passes[pass];

            effectPadding = GlyphPadding.Zero;

            // calculate padding needed to account for effects
            if (passInfo != null)
            {
                for (int fx = 0; fx < passInfo.Effects.Count; fx++)
                {
                    IFontEffect effect = passInfo.Effects[fx];
                    effect.GetExtraGlyphPadding(pixelSize, out GlyphPadding extraPadding);
                    effectPadding += extraPadding;
                }
            }

            bool hasUnusualStyle = (style & (FontStyle.Underline | FontStyle.Strikeout)) != 0;

            TextureData data = RenderCharacter(GetFontInfo(pixelSize, style).Font, c, out IntVector2D pixelDimensions, visibleWhitespace: hasUnusualStyle, padding: effectPadding);
            baseSize = pixelDimensions;

            IntVector2D cleansizeSize = pixelDimensions;
            cleansizeSize.X += effectPadding.Left + effectPadding.Right;
            cleansizeSize.Y += effectPadding.Top + effectPadding.Bottom;

            ProcessRenderedCharAlpha(data, cleansizeSize);

            IntRect quadRect = new IntRect(effectPadding.Left, effectPadding.Top, pixelDimensions.X, pixelDimensions.Y);

            // add effects
            if (passInfo != null)
            {
                for (int fx = 0; fx < passInfo.Effects.Count; fx++)
                {
                    IFontEffect effect = passInfo.Effects[fx];
                    effect.GetExtraGlyphPadding(pixelSize, out GlyphPadding extraPadding);
                    effect.ApplyEffect(data, pixelSize, quadRect, extraPadding);
                    quadRect = extraPadding.ExtendRect(quadRect);
                }
            }

            // add to atlas, retrieve UV rect
            var key = new AtlasKey(c, pass, this, pixelSize, style);
            if (!_atlas.AddImage(key, data, quadRect))
                throw new InvalidOperationException("Unable to add character to the font atlas. The atlas is probably full.");
            data.Dispose();
            uvRect = _atlas.GetUVRect(key);
        }

        /// <summary>
        /// Renders the specified character to an unpremultiplied texture.
        /// </summary>
        private static TextureData RenderCharacter(Font font, char c, out IntVector2D pixelSize, bool visibleWhitespace, GlyphPadding padding)
        {
            Bitmap bmp = new Bitmap((int)(font.Size * 2) + padding.Left + padding.Right, (int)(font.Size * 2) + padding.Top + padding.Bottom);
            var graphics = System.Drawing.Graphics.FromImage(bmp);

            graphics.Clear(System.Drawing.Color.Black);

            /* ClearTypeGridFit is finicky and will make white-text-on-black-bg look like a disgusting mess if
             * the backing graphics object isn't properly filled with black, especially on a black desktop background. */
            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            string str;
            switch (c)
            {
                case '\t':
                    str = (visibleWhitespace ? "    \u200B" : " ");
                    break;
                case ' ':
                    str = (visibleWhitespace ? " \u200B" : " ");
                    break;
                default:
                    str = char.IsWhiteSpace(c) ? null : c.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
            }

            if (str != null)
            {
                int x = padding.Left;
                int y = padding.Top;
                graphics.DrawString(str, font, Brushes.White, x, y, StringFormat.GenericTypographic);
            }

            int width, height;
            if (!char.IsWhiteSpace(c) || (visibleWhitespace && str != null))
            {
                width = MeasureCharWidth(bmp, padding);
                height = MeasureCharHeight(bmp, padding);
            }
            else if (str != null)
            {
                // measure " " or "\t"
                var measure = graphics.MeasureString(str, font);
                width = (int)Mathx.Ceiling(measure.Width);
                height = (int)Mathx.Ceiling(measure.Height);

                if (c == '\t') width *= 4;
            }
            else // crazy whitespace char, e.g. en-space
            {
                width = 0;
                height = (int)Mathx.Ceiling(font.GetHeight());
            }
            pixelSize = new IntVector2D(width, height);

            // convert bitmap to texture data
            TextureData data = new TextureData(bmp.Width, bmp.Height, 1, TextureFormat.RGBA8_Unpremultiplied);
            using (var lockedBmp = BitmapLock.LockBitmap(bmp, ImageLockMode.ReadOnly))
            {
                data.GetMipLevelData(0, out IntPtr pixels, out IntVector2D size, out int unitSize, out int stride);
                TextureData.CopyRect(lockedBmp.Pointer, lockedBmp.Stride, new IntRect(0, 0, bmp.Width, bmp.Height), pixels, stride, IntVector2D.Zero);
            }
            bmp.Dispose();

            return data;
        }

        /// <summary>
        /// Processes the alpha of the rendered character, making it all white with an alpha value
        /// that corresponds to how intense the color was.
        /// </summary>
        private static void ProcessRenderedCharAlpha(TextureData data, IntVector2D pixelSize)
        {
            // not the most efficient but It Just Works (TM)
            for (int y = 0; y < pixelSize.Y; y++)
            {
                for (int x = 0; x < pixelSize.X; x++)
                {
                    IntColor c = data[x, y, 0];
                    int newAlpha = (c.R + c.G + c.B) / 3;
                    data[x, y, 0] = new IntColor(r: 255, g: 255, b: 255, a: (byte)newAlpha);
                }
            }
        }

        /// <summary>
        /// Calculates the exact amount of horizontal space taken by the two specified characters rendered with
        /// the specified font.
        /// </summary>
        private static int MeasureTotalCharacterPairWidth(Font font, char c1, char c2)
        {
            Bitmap bmp = new Bitmap((int)font.Size * 4, (int)font.Size * 2);
            var graphics = System.Drawing.Graphics.FromImage(bmp);

            graphics.Clear(System.Drawing.Color.Black);

            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            string str = "" + c1 + c2;

            graphics.DrawString(str, font, Brushes.White, 0, 0, StringFormat.GenericTypographic);

            int width = MeasureCharWidth(bmp, GlyphPadding.Zero);

            graphics.Dispose();
            bmp.Dispose();

            return width;
        }

        /// <summary>
        /// Calculates the width of a rendered character.
        /// </summary>
        private static int MeasureCharWidth(Bitmap bmp, GlyphPadding padding)
        {
            int x1 = bmp.Width - padding.Right;
            int y1 = bmp.Height - padding.Bottom;

            using (var data = bmp.Lock(ImageLockMode.ReadOnly))
            {
                // scan from right to left
                for (int x = x1 - 1; x >= 0; x--)
                {
                    for (int y = 0; y < y1; y++)
                    {
                        if (data[x, y] != IntColor.Black) return (x + 1) - padding.Left;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Calculates the height of a rendered character.
        /// </summary>
        private static int MeasureCharHeight(Bitmap bmp, GlyphPadding padding)
        {
            int x1 = bmp.Width - padding.Right;
            int y1 = bmp.Height - padding.Bottom;

            using (var data = bmp.Lock(ImageLockMode.ReadOnly))
            {
                // scan from bottom to top
                for (int y = y1 - 1; y >= 0; y--)
                {
                    for (int x = 0; x < x1; x++)
                    {
                        if (data[x, y] != IntColor.Black) return (y + 1) - padding.Top;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Retrieves information for the font at the specified pixel size.
        /// </summary>
        private FontInfo GetFontInfo(int pixelSize, FontStyle style)
        {
            var key = (pixelSize, style);
            if (!_sysFonts.TryGetValue(key, out FontInfo info))
            {
                info = new FontInfo(new Font(_family, pixelSize, (System.Drawing.FontStyle)style, GraphicsUnit.Pixel));
                _sysFonts.Add(key, info);
            }
            return info;
        }

        /// <summary>
        /// Gets the set of characters that are loaded when a font is initially loaded.
        /// </summary>
        private static IEnumerable<char> GetDefaultPreloadCharacters()
        {
            for (char c = 'A'; c <= 'Z'; c++) yield return c;
            for (char c = 'a'; c <= 'z'; c++) yield return c;
            for (char c = '0'; c <= '9'; c++) yield return c;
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
                if (other is AtlasKey key) return Equals(key);
                return false;
            }

            public bool Equals(AtlasKey other)
            {
                return Char == other.Char &&
                       Pass == other.Pass &&
                       ReferenceEquals(DynamicFont, other.DynamicFont) &&
                       PixelSize == other.PixelSize &&
                       Style == other.Style;
            }

            public override int GetHashCode()
            {
                int hashCode = 17;
                hashCode = hashCode * 23 + Char.GetHashCode();
                hashCode = hashCode * 23 + Pass.GetHashCode();
                hashCode = hashCode * 23 + (DynamicFont?.GetHashCode() ?? 0);
                hashCode = hashCode * 23 + PixelSize.GetHashCode();
                hashCode = hashCode * 23 + ((int)Style).GetHashCode();
                return hashCode;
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
    }
}
