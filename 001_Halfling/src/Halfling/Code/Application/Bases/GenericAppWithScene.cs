namespace Halfling.Application.Bases
{
    using Halfling.Geometry;
    using Halfling.Scene.Dim2;
    using Halfling.Timing;

    /// <summary>
    /// An outline <see cref="GenericApp" /> class which includes a 2D <see cref="SceneRoot" /> and a <see cref="SceneViewport" />.
    /// </summary>
    public abstract partial class GenericAppWithScene : GenericApp
    {
        #region Protected Methods

        protected sealed override void Initialize()
        {
            Root = new SceneRoot(GetRootName(), GetFixedUpdateInterval());

            SceneNode scn = new SceneNode(name: "Camera");
            scn.Components.Add(Camera = new SceneCamera());
            Root.Children.Add(scn);

            Viewport = new SceneViewport(size: null, camera: Camera);

            InitializeScene();
        }

        protected virtual void InitializeScene() { }

        protected virtual string GetRootName() { return "unnamed root"; }

        protected virtual Time GetFixedUpdateInterval() { return (Time)(1.0f /60.0f); }

        // if this is the only application state, this is the top of the chain
        protected override void Input(StateMethodInvoker inputParent) { Viewport.Input(); }

        // if this is the only application state, this is the top of the chain
        protected override void Draw(StateMethodInvoker drawParent) { Viewport.Draw(); }

        protected override void Update(StateMethodInvoker updateParent) { Root.Update(); }

        #endregion Protected Methods
    }

}
