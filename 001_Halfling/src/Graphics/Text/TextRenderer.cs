using Halfling.Graphics.Materials;
using Halfling.Geometry;
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Halfling.Graphics.Text
{

	/// <summary>
	/// A drawable region of formatted text.
	/// </summary>
	public partial class TextRenderer : IDisposable
	{

		/// <summary>
		/// Text that will be drawn. If <see cref="XmlFormatting"/> is enabled, this text can contain tags to change how it is interpreted. <br />
		/// Default value: "Placeholder".
		/// </summary>
		public string Text
		{
			get => _builder.Text;
			set
			{
				if (value != Text)
				{
					_builder.Text = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// If enabled, formatting tags can be used in this region's text. <br />
		/// Default value: true.
		/// </summary>
		public bool XmlFormatting
		{
			get => _builder.XmlFormatting;
			set
			{
				if (value != XmlFormatting)
				{
					_builder.XmlFormatting = value ;
					_needCalc = true ;
				}
			}
		}
		/// <summary>
		/// The bounding rectangle <see cref="Text" /> will be drawn into. <br />
		/// Default value: (0, 0, 128, 128).
		/// </summary>
		public IntRect Rect
		{
			get => _builder.Rect;
			set
			{
				if (value != Rect)
				{
					_builder.Rect = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// The default font to use if a font is not specified in the text itself. <br />
		/// Default value: null.
		/// </summary>
		public DynamicFont Font
		{
			get => _builder.Font;
			set
			{
				if (value != Font)
				{
					_builder.Font = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// The z-axis depth to draw the text at. <br />
		/// Default value: 0f.
		/// </summary>
		public float ZDepth
		{
			get => _builder.ZDepth;
			set
			{
				if (value != ZDepth)
				{
					_builder.ZDepth = value;
					_needCalc = true ;
				}
			}
		}
		/// <summary>
		/// The default Color to use if a color is not specified in the text itself. <br />
		/// Default value: White. <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public Color Color
		{
			get => _builder.Color;
			set
			{
				if(value != Color)
				{
					_builder.Color = value;
					_needCalc = true ;
				}
			}
		}
		/// <summary>
		/// The default Background Color to use if colors are enabled in this region's text. <br />
		/// Default value: Transparent <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public Color BackgroundColor
		{
			get => _builder.BackgroundColor;
			set
			{
				if (value != BackgroundColor)
				{
					_builder.BackgroundColor = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// The default size, in pixels, of this region's text if a size is not specified in the text itself. <br />
		/// Default value: 0. <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public int FontSize
		{
			get => _builder.FontSize;
			set
			{
				if (value != FontSize)
				{
					_builder.FontSize = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// The amount the default <see cref="Font" /> will be scaled by.
		/// Default Value: 1f. <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public float FontScale
		{
			get => _builder.FontScale;
			set
			{
				if (value != FontScale)
				{
					_builder.FontScale = value;
					_needCalc = true ;
				}
			}
		}
		/// <summary>
		/// The default style of the font to use if a font and style are not specified in the text itself. <br />
		/// Default value: Regular <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public FontStyle FontStyle
		{
			get => _builder.FontStyle;
			set
			{
				if (value != FontStyle)
				{
					_builder.FontStyle = value ;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// The default horizontal alignment of the text. <br />
		/// Default Value: <see cref="HAlignment.Left" /> <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public HAlignment HAlignment
		{
			get => _builder.HAlignment;
			set
			{
				if (value != HAlignment)
				{
					_builder.HAlignment = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// The default vertical alignment of the text. <br />
		/// Default Value: <see cref="VAlignment.Top" /> <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public VAlignment VAlignment
		{
			get => _builder.VAlignment;
			set
			{
				if (value != VAlignment)
				{
					_builder.VAlignment = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Whether the text will be wrapped if it exceeds the current <see cref="Rect" /> bounds. <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public bool AutoWrap
		{
			get => _builder.AutoWrap;
			set
			{
				if (value != AutoWrap)
				{
					_builder.AutoWrap = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Applies filters and replacements acording to the delegate to each typed character. <br />
		/// 
		/// Default Value: null <br />
		/// Changing this value will cause the text's geometry to be recalculated.
		/// </summary>
		public CharacterMask CharacterMask
		{
			get => _builder.CharacterMask;
			set
			{
				if(value != _builder.CharacterMask)
				{
					_builder.CharacterMask = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// The smallest rectangle that surrounds all text in this region. <br />
		/// 
		/// Warning: 
		/// Checking this value will cause the text's geometry to be recalculated.
		/// </summary>
		public Rect BoundingRect
		{
			get
			{
				if (_needCalc) CreateBuffers();
				return _boundingRect;
			}
		}


		public TextRenderer (string text, IntRect rect)
		{
			_needCalc = true;
			_builder = new TextBuilder(text, rect);
		}
		public TextRenderer (string text, IntVector2D loc)
		{
			_needCalc = true;
			_builder = new TextBuilder(text, loc);
		}
		
#region Drawing
		public void Dispose() => Dispose(true);
		protected virtual void Dispose (bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					_quadsBack?.Dispose ();
					_quadsFore?.Dispose ();
				}

				_disposed = true;
			}
		}
		public void Draw ()
		{
			if (_needCalc) CreateBuffers ();

			if (UseOrthographicTransforms)
			{
				App.Graphics.PushTransform ();
				App.Graphics.Transform = App.Graphics.PixelOrthographicProjection;
			}
			if (Clip)
			{
				App.Graphics.PushClipper(Rect);
			}

			if (_quadsBack != null)
			{
				App.Graphics.SetToMaterial (_matBack);
				App.Graphics.Draw (_quadsBack);
			}
			if (_quadsFore != null)
			{
				App.Graphics.SetToMaterial (_matFore) ;
				App.Graphics.Draw (_quadsFore);
			}

			if (UseOrthographicTransforms)
			{
				App.Graphics.PopTransform ();
			}
			if (Clip)
			{
				App.Graphics.PopClipper();
			}
		}
		public Rect GetCharPosition (int index)
		{
			if (_needCalc) CreateBuffers ();
			return _charPos [index];
		}
#endregion

		private void CreateBuffers ()
		{
			_matBack = null;
			_matFore = null;
			_boundingRect = IntRect.Zero;

			List<TextBuilder.TextGeometry> list = new List<TextBuilder.TextGeometry> (_builder.BuildTextGeometry());
			List<IntRect> posList = new List<IntRect> ();
			int backCount = 0;
			int foreCount = 0;
			
			for (int i = 0; i < list.Count; i++)
			{
				TextBuilder.TextGeometry geom = list [i];
				posList.Add (geom.Position);

				_boundingRect = (_boundingRect != IntRect.Zero ? IntRect.BoundRects (_boundingRect, geom.Position) : geom.Position);
				
				if (geom.BackgroundQuad != null)
				{
					if (backCount == 0) _matBack = geom.BackgroundMaterial;
					backCount++;
				}
				if (geom.ForegroundQuad != null)
				{
					if (foreCount == 0) _matFore = geom.ForegroundMaterial;
					foreCount++;
				}
			}

			if (backCount > 0)
			{
				if (_quadsBack == null)
				{
					_quadsBack = new GraphicsList<Quad> (App.Graphics, backCount) ;
				}
				else
				{
					_quadsBack.Clear ();
				}
			}
			else
			{
				if (_quadsBack != null) _quadsBack.Clear ();
			}

			if (foreCount > 0)
			{
				if (_quadsFore == null)
				{
					_quadsFore = new GraphicsList<Quad> (App.Graphics, foreCount) ;
				}
				else
				{
					_quadsFore.Clear ();
				}
			}
			else
			{
				if (_quadsFore != null) _quadsFore.Clear ();
			}

			for (int i = 0; i < list.Count; i++)
			{
				TextBuilder.TextGeometry geom = list [i];
				if (geom.BackgroundQuad.HasValue)
					_quadsBack.Add (geom.BackgroundQuad.Value);
				if (geom.ForegroundQuad.HasValue)
					_quadsFore.Add (geom.ForegroundQuad.Value);
			}

			_charPos = posList.ToArray ();

			_needCalc = false;
		}
	}
}
