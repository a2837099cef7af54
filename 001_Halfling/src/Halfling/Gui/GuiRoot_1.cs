using System;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Input;
using Halfling.Graphics.RenderTrees;
using Halfling.Application;
using Halfling.Windows;

namespace Halfling.Gui
{
    /// <summary>Represents the root of the entire GUI. Each GUI requires exactly one instance of this class.</summary>
    public partial class GuiRoot<TRoot> : AppStateEx, IGuiRoot
        where TRoot : class, IChildWidget
    {
        // === Events ===
        /// <summary>Event which is raised after the UI scale of this GuiRoot changes.</summary>
        public event EventHandler<ValueChangedEventArgs<float>> UIScaleChanged;

        /// <summary>Event that is raised before the GuiRoot and its descendants are drawn.</summary>
        public event EventHandler<EventArgs> BeforeFrameDraw;
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents { add { e_beforeDrawDescendents += value; } remove { e_beforeDrawDescendents -= value; } }

        /// <summary>Event that is raised after the GuiRoot and its descendants are drawn.</summary>
        public event EventHandler<EventArgs> AfterFrameDraw;
        event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents { add { e_afterDrawDescendents += value; } remove { e_afterDrawDescendents -= value; } }

        /// <summary>Event that is raised before the GuiRoot and its descendants are input handled.</summary>
        public event EventHandler<EventArgs> BeforeFrameInput;
        event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents { add { e_beforeInputDescendents += value; } remove { e_beforeInputDescendents -= value; } }

        /// <summary>Event that is raised after the GuiRoot and its descendants are input handled.</summary>
        public event EventHandler<EventArgs> AfterFrameInput;
        event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents { add { e_afterInputDescendents += value; } remove { e_afterInputDescendents -= value; } }

        event EventHandler<EventArgs> IGuiRoot.OutputRetrievable { add { e_outputRetrievable += value; } remove { e_outputRetrievable -= value; } }


        // === Properties ===
        /// <summary>Gets or sets the custom rect provider that provides the bounds of this GUI. This can, for example, allow you to display the GUI only in the bottom left quarter of the game window.</summary>
        public IRectProvider BoundsProvider
        {
            get { return p_boundsProvider; }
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

        /// <summary>Gets the rect provider providing the raw bounds after multiplying by the inverse UIScale.</summary>
        public IRectProvider ScaledBoundsProvider { get { return _scaledRectProvider; } }

        /// <summary>Gets the root widget for this GuiRoot.</summary>
        public TRoot RootWidget
        {
            get { return p_rootWidget; }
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

        /// <summary>Overrides the global UI scale with a custom one for this GuiRoot. This will cause this GUI not to respond to changes in the global one until cleared.</summary>
        public float? OverrideUIScale
        {
            get { return p_overrideUIScale ? (float?)UIScale : null; }
            set
            {
                if (value.HasValue)
                {
                    p_overrideUIScale = true;
                    this.UIScale = value.Value;
                }
                else
                {
                    p_overrideUIScale = false;
                    this.UIScale = GuiRoot.GlobalUIScale;
                }
            }
        }

        /// <summary>Gets a number greater than 0 expressing the scale by which virtual units are converted to pixels.</summary>
        public float UIScale
        {
            get { return p_uiScale; }
            private set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException("value");

                if (value != p_uiScale)
                {
                    float oldScale = p_uiScale;
                    p_uiScale = value;
                    this.InverseUIScale = 1 / value;
                    this.UIToPixelMatrix = Matrix.Scaling(value, value);
                    this.PixelToUIMatrix = Matrix.Scaling(1 / value, 1 / value);
                    _scaledRectProvider.Scale = new Vector2D(InverseUIScale, InverseUIScale);

                    if (RootWidget != null) RootWidget.OnUIScaleChanged(value);

                    foreach (IChildWidget dropTarget in _dropTargets)
                    {
                        dropTarget.OnUIScaleChanged(value);
                    }

                    if (UIScaleChanged != null)
                    {
                        UIScaleChanged(null, new ValueChangedEventArgs<float>(oldScale, value));
                    }
                }
            }
        }

        /// <summary>Gets a number greater than 0 expressing the inverse of the UIScale.</summary>
        public float InverseUIScale
        {
            get { return p_inverseUIScale; }
            private set { p_inverseUIScale = value; }
        }

        /// <summary>Gets the GUI-level Matrix in which virtual units are inside it instead of pixels. This is a multiplication of how to convert to pixels at all levels of the GUI.</summary>
        public Matrix UIToPixelMatrix
        {
            get { return p_uiToPixelMatrix; }
            private set { p_uiToPixelMatrix = value; }
        }

        /// <summary>Gets the GUI-level Matrix in which pixels are converted into virtual units. This is a multiplication of how to convert to units at all levels of the GUI.</summary>
        public Matrix PixelToUIMatrix
        {
            get { return p_pixelToUIMatrix; }
            private set { p_pixelToUIMatrix = value; }
        }

        // === Explicit Properties ===
        IChildWidget IGuiRoot.RootWidget { get { return this.RootWidget; } }
        IRectProvider IWidgetParent.RectProvider { get { return _scaledRectProvider; } }
        IWidgetStatus IWidgetParent.WidgetStatus { get { return _widgetStatus; } }
        IFrameEvents IWidgetParent.FrameEvents { get { return this; } }
        Widget IWidgetParent.Widget { get { return null; } }


        // === Constructors ===
        /// <summary>Constructs a new GuiRoot object.</summary>
        /// <param name="customBoundsProvider">An IRectProvider implementation which is used as the bounds for the GuiRoot. If null, the GuiRoot will have the same bounds as the game window.</param>
        public GuiRoot(IRectProvider customBoundsProvider = null)
            : base(0.016666f)
        {
            _widgetStatus = new SimpleWidgetStatus(true, true, null);
            _renderTree = new RenderTreeRoot();
            _preDrawCallbacks = new MinQueue<CallbackWrapper<GuiRootCallback>>();
            _preInputCallbacks = new MinQueue<CallbackWrapper<GuiRootCallback>>();
            _preInputOrDrawCallbacks = new MinQueue<CallbackWrapper<GuiRootCallback>>();
            _dropTargets = new List<IChildWidget>();
            _dropTargetsCopy = new List<IChildWidget>();

            p_uiScale = 1;
            p_inverseUIScale = 1;
            p_uiToPixelMatrix = Matrix.Identity;
            p_pixelToUIMatrix = Matrix.Identity;

            // If no custom bounds were provided, use a provider that just gives the bounds of the window
            if (customBoundsProvider == null)
            {
                customBoundsProvider = new FullWindowRectProvider(App.Window.Size);
            }

            // Save all rect data scaled so that it's measured in pixels instead of virtual units
            _scaledRectProvider = new ScaledRectProvider(customBoundsProvider, new Vector2D(1f / GuiRoot.GlobalUIScale, 1f / GuiRoot.GlobalUIScale));

            this.BoundsProvider = customBoundsProvider;
            this.UIScale = GuiRoot.GlobalUIScale;

            // Use auto-clearing by default
            this.AutoClear = true;

            _renderTree.Name = this.GetType().Name;
        }


        // === Public Methods ===
        public void RegisterWindow(Window window)
        {
            if (window == null) throw new ArgumentNullException("window");

            if (this.BoundsProvider is FullWindowRectProvider) ((FullWindowRectProvider)this.BoundsProvider).Window = window;

            GuiRoot.GlobalUIScaleChanged += this.OnGlobalUIScaleChanged;
            this.OnGlobalUIScaleChanged(null, null);
        }
        public void UnregisterWindow()
        {
            GuiRoot.GlobalUIScaleChanged -= this.OnGlobalUIScaleChanged;

            if (this.BoundsProvider is FullWindowRectProvider) ((FullWindowRectProvider)this.BoundsProvider).Window = null;
        }

        /// <summary>Adds a callback to be called the next time Draw() is called.</summary>
        /// <param name="callback">The method to call during the next Draw().</param>
        /// <param name="callOrder">The order in which to possibly call this callback in relation to others. For example, this could be used to set the UI scale before rest of the GUI is drawn.</param>
        public void AddOneTimePreDrawCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null) throw new ArgumentNullException("callback");

            EnqueueCallback(_preDrawCallbacks, new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>Adds a callback to be called the next time Input() is called.</summary>
        /// <param name="callback">The method to call during the next Input().</param>
        /// <param name="callOrder">The order in which to possibly call this callback in relation to others. For example, this could be used to set the UI scale before rest of the GUI is drawn.</param>
        public void AddOneTimePreInputCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null) throw new ArgumentNullException("callback");

            EnqueueCallback(_preInputCallbacks, new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }

        /// <summary>Adds a callback to be called the next time Input() or Drawing() is called.</summary>
        /// <param name="callback">The method to call during the next Input() or Draw().</param>
        /// <param name="callOrder">The order in which to possibly call this callback in relation to others. For example, this could be used to set the UI scale before rest of the GUI is drawn.</param>
        public void AddOneTimePreInputOrDrawCallback(GuiRootCallback callback, int callOrder = 0)
        {
            if (callback == null) throw new ArgumentNullException("callback");

            EnqueueCallback(_preInputOrDrawCallbacks, new CallbackWrapper<GuiRootCallback>(callback, callOrder));
        }


        /// <summary>Draws this GUI, replacing what was previously drawn.</summary>
        public virtual void Draw()
        {
            if (this.AutoClear) App.Graphics.Clear();

            using (App.Graphics.PushTransform())
            {
                App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1f);
                _renderTree.Transform = UIToPixelMatrix;

                if (BeforeFrameDraw != null) BeforeFrameDraw(this, EventArgs.Empty);
                if (e_beforeDrawDescendents != null) e_beforeDrawDescendents(this, EventArgs.Empty);

                // Call delegates added with AddOneTimePreDraw
                ProcessCallbacks(_preDrawCallbacks, _preInputOrDrawCallbacks);

                _renderTree.Draw(App.Graphics);

                if (AfterFrameDraw != null) AfterFrameDraw(this, EventArgs.Empty);
                if (e_afterDrawDescendents != null) e_afterDrawDescendents(this, EventArgs.Empty);
            }
        }

