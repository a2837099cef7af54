using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Particles.Dim2;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// Component that renders 2D particles.
	/// </summary>
	public partial class ParticleRenderer : Component
	{
		/// <summary>
		/// Gets or sets the bucket of this component's draw operation.
		/// </summary>
		public new int RenderBucket
		{
			get { return base.RenderBucket; }
			set { base.RenderBucket = value; }
		}
		/// <summary>
		/// Gets or sets the layer of this component's draw operation within its bucket.
		/// </summary>
		public new int RenderLayer
		{
			get { return base.RenderLayer; }
			set { base.RenderLayer = value; }
		}
		/// <summary>
		/// Gets or sets the update bucket of this component's <see cref="Component.Update"/> method.
		/// </summary>
		public new int UpdateBucket
		{
			get { return base.UpdateBucket; }
			set { base.UpdateBucket = value; }
		}

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ParticleRenderer"/> class.
		/// </summary>
		/// <param name="renderer">The renderer.</param>
		/// <param name="updater">The updater.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="renderer"/> is <c>null</c>.</exception>
		public ParticleRenderer(IParticleRenderer renderer, ParticleUpdater updater = null)
		{
			UpdaterComponents = new List<ParticleUpdater>();
			if (renderer == null)
				throw new ArgumentNullException("renderer");
			Renderer = renderer;
			if (updater != null)
				UpdaterComponents.Add(updater);
			UpdateBucket = 2;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ParticleRenderer"/> class.
		/// </summary>
		/// <param name="renderer">The renderer.</param>
		/// <param name="updaters">The updaters.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="renderer"/> is <c>null</c>.
		/// <para>-or-</para>
		/// <paramref name="updaters"/> is <c>null</c>.
		/// </exception>
		public ParticleRenderer(IParticleRenderer renderer, params ParticleUpdater[] updaters)
			: this (renderer, (IEnumerable<ParticleUpdater>)updaters) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="ParticleRenderer"/> class.
		/// </summary>
		/// <param name="renderer">The renderer.</param>
		/// <param name="updaters">The updaters.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="renderer"/> is <c>null</c>.
		/// <para>-or-</para>
		/// <paramref name="updaters"/> is <c>null</c>.
		/// </exception>
		public ParticleRenderer(IParticleRenderer renderer, IEnumerable<ParticleUpdater> updaters)
			: this(renderer)
		{
			UpdaterComponents.AddRange(updaters);
		}

		#endregion

		#region Partial implementation

		#region Update logic

		protected override void Update(SceneRoot root)
		{
			SetNeedsReBound();
		}

		#endregion

		#region Render logic

		protected override void Draw(
			Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			if (RenderInWorldSpace)
			{
				for (int i = 0; i < UpdaterComponents.Count; i++)
					Renderer.DrawParticles(UpdaterComponents[i].Particles);
			}
			else
			{
				using (App.Graphics.PushTransformMultiply(Node.WorldTransform))
				{
					for (int i = 0; i < UpdaterComponents.Count; i++)
						Renderer.DrawParticles(UpdaterComponents[i].Particles);
				}
			}
		}

		protected override Rect? GetRenderBounds(
			Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			Rect? bounds = null;
			for (int i = 0; i < UpdaterComponents.Count; i++)
			{
				Rect? componentBounds = Renderer.CalculateBounds(UpdaterComponents[i].Particles);
				if (componentBounds != null)
				{
					if (bounds.HasValue)
						bounds = Rect.BoundRects(bounds.Value, componentBounds.Value);
					else
						bounds = componentBounds;
				}
			}
			if (bounds != null && !RenderInWorldSpace)
				return Node.TransformShapeToWorld(bounds.Value);
			else
				return bounds;
		}

		#endregion

		#endregion

		#region Cloning

		protected override Component GetClone(IDictionary<object, object> clones)
		{
			ParticleRenderer comp = new ParticleRenderer(Renderer);
			comp.RenderInWorldSpace = RenderInWorldSpace;
			foreach (var updater in UpdaterComponents)
				comp.UpdaterComponents.Add((ParticleUpdater)updater.Clone(clones));
			return comp;
		}

		#endregion
	}
}
