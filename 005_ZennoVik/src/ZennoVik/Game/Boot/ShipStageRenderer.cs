/*
 * Draws one fixed ShipRenderStage for every ShipRenderer queued since the last draw, then empties
 * the queue, so renderers must be queued again each frame. The stage decides the render bucket,
 * Lower or Upper ships, while both stages share the Ships render layer.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using ZennoVik.Ships;
using ZennoVik.Ships.Rendering;
using System;
using System.Collections.Generic;

namespace ZennoVik.Game
{
	/// <summary>
	/// A component that renders a single stage of all <see cref="ShipRenderer"/>s in a scene.
	/// </summary>
	internal class ShipStageRenderer : Component
	{
		private readonly ShipRenderStage _stage;
		private readonly List<ShipRenderer> _toRender = new List<ShipRenderer>();
		
		public ShipStageRenderer(ShipRenderStage stage)
		{
			_stage = stage;
			RenderBucket = GetRenderBucket(stage);
			RenderLayer = (int) GameRenderLayer.Ships;
		}

		public void QueueRender(ShipRenderer sr)
		{
			if (sr == null)
				throw new ArgumentNullException(nameof(sr));

			_toRender.Add(sr);
		}

		protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			for (int i = 0; i < _toRender.Count; i++)
			{
				_toRender[i].DrawStage(_stage);
			}
			_toRender.Clear();
		}

		private static int GetRenderBucket(ShipRenderStage stage)
		{
			switch (stage)
			{
				case ShipRenderStage.Lower: return (int)GameRenderBucket.LowerShips;
				case ShipRenderStage.Upper: return (int)GameRenderBucket.UpperShips;

			// Only the Lower and Upper stages have a bucket, so any other stage value fails in the
			// constructor.
			default: throw new NotSupportedException($"Unknown {nameof(ShipRenderStage)} '{stage}'.");
			}
		}
	}
}