        /// <summary>Handles Input state changes for the GUI, marking certain bits of the GUI as needing to be recalculated in the meantime.</summary>
        public virtual void Input()
        {
            UIMouseLocation = TransformToUI(App.Mouse.Location);

            if (BeforeFrameInput != null) BeforeFrameInput(this, EventArgs.Empty);
            if (e_beforeInputDescendents != null) e_beforeInputDescendents(this, EventArgs.Empty);

            // Process callbacks
            ProcessCallbacks(_preInputCallbacks, _preInputOrDrawCallbacks);

            bool suppressed = false;

            // Tell drop targets, if any, to process mouse input
            _dropTargetsCopy.AddRange(_dropTargets);

            for (int i = _dropTargetsCopy.Count - 1; i >= 0; i--)
            {
                suppressed |= _dropTargetsCopy[i].OnMouseInParent(suppressed);
            }

            _dropTargetsCopy.Clear();

            // Then test the root widget, too
            if (RootWidget != null) suppressed |= RootWidget.OnMouseInParent(suppressed);

            Reacted = suppressed;


            if (AfterFrameInput != null) AfterFrameInput(this, EventArgs.Empty);
            if (e_afterInputDescendents != null) e_afterInputDescendents(this, EventArgs.Empty);
            if (e_outputRetrievable != null) e_outputRetrievable(this, EventArgs.Empty);
        }

