using System;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Graphics.Text
{
	// State of the TextRenderer whose members are in Halfling13_Core/Graphics/Text/TextRenderer.cs.
	public partial class TextRenderer
	{
		#region Fields

		private readonly TextBuilder _builder;
		private readonly PerformanceMode _perfMode;
		private readonly List<DrawCall> _drawCalls;
		private bool _needCalc;
		private bool _disposed;
		private Rect[] _charPos = new Rect[0];
		private Rect _boundingRect;

		#endregion

		#region Properties

		/// <summary>Gets or sets whether drawing is clipped to <see cref="Rect"/>.</summary>
		public bool Clip { get; set; } = true;

		/// <summary>Gets or sets whether the text is drawn in screen pixels (an orthographic transform) instead of the current transform.</summary>
		public bool UseOrthographicTransforms { get; set; }

		#endregion

		private partial struct DrawCall
		{
			public IMaterial Material;
			public GraphicsList<Quad> Quads;
		}

		/// <summary>The smallest rect holding both rects.</summary>
		private static Rect BoundRects(Rect a, Rect b)
		{
			float left = Math.Min(a.Left, b.Left);
			float top = Math.Min(a.Top, b.Top);
			float right = Math.Max(a.Right, b.Right);
			float bottom = Math.Max(a.Bottom, b.Bottom);
			return new Rect(left, top, right - left, bottom - top);
		}
	}
}
