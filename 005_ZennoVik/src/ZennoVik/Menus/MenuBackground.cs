/*
 * Draws a randomly seeded background scene from a style into a widget that fills its parent,
 * through a camera that drifts steadily in one random direction. Before each frame is drawn, the
 * scene is updated and the camera is moved.
 */
using ZennoVik.Game;
using ZennoVik.Game.Backgrounds;
using Halfling.Gui;
using Halfling.Gui.Components.Rects;
using Halfling.Scene.Dim2;
using System;
using Halfling.Geometry;
using Halfling;

namespace ZennoVik.Menus
{
    class MenuBackground : Widget
    {
        private readonly SceneRoot _scene;
        private readonly Camera _cam;
        /// <summary>
        /// Picked once per instance and used as the drift angle in OnBeforeDraw.
        /// </summary>
        private readonly Direction _direction = App.Rand.Direction();

        public MenuBackground(BackgroundStyleRules style)
        {
            if (style == null) throw new ArgumentNullException(nameof(style));

            // Widget
            AnchorRect = AnchorPresets.Fill;

            // Background
            _scene = new SceneRoot();
            // A random seed per instance, so each menu background can differ.
            _scene.Components.Add(new BackgroundRenderer(null, style, (ulong)App.Rand.Int64()));

            // Camera, viewport
            var node = new Node
            {
                Parent = _scene
            };
            node.Components.Add(_cam = new Camera());
            var viewport = new Halfling.Scene.Dim2.Viewport(default(IntRect?), _cam);
            viewport.AspectMode = AspectMode.RatioFixed;
            viewport.ClearColor = null;
            viewport.ClearDepth = null;
            viewport.ClearStencil = null;
            viewport.ForcePixelOrthographicLens = true;
            viewport.PixelOrthographicFactor = ZennoVikApp.Rules.Game.Camera.PixelOrthographicFactor;
            var viewportController = new WidgetSceneViewportController(viewport, this);
            Components.Add(viewportController);

            BeforeFrameDraw += OnBeforeDraw;
        }

        private void OnBeforeDraw(object sender, EventArgs e)
        {
            _scene.Update();

            // Move the camera
            _cam.Node.Location += Vector2D.FromAngle((float)_direction) * 10f * (float)App.Clock.DeltaTime;
        }
    }
}
