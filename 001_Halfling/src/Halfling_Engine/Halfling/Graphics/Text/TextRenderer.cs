/*
 * Draws a block of text by keeping a TextBuilder with all text settings and turning its geometry
 * into batched quad lists. Each property setter writes to the builder and marks the cached
 * geometry stale. The rebuild is lazy: Draw, BoundingRect and GetCharPosition call CreateBuffers
 * first when the cache is stale. CreateBuffers disposes the old quad lists, records character
 * positions and the bounding box, and groups quads into one draw call per run of equal materials.
 * Draw then sets each material in turn and draws its quads, with an optional transform and clip
 * around the loop.
 */
using Halfling.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static Halfling.Graphics.Text.TextBuilder;

namespace Halfling.Graphics.Text
{
    public partial class TextRenderer : IDisposable
    {
        public string Text
        {
            get { return _builder.Text; }
            set
            {
                // Every setter here follows this pattern. Only a changed value reaches the builder
                // and sets _needCalc, so assigning the same value again does not force
                // CreateBuffers on the next draw.
                if (value != Text)
                {
                    _builder.Text = value;
                    _needCalc = true;
                }
            }
        }
        public bool XmlFormatting
        {
            get { return _builder.XmlFormatting; }
            set
            {
                if (value != XmlFormatting)
                {
                    _builder.XmlFormatting = value;
                    _needCalc = true;
                }
            }
        }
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
        public float ZDepth
        {
            get { return _builder.ZDepth; }
            set
            {
                // float.Equals treats NaN as equal to NaN, so setting NaN twice in a row does not
                // trigger a second rebuild, where != would.
                if (!value.Equals(ZDepth))
                {
                    _builder.ZDepth = value;
                    _needCalc = true;
                }
            }
        }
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
        public float FontScale
        {
            get { return _builder.FontScale; }
            set
            {
                if (!value.Equals(FontScale))
                {
                    _builder.FontScale = value;
                    _needCalc = true;
                }
            }
        }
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
        public OversizeMode OversizeMode
        {
            get { return _builder.OversizeMode; }
            set
            {
                if (value != OversizeMode)
                {
                    _builder.OversizeMode = value;
                    _needCalc = true;
                }
            }
        }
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
        /// Reading this property can rebuild, and so dispose and recreate, all quad lists when any
        /// setting changed since the last build.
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



        public TextRenderer(string text, IntRect rect, PerformanceMode perfMode)
        {
            // The cache starts stale, so the first Draw or query builds the geometry.
            _needCalc = true;
            _drawCalls = new List<DrawCall>();

            // Casts of arbitrary integers to PerformanceMode are rejected here. The value is later
            // passed to every GraphicsList that CreateBuffers creates.
            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));
            if (perfMode == PerformanceMode.Immutable || perfMode == PerformanceMode.DynamicStreaming)
                throw new ArgumentException("Performance mode cannot be Immutable or DynamicStreaming.", "perfMode");
            _perfMode = perfMode;

