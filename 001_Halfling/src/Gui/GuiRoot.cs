/*
 * Hosts a widget tree as an application state: one root widget plus any number of drop targets,
 * drawn and fed input once per frame, with everything laid out in UI units that UIScale maps to
 * pixels. Draw and Input follow the same sequence: raise the public "before" event and then the
 * descendant one, run queued one-time callbacks, do the work, then raise the "after" events. The
 * root widget sits at render index 0 and drop targets are appended after it, so _dropTargets order
 * matches draw order. Input walks that order backwards, so what is drawn last gets the mouse
 * first, and a suppression flag is passed along the walk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Halfling.Application;
using Halfling.Collections;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.DragAndDrop;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Input;
using Halfling.Utility;

namespace Halfling.Gui
{
    public partial class GuiRoot<TRoot> : AppStateEx, IGuiRoot, IWidgetParent, IFrameEvents, IChildRaiseable,
        WidgetClickController.ISimultaneousClickPreventer
        where TRoot : class, IChildWidget
    {
        /// <summary>
        /// Raised with a null sender, carrying the previous and the new scale.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<float>> UIScaleChanged;
        public event EventHandler<EventArgs> BeforeFrameDraw;
        /// <summary>
        /// Forwards to a private delegate that Draw raises right after the public BeforeFrameDraw,
        /// so descendants subscribed through IFrameEvents always run after public subscribers.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents
        {
            add
            {
                e_beforeDrawDescendents += value;
            }
            remove
            {
                e_beforeDrawDescendents -= value;
            }
        }
        public event EventHandler<EventArgs> AfterFrameDraw;
        /// <summary>
        /// Raised right after the public AfterFrameDraw.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents
        {
            add
            {
                e_afterDrawDescendents += value;
            }
            remove
            {
                e_afterDrawDescendents -= value;
            }
        }
        public event EventHandler<EventArgs> BeforeFrameInput;
        /// <summary>
        /// Raised right after the public BeforeFrameInput, before the one-time input callbacks run.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents
        {
            add
            {
                e_beforeInputDescendents += value;
            }
            remove
            {
                e_beforeInputDescendents -= value;
            }
        }
        public event EventHandler<EventArgs> AfterFrameInput;
        /// <summary>
        /// Raised right after the public AfterFrameInput.
        /// </summary>
        event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents
        {
            add
            {
                e_afterInputDescendents += value;
            }
            remove
            {
                e_afterInputDescendents -= value;
            }
        }
        /// <summary>
        /// Raised as the very last step of Input, after the click flag has been cleared.
        /// </summary>
        event EventHandler<EventArgs> IGuiRoot.OutputRetrievable
        {
            add
            {
                e_outputRetrievable += value;
            }
            remove
            {
                e_outputRetrievable -= value;
            }
        }
        /// <summary>
        /// These are raised only through the IGuiRoot.OnDragAndDrop* methods below, with this root
        /// as sender.
        /// </summary>
        public event EventHandler<DragAndDropEventArgs> DragAndDropStarted;
        public event EventHandler<DragAndDropEventArgs> DragAndDropMoved;
        public event EventHandler<DragAndDropEventArgs> DragAndDropCompleted;
        public event EventHandler<DragAndDropEventArgs> DragAndDropCanceled;
        public event EventHandler<DragAndDropEventArgs> DragAndDropEnded;

        private partial struct CallbackWrapper<T>
        {
            /// <summary>
            /// Pairs a callback with its order key; CompareTo looks only at CallOrder, so a
            /// MinQueue yields lower orders first.
            /// </summary>
            public CallbackWrapper(T callback, int callOrder)
            {
                Callback = callback;
                CallOrder = callOrder;
            }

            public int CompareTo(CallbackWrapper<T> other)
            {
                return CallOrder.CompareTo(other.CallOrder);
            }
        }

        /// <summary>
        /// Null is rejected. The provider is handed to the scaled provider that children read
        /// through IWidgetParent.RectProvider, which scales it by InverseUIScale, so at UIScale 2
        /// an 800-pixel-wide bound is scaled by 0.5.
        /// </summary>
        public IRectProvider BoundsProvider
        {
            get => p_boundsProvider;
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (value != p_boundsProvider)
                {
                    p_boundsProvider = value;
                    _scaledRectProvider.RectProvider = p_boundsProvider;
                }
            }
        }
        public IRectProvider ScaledBoundsProvider => _scaledRectProvider;
        /// <summary>
        /// Setting the same value does nothing; null just detaches. The old root is detached in the
        /// reverse of attach order. The new root is inserted at render index 0, so it draws behind
        /// every drop target.
        /// </summary>
        public TRoot RootWidget
        {
            get => p_rootWidget;
            set
            {
                if (value != p_rootWidget)
                {
                    if (p_rootWidget != null)
                    {
                        _renderTree.Remove(p_rootWidget.GetRenderNode());
                        p_rootWidget.UnsetParent();
                        p_rootWidget.SetRootRecursive(null);
                    }

                    p_rootWidget = value;

                    if (p_rootWidget != null)
                    {
                        _renderTree.Insert(0, p_rootWidget.GetRenderNode());
                        p_rootWidget.SetRootRecursive(this);
                        p_rootWidget.SetParent(this);
                    }
                }
            }
        }
        /// <summary>
        /// The getter reports UIScale only while the override flag is set. Setting null clears the
        /// flag and takes GuiRoot.GlobalUIScale again, after which OnGlobalUIScaleChanged keeps
        /// following the global value.
        /// </summary>
        public float? OverrideUIScale
        {
            get
            {
                if (p_overrideUIScale)
                    return UIScale;
                return null;
            }
            set
            {
                if (value != null)
                {
                    p_overrideUIScale = true;
                    UIScale = value.Value;
                }
                else
                {
                    p_overrideUIScale = false;
                    UIScale = GuiRoot.GlobalUIScale;
                }
            }
        }
        public float UIScale
        {
            get => p_uiScale;
            private set
            {
                // Zero or negative scales throw, which keeps InverseUIScale finite.
                if (value <= 0) throw new ArgumentOutOfRangeException("value");
                // An unchanged value raises nothing. For example, 1.5 yields InverseUIScale
                // 0.666…, a 1.5 scaling matrix for UI to pixel and the inverse matrix for pixel to
                // UI.
                if (!value.Equals(p_uiScale))
                {
                    float previous = p_uiScale;
                    p_uiScale = value;
                    InverseUIScale = 1 / value;
                    UIToPixelMatrix = Matrix.Scaling(value, value);
                    PixelToUIMatrix = Matrix.Scaling(1 / value, 1 / value);

                    _scaledRectProvider.Scale = new Vector2D(InverseUIScale, InverseUIScale);

                    (RootWidget as IChildWidget)?.OnUIScaleChanged(value);
                    // The root and each drop target are told of the new scale before the public
                    // event fires.
                    foreach (IChildWidget dropTarget in _dropTargets)
                        dropTarget.OnUIScaleChanged(value);

                    UIScaleChanged?.Invoke(null, new ValueChangedEventArgs<float>(previous, value));
                }
            }
        }
        public float InverseUIScale
        {
            get => p_inverseUIScale;
            private set => p_inverseUIScale = value;
        }
        public Matrix UIToPixelMatrix
        {
            get => p_uiToPixelMatrix;
            private set => p_uiToPixelMatrix = value;
        }
        public Matrix PixelToUIMatrix
        {
            get => p_pixelToUIMatrix;
            private set => p_pixelToUIMatrix = value;
        }
        public IInputFilter InputFilter
        {
            get => p_inputFilter;
            // While the state is active, the filter is swapped on App.Input at once; otherwise it
            // is only stored, and ActivatedDelayed installs it later. The assert expects App.Input
            // to still hold the previous filter of this root.
            set
            {
                if (value != p_inputFilter)
                {
                    if (_isActivated)
                    {
                        Debug.Assert(App.Input.InputFilter == p_inputFilter);
                        App.Input.InputFilter = value;
                    }

                    p_inputFilter = value;
                }
            }
        }

        IChildWidget IGuiRoot.RootWidget => RootWidget;
        IRectProvider IWidgetParent.RectProvider => _scaledRectProvider;
        IWidgetStatus IWidgetParent.WidgetStatus => _widgetStatus;
        IFrameEvents IWidgetParent.FrameEvents => this;
        /// <summary>
        /// The root is not itself a widget, so children asking their parent for a Widget get null.
        /// </summary>
        Widget IWidgetParent.Widget => null;

        /// <summary>
        /// This flag is stored here for WidgetClickController and cleared near the end of every
        /// Input pass, so a set value lasts only until that pass ends.
        /// </summary>
        bool WidgetClickController.ISimultaneousClickPreventer.AlreadyClickedThisFrame
        {
            get => _alreadyClickedThisFrame;
            set => _alreadyClickedThisFrame = value;
        }

        /// <summary>
        /// Adds a callback that executes exactly once before the GUI root begins drawing.
        /// </summary>
        public void AddOneTimePreDrawCallback(GuiRootCallback callback, int callOrder = 0)
        {
            // The callback runs once, during the next Draw, in CallOrder order merged with the
            // shared pre-input-or-draw queue, and is then gone.
            if (callback == null) throw new ArgumentNullException("callback");
            _preDrawCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>
        /// Adds a callback that executes exactly once before the GUI root begins processing input.
        /// </summary>
        public void AddOneTimePreInputCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            // The callback runs once, during the next Input, merged with the shared queue by
            // CallOrder.
            _preInputCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>
        /// Adds a callback that executes exactly once before the GUI root begins drawing or processing input,
        /// whichever comes first.
        /// </summary>
        public void AddOneTimePreInputOrDrawCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            // Both Draw and Input drain this shared queue, so whichever runs first consumes the
            // callback.
            _preInputOrDrawCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        public virtual void Draw()
        {
            // When AutoClear is set, the whole graphics target is cleared before anything is
            // drawn.
            if (AutoClear) App.Graphics.Clear();

            // The pushed transform is restored on dispose, so the projection set below does not
            // leak past this frame's drawing.
            using (App.Graphics.PushTransform())
            {
                App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1);
                // Widgets lay out in UI units; this matrix scales the whole render tree to pixels
                // as it draws.
                _renderTree.Transform = UIToPixelMatrix;
                BeforeFrameDraw?.Invoke(this, EventArgs.Empty);
                e_beforeDrawDescendents?.Invoke(this, EventArgs.Empty);
                // Callbacks run after both "before" events and before any widget is rendered.
                ProcessCallbacks(_preDrawCallbacks, _preInputOrDrawCallbacks);
                _renderTree.Draw(App.Graphics);
                AfterFrameDraw?.Invoke(this, EventArgs.Empty);
                e_afterDrawDescendents?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Input()
        {
            // The mouse axes give pixels, which are converted to UI units: pixel (300, 150) at
            // UIScale 1.5 becomes (200, 100).
            UIMouseLocation = TransformToUI(new Vector2D(
                MouseLocationInputAxis.X.Value, MouseLocationInputAxis.Y.Value));

            BeforeFrameInput?.Invoke(this, EventArgs.Empty);
            e_beforeInputDescendents?.Invoke(this, EventArgs.Empty);
            ProcessCallbacks(_preInputCallbacks, _preInputOrDrawCallbacks);

            bool suppressInput = false;

            // The loop works on a copy because handlers may add, remove or raise drop targets. It
            // goes from last to first, so the frontmost target is asked first.
            Debug.Assert(_dropTargetsCopy.Count == 0);
            foreach (IChildWidget o in _dropTargets)
                _dropTargetsCopy.Add(o);
            for (int i = _dropTargetsCopy.Count - 1; i >= 0; i--)
            {
                IChildWidget o = _dropTargetsCopy[i];

                // OnMouseInParent is called before the OR, so every target is still called. Once
                // any target returns true, each later target and the root receive true.
                suppressInput = o.OnMouseInParent(suppressInput) || suppressInput;
            }
            _dropTargetsCopy.Clear();

            if (RootWidget != null)
                suppressInput = RootWidget.OnMouseInParent(suppressInput) || suppressInput;

            // Reacted records whether any target or the root consumed the mouse this frame.
            Reacted = suppressInput;
            AfterFrameInput?.Invoke(this, EventArgs.Empty);
            e_afterInputDescendents?.Invoke(this, EventArgs.Empty);
            _alreadyClickedThisFrame = false;
            e_outputRetrievable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Null and duplicate targets throw. The target is appended to the render tree, so it draws
        /// above the root and above earlier targets, and it is added to the list last to keep both
        /// orders in step.
        /// </summary>
        public void AddDropTarget(IChildWidget dropTarget)
        {
            if (dropTarget == null)
                throw new ArgumentNullException("dropTarget");
            if (_dropTargets.Contains(dropTarget))
                throw new InvalidOperationException("The specified drop target was already added to the GuiRoot.");

            _renderTree.Add(dropTarget.GetRenderNode());
            dropTarget.SetRootRecursive(this);
            dropTarget.SetParent(this);
            _dropTargets.Add(dropTarget);
        }

        /// <summary>
        /// Returns false and changes nothing if the target was never added; otherwise it detaches
        /// in the reverse of AddDropTarget's order.
        /// </summary>
        public bool RemoveDropTarget(IChildWidget dropTarget)
        {
            if (dropTarget == null)
                throw new ArgumentNullException("dropTarget");

            if (_dropTargets.Remove(dropTarget))
            {
                _renderTree.Remove(dropTarget.GetRenderNode());
                dropTarget.UnsetParent();
                dropTarget.SetRootRecursive(null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Transforms the specified UI value into a pixel value.
        /// </summary>
        public float TransformToPixels(float ui)
        {
            return ui * UIScale;
        }

        /// <summary>
        /// Transforms the specified UI vector into a pixel vector.
        /// </summary>
        public Vector2D TransformToPixels(Vector2D uiVector)
        {
            return uiVector * UIScale;
        }

        /// <summary>
        /// Transforms the specified UI vector into a pixel vector.
        /// </summary>
        public Vector3D TransformToPixels(Vector3D uiVector)
        {
            // Only X and Y are scaled; Z passes through unchanged.
            return new Vector3D(uiVector.X * UIScale, uiVector.Y * UIScale, uiVector.Z);
        }

        /// <summary>
        /// Transforms the specified UI rectangle into a pixel rectangle.
        /// </summary>
        public Rect TransformToPixels(Rect uiRect)
        {
            // Position and size are both scaled: Rect(10, 20, 30, 40) at UIScale 2 gives (20, 40,
            // 60, 80).
            return new Rect(uiRect.X * UIScale, uiRect.Y * UIScale,
                uiRect.Width * UIScale, uiRect.Height * UIScale);
        }

        /// <summary>
        /// Transforms the specified UI quad into a pixel quad.
        /// </summary>
        public Quad TransformToPixels(Quad uiQuad)
        {
            // Each of the four vertex locations is scaled by the two-component overload; other
            // vertex data is left as it was.
            uiQuad.V1.Location = TransformToPixels(uiQuad.V1.Location);
            uiQuad.V2.Location = TransformToPixels(uiQuad.V2.Location);
            uiQuad.V3.Location = TransformToPixels(uiQuad.V3.Location);
            uiQuad.V4.Location = TransformToPixels(uiQuad.V4.Location);
            return uiQuad;
        }

        /// <summary>
        /// Transforms the specified pixel value into a UI value.
        /// </summary>
        public float TransformToUI(float pixel)
        {
            // Multiplies by the stored inverse rather than dividing by UIScale.
            return pixel * InverseUIScale;
        }

        /// <summary>
        /// Transforms the specified pixel vector into a UI vector.
        /// </summary>
        public Vector2D TransformToUI(Vector2D pixelVector)
        {
            return pixelVector * InverseUIScale;
        }

        /// <summary>
        /// Transforms the specified pixel vector into a UI vector.
        /// </summary>
        public Vector3D TransformToUI(Vector3D pixelVector)
        {
            // Only X and Y are scaled; Z passes through unchanged.
            return new Vector3D(pixelVector.X * InverseUIScale, 
                pixelVector.Y * InverseUIScale, pixelVector.Z);
        }

        /// <summary>
        /// Transforms the specified pixel rectangle into a UI rectangle.
        /// </summary>
        public Rect TransformToUI(Rect pixelRect)
        {
            return new Rect(pixelRect.X * InverseUIScale, pixelRect.Y * InverseUIScale,
                pixelRect.Width * InverseUIScale, pixelRect.Height * InverseUIScale);
        }

        /// <summary>
        /// Transforms the specified pixel quad into a UI quad.
        /// </summary>
        public Quad TransformToUI(Quad pixelQuad)
        {
            // Each vertex location is converted by the two-component overload.
            pixelQuad.V1.Location = TransformToUI(pixelQuad.V1.Location);
            pixelQuad.V2.Location = TransformToUI(pixelQuad.V2.Location);
            pixelQuad.V3.Location = TransformToUI(pixelQuad.V3.Location);
            pixelQuad.V4.Location = TransformToUI(pixelQuad.V4.Location);
            return pixelQuad;
        }

        public IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint,
            bool inputActiveOnly = false, bool frontOccludesBack = false,
            Predicate<Widget> condition = null)
        {
            // This is a lazy iterator: drop targets are visited front to back, then the root. Drop
            // targets that are not a Widget are skipped.
            for (int i = _dropTargets.Count - 1; i >= 0; i--)
            {
                IChildWidget dropTarget = _dropTargets[i];
                if (dropTarget is Widget child)
                {
                    foreach (Widget w in child.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
                        yield return w;

                    // With frontOccludesBack, an active drop target whose ScreenRect holds the
                    // point ends the walk, hiding the targets behind it and the root.
                    if (frontOccludesBack && child.IsActive && child.ScreenRect.Contains(uiPoint))
                        yield break;
                }
            }

            {
                // The root is yielded last and is not checked for occlusion itself.
                if (RootWidget is Widget w)
                {
                    foreach (Widget o in w.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
                        yield return o;
                }
            }
        }

        /// <summary>
        /// The root never blocks a child's automatic width or height.
        /// </summary>
        bool IWidgetParent.SuppressChildAutoWidth(Widget widget)
        {
            return false;
        }

        bool IWidgetParent.SuppressChildAutoHeight(Widget widget)
        {
            return false;
        }

        /// <summary>
        /// Only drop targets move; any other child, including the root widget, is ignored. A raised
        /// target goes to the end of both the render tree and the list, so it draws last and gets
        /// input first.
        /// </summary>
        void IChildRaiseable.RaiseToFront(IChildWidget child)
        {
            if (child == null)
                throw new ArgumentNullException("child");

            int index = _dropTargets.IndexOf(child);
            if (index >= 0)
            {
                _renderTree.Remove(child.GetRenderNode());
                _dropTargets.Remove(child);
                _renderTree.Add(child.GetRenderNode());
                _dropTargets.Add(child);
            }
        }

        /// <summary>
        /// The source is required; the target may be null while the drag starts or moves.
        /// </summary>
        void IGuiRoot.OnDragAndDropStarted(Widget source, Widget target, object data)
        {
            if (source == null) throw new ArgumentNullException("source");
            DragAndDropStarted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        void IGuiRoot.OnDragAndDropMoved(Widget source, Widget target, object data)
        {
            if (source == null) throw new ArgumentNullException("source");
            DragAndDropMoved?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        /// <summary>
        /// A completed drop requires both source and target.
        /// </summary>
        void IGuiRoot.OnDragAndDropCompleted(Widget source, Widget target, object data)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (target == null) throw new ArgumentNullException("target");
            DragAndDropCompleted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        void IGuiRoot.OnDragAndDropCanceled(Widget source, object data)
        {
            if (source == null) throw new ArgumentNullException("source");
            // A cancel carries no target, so the event args get null.
            DragAndDropCanceled?.Invoke(this, new DragAndDropEventArgs(source, null, data));
        }

        void IGuiRoot.OnDragAndDropEnded(Widget source, Widget target, object data)
        {
            if (source == null) throw new ArgumentNullException("source");
            DragAndDropEnded?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        /// <summary>
        /// The flag is set first so that later InputFilter sets apply directly; the assert expects
        /// App.Input to have no other filter installed.
        /// </summary>
        protected override void ActivatedDelayed()
        {
            _isActivated = true;
            if (InputFilter != null)
            {
                Debug.Assert(App.Input.InputFilter == null);
                App.Input.InputFilter = InputFilter;
            }
        }

        protected override void DeactivatedDelayed()
        {
            // The flag is cleared first, then this root's filter is removed, mirroring
            // ActivatedDelayed.
            _isActivated = false;
            if (InputFilter != null)
            {
                Debug.Assert(App.Input.InputFilter == InputFilter);
                App.Input.InputFilter = null;
            }
        }

        private void OnGlobalUIScaleChanged(object sender, ValueChangedEventArgs<float> e)
        {
            // With an override in place, changes to the global scale are ignored.
            if (!OverrideUIScale.HasValue)
                UIScale = GuiRoot.GlobalUIScale;
        }

        /// <summary>
        /// The parent invoker is not used; the public Draw does all the work.
        /// </summary>
        protected override void Draw(StateMethodInvoker drawParent)
        {
            Draw();
        }

        /// <summary>
        /// The parent invoker is not used; the public Input does all the work.
        /// </summary>
        protected override void Input(StateMethodInvoker inputParent)
        {
            Input();
        }

        /// <summary>
        /// Merges two min-queues, taking whichever head has the lower CallOrder and favouring
        /// queue1 on ties. Orders {0, 5} and {3} run as 0, 3, 5. Counts are read again on each
        /// pass, so a callback enqueued into either queue by a callback runs in the same drain.
        /// </summary>
        private void ProcessCallbacks(MinQueue<CallbackWrapper<GuiRootCallback>> queue1, MinQueue<CallbackWrapper<GuiRootCallback>> queue2)
        {
            while (queue1.Count > 0 || queue2.Count > 0)
            {
                if (queue1.Count > 0 && (queue2.Count == 0 || queue1.Peek().CallOrder <= queue2.Peek().CallOrder))
                    queue1.Dequeue().Callback(this);
                else
                    queue2.Dequeue().Callback(this);
            }
        }
    }
}
