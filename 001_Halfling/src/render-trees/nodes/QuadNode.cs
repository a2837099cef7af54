/*
 * A leaf node that draws a single quad with its own material, using the same invalidation, dynamic
 * drawing and static batching scheme as the list node. Changes to the quad or to any material
 * property raise BatchingInvalidated. A RenderBatch gathers QuadNodes with equal materials and
 * compatible clipping into one GraphicsList.
 */
using System;
using Halfling;
using Halfling.Geometry;

namespace Halfling.Graphics.RenderTrees
{
	public partial class QuadNode : BaseRenderTreeLeafNode<QuadNode>
	{
		#region Properties
		public Quad Quad
		{
			get { return _quad; }
			set
			{
				if (value != _quad)
				{
					_quad = value;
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
			set
			{
				// Handlers move from the old constants collection to the new one, so in-place
				// edits also invalidate batching.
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
		public QuadNode()
		{
			_mat = new Material(null, Graphics.Color.White);
		}

		/// <summary>
		/// The quad is set before the material; both go through the setters and raise invalidation.
		/// </summary>
		public QuadNode(Quad quad, IMaterial material)
		{
			_mat = new Material(null, Graphics.Color.White);

			Quad = quad;
			SetTo(material);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Copies the material through the property setters, so only differing values invalidate.
		/// Constants are copied into the node's own collection. A null material resets the defaults
		/// and keeps any existing collection, emptied.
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

		public override QuadNode Clone()
		{
			return new QuadNode(_quad, _mat);
		}

		/// <summary>
		/// Everything but the color scale is already on the GraphicsManager; the quad's vertex
		/// colors are scaled before it is drawn.
		/// </summary>
		protected override void DrawDynamic(GraphicsManager gfx, Color vertexColorScale)
		{
			gfx.SetToMaterial(_mat);

			Quad quad = _quad;
			quad.V1.Color *= vertexColorScale;
			quad.V2.Color *= vertexColorScale;
			quad.V3.Color *= vertexColorScale;
			quad.V4.Color *= vertexColorScale;
			gfx.Draw(in quad);
		}

		/// <summary>
		/// Always returns a value: the bounding box of the four transformed corners.
		/// </summary>
		protected override Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings)
		{
			Vector3D v1 = renderSettings.Transform.TransformPoint(_quad.V1.Location, true);
			Vector3D v2 = renderSettings.Transform.TransformPoint(_quad.V2.Location, true);
			Vector3D v3 = renderSettings.Transform.TransformPoint(_quad.V3.Location, true);
			Vector3D v4 = renderSettings.Transform.TransformPoint(_quad.V4.Location, true);
			
			return Rect.BoundPoints((Vector2D)v1, (Vector2D)v2, (Vector2D)v3, (Vector2D)v4);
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
			/// Stores the first quad, transformed and color-scaled, in a static GraphicsList. The
			/// clipper is kept only when the quad's bounds are not fully inside it, and
			/// preComputedBounds must not be null.
			/// </summary>
			public RenderBatch(GraphicsManager gfx, QuadNode firstNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
			{
				_bounds = new System.Collections.Generic.List<Rect>();
				_quads = new GraphicsList<Quad>(gfx, PerformanceMode.Static);
				_mat = new Material(firstNode._mat);
								
				Quad quad = firstNode._quad;
				RenderBatchUtil.TransformQuad(ref quad, ref renderSettings);
				_quads.Add(quad);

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
			/// The base transform is used as is, because the stored vertices already include the
			/// node transforms.
			/// </summary>
			public void Draw(GraphicsManager gfx)
			{
				gfx.Transform = gfx.BaseTransform;
				gfx.Clipper = (IntRect?)_clipper;
				gfx.SetToMaterial(_mat);
				_quads.Draw(gfx);
			}

			/// <summary>
			/// Merges only QuadNodes whose material equals this batch's and whose clipping agrees.
			/// Each merged quad adds its bounds for later overlap checks.
			/// </summary>
			public bool TryAddToBatch(IRenderTreeLeafNode leafNode, RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds)
			{
				if (leafNode is QuadNode other && other._mat.Equals(_mat) && RenderBatchUtil.AreClippersCompatible(_clipper, preComputedBounds, renderSettings.Clipper))
				{
					Quad quad = other._quad;
					RenderBatchUtil.TransformQuad(ref quad, ref renderSettings);
					_quads.Add(quad);
					_bounds.Add(preComputedBounds.Value);
					return true;
				}
				else
					return false;
			}

			/// <summary>
			/// A later leaf may skip past this batch only when its rectangle overlaps none of the
			/// merged quads' bounds.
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
