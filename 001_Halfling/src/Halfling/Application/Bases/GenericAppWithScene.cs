/*
 * Sets up a 2D scene app: Initialize creates the scene root from GetRootName and
 * GetFixedUpdateInterval, adds a node holding the camera, builds the viewport on that camera, then
 * hands off to InitializeScene. After that, input and draw go to the viewport and update goes to
 * the root, and the parent invokers are never called.
 */
using Halfling.Scene.Dim2;
using Halfling.Timing;

namespace Halfling.Application.Bases
{
    public abstract class GenericAppWithScene : GenericApp
    {
        public SceneRoot Root { get; protected set; }

        public Camera Camera { get; protected set; }

        public Viewport Viewport { get; protected set; }

        /// <summary>
        /// Sealed so subclasses add content only through InitializeScene, which runs after Root,
        /// Camera and Viewport are all set.
        /// </summary>
        protected sealed override void Initialize()
        {
            Root = new SceneRoot(GetRootName(), (float)GetFixedUpdateInterval());

            var camera = new Node("Camera");
            camera.Components.Add(Camera = new Camera());

            Root.Children.Add(camera);

            Viewport = new Viewport(null, Camera);

            InitializeScene();
        }

        protected virtual void InitializeScene()
        {
        }

        protected virtual string GetRootName()
        {
            return "unnamed root";
        }

        protected virtual Time GetFixedUpdateInterval()
        {
            return (Time)0.016666f;
        }

        protected override void Input(StateMethodInvoker inputParent)
        {
            Viewport.Input();
        }

        protected override void Draw(StateMethodInvoker drawParent)
        {
            Viewport.Draw();
        }

        protected override void Update(StateMethodInvoker updateParent)
        {
            Root.Update();
        }
    }
}
