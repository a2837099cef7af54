using System;
using System.Collections.Generic;
using System.ComponentModel;
using Halfling.Geometry;

namespace Halfling.Graphics.Text {
	/// <summary>
	/// A class to render text at-runtime, allowing for dynamic text.
	/// </summary>
	public partial class TextRenderer : IDisposable {
		/// <summary>
		/// Gets or sets the text to be drawn.
		/// </summary>
		public string Text {
			get { return _builder.Text; }
			set {
				if (value != this.Text) {
					_builder.Text = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Whether to parse the strings as XML, which allows for tags to specify formatting.
		/// </summary>
		public bool XmlFormatting {
			get { return _builder.XmlFormatting; }
			set {
				if (value != XmlFormatting) {
					_builder.XmlFormatting = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the Rect grid to draw the text within.
		/// </summary>
		public IntRect Rect {
			get { return _builder.Rect; }
			set {
				if (value != Rect) {
					_builder.Rect = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the font to draw with.
		/// </summary>
		public DynamicFont Font {
			get { return _builder.Font; }
			set {
				if (value != Font) {
					_builder.Font = value;
					_needCalc = true;
				}
			}
		}

		public float ZDepth {
			get { return _builder.ZDepth; }
			set {
				if (!value.Equals(ZDepth)) {
					_builder.ZDepth = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the color of the text.
		/// </summary>
		public Color Color {
			get { return _builder.Color; }
			set {
				if (!value.Equals(_builder.Color)) {
					_builder.Color = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the background color of the text.
		/// </summary>
		public Color BackgroundColor {
			get { return _builder.BackgroundColor; }
			set {
				if (!value.Equals(_builder.BackgroundColor)) {
					_builder.BackgroundColor = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the font. These are all in points/cells.
		/// </summary>
		public int FontSize {
			get { return _builder.FontSize; }
			set {
				if (value != FontSize) {
					_builder.FontSize = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the font scale. This is the scale that is multiplied by
		/// glyphs and left side bearing (kerning) at render-time, is negative
		/// for flipped text, and can be a decimal.
		/// </summary>
		public float FontScale {
			get { return _builder.FontScale; }
			set {
				if (!value.Equals(FontScale)) {
					_builder.FontScale = value;
					_needCalc = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the font style.
		/// </summary>
		public FontStyle FontStyle {
			get { return _builder.FontStyle; }
			set {
				if (value != this.FontStyle) {
					_builder.FontStyle = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the horizontal alignment for the text.
		/// </summary>
		public HAlignment HAlignment {
			get { return _builder.HAlignment; }
			set {
				if (value != this.HAlignment) {
					_builder.HAlignment = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the vertical alignment for the text.
		/// </summary>
		public VAlignment VAlignment {
			get { return _builder.VAlignment; }
			set {
				if (value != this.VAlignment) {
					_builder.VAlignment = value;
					_needCalc = true;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets how to treat text that overflows the Rect grid.
		/// </summary>
		public OversizeMode OversizeMode {
			get { return _builder.OversizeMode; }
			set {
				if (value != this.OversizeMode) {
					_builder.OversizeMode = value;
					_needCalc = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the character mask to use on the text.
		/// </summary>
		public CharacterMask CharacterMask {
			get { return _builder.CharacterMask; }
			set {
				if (value != _builder.CharacterMask) {
					_builder.CharacterMask = value;
					_needCalc = true;
				}
			}
		}

		public Rect BoundingRect {
			get {
				if (_needCalc) CreateBuffers();
				return _boundingRect;
			}
		}
		
		/// <summary>
		/// Creates a new instance of the TextRenderer class with a specified Rect and
		/// performance mode.
		/// </summary>
		/// <param name="text">The text to render.</param>
		/// <param name="rect">The Rect to render the text within.</param>
		/// <param name="perfMode">The performance mode for the internal buffers.</param>
		public TextRenderer(string text, IntRect rect, PerformanceMode perfMode) {
			_needCalc = true;
			_drawCalls = new List<DrawCall>();
		
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new InvalidEnumArgumentException("perfMode", (int) perfMode,
					typeof(PerformanceMode));
			
			if (perfMode == PerformanceMode.Immutable ||
				perfMode == PerformanceMode.DynamicStreaming)
				throw new ArgumentException(
					"Performance mode cannot be Immutable or DynamicStreaming.", nameof(perfMode));
			
			_perfMode = perfMode;
			
			_builder = new TextBuilder(text, rect);
		}
		
		/// <summary>
		/// Creates a new instance of the TextRenderer class, starting from an initial
		/// position, spreading infinitely.
		/// </summary>
		/// <param name="text">The text to render.</param>
		/// <param name="loc">The location to render the text.</param>
		/// <param name="perfMode">The performance mode for the internal buffers.</param>
		public TextRenderer(string text, IntVector2D loc,
			PerformanceMode perfMode) {
			_needCalc = true;
			_drawCalls = new List<DrawCall>();
		
			if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
				throw new InvalidEnumArgumentException("perfMode", (int) perfMode,
					typeof(PerformanceMode));
			
			if (perfMode == PerformanceMode.Immutable ||
				perfMode == PerformanceMode.DynamicStreaming)
				throw new ArgumentException(
					"Performance mode cannot be Immutable or DynamicStreaming.", nameof(perfMode));
			
			_perfMode = perfMode;
			
			_builder = new TextBuilder(text, loc);
		}

		public void Dispose() {
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					for (int a = 0; a < _drawCalls.Count; a++) {
						_drawCalls[a].Quads.Dispose();
					}
				}
				_disposed = true;
			}
		}

		/// <summary>
		/// Draws the text with the current set params.
		/// </summary>
		public void Draw() {
			if (_needCalc) CreateBuffers();
			
			if (UseOrthographicTransforms) {
				App.Graphics.PushTransform();
				App.Graphics.Transform =
					Matrix.ProjectionOrthographic(App.Graphics, 1.0f);
			}
			
			if (Clip) App.Graphics.PushClipperIntersect(Rect);
			for (int a = 0; a < _drawCalls.Count; a++) {
				var drawCall = _drawCalls[a];
				App.Graphics.SetToMaterial(drawCall.Material);
				App.Graphics.Draw(drawCall.Quads);
			}
			if (UseOrthographicTransforms) App.Graphics.PopTransform();
			if (Clip) App.Graphics.PopClipper();
		}

		public Rect GetCharPosition(int index) {
			if (_needCalc) CreateBuffers();
			return _charPos[index];
		}

		private void CreateBuffers() {
			for (int a = 0; a < _drawCalls.Count; a++)
				_drawCalls[a].Quads.Dispose();
			_drawCalls.Clear();

			_boundingRect = (Halfling.Geometry.Rect) IntRect.Zero;
			
			// Get the TextBuilder to create new quads.
			var geom = new List<TextBuilder.TextGeometry>(_builder.BuildTextGeometry());
			
			// Divide the quads up by materials.
			var charPos = new List<Rect>();
			for (int a = 0; a < geom.Count; a++) {
				var t = geom[a];

				if (t.Pass == 0) {
					charPos.Add(t.Position);
					_boundingRect = _boundingRect != Halfling.Geometry.Rect.Zero ?
						Halfling.Geometry.Rect.BoundRects(_boundingRect, t.Position) : t.Position;
				}
				if (t.Quad == null) continue;
				
				DrawCall dc;
				if (_drawCalls.Count != 0 &&
					_drawCalls[_drawCalls.Count - 1].Material == t.Material)
					dc = _drawCalls[_drawCalls.Count - 1];
				else
					_drawCalls.Add(dc = new DrawCall(t.Material, _perfMode));
				dc.Quads.Add(t.Quad.Value);
			}
			
			_charPos = charPos.ToArray();
			_needCalc = false;
		}

		private partial struct DrawCall {
			public DrawCall(IMaterial mat, PerformanceMode perfMode) {
				Material = mat;
				Quads = new GraphicsList<Quad>(App.Graphics, perfMode);
			}
		}
	}
}
