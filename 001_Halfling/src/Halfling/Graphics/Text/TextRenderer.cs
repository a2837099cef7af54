using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using Halfling.Geometry;

namespace Halfling.Graphics.Text
{
	/// <summary>
	/// Renders text using a <see cref="DynamicFont"/> and a <see cref="TextBuilder"/>, and renders it using a
	/// <see cref="GraphicsList{Quad}"/>.
	/// </summary>
	public partial class TextRenderer : IDisposable
	{
		private partial struct DrawCall
		{
			public DrawCall(IMaterial mat, PerformanceMode perfMode)
			{
				this.Material = mat;
				Quads = new GraphicsList<Quad>(App.Graphics, perfMode);
			}
		}
		
		/// <summary>
		/// Gets or sets the text.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public string Text
		{
			get { return _builder.Text; }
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
		/// Gets or sets whether XML formatting is used.
		/// Set to <b>true</b> to use XML formatting.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public bool XmlFormatting
		{
			get { return _builder.XmlFormatting; }
			set
			{
				if (value != this.XmlFormatting)
				{
					_builder.XmlFormatting = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the region of the screen in which to draw the text.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public IntRect Rect
		{
			get { return _builder.Rect; }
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
		/// Gets or sets the font to use to draw the text.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public DynamicFont Font
		{
			get { return _builder.Font; }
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
		/// Gets or sets the Z-Depth drawn at..
		/// Marks buffers as needing recalculating.
		/// </summary>
		public float ZDepth
		{
			get { return _builder.ZDepth; }
			set
			{
				if (value != ZDepth)
				{
					_builder.ZDepth = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the color the text is drawn with.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public Color Color
		{
			get { return _builder.Color; }
			set
			{
				if (!value.Equals(_builder.Color))
				{
					_builder.Color = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the color the background of the text is drawn with.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public Color BackgroundColor
		{
			get { return _builder.BackgroundColor; }
			set
			{
				if (!value.Equals(_builder.BackgroundColor))
				{
					_builder.BackgroundColor = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the height in pixels that takes up a row of text.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public int FontSize
		{
			get { return _builder.FontSize; }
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
		/// Gets or sets the scale multiplier for text size.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public float FontScale
		{
			get { return _builder.FontScale; }
			set
			{
				if (value != FontScale)
				{
					_builder.FontScale = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the text style to render the text with.
		/// </summary>
		public FontStyle FontStyle
		{
			get { return _builder.FontStyle; }
			set
			{
				if (value != FontStyle)
				{
					_builder.FontStyle = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the horizonal alignment of the text relative to its set bounding rect.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public HAlignment HAlignment
		{
			get { return _builder.HAlignment; }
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
		/// Gets or sets the vertical alignment of the text relative to its set bounding rect.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public VAlignment VAlignment
		{
			get { return _builder.VAlignment; }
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
		/// Gets or sets whether words are automatically wrapped, when a word does not snugly fit...
		/// Marks buffers as needing recalculating.
		/// </summary>
		public bool AutoWrap
		{
			get { return _builder.OversizeMode == OversizeMode.Wrap; }
			set
			{
				if (value != AutoWrap)
				{
					_builder.OversizeMode = value ? OversizeMode.Wrap : OversizeMode.None;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the character masking function. This function returns a string used to replace each character in the string.
		/// Marks buffers as needing recalculating.
		/// </summary>
		public CharacterMask CharacterMask
		{
			get { return _builder.CharacterMask; }
			set
			{
				if (value != _builder.CharacterMask)
				{
					_builder.CharacterMask = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets the precisely computed bounding rect containing the text, excluding empty space.
		/// </summary>
		public Rect BoundingRect
		{
			get
			{
				if (_needCalc)
					CreateBuffers();
				return _boundingRect;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TextRenderer"/> class.
		/// </summary>
		/// <param name="text">The initial text.</param>
		/// <param name="rect">The region in which to draw the text with alignment.</param>
		/// <param name="perfMode">The performance mode to use.</param>
		public TextRenderer(string text, IntRect rect, PerformanceMode perfMode)
		{
			_needCalc = true;
			_drawCalls = new List<TextRenderer.DrawCall>();

			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));
			if (perfMode == PerformanceMode.Immutable)
				throw new ArgumentException("Performance mode cannot be Immutable.", "perfMode");

			_perfMode = perfMode;
			_builder = new TextBuilder(text, rect);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="TextRenderer"/> class.
		/// </summary>
		/// <param name="text">The initial text.</param>
		/// <param name="loc">The where to draw the text with alignment.</param>
		/// <param name="perfMode">The performance mode to use.</param>
		public TextRenderer(string text, IntVector2D loc, PerformanceMode perfMode)
		{
			_needCalc = true;
			_drawCalls = new List<TextRenderer.DrawCall>();

			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));
			if (perfMode == PerformanceMode.Immutable)
				throw new ArgumentException("Performance mode cannot be Immutable.", "perfMode");

			_perfMode = perfMode;
			_builder = new TextBuilder(text, loc);
		}

		public void Dispose()
		{
			Dispose(true);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					for (int i = 0; i != _drawCalls.Count; i++)
						_drawCalls[i].Quads.Dispose();
				}
				_disposed = true;
			}
		}
		/// <summary>
		/// Draws the text built by the current data.
		/// </summary>
		public void Draw()
		{
			if (_needCalc)
				CreateBuffers();

			if (UseOrthographicTransforms)
			{
				App.Graphics.PushTransform();
				App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1f);
			}
			if (Clip)
				App.Graphics.PushClipperIntersect(Rect);

			for (int i = 0; i != _drawCalls.Count; i++)
			{
				DrawCall call = _drawCalls[i];
				App.Graphics.SetToMaterial(call.Material);
				call.Quads.Draw(App.Graphics);
			}
		
			if (UseOrthographicTransforms)
				App.Graphics.PopTransform();
			if (Clip)
				App.Graphics.PopClipper();
		}
		/// <summary>
		/// Returns the letterbox bounding rect for the indexed character in the character array, inclusively. Useful for
		/// calculating mouse-over-character behavior.
		/// </summary>
		/// <param name="index">The index of the character in the character array.</param>
		public Rect GetCharPosition(int index)
		{
			if (_needCalc)
				CreateBuffers();
			return _charPos[index];
		}

		private void CreateBuffers()
		{
			for (int i = 0; i != _drawCalls.Count; i++)
				_drawCalls[i].Quads.Dispose();
			_drawCalls.Clear();
			_boundingRect = Halfling.Geometry.Rect.Zero;

			List<TextGeometry> geos = new List<TextGeometry>(_builder.BuildTextGeometry());
			List<Rect> charPos = new List<Rect>();

			for (int i = 0; i != geos.Count; i++)
			{
				TextGeometry geo = geos[i];
				if (geo.Pass == 0)
				{
					charPos.Add(geo.Position);
					_boundingRect = _boundingRect != Halfling.Geometry.Rect.Zero ? BoundRects(_boundingRect, geo.Position) : geo.Position;
				}
				if (geo.Quad != null)
				{
					DrawCall currentCall;

					if (_drawCalls.Count == 0)
						_drawCalls.Add(currentCall = new DrawCall(geo.Material, _perfMode));
					else
					{
						DrawCall put = _drawCalls[_drawCalls.Count - 1];
						if (put.Material != geo.Material)
							_drawCalls.Add(currentCall = new DrawCall(geo.Material, _perfMode));
						else currentCall = put;
					}
					
					currentCall.Quads.Add(geo.Quad.Value);
				}
			}
			_charPos = charPos.ToArray();
			_needCalc = false;
		}
	}
}
