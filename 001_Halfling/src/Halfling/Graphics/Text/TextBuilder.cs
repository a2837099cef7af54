using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Halfling.Geometry;

namespace Halfling.Graphics.Text
{
	/// <summary>
	/// One piece of built text: a glyph (or background) quad of one font pass, with the material to draw it with and the
	/// character's layout rect. Background quads have <see cref="Pass"/> -1 and are built before the glyphs.
	/// </summary>
	public struct TextGeometry
	{
		public Quad? Quad;
		public IMaterial Material;
		public int Pass;
		public Rect Position;
		public int CharIndex;

		public TextGeometry(Quad? quad, IMaterial material, int pass, Rect position, int charIndex)
		{
			Quad = quad;
			Material = material;
			Pass = pass;
			Position = position;
			CharIndex = charIndex;
		}
	}

	/// <summary>
	/// Lays out text with a <see cref="DynamicFont"/> inside a pixel rect: lines, wrapping or shrinking, alignment, simple
	/// XML formatting (&lt;b&gt;, &lt;i&gt;, &lt;u&gt;, &lt;sNN&gt; for a size, color names or &lt;#RRGGBB&gt;), and builds
	/// the quads of every font pass.
	/// </summary>
	public partial class TextBuilder
	{
		#region Nested

		private struct StyledChar
		{
			public char Char;
			public int SourceIndex;
			public int Size;
			public System.Drawing.FontStyle Style;
			public Color Color;
		}

		private struct PlacedChar
		{
			public StyledChar Source;
			public int PixelSize;
			public float X;
			public int Width;
			public int Line;
		}

		private struct LineInfo
		{
			public float Width;
			public int Height;
			public float Y;
		}

		#endregion

		#region Properties

		public string Text { get; set; }
		public bool XmlFormatting { get; set; }
		/// <summary>The font; with none set, <see cref="DynamicFont.Default"/>.</summary>
		public DynamicFont Font { get => p_font ?? DynamicFont.Default; set => p_font = value; }
		private DynamicFont p_font;
		public Color Color { get; set; } = Color.White;
		public Color BackgroundColor { get; set; } = Color.Transparent;
		public int FontSize { get; set; } = 16;
		/// <summary>
		/// Style of text outside formatting tags (the GDI style enum, as the text renderers hold it).
		/// </summary>
		public System.Drawing.FontStyle FontStyle { get; set; } = System.Drawing.FontStyle.Regular;
		public HAlignment HAlignment { get; set; } = HAlignment.Left;
		public VAlignment VAlignment { get; set; } = VAlignment.Top;
		public OversizeMode OversizeMode { get; set; } = OversizeMode.None;
		public CharacterMask CharacterMask { get; set; }
		public IntRect Rect { get; set; }
		/// <summary>
		/// Multiplies the font size (e.g. the UI scale when the rect is in pixels and the size in UI units).
		/// </summary>
		public float FontScale { get; set; } = 1;

		/// <summary>
		/// The Z coordinate given to every quad built.
		/// </summary>
		public float ZDepth { get; set; }

		#endregion

		#region Ctors

		public TextBuilder(string text, IntRect rect)
		{
			Text = text;
			Rect = rect;
		}

		/// <summary>
		/// A builder whose text is aligned about a point (a rect of no size at <paramref name="loc"/>).
		/// </summary>
		public TextBuilder(string text, IntVector2D loc)
			: this(text, new IntRect(loc.X, loc.Y, 0, 0))
		{
		}

		#endregion

		#region Building