        /// <summary>Adds a drop target to the GUI. This is a widget that is not parented to the GUI root widget (but can, instead, be parented to other widgets), but gets its mouse
        /// input checked before everything else in the GUI gets checked. Useful for widget dragging.</summary>
        /// <param name="dropTarget">The drop target widget to add.</param>
        public void AddDropTarget(IChildWidget dropTarget)
        {
            if (dropTarget == null) throw new ArgumentNullException("dropTarget");
            if (_dropTargets.Contains(dropTarget)) throw new InvalidOperationException("The specified drop target was already added to the GuiRoot.");

            _renderTree.Add(dropTarget.GetRenderNode());
            dropTarget.SetRootRecursive(this);
            dropTarget.SetParent(this);
            _dropTargets.Add(dropTarget);
        }

        /// <summary>Removes a drop target from the GUI.</summary>
        /// <param name="dropTarget">The drop target to remove.</param>
        /// <returns>True if the drop target was found and removed; otherwise false.</returns>
        public bool RemoveDropTarget(IChildWidget dropTarget)
        {
            if (dropTarget == null) throw new ArgumentNullException("dropTarget");

            if (_dropTargets.Remove(dropTarget))
            {
                _renderTree.Remove(dropTarget.GetRenderNode());
                dropTarget.UnsetParent();
                dropTarget.SetRootRecursive(null);

                return true;
            }

            return false;
        }


