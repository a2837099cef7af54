/*
 * This scene component owns a particle system, updates it on the scene or application clock, draws
 * it and reports its render bounds. Particles are either kept in world space, where they are drawn
 * and bounded as they are, or in node-local space, where they are drawn under the node's world
 * transform. In local mode the component re-bounds whenever the node's world transform changes.
 * Bounds are also marked stale whenever the particle system raises BoundingRectInvalidated.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Particles;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Halfling.Scene.Dim2.Particles
{
	public partial class SceneParticleSystem : SceneComponent, IDisposable
	{
		public ParticleSystemDef Def { get => _ps.Def; set => _ps.Def = value; }
		public int ParticleCount => _ps.ParticleCount;
		public int UpdateBucket { get => base.UpdateBucket; set => base.UpdateBucket = value; }
		public int RenderBucket { get => base.RenderBucket; set => base.RenderBucket = value; }
		public bool RenderInWorldSpace
		{
			get => p_renderInWorldSpace;
			set
			{
				// When the mode flips on an attached node, the WorldTransformChanged subscription
				// is swapped; an unattached component subscribes later, in OnComponentAttached.
				if (value != p_renderInWorldSpace)
				{
					p_renderInWorldSpace = value;
					SetNeedsReBound();
					if (Node != null)
					{
						if (value)
							Node.WorldTransformChanged -= OnWorldTransformChanged;
						else
							Node.WorldTransformChanged += OnWorldTransformChanged;
					}
				}
			}
		}
		public bool EnableEmission { get => _ps.EnableEmission; set => _ps.EnableEmission = value; }
		public float EmissionScale { get => _ps.EmissionScale; set => _ps.EmissionScale = value; }
		public SceneParticleSystem(GraphicsManager gfx, ParticleSystemDef def)
		{
			if (def == null)
				throw new ArgumentNullException(nameof(def));
			_ps = new ParticleSystem(gfx, def);
			_ps.BoundingRectInvalidated += OnBoundingRectInvalidated;
		}
		public void Dispose()
		{
			_ps.Dispose();
		}

		public void EmitOneShot(Time dt, List<IParticleDataUpdater> preInitializers = null, List<IParticleDataUpdater> postInitializers = null, bool useEmissionScale = true)
		{
			_ps.EmitOneShot(Def.EmitPerOneShot, dt, preInitializers, postInitializers, useEmissionScale);
		}
		public void EmitOneShot(int count, Time dt, List<IParticleDataUpdater> preInitializers = null, List<IParticleDataUpdater> postInitializers = null, bool useEmissionScale = true)
		{
			_ps.EmitOneShot(count, dt, preInitializers, postInitializers, useEmissionScale);
		}
		public void Clear()
		{
			_ps.Clear();
		}

		protected override void Update(SceneRoot root)
		{
			// The node frame is pushed only for the simulation step, so updaters can read the
			// SceneNode; the geometry refresh runs after the frame has been popped.
			using (DataStack.PushStackFrame(Node))
				_ps.Update(UpdateInRealTime ? App.Clock.DeltaTime : root.Clock.DeltaTime, DeallocUnusedData);
			if (RefreshGeometryInUpdate)
				_ps.RefreshGeometry();
		}
		protected override void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
		{
			if (RenderInWorldSpace)
				_ps.Draw();
			else using (App.Graphics.PushTransformMultiply(Node.WorldTransform))
				_ps.Draw();
		}

		protected override Rect? GetRenderBounds(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
		{
			Rect? bounds = _ps.GetBoundingRect();
			// In local mode the local bounding rect is mapped through the node's world transform,
			// and a null rect stays null.
			if (RenderInWorldSpace)
				return bounds;
			else
				return bounds == null ? (Rect?)null : Node.WorldTransform.TransformRect(bounds.Value);
		}

		private void OnBoundingRectInvalidated(object sender, EventArgs e)
		{
			SetNeedsReBound();
		}
		/// <summary>
		/// This subscribes only in local mode, matching the setter, and forces an immediate
		/// re-bound because the node's transform now applies to the bounds.
		/// </summary>
		protected override void OnComponentAttached(SceneNode node)
		{
			if (!RenderInWorldSpace)
			{
				node.WorldTransformChanged += OnWorldTransformChanged;
				SetNeedsReBound();
			}
		}
		protected override void OnComponentDetached(SceneNode node)
		{
			if (!RenderInWorldSpace)
				node.WorldTransformChanged -= OnWorldTransformChanged;
		}
		private void OnWorldTransformChanged(object sender, EventArgs e)
		{
			SetNeedsReBound();
		}
	}
}