		/// <summary>
		/// Lays the text out and returns its geometry: background quads first (pass -1), then every font pass in order.
		/// </summary>
		public IEnumerable<TextGeometry> BuildTextGeometry()
		{
			var result = new List<TextGeometry>();
			if (Font == null || string.IsNullOrEmpty(Text))
				return result;

			var chars = XmlFormatting ? ParseXml(Text) : PlainChars(Text);
			float scale = FontScale;
			var placed = Layout(chars, scale, OversizeMode == OversizeMode.Wrap, out var lines);

			if (OversizeMode == OversizeMode.Shrink)
			{
				// shrink the font until the text fits the rect (or the glyphs reach one pixel)
				for (int i = 0; i < 8; i++)
				{
					var size = Measure(lines);
					float fx = Rect.Width > 0 && size.X > Rect.Width ? Rect.Width / size.X : 1;
					float fy = Rect.Height > 0 && size.Y > Rect.Height ? Rect.Height / size.Y : 1;
					float f = Math.Min(fx, fy);
					if (f >= 1)
						break;
					scale *= f * 0.98f;
					placed = Layout(chars, scale, false, out lines);
				}
			}

			Align(lines);

			// backgrounds under all passes
			if (BackgroundColor.A > 0)
			{
				foreach (var pc in placed)
				{
					if (pc.Source.Char == '\n')
						continue;
					var line = lines[pc.Line];
					var r = new Rect(pc.X + line.Width, line.Y, pc.Width, line.Height);
					result.Add(new TextGeometry(new Quad(r, BackgroundColor, Geometry.Rect.Zero), null, -1, r, pc.Source.SourceIndex));
				}
			}

			int passCount = Math.Max(1, Font.PassCount);
			for (int pass = 0; pass < passCount; pass++)
			{
				foreach (var pc in placed)
				{
					var line = lines[pc.Line];
					float x = pc.X + line.Width;
					if (pc.Source.Char == '\n')
					{
						if (pass == 0)
							result.Add(new TextGeometry(null, null, 0, new Rect(x, line.Y, 0, line.Height), pc.Source.SourceIndex));
						continue;
					}

					Font.GetCharacterInfo(pass, pc.Source.Char, out Rect uvRect, out IntVector2D baseSize, out GlyphPadding effectPadding,
						out IntVector2D offset, pc.PixelSize, pc.Source.Style);
					var division = new Rect(x, line.Y + line.Height - baseSize.Y, baseSize.X, baseSize.Y);
					var charRect = effectPadding.ExtendRect(new Rect(division.Location + offset, division.Size));
					var position = new Rect(x, line.Y, pc.Width, line.Height);
					result.Add(new TextGeometry(new Quad(charRect, pc.Source.Color, uvRect), Font.Texture, pass, position, pc.Source.SourceIndex));
				}
			}
			if (ZDepth != 0)
			{
				for (int i = 0; i < result.Count; i++)
				{
					var geo = result[i];
					if (!geo.Quad.HasValue)
						continue;
					var q = geo.Quad.Value;
					q.V1.Location.Z = ZDepth;
					q.V2.Location.Z = ZDepth;
					q.V3.Location.Z = ZDepth;
					q.V4.Location.Z = ZDepth;
					geo.Quad = q;
					result[i] = geo;
				}
			}
			return result;
		}

		#endregion

		#region Layout

		private List<StyledChar> PlainChars(string text)
		{
			var list = new List<StyledChar>(text.Length);
			for (int i = 0; i < text.Length; i++)
				list.Add(new StyledChar { Char = Mask(text[i]), SourceIndex = i, Size = FontSize, Style = FontStyle, Color = Color });
			return list;
		}

		private char Mask(char c)
		{
			return c != '\n' && CharacterMask != null ? CharacterMask(c) : c;
		}

		private List<StyledChar> ParseXml(string text)
		{
			var list = new List<StyledChar>(text.Length);
			var sizes = new Stack<int>();
			var colors = new Stack<Color>();
			var styles = new Stack<System.Drawing.FontStyle>();
			var open = new Stack<string>();
			int size = FontSize;
			var style = FontStyle;
			var color = Color;
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (c == '<')
				{
					int end = text.IndexOf('>', i + 1);
					if (end > i)
					{
						string tag = text.Substring(i + 1, end - i - 1).Trim();
						bool closing = tag.StartsWith("/");
						string name = (closing ? tag.Substring(1) : tag).Trim().ToLowerInvariant();
						if (closing)
						{
							if (open.Count > 0 && open.Peek() == name)
							{
								open.Pop();
								size = sizes.Pop();
								style = styles.Pop();
								color = colors.Pop();
								i = end + 1;
								continue;
							}
						}
						else if (TryApplyTag(name, ref size, ref style, ref color, out var newSize, out var newStyle, out var newColor))
						{
							open.Push(name);
							sizes.Push(size);
							styles.Push(style);
							colors.Push(color);
							size = newSize;
							style = newStyle;
							color = newColor;
							i = end + 1;
							continue;
						}
					}
				}
				else if (c == '&')
				{
					int end = text.IndexOf(';', i + 1);
					if (end > i && end - i <= 6)
					{
						char? entity = DecodeEntity(text.Substring(i + 1, end - i - 1));
						if (entity != null)
						{
							list.Add(new StyledChar { Char = Mask(entity.Value), SourceIndex = i, Size = size, Style = style, Color = color });
							i = end + 1;
							continue;
						}
					}
				}

				list.Add(new StyledChar { Char = Mask(c), SourceIndex = i, Size = size, Style = style, Color = color });
				i++;
			}
			return list;
		}

