/*
 * Makes a 2D scene root usable as an application state. The constructor puts a camera node under
 * the root and builds a viewport on that camera. Each explicit interface member forwards to a
 * protected virtual hook, so subclasses change behaviour by overriding the hooks rather than the
 * interface.
 */
using DebugTextInvoker = Halfling.Application.DebugTextInvoker;
using IAppState = Halfling.Application.IAppState;
using StateMethodInvoker = Halfling.Application.StateMethodInvoker;

namespace Halfling.Scene.Dim2
{
  public class SceneAppState
    : SceneRoot, IAppState
  {
    /// <summary>
    /// The default interval of 0.016666 seconds is about 1/60 of a second and is handed to the base
    /// class unchanged.
    /// </summary>
    public SceneAppState(string name = "unnamed root", float fixedUpdateIntervalSeconds = 0.016666f)
      : base(name, fixedUpdateIntervalSeconds)
    {
      var cameraNode = new SceneNode("Camera");
      // Camera is assigned inside the Add call, so it is already set when the viewport below is
      // built from it.
      cameraNode.Components.Add(Camera = new SceneCamera());
      Root.Children.Add(cameraNode);

      Viewport = new SceneViewport(null, Camera);
    }

    bool IAppState.KeepInLimbo => KeepInLimbo();
    bool IAppState.AlwaysUpdate => AlwaysUpdate();

    void IAppState.Pushed() { AppStatePushed(); }
    void IAppState.Popped() { AppStatePopped(); }
    void IAppState.PushedDelayed() { AppStatePushedDelayed(); }
    void IAppState.PoppedDelayed() { AppStatePoppedDelayed(); }
    void IAppState.ActivatedDelayed() { AppStateActivatedDelayed(); }
    void IAppState.DeactivatedDelayed() { AppStateDeactivatedDelayed(); }
    /// <summary>
    /// Reaching these members only through an IAppState reference keeps them off the class's public
    /// surface.
    /// </summary>
    void IAppState.Input(StateMethodInvoker inputParent) { AppStateInput(inputParent); }
    void IAppState.Draw(StateMethodInvoker drawParent) { AppStateDraw(drawParent); }
    void IAppState.Update(StateMethodInvoker updateParent) { AppStateUpdate(updateParent); }
    string IAppState.GetDebugText(DebugTextInvoker getParentDebugText) => GetDebugText(getParentDebugText);

    protected virtual void AppStatePushed() { }
    protected virtual void AppStatePopped() { }
    protected virtual void AppStatePushedDelayed() { }
    protected virtual void AppStatePoppedDelayed() { }
    protected virtual void AppStateActivatedDelayed() { }
    protected virtual void AppStateDeactivatedDelayed() { }
    /// <summary>
    /// The default hooks ignore the parent invoker argument.
    /// </summary>
    protected virtual void AppStateInput(StateMethodInvoker inputParent) { Viewport.Input();  }
    protected virtual void AppStateDraw(StateMethodInvoker drawParent) { Viewport.Draw(); }
    protected virtual void AppStateUpdate(StateMethodInvoker updateParent) { Update(); }
    protected virtual string GetDebugText(DebugTextInvoker getParentDebugText) => null;
    protected virtual bool KeepInLimbo() => false;
    protected virtual bool AlwaysUpdate() => false;
  }
}
