/*
 * State of two quad leaf nodes: one holds a list of quads, the other a single quad, and each is
 * drawn with one material. Each node's nested render batch keeps its quads in a GraphicsList,
 * along with a list of their bounds and an optional clipper.
 */
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	// State of the quad leaf nodes whose members are in Source/graphics/renderTrees.cs.

	public partial class QuadListNode
	{
		private readonly List<Quad> _quads;
		private readonly Material _mat;

		private partial class RenderBatch
		{
			private readonly List<Rect> _bounds;
			private readonly GraphicsList<Quad> _quads;
			private readonly Material _mat;
			private readonly Rect? _clipper;
		}
	}

	public partial class QuadNode
	{
		private Quad _quad;
		private readonly Material _mat;

		private partial class RenderBatch
		{
			private readonly List<Rect> _bounds;
			private readonly GraphicsList<Quad> _quads;
			private readonly Material _mat;
			private readonly Rect? _clipper;
		}
	}
}