		private static bool TryApplyTag(string name, ref int size, ref System.Drawing.FontStyle style, ref Color color,
			out int newSize, out System.Drawing.FontStyle newStyle, out Color newColor)
		{
			newSize = size;
			newStyle = style;
			newColor = color;
			switch (name)
			{
				case "b": newStyle = style | System.Drawing.FontStyle.Bold; return true;
				case "i": newStyle = style | System.Drawing.FontStyle.Italic; return true;
				case "u": newStyle = style | System.Drawing.FontStyle.Underline; return true;
			}
			if (name.Length > 1 && name[0] == 's' && int.TryParse(name.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out int s) && s > 0)
			{
				newSize = s;
				return true;
			}
			if (name.Length == 7 && name[0] == '#' && int.TryParse(name.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
			{
				newColor = new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, color.A);
				return true;
			}
			if (name.Length > 0 && char.IsLetter(name[0]))
			{
				var named = System.Drawing.Color.FromName(name);
				if (named.IsKnownColor)
				{
					newColor = named;
					return true;
				}
			}
			return false;
		}

		private static char? DecodeEntity(string name)
		{
			switch (name)
			{
				case "lt": return '<';
				case "gt": return '>';
				case "amp": return '&';
				case "quot": return '"';
				case "apos": return '\'';
			}
			return null;
		}

		/// <summary>
		/// Places the characters on lines; X of each char is relative to its line start (lines get their offset in Align).
		/// </summary>
		private List<PlacedChar> Layout(List<StyledChar> chars, float scale, bool wrap, out List<LineInfo> lines)
		{
			var placed = new List<PlacedChar>(chars.Count);
			lines = new List<LineInfo>();
			int line = 0;
			float x = 0;
			int lineStart = 0;
			int lastSpace = -1;
			char? prev = null;
			for (int i = 0; i < chars.Count; i++)
			{
				var sc = chars[i];
				int pixelSize = Math.Max(1, (int)Math.Round(sc.Size * scale));
				if (sc.Char == '\n')
				{
					placed.Add(new PlacedChar { Source = sc, PixelSize = pixelSize, X = x, Width = 0, Line = line });
					line++;
					x = 0;
					lineStart = placed.Count;
					lastSpace = -1;
					prev = null;
					continue;
				}

				int kerning = Font.GetKerningValue(0, prev, sc.Char, pixelSize, sc.Style);
				Font.GetCharacterInfo(0, sc.Char, out Rect uv, out IntVector2D baseSize, out GlyphPadding pad, out IntVector2D off, pixelSize, sc.Style);
				var pc = new PlacedChar { Source = sc, PixelSize = pixelSize, X = x + kerning, Width = baseSize.X, Line = line };

				if (wrap && Rect.Width > 0 && pc.X + pc.Width > Rect.Width && placed.Count > lineStart && !char.IsWhiteSpace(sc.Char))
				{
					if (lastSpace >= lineStart)
					{
						// move the word after the last space to a new line
						line++;
						float shift = placed[lastSpace].X + placed[lastSpace].Width;
						for (int j = lastSpace + 1; j < placed.Count; j++)
						{
							var moved = placed[j];
							moved.X -= shift;
							moved.Line = line;
							placed[j] = moved;
						}
						lineStart = lastSpace + 1;
						x = placed.Count > lineStart ? placed[placed.Count - 1].X + placed[placed.Count - 1].Width : 0;
						pc.X = x + kerning;
						pc.Line = line;
					}
					else
					{
						// one word longer than the line: break inside it
						line++;
						lineStart = placed.Count;
						pc.X = 0;
						pc.Line = line;
					}
					lastSpace = -1;
				}

				placed.Add(pc);
				if (char.IsWhiteSpace(sc.Char))
					lastSpace = placed.Count - 1;
				x = pc.X + pc.Width;
				prev = sc.Char;
			}

			// line widths and heights
			for (int l = 0; l <= line; l++)
				lines.Add(new LineInfo { Width = 0, Height = Font.GetLineHeight(Math.Max(1, (int)Math.Round(FontSize * scale)), FontStyle) });
			var seen = new bool[line + 1];
			foreach (var pc in placed)
			{
				var li = lines[pc.Line];
				int h = Font.GetLineHeight(pc.PixelSize, pc.Source.Style);
				li.Height = seen[pc.Line] ? Math.Max(li.Height, h) : h;
				seen[pc.Line] = true;
				bool trailingSpace = char.IsWhiteSpace(pc.Source.Char);
				if (!trailingSpace)
					li.Width = Math.Max(li.Width, pc.X + pc.Width);
				lines[pc.Line] = li;
			}
			return placed;
		}

		private static Vector2D Measure(List<LineInfo> lines)
		{
			float w = 0, h = 0;
			foreach (var l in lines)
			{
				w = Math.Max(w, l.Width);
				h += l.Height;
			}
			return new Vector2D(w, h);
		}

		/// <summary>
		/// Turns each line's Width into its X offset and sets its Y, from the alignment within the rect.
		/// </summary>
		private void Align(List<LineInfo> lines)
		{
			float total = Measure(lines).Y;
			float y;
			switch (VAlignment)
			{
				case VAlignment.Center: y = Rect.Y + (float)Math.Floor((Rect.Height - total) / 2); break;
				case VAlignment.Bottom: y = Rect.Bottom - total; break;
				default: y = Rect.Y; break;
			}
			for (int i = 0; i < lines.Count; i++)
			{
				var l = lines[i];
				float xOff;
				switch (HAlignment)
				{
					case HAlignment.Center: xOff = Rect.X + (float)Math.Floor((Rect.Width - l.Width) / 2); break;
					case HAlignment.Right: xOff = Rect.Right - l.Width; break;
					default: xOff = Rect.X; break;
				}
				l.Width = xOff;
				l.Y = y;
				y += l.Height;
				lines[i] = l;
			}
		}

		#endregion
	}
}
