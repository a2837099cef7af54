using System;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	// State of the internal render tree node whose members are in Source/graphics/renderTrees.cs.

	public partial class InternalNode
	{
		#region Fields

		private readonly List<IRenderTreeNode> _children;
		private Action e_batchingInvalidated;
		private bool p_isEnabled;
		private IRenderTreeInternalNode p_parent;
		private RenderPerformanceMode p_performanceMode = RenderPerformanceMode.Dynamic;
		private Rect? p_clipper;
		private Matrix p_transform;
		private Color p_colorScale;

		#endregion

		/// <summary>A name for debugging.</summary>
		public string Name { get; set; }

		public override string ToString()
		{
			return Name ?? base.ToString();
		}
	}
}
