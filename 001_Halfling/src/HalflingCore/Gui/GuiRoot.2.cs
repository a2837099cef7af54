using System;
using System.Collections.Generic;
using Halfling.Application;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.DragAndDrop;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Input;
using Halfling.Events;

namespace Halfling.Gui
{
    /// <summary>
    /// GuiRoot is an AppState that has specialized behaviors for functioning as a root in a hierarchy
    /// of Halfling Widgets. Each GuiRoot has a root widget that is the root of a hierarchy of Widgets.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class provides unit-management: When using the GuiRoot class, UI units, not pixel units, are
    /// used everywhere as the fundamental unit of measurement.
    /// At scaling of 1.0, 1 UI unit is the same as 1 pixel unit. 2 UI units is equal to 2 pixels. But a
    /// UI unit of 1 can be scaled at a granularity of less than 1 pixel, say 0.5 pixel, if 
    /// so desired by the programmer.
    /// </para>
    /// <para>
    /// A thing is how many UI units it takes up, and everything composited together makes up a GUI. The 
    /// GuiRoot class provides methods that let Widgets easily translate its UI units to pixel units, or 
    /// vice versa, on demand. The GuiRoot exports a UIScale, a floating point number that represents the
    /// number of pixel units that correspond to 1 UI unit. A UIScale of 1.0 means direct 1-to-1 mapping
    /// from UI units to pixel units. A UIScale of 2.0 means 1 UI unit is equal to 2 pixel units. A UIScale
    /// of 0.25 means 4 UI units is equal to 1 pixel unit.
    /// </para>
    /// <para>
    /// UI scaling uses the Match By Height convention exclusively, for its ease of use and simplicity of
    /// implementation.
    /// </para>
    /// <para>
    /// The GuiRoot class has static members that are also used ubiquitously. Whatever GuiRoot is active (or in
    /// other words, whichever GuiRoot has its OnEnter method last called without a subsequent call to its On
    /// Exit method) changes the static behaviors in the GuiRoot class. It makes this one its "Active" root. This 
    /// is useful for setting certain global behaviors like DragAndDrop behaviors.
    /// This means you can only have one unit of DragAndDrop activity at a time across all GuiRoots, which is 
    /// useful behavior for usual desktop-style interfaces in which only one piece of drag and drop UI is active at 
    /// a time.
    /// </para>
    /// </remarks>
    public partial class GuiRoot<TRoot> : AppStateEx, IGuiRoot
        where TRoot : class, IChildWidget
    {
        /// <summary>
        /// The UIScale is the number of pixel units of an established standard device that have the same dimension
        /// as 1 UI unit. 1.0 means that by default, 1 pixel unit = 1 UI unit. A UIScale of 2.0 means that every pixel 
        /// appears as 2 UI units. A UIScale of 0.5 means that every pixel appears as 0.5 UI units. This UIScale is
        /// for the render resolution. A UIScale of 2.0 means that not only are things scaled by 2, but everything
        /// is also rendered with more pixels. A UIScale of 1.0 means everything is perfectly pixel-aligned and is rendered
        /// in a 1:1 pixel to rendering pixel manner. So, 1.5 means 1 UI unit = 1.5 standard device pixels, which translates
        /// to 1.5 rendering pixels each, for the sake of pixel-alignment.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<float>> UIScaleChanged;

        /// <summary>
        /// Indicates that the GuiRoot is beginning a frame redraw. This event is raised only once at the beginning of
        /// a call to the draw method.
        /// </summary>
        public event EventHandler<EventArgs> BeforeFrameDraw;
#pragma warning disable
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
#pragma warning restore

        /// <summary>
        /// Indicates that the GuiRoot has finished redrawing to the frame. The actual draw calls issued by this GuiRoot
        /// likely haven't been rendered to a frame yet. This event is raised only once at the end of a call to the 
        /// draw method.
        /// </summary>
        public event EventHandler<EventArgs> AfterFrameDraw;
#pragma warning disable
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
#pragma warning restore

        public event EventHandler<EventArgs> BeforeFrameInput;
#pragma warning disable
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
#pragma warning restore

        public event EventHandler<EventArgs> AfterFrameInput;
#pragma warning disable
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
#pragma warning restore

        /// <summary>
        /// Event named whenever a behavior has probably caused a "bubbling-up" effect of information to the output of the structure.
        /// Is hacked in anticipation of the implementation of a binding engine.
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

        public event EventHandler<DragAndDropEventArgs> DragAndDropStarted;

        public event EventHandler<DragAndDropEventArgs> DragAndDropMoved;

        public event EventHandler<DragAndDropEventArgs> DragAndDropCompleted;

        public event EventHandler<DragAndDropEventArgs> DragAndDropCanceled;

        public event EventHandler<DragAndDropEventArgs> DragAndDropEnded;

        public IRectProvider BoundsProvider
        {
            get
            {
                return p_boundsProvider;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (value != p_boundsProvider)
                {
                    p_boundsProvider = value;
                    _scaledRectProvider.RectProvider = p_boundsProvider;
                }
            }
        }

        public IRectProvider ScaledBoundsProvider
        {
            get
            {
                return _scaledRectProvider;
            }
        }

        /// <summary>
        /// Property that represents the Widget with type param TRoot that is the root of the tree of Widgets
        /// held as gui for this GuiState.
        /// </summary>
        public TRoot RootWidget
        {
            get
            {
                return p_rootWidget;
            }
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
        /// Property that allows one to override the GuiRoot.GlobalUIScale property so that this GuiRoot uses
        /// a unique UI scale. This can be useful for applications like tooltips, or in game, etc.
        /// </summary>
        public float? OverrideUIScale
        {
            get
            {
                if (p_overrideUIScale)
                {
                    return UIScale;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value.HasValue)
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

        /// <summary>
        /// Property that controls the current UI-to-device-pixel scaling for this GuiRoot instance.
        /// </summary>
        public float UIScale
        {
            get
            {
                return p_uiScale;
            }
            private set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (!value.Equals(p_uiScale))
                {
                    float oldScaleValue = p_uiScale;
                    p_uiScale = value;
                    InverseUIScale = 1.0f / value;

                    // Update matrices
                    UIToPixelMatrix = Matrix.Scaling(value, value);
                    PixelToUIMatrix = Matrix.Scaling(1.0f / value, 1.0f / value);

                    // Update Scaled Rect Provider
                    _scaledRectProvider.Scale = new Vector2D(InverseUIScale, InverseUIScale);

                    RootWidget?.OnUIScaleChanged(value);
                    foreach (var dropTarget in _dropTargets)
                    {
                        dropTarget.OnUIScaleChanged(value);
                    }
                    UIScaleChanged?.Invoke(null, new ValueChangedEventArgs<float>(oldScaleValue, value));
                }
            }
        }

        public float InverseUIScale
        {
            get
            {
                return p_inverseUIScale;
            }
            private set
            {
                p_inverseUIScale = value;
            }
        }

        public Matrix UIToPixelMatrix
        {
            get
            {
                return p_uiToPixelMatrix;
            }
            private set
            {
                p_uiToPixelMatrix = value;
            }
        }

        public Matrix PixelToUIMatrix
        {
            get
            {
                return p_pixelToUIMatrix;
            }
            private set
            {
                p_pixelToUIMatrix = value;
            }
        }

        public IInputFilter InputFilter
        {
            get
            {
                return p_inputFilter;
            }
            set
            {
                if (value != p_inputFilter)
                {
                    if (_isActivated)
                    {
                        App.Input.InputFilter = value;
                    }
                    p_inputFilter = value;
                }
            }
        }

        /// <summary>
        /// A struct to wrap a callback callable type and give it an ordering so that they can exist
        /// in a min 0-heap and always retrieved in increasing order.
        /// </summary>
        private partial struct CallbackWrapper<T>
        {
            /// <summary>
            /// Creates a new CallbackWrapper.
            /// </summary>
            /// <param name="callback"></param>
            /// <param name="callOrder"></param>
            public CallbackWrapper(T callback, int callOrder)
            {
                Callback = callback;
                CallOrder = callOrder;
            }

            /// <summary>
            /// Allows comparison between this and another wrapper.
            /// </summary>
            /// <param name="other">The other CallbackWrapper to compare this one to.</param>
            /// <returns>Integer value indicating the sort order relationship between this and the other object.
            /// The smaller this value is, the earlier this will be called across a reordering.</returns>
            public int CompareTo(CallbackWrapper<T> other)
            {
                return this.CallOrder.CompareTo(other.CallOrder);
            }
        }

        IChildWidget IGuiRoot.RootWidget => RootWidget;

        IRectProvider IWidgetParent.RectProvider => _scaledRectProvider;

        IWidgetStatus IWidgetParent.WidgetStatus => _widgetStatus;

        IFrameEvents IWidgetParent.FrameEvents => this;

        Widget IWidgetParent.Widget => null;

        /// <summary>
        /// Adds a one-time-use callback that will be called before Draw is called, and not called again. These
        /// callbacks are called in increasing callOrder, alternating with PreInputOrDrawCallbacks.
        /// </summary>
        /// <param name="callback">The callback to call before Draw is called on this GuiRoot.</param>
        /// <param name="callOrder">An integer determining the order in which to call the callback relative to other callbacks.</param>
        public void AddOneTimePreDrawCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            _preDrawCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>
        /// Adds a one-time-use callback that will be called before input is processed, and not called
        /// again. These callbacks are called in increasing callOrder, alternating with PreInputOrDrawCallbacks.
        /// </summary>
        /// <param name="callback">The callback to call before Input is called on this GuiRoot.</param>
        /// <param name="callOrder">An integer determining the order in which to call the callback relative to other callbacks.</param>
        public void AddOneTimePreInputCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            _preInputCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>
        /// Adds a one-time-use callback that will be called before input is processed or Draw is called,
        /// and not called again. These callbacks are called in increasing callOrder, alternating with
        /// their respective peers.
        /// </summary>
        /// <param name="callback">The callback to call before Draw or Input is run on this GuiRoot.</param>
        /// <param name="callOrder">An integer determining the order in which to call the callback relative
        /// to other callbacks. Call order determines which of the callbacks are invoked first.
        /// If equal call orders exist, their actual order follows no particular rule.</param>
        public void AddOneTimePreInputOrDrawCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            _preInputOrDrawCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>
        /// Renders the RootWidget. The Draw behavior is defined per-Widget and this GuiRoot simply chooses to draw its RootWidget with
        /// respect to its own UIScale.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The method body is programmed to work in sequence with various classes and interfaces that make up the framework.
        /// The calls, in numbered order, are: First the GuiRoot transforms the App.Graphics to a uniform orthagonal projection. 
        /// Then, it sets its RenderTree's transformation matrix to a new transformation
        /// matrix scaling itself by its UIScale, transforming its UI units into screen-space pixel units. This way, every Widget in
        /// in the RenderTree draws itself as if its UI units really are pixels, without regard to matching real screen pixel units.
        /// This process of scaling the RenderTree is called here "unit transformation." Unit transformation is used evenly in all sorts of
        /// methods in the framework to ensure pacts between units on both sides of draw calls. The units that the Widgets think of themselves as
        /// are not the units that reach the graphics driver, and this is the mechanism by which that happens.
        /// </para>
        /// <para>
        /// Next, the method raises the appropriate events to start the frame-draw-lifecycle process, and then has its RenderTree Draw to 
        /// the App.Graphics using its new transformation matrix. The Widgets therein draw to the App.Graphics considering what they believe
        /// to be their pixel sizes and coordinates, but the GuiRoot causes this to scale to map to screen-space. Next, the GuiRoot reapplies
        /// its old transformation matrix and raises the frame-finish relevant events in order to complete the draw lifecycle.
        /// </para>
        /// </remarks>
        public virtual void Draw()
        {
            if (AutoClear)
            {
                App.Graphics.Clear();
            }

            using (App.Graphics.PushTransform())
            {
                // Now map our transformation to orthographic
                App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1.0f);

                // Set transformation for all children under RootWidget
                _renderTree.Transform = UIToPixelMatrix;

                // Start frame
                BeforeFrameDraw?.Invoke(this, EventArgs.Empty);
                e_beforeDrawDescendents?.Invoke(this, EventArgs.Empty);

                ProcessCallbacks(_preDrawCallbacks, _preInputOrDrawCallbacks);

                // Now update
                _renderTree.Draw(App.Graphics);

                // Raise events for frame completion
                AfterFrameDraw?.Invoke(this, EventArgs.Empty);
                e_afterDrawDescendents?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Lets the GUI receive Input event signals.
        /// </summary>
        public virtual void Input()
        {
            // Transform the mouse location from screen space into UI space.
            UIMouseLocation = TransformToUI(new Vector2D(MouseLocationInputAxis.X.Value, MouseLocationInputAxis.Y.Value));

            // Raise frame events
            BeforeFrameInput?.Invoke(this, EventArgs.Empty);
            e_beforeInputDescendents?.Invoke(this, EventArgs.Empty);

            ProcessCallbacks(_preInputCallbacks, _preInputOrDrawCallbacks);

            // First look at drop targets.
            bool mouseInChild = false;

            foreach (var dropTarget in _dropTargets)
            {
                _dropTargetsCopy.Add(dropTarget);
            }
            for (int i = _dropTargetsCopy.Count - 1; i >= 0; i--)
            {
                var root = _dropTargetsCopy[i];
                mouseInChild = root.OnMouseInParent(mouseInChild) || mouseInChild;
            }
            _dropTargetsCopy.Clear();

            if (RootWidget != null)
            {
                mouseInChild = RootWidget.OnMouseInParent(mouseInChild) || mouseInChild;
            }
            Reacted = mouseInChild;

            AfterFrameInput?.Invoke(this, EventArgs.Empty);
            e_afterInputDescendents?.Invoke(this, EventArgs.Empty);
            e_outputRetrievable?.Invoke(this, EventArgs.Empty);
        }

        public void AddDropTarget(IChildWidget dropTarget)
        {
            if (dropTarget == null)
            {
                throw new ArgumentNullException("dropTarget");
            }

            if (_dropTargets.Contains(dropTarget))
            {
                throw new InvalidOperationException("The specified drop target was already added to the GuiRoot.");
            }
            else
            {
                _renderTree.Add(dropTarget.GetRenderNode());
                dropTarget.SetRootRecursive(this);
                dropTarget.SetParent(this);
                _dropTargets.Add(dropTarget);
            }
        }

        public bool RemoveDropTarget(IChildWidget dropTarget)
        {
            if (dropTarget == null)
            {
                throw new ArgumentNullException("dropTarget");
            }
            if (_dropTargets.Remove(dropTarget))
            {
                _renderTree.Remove(dropTarget.GetRenderNode());
                dropTarget.UnsetParent();
                dropTarget.SetRootRecursive(null);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Transforms a UI value into a device pixel value.
        /// </summary>
        /// <param name="ui">UI value to transform.</param>
        /// <returns>Device pixel value equivalent to input.</returns>
        public float TransformToPixels(float ui)
        {
            return ui * UIScale;
        }

        /// <summary>
        /// Transforms a UI vector into a device pixel vector.
        /// </summary>
        /// <param name="uiVector">UI vector to transform.</param>
        /// <returns>Device pixel vector equivalent to input.</returns>
        public Vector2D TransformToPixels(Vector2D uiVector)
        {
            return uiVector * UIScale;
        }

        /// <summary>
        /// Transforms a UI vector into a device pixel vector.
        /// </summary>
        /// <param name="uiVector">UI vector to transform.</param>
        /// <returns>Device pixel vector equivalent to input.</returns>
        public Vector3D TransformToPixels(Vector3D uiVector)
        {
            return new Vector3D(uiVector.X * UIScale, uiVector.Y * UIScale, uiVector.Z);
        }

        /// <summary>
        /// Transforms a UI rect into a device pixel rect.
        /// </summary>
        /// <param name="uiRect">UI rect to transform.</param>
        /// <returns>Device pixel rect equivalent to input.</returns>
        public Rect TransformToPixels(Rect uiRect)
        {
            return new Rect(uiRect.X * UIScale, uiRect.Y * UIScale, uiRect.Width * UIScale, uiRect.Height * UIScale);
        }

        /// <summary>
        /// Transforms a UI quad into a device pixel quad.
        /// </summary>
        /// <param name="uiQuad">UI quad to transform.</param>
        /// <returns>Device pixel quad equivalent to input.</returns>
        public Quad TransformToPixels(Quad uiQuad)
        {
            uiQuad.V1.Location = TransformToPixels(uiQuad.V1.Location);
            uiQuad.V2.Location = TransformToPixels(uiQuad.V2.Location);
            uiQuad.V3.Location = TransformToPixels(uiQuad.V3.Location);
            uiQuad.V4.Location = TransformToPixels(uiQuad.V4.Location);
            return uiQuad; // This is just semantic sugar, quad is copied to an uninterferred-with value because of the struct nature of Quad, so uiQuad arg is not affected by this function.
        }

        /// <summary>
        /// Transforms a device pixel value into a UI value.
        /// </summary>
        /// <param name="pixel">Pixel value to transform.</param>
        /// <returns>UI value equivalent to input.</returns>
        public float TransformToUI(float pixel)
        {
            return pixel * InverseUIScale;
        }

        /// <summary>
        /// Transforms a device pixel vector into a UI vector.
        /// </summary>
        /// <param name="pixelVector">Pixel vector to transform.</param>
        /// <returns>UI vector equivalent to input.</returns>
        public Vector2D TransformToUI(Vector2D pixelVector)
        {
            return pixelVector * InverseUIScale;
        }

        /// <summary>
        /// Transforms a device pixel vector into a UI vector.
        /// </summary>
        /// <param name="pixelVector">Pixel vector to transform.</param>
        /// <returns>UI vector equivalent to input.</returns>
        public Vector3D TransformToUI(Vector3D pixelVector)
        {
            return new Vector3D(pixelVector.X * InverseUIScale, pixelVector.Y * InverseUIScale, pixelVector.Z);
        }

        /// <summary>
        /// Transforms a device pixel rect into a UI rect.
        /// </summary>
        /// <param name="pixelRect">Pixel rect to transform.</param>
        /// <returns>UI rect equivalent to input.</returns>
        public Rect TransformToUI(Rect pixelRect)
        {
            return new Rect(pixelRect.X * InverseUIScale, pixelRect.Y * InverseUIScale, pixelRect.Width * InverseUIScale, pixelRect.Height * InverseUIScale);
        }

        /// <summary>
        /// Transforms a device pixel quad into a UI quad.
        /// </summary>
        /// <param name="pixelQuad">Pixel quad to transform.</param>
        public Quad TransformToUI(Quad pixelQuad)
        {
            pixelQuad.V1.Location = TransformToUI(pixelQuad.V1.Location);
            pixelQuad.V2.Location = TransformToUI(pixelQuad.V2.Location);
            pixelQuad.V3.Location = TransformToUI(pixelQuad.V3.Location);
            pixelQuad.V4.Location = TransformToUI(pixelQuad.V4.Location);
            return pixelQuad; // This is just semantic sugar, quad is copied to an uninterferred-with value because of the struct nature of Quad, so pixelQuad arg is not affected by this function.
        }

        public IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
        {
            for (int i = _dropTargets.Count - 1; i >= 0; i--)
            {
                if (_dropTargets[i] is Widget child)
                {
                    foreach (var widget in child.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
                    {
                        yield return widget;
                    }
                    if (frontOccludesBack && child.IsActive && child.ScreenRect.Contains(uiPoint))
                    {
                        yield break;
                    }
                }
            }
            if (RootWidget is Widget rootChild)
            {
                foreach (var widget in rootChild.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
                {
                    yield return widget;
                }
            }
        }

        bool IWidgetParent.SuppressChildAutoWidth(Widget widget)
        {
            return false;
        }

        bool IWidgetParent.SuppressChildAutoHeight(Widget widget)
        {
            return false;
        }

        void IChildRaiseable.RaiseToFront(IChildWidget child)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }
            int childIndex = _dropTargets.IndexOf(child);
            if (childIndex >= 0)
            {
                _renderTree.Remove(child.GetRenderNode());
                _dropTargets.Remove(child);
                _renderTree.Add(child.GetRenderNode());
                _dropTargets.Add(child);
            }
        }

        void IGuiRoot.OnDragAndDropStarted(Widget source, Widget target, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            DragAndDropStarted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        void IGuiRoot.OnDragAndDropMoved(Widget source, Widget target, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            DragAndDropMoved?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        void IGuiRoot.OnDragAndDropCompleted(Widget source, Widget target, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            DragAndDropCompleted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        void IGuiRoot.OnDragAndDropCanceled(Widget source, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            DragAndDropCanceled?.Invoke(this, new DragAndDropEventArgs(source, null, data));
        }

        void IGuiRoot.OnDragAndDropEnded(Widget source, Widget target, object data)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            DragAndDropEnded?.Invoke(this, new DragAndDropEventArgs(source, target, data));
        }

        protected override void Activated()
        {
            _isActivated = true;
            if (InputFilter != null)
            {
                App.Input.InputFilter = InputFilter;
            }
        }

        protected override void Deactivated()
        {
            _isActivated = false;
            if (InputFilter != null)
            {
                App.Input.InputFilter = null;
            }
        }

        private void OnGlobalUIScaleChanged(object sender, ValueChangedEventArgs<float> e)
        {
            if (!OverrideUIScale.HasValue)
            {
                UIScale = GuiRoot.GlobalUIScale;
            }
        }

        protected override void Draw(StateMethodInvoker drawParent)
        {
            Draw();
        }

        protected override void Input(StateMethodInvoker inputParent)
        {
            Input();
        }

        private void ProcessCallbacks(
            MinQueue<CallbackWrapper<GuiRootCallback>> queue1,
            MinQueue<CallbackWrapper<GuiRootCallback>> queue2)
        {
            while (queue1.Count > 0 || queue2.Count > 0)
            {
                if (queue1.Count > 0)
                {
                    if (queue2.Count <= 0)
                    {
                        queue1.Dequeue().Callback.Invoke(this);
                    }
                    else if (queue2.Count > 0)
                    {
                        if (queue1.Peek().CallOrder <= queue2.Peek().CallOrder)
                        {
                            queue1.Dequeue().Callback.Invoke(this);
                        }
                        else
                        {
                            queue2.Dequeue().Callback.Invoke(this);
                        }
                    }
                }
                else
                {
                    queue2.Dequeue().Callback.Invoke(this);
                }
            }
        }
    }
}