            _builder = new TextBuilder(text, rect);
        }
        /// <summary>
        /// Validates perfMode like the rect constructor, but the builder is created from a location
        /// instead of a rectangle.
        /// </summary>
        public TextRenderer(string text, IntVector2D loc, PerformanceMode perfMode)
        {
            _needCalc = true;
            _drawCalls = new List<DrawCall>();

            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
                throw new InvalidEnumArgumentException("perfMode", (int)perfMode, typeof(PerformanceMode));
            if (perfMode == PerformanceMode.Immutable || perfMode == PerformanceMode.DynamicStreaming)
                throw new ArgumentException("Performance mode cannot be Immutable or DynamicStreaming.", "perfMode");
            _perfMode = perfMode;

            _builder = new TextBuilder(text, loc);
        }
        
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// _disposed makes repeated calls no-ops. The quad lists are released only when disposing
        /// is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    for (int i = 0; i < _drawCalls.Count; i++)
                        _drawCalls[i].Quads.Dispose();
                }

                _disposed = true;
            }
        }


        public void Draw()
        {
            if (_needCalc)
                CreateBuffers();

            // Each push here is matched by a pop after the loop, so the transform and clipper
            // stacks are left as they were found.
            if (UseOrthographicTransforms)
            {
                App.Graphics.PushTransform();
                App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1);
            }
            if (Clip)
            {
                App.Graphics.PushClipperIntersect(Rect);
            }

            // Each draw call sets its material once and then draws all of its quads. Fewer runs of
            // changing material mean fewer material switches.
            for (int i = 0; i < _drawCalls.Count; i++)
            {
                DrawCall d = _drawCalls[i];
                App.Graphics.SetToMaterial(d.Material);
                App.Graphics.Draw(d.Quads);
            }

            if (UseOrthographicTransforms)
                App.Graphics.PopTransform();
            if (Clip)
            {
                App.Graphics.PopClipper();
            }
        }
        /// <summary>
        /// Index counts only pass-0 geometry entries, in the order the builder produced them. An
        /// index outside that range throws from the array access.
        /// </summary>
        public Rect GetCharPosition(int index)
        {
            if (_needCalc)
                CreateBuffers();
            return _charPos[index];
        }



        private void CreateBuffers()
        {
            // The old quad lists are disposed before the list is cleared. Otherwise they would be
            // dropped without being released.
            for (int i = 0; i < _drawCalls.Count; i++)
            {
                _drawCalls[i].Quads.Dispose();
            }
            _drawCalls.Clear();
            _boundingRect = IntRect.Zero;

            // The builder's output is copied into a list, so it is enumerated only once per
            // rebuild.
            List<TextGeometry> geo = new List<TextGeometry>(_builder.BuildTextGeometry());
            List<Rect> position = new List<Rect>();

            for (int i = 0; i < geo.Count; i++)
            {
                TextGeometry t = geo[i];

                // Only pass-0 entries add a character position and grow the bounding box. Other
                // passes add quads only, so _charPos holds one rect per pass-0 entry.
                if (t.Pass == 0)
                {
                    position.Add(t.Position);

                    // The first pass-0 rect seeds the box and each later one is merged in with
                    // BoundRects. Text with no pass-0 entries leaves the box at Zero.
                    _boundingRect = (_boundingRect != Halfling.Geometry.Rect.Zero ? Halfling.Geometry.Rect.BoundRects(_boundingRect, t.Position) : t.Position);
                }

                // Entries without a quad still counted for positions above but add nothing to
                // draw.
                if (t.Quad != null)
                {
                    DrawCall drawCall;
                    // Only consecutive quads with the same material share a draw call. For
                    // example, materials A, A, B, A give three calls holding 2, 1 and 1 quads, not
                    // two.
                    if (_drawCalls.Count == 0 || _drawCalls[_drawCalls.Count - 1].Material != t.Material)
                    {
                        _drawCalls.Add(drawCall = new DrawCall(t.Material, _perfMode));
                    }
                    else
                        drawCall = _drawCalls[_drawCalls.Count - 1];

                    drawCall.Quads.Add(t.Quad.Value);
                }
            }

            // Positions are frozen into an array so that GetCharPosition does not rebuild a list
            // on every lookup.
            _charPos = position.ToArray();

            // Cleared last, after every buffer is rebuilt. A throw partway through leaves the
            // cache stale, so the next access tries the build again.
            _needCalc = false;
        }



        private partial struct DrawCall
        {
            /// <summary>
            /// Each draw call owns a new GraphicsList bound to App.Graphics with the renderer's
            /// performance mode. That list is disposed by the next CreateBuffers or by Dispose.
            /// </summary>
            public DrawCall(IMaterial mat, PerformanceMode perfMode)
            {
                Material = mat;
                Quads = new GraphicsList<Quad>(App.Graphics, perfMode);
            }
        }
    }
}
