using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using ZennoVik.Ships;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Game
{
    /// <summary>
    /// A renderer that can draw ShipRenderers to the screen in a given Stage.
    /// </summary>
    internal class ShipStageRenderer : Component
    {
        #region Fields

        /// <summary>
        /// Gets the stage "frame" being rendered.
        /// </summary>
        private readonly ShipRenderStage _stage;

        /// <summary>
        /// Queued renderers.
        /// </summary>
        private readonly List<ShipRenderer> _toRender = new List<ShipRenderer>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new stage renderer.
        /// </summary>
        public ShipStageRenderer(ShipRenderStage stage)
        {
            _stage = stage;
            RenderBucket = GetRenderBucket(stage);
            RenderLayer = 1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Queues the given ShipRenderer to be rendered for this stage.
        /// </summary>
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
                case ShipRenderStage.Lower:
                    return 10;
                case ShipRenderStage.Upper:
                    return 40;
                default:
                    throw new NotSupportedException("Unknown ShipRenderStage '" + stage + "'.");
            }
        }

        #endregion
    }
}
