/*
 * A leaf node holding an editable list of quads and one material, drawn either immediately or
 * through merged static batches. Every change to the quads or to a material property raises
 * BatchingInvalidated, which makes any static subtree containing the node rebuild. Immediate
 * drawing sets the material and draws each quad with scaled vertex colors. The static path creates
 * a RenderBatch that stores transformed quads in a GraphicsList and absorbs later QuadListNodes
 * with an equal material and compatible clipping.
 */
using System.Collections;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	public partial class QuadListNode : BaseRenderTreeLeafNode<QuadListNode>, IList<Quad>
	{
		#region Properties
		public int Count
		{
			get { return _quads.Count; }
		}

		bool ICollection<Quad>.IsReadOnly
		{
			get { return false; }
		}

		public Quad this[int index]
		{
			get { return _quads[index]; }
			// Writing an equal quad raises no invalidation.
			set
			{
				if (value != _quads[index])
				{
					_quads[index] = value;
					InvokeBatchingInvalidated();
				}
			}
		}

		public Shader Shader
		{
			get { return _mat.Shader; }
			set
			{
				if (value != _mat.Shader)
				{
					_mat.Shader = value;
					InvokeBatchingInvalidated();
				}
			}
		}

		public ShaderConstantCollection ShaderConstants
		{
			get { return _mat.ShaderConstants; }
			// Handlers move from the old collection to the new one, so that edits made inside the
			// collection also invalidate batching. The final call reports the swap itself.
			set
			{
				if (value != _mat.ShaderConstants)
				{
					if (_mat.ShaderConstants != null)
					{
						_mat.ShaderConstants.ConstantAdded -= OnShaderConstantsChanged;
						_mat.ShaderConstants.ConstantRemoved -= OnShaderConstantsChanged;
						_mat.ShaderConstants.ConstantModified -= OnShaderConstantsChanged;
					}
					_mat.ShaderConstants = value;
					if (_mat.ShaderConstants != null)
					{
						_mat.ShaderConstants.ConstantAdded += OnShaderConstantsChanged;
						_mat.ShaderConstants.ConstantRemoved += OnShaderConstantsChanged;
						_mat.ShaderConstants.ConstantModified += OnShaderConstantsChanged;
					}
					OnShaderConstantsChanged(null, null);
				}
			}
		}

		public Texture Texture
		{
			get { return _mat.Texture; }
			set
			{
				if (value != _mat.Texture)
				{
					_mat.Texture = value;
					InvokeBatchingInvalidated();
				}
			}
		}

		public Color Color
		{
			get { return _mat.Color; }
			set
			{
				if (!value.Equals(_mat.Color))
				{
					_mat.Color = value;
					InvokeBatchingInvalidated();
				}
			}
		}

		public TargetBlendMode TargetBlendMode
		{
			get { return _mat.TargetBlendMode; }
			set
			{
				if (value != _mat.TargetBlendMode)
				{
					_mat.TargetBlendMode = value;
					InvokeBatchingInvalidated();
				}
			}
		}
		#endregion

		#region Constructors
		public QuadListNode()
		{
			_quads = new List<Quad>();
			_mat = new Material(null, Graphics.Color.White);
		}

		public QuadListNode(IEnumerable<Quad> quads)
		{
			_quads = new List<Quad>();
			_mat = new Material(null, Graphics.Color.White);

			AddRange(quads);
		}

		/// <summary>
		/// The material exists before SetTo runs, because SetTo reads and writes it through the
		/// properties.
		/// </summary>
		public QuadListNode(IMaterial material)
		{
			_quads = new List<Quad>();
			_mat = new Material(null, Graphics.Color.White);

			SetTo(material);
		}

		public QuadListNode(IEnumerable<Quad> quads, IMaterial material)
		{
			_quads = new List<Quad>();
			_mat = new Material(null, Graphics.Color.White);

			SetTo(material);
			AddRange(quads);
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Copies each material property through the setters, so only values that differ raise
		/// invalidation. Shader constants are copied into the node's own collection, which is
		/// created only when there is something to copy. A null material resets to no shader, no
		/// texture, white and AlphaBlend, and empties the constants while keeping the collection.
		/// </summary>
		public void SetTo(IMaterial material)
		{
			if (material != null)
			{
				Shader = material.Shader;
				if (ShaderConstants != null)
					ShaderConstants.Clear();
				if (material.ShaderConstants != null && material.ShaderConstants.Count > 0)
				{
					if (ShaderConstants == null)
						ShaderConstants = new ShaderConstantCollection();
					ShaderConstants.AddRange(material.ShaderConstants);
				}
				Texture = material.Texture;
				Color = material.Color;
				TargetBlendMode = material.TargetBlendMode;
			}
			else
			{
				Shader = null;
				if (ShaderConstants != null)
					ShaderConstants.Clear();
				Texture = null;
				Color = Graphics.Color.White;
				TargetBlendMode = TargetBlendMode.AlphaBlend;
			}
		}

		public void Add(Quad quad)
		{
			_quads.Add(quad);
			InvokeBatchingInvalidated();
		}

		public void AddRange(IEnumerable<Quad> quads)
		{
			_quads.AddRange(quads);
			InvokeBatchingInvalidated();
		}

		public void Insert(int index, Quad quad)
		{
			_quads.Insert(index, quad);
			InvokeBatchingInvalidated();
		}

		public void RemoveAt(int index)
		{
			_quads.RemoveAt(index);
			InvokeBatchingInvalidated();
		}

		public bool Remove(Quad quad)
		{
			if (_quads.Remove(quad))
			{
				InvokeBatchingInvalidated();
				return true;
			}
			else
				return false;
		}

		public void Clear()
		{
			_quads.Clear();
			InvokeBatchingInvalidated();
		}

		public int IndexOf(Quad quad)
		{
			return _quads.IndexOf(quad);
		}

		public bool Contains(Quad quad)
		{
			return _quads.Contains(quad);
		}

		public IEnumerator<Quad> GetEnumerator()
		{
			return _quads.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		public void CopyTo(Quad[] array, int arrayIndex)
		{
			_quads.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Passes itself as the material, so the clone gets a new list with the same quads and the
		/// material settings applied through SetTo.
		/// </summary>
		public override QuadListNode Clone()
		{
			return new QuadListNode(_quads, this);
		}

		/// <summary>
		/// The caller has already put the transform and clipper on the GraphicsManager; only the
		/// color scale is applied here, multiplied into each vertex color.
		/// </summary>
		protected override void DrawDynamic(GraphicsManager gfx, Color vertexColorScale)
		{
			gfx.SetToMaterial(_mat);
			for (int i = _quads.Count, index = 0; index < i; index++)
			{
				Quad quad = _quads[index];
				quad.V1.Color *= vertexColorScale;
				quad.V2.Color *= vertexColorScale;
				quad.V3.Color *= vertexColorScale;
				quad.V4.Color *= vertexColorScale;
				gfx.Draw(in quad);
			}
		}

		/// <summary>
		/// Returns the union of each quad's transformed bounding box. With no quads it still
		/// returns a non-null, zero-size rect at float.MinValue, and batch creation reads the
		/// bounds with .Value.
		/// </summary>
		protected override Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings)
		{
			Rect? bounds = null;
			int count = _quads.Count;

			for (int i = 0; i < count; i++)
			{
				Quad quad = _quads[i];
				Vector3D v1 = renderSettings.Transform.TransformPoint(quad.V1.Location, true);
				Vector3D v2 = renderSettings.Transform.TransformPoint(quad.V2.Location, true);
				Vector3D v3 = renderSettings.Transform.TransformPoint(quad.V3.Location, true);
				Vector3D v4 = renderSettings.Transform.TransformPoint(quad.V4.Location, true);
				Rect curBounds = Rect.BoundPoints((Vector2D)v1, (Vector2D)v2, (Vector2D)v3, (Vector2D)v4);

				if (bounds == null)
					bounds = curBounds;
				else
					bounds = Rect.BoundRects(bounds.Value, curBounds);
			}

			return bounds ?? new Rect(float.MinValue, float.MinValue, 0, 0);
		}

		protected override IRenderBatch CreateRenderBatch(GraphicsManager gfx, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
		{
			return new RenderBatch(gfx, this, renderSettings, preComputedBounds);
		}

		private void OnShaderConstantsChanged(object sender, ShaderConstantEventArgs e)
		{
			InvokeBatchingInvalidated();
		}
		#endregion

		#region RenderBatch Class
		private partial class RenderBatch : IRenderBatch
		{
			#region Constructors
			/// <summary>
			/// Starts the batch from its first node and stores its transformed, color-scaled quads
			/// in a static GraphicsList. The node's bounds are kept for later overlap tests, and
			/// the clipper is kept only when the node extends past it. preComputedBounds must not
			/// be null.
			/// </summary>
			public RenderBatch(GraphicsManager gfx, QuadListNode firstNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
			{
				_bounds = new List<Rect>();
				_quads = new GraphicsList<Quad>(gfx, PerformanceMode.Static);
				_mat = new Material(firstNode._mat);
								
				for (int i = firstNode._quads.Count, index = 0; index < i; index++)
				{
					Quad quad = firstNode._quads[index];
					RenderBatchUtil.TransformQuad(ref quad, ref renderSettings);
					_quads.Add(quad);
				}

				_bounds.Add(preComputedBounds.Value);
				_clipper = RenderBatchUtil.NeedsClip(preComputedBounds, renderSettings.Clipper) ? renderSettings.Clipper : null;
			}
			#endregion

			#region Methods
			public void Dispose()
			{
				_quads.Dispose();
			}

			/// <summary>
			/// The vertices are already in final form, so only the base transform is set. This is
			/// why DrawNode marks its settings dirty after a static subtree.
			/// </summary>
			public void Draw(GraphicsManager gfx)
			{
				gfx.Transform = gfx.BaseTransform;
				gfx.Clipper = (IntRect?)_clipper;
				gfx.SetToMaterial(_mat);
				_quads.Draw(gfx);
			}

			/// <summary>
			/// Accepts only another QuadListNode with an equal material and clipping that agrees
			/// with this batch. For example, a batch lying fully inside the clip stores no clipper,
			/// so a node crossing the clip edge needs one and is refused.
			/// </summary>
			public bool TryAddToBatch(IRenderTreeLeafNode leafNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
			{
				if (leafNode is QuadListNode other && other._mat.Equals(_mat) && RenderBatchUtil.AreClippersCompatible(_clipper, preComputedBounds, renderSettings.Clipper))
				{
					for (int i = other._quads.Count, index = 0; index < i; index++)
					{
						Quad quad = other._quads[index];
						RenderBatchUtil.TransformQuad(ref quad, ref renderSettings);
						_quads.Add(quad);
					}
					_bounds.Add(preComputedBounds.Value);
					return true;
				}
				else
					return false;
			}

			/// <summary>
			/// True when the rectangle overlaps none of the nodes merged so far, which lets a later
			/// leaf be merged into an older batch past this one.
			/// </summary>
			public bool CanRenderAfter(Rect rect)
			{
				for (int i = _bounds.Count, index = 0; index < i; index++)
				{
					if (_bounds[index].IntersectsWith(rect))
						return false;
				}
				return true;
			}
			#endregion
		}
		#endregion
	}
}