        // === UI Scale Methods ===
        /// <summary>Transforms an amount from UI-space to pixel-space by multiplying by <see cref="UIScale"/>.</summary>
        /// <param name="ui">The amount in UI-space.</param>
        /// <returns>Given amount in pixel-space.</returns>
        public float TransformToPixels(float ui)
        {
            return ui * UIScale;
        }

        /// <summary>Transforms a 2D vector from UI-space to pixel-space by multiplying by <see cref="UIScale"/>.</summary>
        /// <param name="uiVector">The vector in UI-space.</param>
        /// <returns>Given vector in pixel-space.</returns>
        public Vector2D TransformToPixels(Vector2D uiVector)
        {
            return uiVector * UIScale;
        }

        /// <summary>Transforms a 3D vector from UI-space to pixel-space by multiplying by <see cref="UIScale"/>. The Z component
        /// is assumed to be in pixel units and left unchanged.</summary>
        /// <param name="uiVector">The vector in UI-space.</param>
        /// <returns>Given vector in pixel-space.</returns>
        public Vector3D TransformToPixels(Vector3D uiVector)
        {
            return new Vector3D(uiVector.X * UIScale, uiVector.Y * UIScale, uiVector.Z);
        }

        /// <summary>Transforms a rect from UI-space to pixel-space by multiplying by <see cref="UIScale"/>.</summary>
        /// <param name="uiRect">The rect in UI-space.</param>
        /// <returns>Given rect in pixel-space.</returns>
        public Rect TransformToPixels(Rect uiRect)
        {
            return new Rect(uiRect.X * UIScale, uiRect.Y * UIScale, uiRect.Width * UIScale, uiRect.Height * UIScale);
        }

        /// <summary>Transforms a quad from UI-space to pixel-space by multiplying by <see cref="UIScale"/>.</summary>
        /// <param name="uiQuad">The quad in UI-space.</param>
        /// <returns>Given quad in pixel-space.</returns>
        public Quad TransformToPixels(Quad uiQuad)
        {
            uiQuad.V1.Location = TransformToPixels(uiQuad.V1.Location);
            uiQuad.V2.Location = TransformToPixels(uiQuad.V2.Location);
            uiQuad.V3.Location = TransformToPixels(uiQuad.V3.Location);
            uiQuad.V4.Location = TransformToPixels(uiQuad.V4.Location);

            return uiQuad;
        }

        /// <summary>Transforms an amount from pixel-space to UI-space by dividing (or multiplying by <see cref="InverseUIScale"/>.</summary>
        /// <param name="pixel">The amount in pixel-space.</param>
        /// <returns>Given amount in UI-space.</returns>
        public float TransformToUI(float pixel)
        {
            return pixel * InverseUIScale;
        }

        /// <summary>Transforms a 2D vector from pixel-space to UI-space by dividing (or multiplying by <see cref="InverseUIScale"/>.</summary>
        /// <param name="pixelVector">The vector in pixel-space.</param>
        /// <returns>Given vector in UI-space.</returns>
        public Vector2D TransformToUI(Vector2D pixelVector)
        {
            return pixelVector * InverseUIScale;
        }

        /// <summary>Transforms a 3D vector from pixel-space to UI-space by dividing (or multiplying by <see cref="InverseUIScale"/>. The Z component
        /// is assumed to be in pixel units and left unchanged.</summary>
        /// <param name="pixelVector">The vector in pixel-space.</param>
        /// <returns>Given vector in UI-space.</returns>
        public Vector3D TransformToUI(Vector3D pixelVector)
        {
            return new Vector3D(pixelVector.X * InverseUIScale, pixelVector.Y * InverseUIScale, pixelVector.Z);
        }

