using System;
using System.Collections.Generic;
using System.Diagnostics;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Particles;
using Halfling.Timing;

namespace Halfling.Scene.Dim2.Particles
{
	/// <summary>
	/// Wrapper for a <see cref="ParticleSystem"/> as a <see cref="SceneComponent"/>.<para />
	/// 
	/// The <see cref="SceneComponent.RenderBucket"/> and <see cref="SceneComponent.CullingEnabled"/> properties control when and whether (resp.) the particle system is rendered by a <see cref="SceneViewport"/>.<para />
	/// 
	/// Since particle system updating happens on a per-elapsed-time basis, the dt passed to <see cref="SceneComponent.Update"/> is used
	/// instead of that passed to <see cref="SceneComponent.FixedUpdate"/>.
	/// </summary>
	public partial class SceneParticleSystem : SceneComponent, IDisposable
	{
		/// <remarks> The <see cref="ParticleSystemDef"/> provided here must also implement <see cref="IParticleSystemRenderer"/> in order to actually render.</remarks>
		public ParticleSystemDef Def { get { return _ps.Def; } set { _ps.Def = value; } }
		public int ParticleCount { get { return _ps.ParticleCount; } }
		
		public new int UpdateBucket { get { return base.UpdateBucket; } set { base.UpdateBucket = value; } }
		public new int RenderBucket { get { return base.RenderBucket; } set { base.RenderBucket = value; } }
		
		/// <summary> Whether this particle system's transform, if any, is applied to created particles and if the particle renderer used by this component will apply the latest transform to already-created particles in its <see cref="IParticleRenderer.Rebind"/> method. </summary>
		public bool RenderInWorldSpace
		{
			get { return p_renderInWorldSpace; }
			set
			{
				if(value != p_renderInWorldSpace)
				{
					p_renderInWorldSpace = value;
					SetNeedsReBound();
					
					if(Node != null)
					{
						if(value) Node.WorldTransformChanged -= OnWorldTransformChanged;
						else Node.WorldTransformChanged += OnWorldTransformChanged;
					}
				}	
			}
		}
		
		public bool EnableEmission { get { return _ps.EnableEmission; } set { _ps.EnableEmission = value; } }
		public float EmissionScale { get { return _ps.EmissionScale; } set { _ps.EmissionScale = value; } }
		
		public SceneParticleSystem(GraphicsManager gfx, ParticleSystemDef def)
		{
			if(def == null) throw new ArgumentNullException("def");
			
			_ps = new ParticleSystem(gfx, def);
			_ps.BoundingRectInvalidated += OnBoundingRectInvalidated;
		}
		
		public void Dispose()
		{
			_ps.Dispose();
		}
		
		public void EmitOneShot(
			Time dt,
			List<IParticleDataUpdater> preInitializers = null,
			List<IParticleDataUpdater> postInitializers = null,
			bool useEmissionScale = true)
		{
			_ps.EmitOneShot(Def.EmitPerOneShot, dt, preInitializers, postInitializers, useEmissionScale);
		}
		
		public void EmitOneShot(
			int count,
			Time dt,
			List<IParticleDataUpdater> preInitializers = null,
			List<IParticleDataUpdater> postInitializers = null,
			bool useEmissionScale = true)
		{
			_ps.EmitOneShot(count, dt, preInitializers, postInitializers, useEmissionScale);
		}
		
		public void Clear()
		{
			_ps.Clear();
		}
		
		protected override void Update(SceneRoot root)
		{
			using(DataStack.PushStackFrame<SceneNode>(Node))
			{
				_ps.Update(UpdateInRealTime ? App.Clock.DeltaTime : root.Clock.DeltaTime, DeallocUnusedData);
			}
			
			if(RefreshGeometryInUpdate) _ps.RefreshGeometry();
		}
		
		protected override void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
		{
			if(RenderInWorldSpace)
			{
				_ps.Draw();
			}
			else
			{
				using(App.Graphics.PushTransformMultiply(Node.WorldTransform))
				{
					_ps.Draw();
				}
			}
		}
		
		protected override Rect? GetRenderBounds(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
		{
			Rect? bounds = _ps.GetBoundingRect();
			
			return RenderInWorldSpace ? bounds : bounds.HasValue ? Node.WorldTransform.TransformRect(bounds.Value) : (Rect?)null;
		}
		
		private void OnBoundingRectInvalidated(object sender, EventArgs e)
		{
			SetNeedsReBound();
		}
		
		protected override void OnComponentAttached(SceneNode node)
		{
			if(!RenderInWorldSpace)
			{
				node.WorldTransformChanged += OnWorldTransformChanged;
				SetNeedsReBound();
			}
		}
		
		protected override void OnComponentDetached(SceneNode node)
		{
			if(!RenderInWorldSpace) node.WorldTransformChanged -= OnWorldTransformChanged;
		}
		
		private void OnWorldTransformChanged(object sender, EventArgs e)
		{
			Debug.Assert(!RenderInWorldSpace);
			SetNeedsReBound();
		}
	}
}