        /// <summary>Transforms a rect from pixel-space to UI-space by dividing (or multiplying by <see cref="InverseUIScale"/>.</summary>
        /// <param name="pixelRect">The rect in pixel-space.</param>
        /// <returns>Given rect in UI-space.</returns>
        public Rect TransformToUI(Rect pixelRect)
        {
            return new Rect(pixelRect.X * InverseUIScale, pixelRect.Y * InverseUIScale, pixelRect.Width * InverseUIScale, pixelRect.Height * InverseUIScale);
        }

        /// <summary>Transforms a quad from pixel-space to UI-space by multiplying by <see cref="InverseUIScale"/>.</summary>
        /// <param name="pixelQuad">The quad in pixel-space.</param>
        /// <returns>Given quad in UI-space.</returns>
        public Quad TransformToUI(Quad pixelQuad)
        {
            pixelQuad.V1.Location = TransformToUI(pixelQuad.V1.Location);
            pixelQuad.V2.Location = TransformToUI(pixelQuad.V2.Location);
            pixelQuad.V3.Location = TransformToUI(pixelQuad.V3.Location);
            pixelQuad.V4.Location = TransformToUI(pixelQuad.V4.Location);

            return pixelQuad;
        }


        // === Explicit Methods ===
        bool IWidgetParent.SuppressChildAutoWidth(Widget widget) { return false; }
        bool IWidgetParent.SuppressChildAutoHeight(Widget widget) { return false; }

        void IChildRaiseable.RaiseToFront(IChildWidget child)
        {
            if (child == null) throw new ArgumentNullException("child");

            int childIndex = _dropTargets.IndexOf(child);

            if (childIndex >= 0)
            {
                _renderTree.Remove(child.GetRenderNode());
                _dropTargets.Remove(child);

                _renderTree.Add(child.GetRenderNode());
                _dropTargets.Add(child);
            }
        }


        // === Event Handlers ===
        void OnGlobalUIScaleChanged(object sender, ValueChangedEventArgs<float> e)
        {
            if (!this.OverrideUIScale.HasValue)
            {
                this.UIScale = GuiRoot.GlobalUIScale;
            }
        }

        protected override void Pushed() { this.RegisterWindow(App.Window); }
        protected override void Popped() { this.UnregisterWindow(); }

        protected override void Draw(StateMethodInvoker drawParent) { Draw(); }
        protected override void Input(StateMethodInvoker inputParent) { Input(); }


        // === Private Methods ===
        /// <summary>Queues a callback. One added by a running callback with the same or an earlier call order waits for the next pass.</summary>
        private void EnqueueCallback(MinQueue<CallbackWrapper<GuiRootCallback>> queue, CallbackWrapper<GuiRootCallback> wrapper)
        {
            if (_runningCallOrder.HasValue && wrapper.CallOrder <= _runningCallOrder.Value)
                _deferredCallbacks.Add(new KeyValuePair<MinQueue<CallbackWrapper<GuiRootCallback>>, CallbackWrapper<GuiRootCallback>>(queue, wrapper));
            else
                queue.Enqueue(wrapper);
        }

        /// <summary>Calls and removes all callbacks from both queues, in order of their call order.</summary>
        private void ProcessCallbacks(MinQueue<CallbackWrapper<GuiRootCallback>> queue1, MinQueue<CallbackWrapper<GuiRootCallback>> queue2)
        {
            try
            {
                while (queue1.Count > 0 || queue2.Count > 0)
                {
                    var queue = queue1.Count > 0 && (queue2.Count == 0 || queue1.Peek().CallOrder <= queue2.Peek().CallOrder) ? queue1 : queue2;
                    _runningCallOrder = queue.Peek().CallOrder;
                    queue.Dequeue().Callback(this);
                }
            }
            finally
            {
                _runningCallOrder = null;
                foreach (var deferred in _deferredCallbacks)
                    deferred.Key.Enqueue(deferred.Value);
                _deferredCallbacks.Clear();
            }
        }

        private int? _runningCallOrder;
        private readonly List<KeyValuePair<MinQueue<CallbackWrapper<GuiRootCallback>>, CallbackWrapper<GuiRootCallback>>> _deferredCallbacks =
            new List<KeyValuePair<MinQueue<CallbackWrapper<GuiRootCallback>>, CallbackWrapper<GuiRootCallback>>>();


        // === Nested Types ===
        private partial struct CallbackWrapper<T>
        {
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
    }
}
