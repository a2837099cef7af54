namespace Halfling.Scene.Dim2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Geometry;
    using Async;
    using Timing;

    // ----- //

    /// <summary>
    /// A component attaches functionality to a <see cref="Node"/>.
    /// </summary>
    /// <remarks>
    /// This is an abstract base class for all 2D components.  It offers
    /// advanced drawing, update, and input features.  In addition, all
    /// 2D components have an activation and bucket priority system.
    /// </remarks>
    public abstract partial class Component : IRenderableSceneObject, IUpdateableSceneObject, IFixedUpdateableSceneObject,
        IInputableSceneObject
    {
        /// <summary>
        /// Event raised before a component is attached to its <see cref="Node"/>.
        /// </summary>
        public event EventHandler<NodeEventArgs> Attaching;

        /// <summary>
        /// Event raised after a component is attached to its <see cref="Node"/>.
        /// </summary>
        public event EventHandler<NodeEventArgs> Attached;

        /// <summary>
        /// Event raised before a component is detached from its <see cref="Node"/>.
        /// </summary>
        public event EventHandler<NodeEventArgs> Detaching;

        /// <summary>
        /// Event raised after a component is detached from its <see cref="Node"/>.
        /// </summary>
        public event EventHandler<NodeEventArgs> Detached;

        /// <summary>
        /// Event raised when a component is activated.
        /// </summary>
        public event EventHandler<EventArgs> Activated;

        /// <summary>
        /// Event raised when a component is deactivated.
        /// </summary>
        public event EventHandler<EventArgs> Deactivated;

        /// <summary>
        /// Event raised before a component's <see cref="Draw"/> method is called.
        /// </summary>
        /// <remarks>
        /// This may be triggered by a pending one-time callback set by 
        /// <see cref="AddOneTimePreDrawCallback"/>.
        /// Attempting to subscribe to this event without overriding the
        /// <see cref="Draw"/> method will raise an exception.
        /// Subscribing to this event (without unsubscribing) will generally
        /// prevent a component and its node from being garbage collected.
        /// </remarks>
        public event EventHandler<DrawEventArgs> BeforeDraw
        {
            add
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to subscribe to the " +
                        "BeforeDraw event of a component that does not override its " +
                        "Draw method.");

                if (_drawFields == null)
                    _drawFields = new DrawFields();

                _drawFields.e_beforeDraw += value;
            }
            remove
            {
                if (_drawFields != null)
                    _drawFields.e_beforeDraw -= value;
            }
        }

        /// <summary>
        /// Event raised after a component's <see cref="Draw"/> method is called.
        /// </summary>
        /// <remarks>
        /// Attempting to subscribe to this event without overriding the
        /// <see cref="Draw"/> method will raise an exception.
        /// Subscribing to this event (without unsubscribing) will generally
        /// prevent a component and its node from being garbage collected.
        /// </remarks>
        public event EventHandler<DrawEventArgs> AfterDraw
        {
            add
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to subscribe to the " +
                        "AfterDraw event of a component that does not override its " +
                        "Draw method.");

                if (_drawFields == null)
                    _drawFields = new DrawFields();

                _drawFields.e_afterDraw += value;
            }
            remove
            {
                if (_drawFields != null)
                    _drawFields.e_afterDraw -= value;
            }
        }

        /// <summary>
        /// Event raised before a component's <see cref="Update"/> method is called.
        /// </summary>
        /// <remarks>
        /// This may be triggered by a pending one-time callback set by 
        /// <see cref="AddOneTimePreUpdateCallback"/>.
        /// Attempting to subscribe to this event without overriding the
        /// <see cref="Update"/> method will raise an exception.
        /// Subscribing to this event (without unsubscribing) will generally
        /// prevent a component and its node from being garbage collected.
        /// </remarks>
        public event EventHandler<UpdateEventArgs> BeforeUpdate
        {
            add
            {
                if (!OverridesUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the " +
                        "BeforeUpdate event of a component that does not override its " +
                        "Update method.");

                if (_updateFields == null)
                    _updateFields = new UpdateFields();

                _updateFields.e_beforeUpdate += value;
            }
            remove
            {
                if (_updateFields != null)
                    _updateFields.e_beforeUpdate -= value;
            }
        }

        /// <summary>
        /// Event raised after a component's <see cref="Update"/> method is called.
        /// </summary>
        /// <remarks>
        /// Attempting to subscribe to this event without overriding the
        /// <see cref="Update"/> method will raise an exception.
        /// Subscribing to this event (without unsubscribing) will generally
        /// prevent a component and its node from being garbage collected.
        /// </remarks>
        public event EventHandler<UpdateEventArgs> AfterUpdate
        {
            add
            {
                if (!OverridesUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the " +
                        "AfterUpdate event of a component that does not override its " +
                        "Update method.");

                if (_updateFields == null)
                    _updateFields = new UpdateFields();

                _updateFields.e_afterUpdate += value;
            }
            remove
            {
                if (_updateFields != null)
                    _updateFields.e_afterUpdate -= value;
            }
        }

        /// <summary>
        /// Event raised before a component's <see cref="FixedUpdate"/> method is called.
        /// </summary>
        /// <remarks>
        /// This may be triggered by a pending one-time callback set by 
        /// <see cref="AddOneTimePreFixedUpdateCallback"/>.
        /// Attempting to subscribe to this event without overriding the
        /// <see cref="FixedUpdate"/> method will raise an exception.
        /// Subscribing to this event (without unsubscribing) will generally
        /// prevent a component and its node from being garbage collected.
        /// </remarks>
        public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate
        {
            add
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the " +
                        "BeforeFixedUpdate event of a component that does not override its " +
                        "FixedUpdate method.");

                if (_fuFields == null)
                    _fuFields = new FixedUpdateFields();

                _fuFields.e_beforeFixedUpdate += value;
            }
            remove
            {
                if (_fuFields != null)
                    _fuFields.e_beforeFixedUpdate -= value;
            }
        }

        /// <summary>
        /// Event raised after a component's <see cref="FixedUpdate"/> method is called.
        /// </summary>
        /// <remarks>
        /// Attempting to subscribe to this event without overriding the
        /// <see cref="FixedUpdate"/> method will raise an exception.
        /// Subscribing to this event (without unsubscribing) will generally
        /// prevent a component and its node from being garbage collected.
        /// </remarks>
        public event EventHandler<FixedUpdateEventArgs> AfterFixedUpdate
        {
            add
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the " +
                        "AfterFixedUpdate event of a component that does not override its " +
                        "FixedUpdate method.");

                if (_fuFields == null)
                    _fuFields = new FixedUpdateFields();

                _fuFields.e_afterFixedUpdate += value;
            }
            remove
            {
                if (_fuFields != null)
                    _fuFields.e_afterFixedUpdate -= value;
            }
        }

        /// <summary>
        /// Event raised before a component's <see cref="Input"/> method is called.
        /// </summary>
        /// <remarks>
        /// This may be triggered by a pending one-time callback set by 
        /// <see cref="AddOneTimePreInputCallback"/>.
        /// Attempting to subscribe to this event without overriding the
        /// <see cref="Input"/> method will raise an exception.
        /// Subscribing to this event (without unsubscribing) will generally
        /// prevent a component and its node from being garbage collected.
        /// </remarks>
        public event EventHandler<InputEventArgs> BeforeInput
        {
            add
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to subscribe to the " +
                        "BeforeInput event of a component that does not override its " +
                        "Input method.");

                if (_inputFields == null)
                    _inputFields = new InputFields();

                _inputFields.e_beforeInput += value;
            }
            remove
            {
                if (_inputFields != null)
                    _inputFields.e_beforeInput -= value;
            }
        }

        /// <summary>
        /// Event raised after a component's <see cref="Input"/> method is called.
        /// </summary>
        /// <remarks>
        /// Attempting to subscribe to this event without overriding the
        /// <see cref="Input"/> method will raise an exception.
        /// Subscribing to this event (without unsubscribing) will generally
        /// prevent a component and its node from being garbage collected.
        /// </remarks>
        public event EventHandler<InputEventArgs> AfterInput
        {
            add
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to subscribe to the " +
                        "AfterInput event of a component that does not override its " +
                        "Input method.");

                if (_inputFields == null)
                    _inputFields = new InputFields();

                _inputFields.e_afterInput += value;
            }
            remove
            {
                if (_inputFields != null)
                    _inputFields.e_afterInput -= value;
            }
        }

        /// <summary>
        /// Gets whether this component is currently active.
        /// </summary>
        public bool IsActive { get { return _nodeIsActive && SelfActive; } }

        /// <summary>
        /// Gets or sets whether or not this component is (self-)active.
        /// </summary>
        public bool SelfActive
        {
            get
            {
                return p_selfActive;
            }
            set
            {
                if (value != p_selfActive)
                {
                    p_selfActive = value;

                    if (_nodeIsActive)
                    {
                        if (value)
                            InvokeActivated();
                        else
                            InvokeDeactivated();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Node"/> (if any) associated with this component.
        /// </summary>
        public Node Node
        {
            get
            {
                return _node;
            }
            set
            {
                if (_node != value)
                {
                    _node?.Components.Remove(this);
                    value?.Components.Add(this);
                }
            }
        }

        /// <summary>
        /// Gets the parent node (if any) of this component.
        /// </summary>
        public Node ParentNode { get { return Node?.Parent; } }

        /// <summary>
        /// Gets the root (if any) of this component.
        /// </summary>
        public SceneRoot RootNode { get { return Node?.Root; } }

        /// <summary>
        /// Gets or sets the render priority of this component.
        /// </summary>
        /// <remarks>
        /// Higher priority buckets are guaranteed to render later than those below them.
        /// Within a bucket, order is implementation-defined.  Attempting to use this
        /// property when the component does not override its <see cref="Draw"/>
        /// method will raise an exception.
        /// </remarks>
        public int RenderBucket
        {
            get
            {
                return p_renderBucket;
            }
            set
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to set the RenderBucket " +
                        "property of a component that does not override its Draw method.");

                p_renderBucket = value;
            }
        }

        /// <summary>
        /// Gets or sets the render layer of this component.
        /// </summary>
        /// <remarks>
        /// The higher the layer number, the lower in priority (i.e. "in the back").
        /// Render layers are for spatial ordering rather than ordering of visibilty.
        /// Bounding box render culling is done on a per-layer basis.  Attempting to
        /// use this property when the component does not override its <see cref="Draw"/>
        /// method will raise an exception.
        /// </remarks>
        protected int RenderLayer
        {
            get
            {
                return p_renderLayer;
            }
            set
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to set the RenderLayer " +
                        "property of a component that does not override its Draw method.");

                if (value < 0 || value > 31)
                    throw new ArgumentOutOfRangeException("value", "The specified render " +
                        "layer must be between 0 and 31, inclusive.");

                if (value != p_renderLayer)
                {
                    p_renderLayer = value;

                    if (IsRenderBounded)
                        SetNeedsReBound();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether rendering of this component is (self-) enabled.
        /// </summary>
        /// <remarks>
        /// Attempting to use this property when the component does not override its 
        /// <see cref="Draw"/> method will raise an exception.
        /// </remarks>
        protected bool RenderingEnabled
        {
            get
            {
                return p_renderingEnabled;
            }
            set
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to set the RenderingEnabeld " +
                        "property of a component that does not override its Draw method.");

                if (value != p_renderingEnabled)
                {
                    p_renderingEnabled = value;

                    if (IsRenderBounded)
                        SetNeedsReBound();
                    else if (IsActive)
                    {
                        if (value)
                            RootNode.UnboundedRenderables.Add(this);
                        else
                            RootNode.UnboundedRenderables.Remove(this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the update priority of this component.
        /// </summary>
        /// <remarks>
        /// Higher priority buckets are guaranteed to update later than those below them.
        /// Within a bucket, order is implementation-defined.  Attempting to use this 
        /// property when the component does not override its <see cref="Update"/>
        /// method will raise an exception.
        /// </remarks>
        public int UpdateBucket
        {
            get
            {
                return p_updateBucket;
            }
            set
            {
                if (!OverridesUpdate)
                    throw new InvalidOperationException("Attempting to set the UpdateBucket " +
                        "property of a component that does not override its Update method.");

                if (value != p_updateBucket)
                {
                    p_updateBucket = value;
                    ReAddUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether updating of this component is (self-) enabled.
        /// </summary>
        /// <remarks>
        /// Attempting to use this property when the component does not override its 
        /// <see cref="Update"/> method will raise an exception.
        /// </remarks>
        protected bool UpdatingEnabled
        {
            get
            {
                return p_updatingEnabled;
            }
            set
            {
                if (!OverridesUpdate)
                    throw new InvalidOperationException("Attempting to set the UpdatingEnabled " +
                        "property of a component that does not override its Update method.");

                if (value != p_updatingEnabled)
                {
                    p_updatingEnabled = value;
                    ReAddUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the fixed-update priority of this component.
        /// </summary>
        /// <remarks>
        /// Higher priority buckets are guaranteed to fixed-update later than those 
        /// below them.  Within a bucket, order is implementation-defined.  Attempting 
        /// to use this property when the component does not override its
        /// <see cref="FixedUpdate"/> method will raise an exception.
        /// </remarks>
        protected int FixedUpdateBucket
        {
            get
            {
                return p_fixedUpdateBucket;
            }
            set
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to set the FixedUpdateBucket " +
                        "property of a component that does not override its FixedUpdate method.");

                if (value != p_fixedUpdateBucket)
                {
                    p_fixedUpdateBucket = value;
                    ReAddFixedUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether fixed-updating of this component is (self-) enabled.
        /// </summary>
        /// <remarks>
        /// Attempting to use this property when the component does not override its 
        /// <see cref="FixedUpdate"/> method will raise an exception.
        /// </remarks>
        protected bool FixedUpdatingEnabled
        {
            get
            {
                return p_fixedUpdatingEnabled;
            }
            set
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to set the FixedUpdatingEnabled " +
                        "property of a component that does not override its FixedUpdate method.");

                if (value != p_fixedUpdatingEnabled)
                {
                    p_fixedUpdatingEnabled = value;
                    ReAddFixedUpdate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the input priority of this component.
        /// </summary>
        /// <remarks>
        /// Higher priority buckets are guaranteed to handle input later than those 
        /// below them.  Within a bucket, order is implementation-defined.  Attempting 
        /// to use this property when the component does not override its
        /// <see cref="Input"/> method will raise an exception.
        /// </remarks>
        protected int InputBucket
        {
            get
            {
                return p_inputBucket;
            }
            set
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to set the InputBucket " +
                        "property of a component that does not override its Input method.");

                if (value != p_inputBucket)
                {
                    p_inputBucket = value;
                    ReAddInput();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether input handling of this component is (self-) enabled.
        /// </summary>
        /// <remarks>
        /// Attempting to use this property when the component does not override its 
        /// <see cref="Input"/> method will raise an exception.
        /// </remarks>
        protected bool InputingEnabled
        {
            get
            {
                return p_inputingEnabled;
            }
            set
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to set the InputingEnabled " +
                        "property of a component that does not override its Input method.");

                if (value != p_inputingEnabled)
                {
                    p_inputingEnabled = value;
                    ReAddInput();
                }
            }
        }

        /// <summary>
        /// Gets whether this component overrides its <see cref="Draw"/> method.
        /// </summary>
        public bool OverridesDraw { get { return _overrideInfo.OverridesDraw; } }

        /// <summary>
        /// Gets whether this component overrides its <see cref="Update"/> method.
        /// </summary>
        public bool OverridesUpdate { get { return _overrideInfo.OverridesUpdate; } }

        /// <summary>
        /// Gets whether this component overrides its <see cref="FixedUpdate"/> method.
        /// </summary>
        public bool OverridesFixedUpdate { get { return _overrideInfo.OverridesFixedUpdate; } }

        /// <summary>
        /// Gets whether this component overrides its <see cref="Input"/> method.
        /// </summary>
        public bool OverridesInput { get { return _overrideInfo.OverridesInput; } }

        /// <summary>
        /// Gets whether this component uses bounding boxes for renderer culling.
        /// </summary>
        public bool IsRenderBounded
        {
            get
            {
                OverrideInfo oi = _overrideInfo;
                return oi.OverridesDraw && oi.OverridesGetRenderBounds;
            }
        }



        /// <summary>
        /// Constructs a new component.
        /// </summary>
        /// <remarks>
        /// By default, the component is self-active, rendering-enabled, 
        /// updating-enabled, fixed-updating-enabled, and input-enabled, 
        /// and does not belong to any node.
        /// </remarks>
        protected Component()
        {
            p_selfActive = true;
            p_renderingEnabled = true;
            p_updatingEnabled = true;
            p_fixedUpdatingEnabled = true;
            p_inputingEnabled = true;

            _overrideInfo = GetOverrideInfo();
        }



        /// <summary>
        /// Creates a clone of this component.
        /// </summary>
        /// <param name="clones">A map of original scene objects to their respective clones.</param>
        /// <returns>The cloned component.</returns>
        /// <remarks>
        /// Derived components should override this method as necessary to clone
        /// component-specific state.  Cloning is not guaranteed to be supported
        /// for custom components, and it is not recommended for custom components
        /// that reference factories or other external state.
        /// </remarks>
        public Component Clone(IDictionary<object, object> clones)
        {
            if (clones == null)
                throw new ArgumentNullException("clones");

            object tryCloned;
            if (clones.TryGetValue(this, out tryCloned))
                return (Component)tryCloned;

            Component localClone = GetClone(clones);

            localClone.SelfActive = SelfActive;

            if (OverridesUpdate)
                localClone.UpdateBucket = UpdateBucket;

            if (OverridesFixedUpdate)
                localClone.FixedUpdateBucket = FixedUpdateBucket;

            if (OverridesDraw)
            {
                localClone.RenderBucket = RenderBucket;
                localClone.RenderLayer = RenderLayer;
            }

            if (OverridesInput)
                localClone.InputBucket = InputBucket;

            clones.Add(this, localClone);

            return localClone;
        }



        /// <summary>
        /// Asynchronous method that completes at the beginning of the resulting
        /// component's input-handling callback in the next scene update cycle.
        /// </summary>
        /// <param name="count">
        /// The number of input-handling callbacks required before the
        /// resulting task completes.  Must be at least 1.
        /// </param>
        /// <returns>The asynchronous task.</returns>
        public Task UntilInput(int count = 1)
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to get an UntilInput task for " +
                    "a Component that doesn't override its Input method.");

            if (_inputFields == null)
                _inputFields = new InputFields();

            if (_inputFields._inputTasks == null)
                _inputFields._inputTasks = new CountingIntTaskManager<object>();

            return _inputFields._inputTasks.CreateTask(count);
        }

        /// <summary>
        /// Asychronous method that completes at the end of the resulting
        /// component's input-handling callback in the next scene update cycle.
        /// </summary>
        /// <param name="count">
        /// The number of input-handling callbacks required before the
        /// resulting task completes.  Must be at least 1.
        /// </param>
        /// <returns>The asynchronous task.</returns>
        public Task UntilAfterInput(int count = 1)
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to get an UntilAfterInput task " +
                    "for a Component that doesn't override its Input method.");

            if (_inputFields == null)
                _inputFields = new InputFields();

            if (_inputFields._afterInputTasks == null)
                _inputFields._afterInputTasks = new CountingIntTaskManager<object>();

            return _inputFields._afterInputTasks.CreateTask(count);
        }

        /// <summary>
        /// Asynchronous method that completes at the beginning of the resulting
        /// component's draw callback in the next scene update cycle.
        /// </summary>
        /// <param name="count">
        /// The number of draw callbacks required before the
        /// resulting task completes.  Must be at least 1.
        /// </param>
        /// <returns>The asynchronous task.</returns>
        public Task UntilDraw(int count = 1)
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to get an UntilDraw task " +
                    "for a Component that doesn't override its Draw method.");

            if (_drawFields == null)
                _drawFields = new DrawFields();

            if (_drawFields._drawTasks == null)
                _drawFields._drawTasks = new CountingIntTaskManager<object>();

            return _drawFields._drawTasks.CreateTask(count);
        }

        /// <summary>
        /// Asynchronous method that completes at the end of the resulting
        /// component's draw callback in the next scene update cycle.
        /// </summary>
        /// <param name="count">
        /// The number of draw callbacks required before the
        /// resulting task completes.  Must be at least 1.
        /// </param>
        /// <returns>The asynchronous task.</returns>
        public Task UntilAfterDraw(int count = 1)
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to get an UntilAfterDraw task " +
                    "for a Component that doesn't override its Draw method.");

            if (_drawFields == null)
                _drawFields = new DrawFields();

            if (_drawFields._afterDrawTasks == null)
                _drawFields._afterDrawTasks = new CountingIntTaskManager<object>();

            return _drawFields._afterDrawTasks.CreateTask(count);
        }

        /// <summary>
        /// Asynchronous method that completes at the beginning of the resulting
        /// component's update callback in the next scene update cycle.
        /// </summary>
        /// <param name="count">
        /// The number of update callbacks required before the
        /// resulting task completes.  Must be at least 1.
        /// </param>
        /// <returns>The asynchronous task.</returns>
        public Task UntilUpdate(int count = 1)
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to get an UntilUpdate task " +
                    "for a Component that doesn't override its Update method.");

            if (_updateFields == null)
                _updateFields = new UpdateFields();

            if (_updateFields._updateTasks == null)
                _updateFields._updateTasks = new CountingIntTaskManager<object>();

            return _updateFields._updateTasks.CreateTask(count);
        }

        /// <summary>
        /// Asynchronous method that completes at the end of the resulting
        /// component's update callback in the next scene update cycle.
        /// </summary>
        /// <param name="count">
        /// The number of update callbacks required before the
        /// resulting task completes.  Must be at least 1.
        /// </param>
        /// <returns>The asynchronous task.</returns>
        public Task UntilAfterUpdate(int count = 1)
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to get an UntilAfterUpdate task " +
                    "for a Component that doesn't override its Update method.");

            if (_updateFields == null)
                _updateFields = new UpdateFields();

            if (_updateFields._afterUpdateTasks == null)
                _updateFields._afterUpdateTasks = new CountingIntTaskManager<object>();

            return _updateFields._afterUpdateTasks.CreateTask(count);
        }

        /// <summary>
        /// Asynchronous method that completes at the beginning of the resulting
        /// component's fixed-update callback in the next scene update cycle.
        /// </summary>
        /// <param name="count">
        /// The number of fixed-update callbacks required before the
        /// resulting task completes.  Must be at least 1.
        /// </param>
        /// <returns>The asynchronous task.</returns>
        public Task UntilFixedUpdate(int count = 1)
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to get an UntilFixedUpdate task " +
                    "for a Component that doesn't override its FixedUpdate method.");

            if (_fuFields == null)
                _fuFields = new FixedUpdateFields();

            if (_fuFields._fixedUpdateTasks == null)
                _fuFields._fixedUpdateTasks = new CountingIntTaskManager<object>();

            return _fuFields._fixedUpdateTasks.CreateTask(count);
        }

        /// <summary>
        /// Asynchronous method that completes at the end of the resulting
        /// component's fixed-update callback in the next scene update cycle.
        /// </summary>
        /// <param name="count">
        /// The number of fixed-update callbacks required before the
        /// resulting task completes.  Must be at least 1.
        /// </param>
        /// <returns>The asynchronous task.</returns>
        public Task UntilAfterFixedUpdate(int count = 1)
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to get an UntilAfterFixedUpdate " +
                    "task for a Component that doesn't override its FixedUpdate method.");

            if (_fuFields == null)
                _fuFields = new FixedUpdateFields();

            if (_fuFields._afterFixedUpdateTasks == null)
                _fuFields._afterFixedUpdateTasks = new CountingIntTaskManager<object>();

            return _fuFields._afterFixedUpdateTasks.CreateTask(count);
        }



        #region Scene Object Interface Implementations

        int IRenderableSceneObject.RenderBucket { get { return RenderBucket; } }

        int IRenderableSceneObject.RenderLayer { get { return RenderLayer; } }

        void IRenderableSceneObject.Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            DrawFields df = _drawFields;

            // If draw fields do not exist, go directly to the drawing code in the
            // derived component without adding halfling overhead.
            if (df == null)
                Draw(viewport, camera, root, viewRect);
            else
            {
                if (df._preDrawCallbacks != null)
                    while (df._preDrawCallbacks.Count > 0)
                        df._preDrawCallbacks.Dequeue()(viewport, camera, root, viewRect);

                df.e_beforeDraw?.Invoke(this, new DrawEventArgs(viewport, camera, root, viewRect));
                df._drawTasks?.Increment(1);

                Draw(viewport, camera, root, viewRect);

                df._afterDrawTasks?.Increment(1);
                df.e_afterDraw?.Invoke(this, new DrawEventArgs(viewport, camera, root, viewRect));
            }
        }

        void IUpdateableSceneObject.Update(SceneRoot root)
        {
            UpdateFields uf = _updateFields;

            // If update fields do not exist, go directly to the updating code in the
            // derived component without adding halfling overhead.
            if (uf == null)
                Update(root);
            else
            {
                if (uf._preUpdateCallbacks != null)
                    while (uf._preUpdateCallbacks.Count > 0)
                        uf._preUpdateCallbacks.Dequeue()(root);

                uf.e_beforeUpdate?.Invoke(this, new UpdateEventArgs(root));
                uf._updateTasks?.Increment(1);

                Update(root);

                uf._afterUpdateTasks?.Increment(1);
                uf.e_afterUpdate?.Invoke(this, new UpdateEventArgs(root));
            }
        }

        void IFixedUpdateableSceneObject.FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            FixedUpdateFields fuf = _fuFields;

            // If update fields do not exist, go directly to the updating code in the
            // derived component without adding halfling overhead.
            if (fuf == null)
                FixedUpdate(fixedUpdater, root);
            else
            {
                if (fuf._preFixedUpdateCallbacks != null)
                    while (fuf._preFixedUpdateCallbacks.Count > 0)
                        fuf._preFixedUpdateCallbacks.Dequeue()(fixedUpdater, root);

                fuf.e_beforeFixedUpdate?.Invoke(this,
                    new FixedUpdateEventArgs(fixedUpdater, root));
                fuf._fixedUpdateTasks?.Increment(1);

                FixedUpdate(fixedUpdater, root);

                fuf._afterFixedUpdateTasks?.Increment(1);
                fuf.e_afterFixedUpdate?.Invoke(this,
                    new FixedUpdateEventArgs(fixedUpdater, root));
            }
        }

        void IInputableSceneObject.Input(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
        {
            InputFields iptf = _inputFields;

            // If input fields do not exist, go directly to the input-handling code
            // in the derived component without adding halfling overhead.
            if (iptf == null)
                Input(worldMouseLoc, viewport, root);
            else
            {
                if (iptf._preInputCallbacks != null)
                    while (iptf._preInputCallbacks.Count > 0)
                        iptf._preInputCallbacks.Dequeue()(worldMouseLoc, root);

                iptf.e_beforeInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, root));
                iptf._inputTasks?.Increment(1);

                Input(worldMouseLoc, viewport, root);

                iptf._afterInputTasks?.Increment(1);
                iptf.e_afterInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, root));
            }
        }

        #endregion



        #region Drawing, Updating, Input Handling, and Other Virtual Methods

        /// <summary>
        /// This method is called to draw the component (during the rendering cycle
        /// of the root node, if present).
        /// </summary>
        /// <param name="viewport">The viewport the component is drawing to.</param>
        /// <param name="camera">The view the component is drawing through.</param>
        /// <param name="root">The root of the component (if there is one) to which this component is a branch.</param>
        /// <param name="viewRect">The view rectangle through which we are about to draw this component.  Do not modify.</param>
        protected virtual void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            throw new InvalidOperationException("The Draw method has not been overridden " +
                "in the derived class.");
        }

        /// <summary>
        /// This method is called to update the component (during the scene update cycle
        /// of its root node, if present) using normal frame time.  
        /// </summary>
        /// <param name="root">The root of the component (if there is one) to which this component is a branch.</param>
        protected virtual void Update(SceneRoot root)
        {
            throw new InvalidOperationException("The Update method has not been overridden " +
                "in the derived class.");
        }

        /// <summary>
        /// This method is called to update the component (during the scene update cycle
        /// of its root node, if present) using fixed frame time.  May be called zero or
        /// more times per normal update cycle, in succession.
        /// </summary>
        /// <param name="fixedUpdater">The fixed-updater currently managing the update cycle.</param>
        /// <param name="root">The root of the component (if there is one) to which this component is a branch.</param>
        protected virtual void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            throw new InvalidOperationException("The FixedUpdate method has not been overridden " +
                "in the derived class.");
        }

        /// <summary>
        /// This optional method is called to handle input for the component (during
        /// the scene update cycle, input handling phase of its root node, if present).
        /// </summary>
        /// <param name="worldMouseLoc"><c>Vector2D</c> representing the last known mouse location, in world coordinates.</param>
        /// <param name="viewport"><c>Viewport</c> containing the current mouse location.</param>
        /// <param name="root">The <c>SceneRoot</c> containing this component.</param>
        protected virtual void Input(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root)
        {
            throw new InvalidOperationException("The Input method has not been overridden " +
                "in the derived class.");
        }

        /// <summary>
        /// Returns a clone of this component.  Derived components should
        /// override this to provide proper cloning of component-local state.
        /// </summary>
        /// <param name="clones">A map of original scene objects to their respective clones.</param>
        /// <returns>The cloned component.</returns>
        protected virtual Component GetClone(IDictionary<object, object> clones)
        {
            throw new NotSupportedException(string.Format(
                "Cloning components of type '{0}' is not supported.", GetType().Name));
        }

        /// <summary>
        /// This method returns bounding box within which renderers (e.g. renderer
        /// culling algorithm) can restrict drawing.  Implementations of this method
        /// are only called when this component is active, rendering is enabled, and
        /// a rebound operation has been requested.  Any scene state is safe to consult
        /// when calculating the render bounds.
        /// </summary>
        /// <param name="viewport">The viewport the component will be drawing to.</param>
        /// <param name="camera">The camera through which the component will draw.</param>
        /// <param name="root">The root of the component (if there is one) to which this component is a branch.</param>
        /// <param name="viewRect">The view rectangle through which the component current is about to draw.</param>
        protected virtual Rect? GetRenderBounds(Viewport viewport, Camera camera,
            SceneRoot root, Rect viewRect)
        {
            throw new InvalidOperationException("The GetRenderBounds method has not been overridden " +
                "in the derived class.");
        }

        #endregion



        #region One Time Pre-Permitted Specialized Callbacks

        /// <summary>
        /// Adds an callback that is guaranteed to be invoked one time,
        /// immediately before the rendering of the scene begins, during
        /// which this component is render-active.  If the callback is
        /// pending, but the scene ends (or this component is deactivated)
        /// prior to beginning to render the scene, then the callback
        /// will not be invoked.  If execution exceptions occur while
        /// omvoking the callback, then it may not be pending when
        /// execution continues or ends.
        /// </summary>
        /// <remarks>
        /// This method can be used to delay mutating scene state until a later time.
        /// This method can be used to package asynchronous operations for later execution,
        /// which is useful for controlling how updates to the scene occur, and when.
        /// </remarks>
        /// <param name="callback">The callback to add.</param>
        protected void AddOneTimePreSceneDrawCallback(DrawCallback callback)
        {
            if (_drawFields == null)
                _drawFields = new DrawFields();

            if (_drawFields._preSceneDrawCallbacksAdded == null)
                _drawFields._preSceneDrawCallbacksAdded = new List<DrawCallback>();

            _drawFields._preSceneDrawCallbacksAdded.Add(callback);
            AddOneTimePreSceneDrawCallbackToRoot(callback);
        }

        private void AddOneTimePreSceneDrawCallbackToRoot(DrawCallback callback)
        {
            if (_drawFields._onSceneDrawCallback == null)
                _drawFields._onSceneDrawCallback = OnSceneDrawCallback;

            RootNode?.AddOneTimePreDrawCallback(_drawFields._onSceneDrawCallback, callback);
        }

        private void OnSceneDrawCallback(Viewport viewport, Camera camera, SceneRoot root,
            Rect viewRect, object customData)
        {
            DrawCallback cb = (DrawCallback)customData;

            if (root == RootNode && IsActive && _drawFields._preSceneDrawCallbacksAdded.Remove(cb))
                cb(viewport, camera, root, viewRect);
        }

        /// <summary>
        /// Adds an callback that is guaranteed to be invoked one time,
        /// immediately before the update cycle of the scene begins, 
        /// during which this component is update-active.  If the callback
        /// is pending, but the scene ends (or this component is deactivated)
        /// prior to beginning to update the scene, then the callback will
        /// not be invoked.  If execution exceptions occur while
        /// omvoking the callback, then it may not be pending when 
        /// execution continues or ends.
        /// </summary>
        /// <remarks>
        /// This method can be used to delay mutating scene state until a later time.
        /// This method can be used to package asynchronous operations for later execution,
        /// which is useful for controlling how updates to the scene occur, and when.
        /// </remarks>
        /// <param name="callback">The callback to add.</param>
        protected void AddOneTimePreSceneUpdateCallback(UpdateCallback callback)
        {
            if (_updateFields == null)
                _updateFields = new UpdateFields();

            if (_updateFields._preSceneUpdateCallbacksAdded == null)
                _updateFields._preSceneUpdateCallbacksAdded = new List<UpdateCallback>();

            _updateFields._preSceneUpdateCallbacksAdded.Add(callback);
            AddOneTimePreSceneUpdateCallbackToRoot(callback);
        }

        private void AddOneTimePreSceneUpdateCallbackToRoot(UpdateCallback callback)
        {
            if (_updateFields._onSceneUpdateCallback == null)
                _updateFields._onSceneUpdateCallback = OnSceneUpdateCallback;

            RootNode?.AddOneTimePreUpdateCallback(_updateFields._onSceneUpdateCallback, callback);
        }

        private void OnSceneUpdateCallback(SceneRoot root, object customData)
        {
            UpdateCallback cb = (UpdateCallback)customData;

            if (root == RootNode && IsActive && _updateFields._preSceneUpdateCallbacksAdded.Remove(cb))
                cb(root);
        }

        /// <summary>
        /// Adds a callback that is guaranteed to be invoked one time,
        /// immediately before the fixed update cycle of the scene begins, 
        /// during which this component is fixed-update-active.  If the callback
        /// is pending, but the scene ends (or this component is deactivated)
        /// prior to beginning to update the scene, then the callback will
        /// not be invoked.  If execution exceptions occur while
        /// omvoking the callback, then it may not be pending when 
        /// execution continues or ends.
        /// </summary>
        /// <remarks>
        /// This method can be used to delay mutating scene state until a later time.
        /// This method can be used to package asynchronous operations for later execution,
        /// which is useful for controlling how updates to the scene occur, and when.
        /// </remarks>
        /// <param name="callback">The callback to add.</param>
        protected void AddOneTimePreSceneFixedUpdateCallback(FixedUpdateCallback callback)
        {
            if (_fuFields == null)
                _fuFields = new FixedUpdateFields();

            if (_fuFields._preSceneFixedUpdateCallbacksAdded == null)
                _fuFields._preSceneFixedUpdateCallbacksAdded = new List<FixedUpdateCallback>();

            _fuFields._preSceneFixedUpdateCallbacksAdded.Add(callback);
            AddOneTimePreSceneFixedUpdateCallbackToRoot(callback);
        }

        private void AddOneTimePreSceneFixedUpdateCallbackToRoot(FixedUpdateCallback callback)
        {
            if (_fuFields._onSceneFixedUpdateCallback == null)
                _fuFields._onSceneFixedUpdateCallback = OnSceneFixedUpdateCallback;

            RootNode?.AddOneTimePreFixedUpdateCallback(_fuFields._onSceneFixedUpdateCallback,
                callback);
        }

        private void OnSceneFixedUpdateCallback(FixedUpdater updater, SceneRoot root, object customData)
        {
            FixedUpdateCallback cb = (FixedUpdateCallback)customData;

            if (root == RootNode && IsActive && _fuFields._preSceneFixedUpdateCallbacksAdded.Remove(cb))
                cb(updater, root);
        }

        /// <summary>
        /// Adds a callback that is guaranteed to be invoked one time,
        /// immediately before the input handling cycle of the scene begins, 
        /// during which this component is input-active.  If the callback is
        /// pending, but the scene ends (or this component is deactivated)
        /// prior to beginning to update the scene, then the callback will
        /// not be invoked.  If execution exceptions occur while
        /// omvoking the callback, then it may not be pending when 
        /// execution continues or ends.
        /// </summary>
        /// <remarks>
        /// This method can be used to delay mutating scene state until a later time.
        /// This method can be used to package asynchronous operations for later execution,
        /// which is useful for controlling how updates to the scene occur, and when.
        /// </remarks>
        /// <param name="callback">The callback to add.</param>
        protected void AddOneTimePreSceneInputCallback(InputCallback callback)
        {
            if (_inputFields == null)
                _inputFields = new InputFields();

            if (_inputFields._preSceneInputCallbacksAdded == null)
                _inputFields._preSceneInputCallbacksAdded = new List<InputCallback>();

            _inputFields._preSceneInputCallbacksAdded.Add(callback);
            AddOneTimePreSceneInputCallbackToRoot(callback);
        }

        private void AddOneTimePreSceneInputCallbackToRoot(InputCallback callback)
        {
            if (_inputFields._onSceneInputCallback == null)
                _inputFields._onSceneInputCallback = OnSceneInputCallback;

            RootNode?.AddOneTimePreInputCallback(_inputFields._onSceneInputCallback, callback);
        }

        private void OnSceneInputCallback(Vector2D worldMouseLoc, SceneRoot root, object customData)
        {
            InputCallback cb = (InputCallback)customData;

            if (root == RootNode && IsActive && _inputFields._preSceneInputCallbacksAdded.Remove(cb))
                cb(worldMouseLoc, root);
        }

        #endregion



        #region One Time Pre-Permitted Callbacks

        /// <summary>
        /// Adds a callback that is only invoked once, just before <see cref="Draw"/>
        /// is next called.  Multiple callbacks may be enqueued before the next draw
        /// cycle.   As long as the callback is pending, the component will always be 
        /// forced to (re-)draw.  If execution exceptions occur while invoking the 
        /// callback, then it may not be pending when execution continues or ends.
        /// It is permitted to mutate visual state in the invoked callback(s).
        /// </summary>
        /// <remarks>
        /// This method is an alternative to event-handling, but should be used with caution.
        /// Care must be taken to never abandon the component in a state where a pending callback
        /// is queued; if this happens, then the component will be permanently rendered (until
        /// execution exceptions occur while invoking the offending callback, whichever occurs
        /// first).  Additionally, note that any component rendering that is enabled prior to
        /// the creation of the component's root will cause all callback queues to be handled,
        /// even if the component or root are rendering disabled.  Hence, if componnet rendering
        /// or root rendering is initially disabled, then in order to create robust code,
        /// it is recommended to postpone all callback additions until rendering is (self-)
        /// enabled, and the node is attached to a root node.  This will ensure that the
        /// rendering-disablement will be respected.
        /// </remarks>
        /// <param name="callback">The callback to add.</param>
        protected void AddOneTimePreDrawCallback(DrawCallback callback)
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to add a one-time pre-draw " +
                    "callback to a component that does not override its Draw method.");

            if (_drawFields == null)
                _drawFields = new DrawFields();

            if (_drawFields._preDrawCallbacks == null)
                _drawFields._preDrawCallbacks = new Queue<DrawCallback>();

            _drawFields._preDrawCallbacks.Enqueue(callback);
        }

        /// <summary>
        /// Adds a callback that is only invoked once, just before <see cref="Update"/>
        /// is next called.  Multiple callbacks may be enqueued before the next update
        /// cycle.   As long as the callback is pending, the component will always be 
        /// forced to (re-)draw.  If execution exceptions occur while invoking the 
        /// callback, then it may not be pending when execution continues or ends.
        /// It is permitted to mutate scene state in the invoked callback(s).
        /// </summary>
        /// <remarks>
        /// This method is an alternative to event-handling, but should be used with caution.
        /// Care must be taken to never abandon the component in a state where a pending callback
        /// is queued; if this happens, then the component will be permanently updated (until
        /// execution exceptions occur while invoking the offending callback, whichever occurs
        /// first).  Additionally, note that any component updating that is enabled prior to
        /// the creation of the component's root will cause all callback queues to be handled,
        /// even if the component or root are updating disabled.  Hence, if componnet updating
        /// or root updating is initially disabled, then in order to create robust code,
        /// it is recommended to postpone all callback additions until updating is (self-)
        /// enabled, and the node is attached to a root node.  This will ensure that the
        /// updating-disablement will be respected.
        /// </remarks>
        /// <param name="callback">The callback to add.</param>
        protected void AddOneTimePreUpdateCallback(UpdateCallback callback)
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to add a one-time pre-update " +
                    "callback to a component that does not override its Update method.");

            if (_updateFields == null)
                _updateFields = new UpdateFields();

            if (_updateFields._preUpdateCallbacks == null)
                _updateFields._preUpdateCallbacks = new Queue<UpdateCallback>();

            _updateFields._preUpdateCallbacks.Enqueue(callback);
        }

        /// <summary>
        /// Adds a callback that is only invoked once, just before <see cref="FixedUpdate"/>
        /// is next called.  Multiple callbacks may be enqueued before the next update
        /// cycle.   As long as the callback is pending, the component will always be 
        /// forced to (re-)draw.  If execution exceptions occur while invoking the 
        /// callback, then it may not be pending when execution continues or ends.
        /// It is permitted to mutate scene state in the invoked callback(s).
        /// </summary>
        /// <remarks>
        /// This method is an alternative to event-handling, but should be used with caution.
        /// Care must be taken to never abandon the component in a state where a pending callback
        /// is queued; if this happens, then the component will be permanently updated (until
        /// execution exceptions occur while invoking the offending callback, whichever occurs
        /// first).  Additionally, note that any component updating that is enabled prior to
        /// the creation of the component's root will cause all callback queues to be handled,
        /// even if the component or root are updating disabled.  Hence, if componnet updating
        /// or root updating is initially disabled, then in order to create robust code,
        /// it is recommended to postpone all callback additions until updating is (self-)
        /// enabled, and the node is attached to a root node.  This will ensure that the
        /// updating-disablement will be respected.
        /// </remarks>
        /// <param name="callback">The callback to add.</param>
        protected void AddOneTimePreFixedUpdateCallback(FixedUpdateCallback callback)
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to add a one-time " +
                    "pre-fixed-update callback to a component that does not override its FixedUpdate method.");

            if (_fuFields == null)
                _fuFields = new FixedUpdateFields();

            if (_fuFields._preFixedUpdateCallbacks == null)
                _fuFields._preFixedUpdateCallbacks = new Queue<FixedUpdateCallback>();

            _fuFields._preFixedUpdateCallbacks.Enqueue(callback);
        }

        /// <summary>
        /// Adds a callback that is only invoked once, just before <see cref="Input"/>
        /// is next called.  Multiple callbacks may be enqueued before the next input
        /// handling cycle.  As long as the callback is pending, the component will always be 
        /// forced to handle its input (i.e. <c>Input(...)</c> will be called).
        /// If execution exceptions occur while invoking the callback, then it may not
        /// be pending when execution continues or ends.  It is permitted to mutate
        /// scene state in the invoked callback(s).
        /// </summary>
        /// <remarks>
        /// This method is an alternative to event-handling, but should be used with caution.
        /// Care must be taken to never abandon the component in a state where a pending callback
        /// is queued; if this happens, then the component will be permanently updated with
        /// input handling (until execution exceptions occur while
        /// invoking the offending callback, whichever occurs
        /// first).  Additionally, note that any component updating that is enabled prior to
        /// the creation of the component's root will cause all callback queues to be handled,
        /// even if the component or root are updating disabled.  Hence, if componnet updating
        /// or root updating is initially disabled, then in order to create robust code,
        /// it is recommended to postpone all callback additions until updating is (self-)
        /// enabled, and the node is attached to a root node.  This will ensure that the
        /// updating-disablement will be respected.
        /// </remarks>
        /// <param name="callback">The callback to add.</param>
        protected void AddOneTimePreInputCallback(InputCallback callback)
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to add a one-time pre-input " +
                    "callback to a component that does not override its Input method.");

            if (_inputFields == null)
                _inputFields = new InputFields();

            if (_inputFields._preInputCallbacks == null)
                _inputFields._preInputCallbacks = new Queue<InputCallback>();

            _inputFields._preInputCallbacks.Enqueue(callback);
        }

        #endregion



        #region Bucket and Rendering Manipulation

        private void OnAttached()
        {
            _nodeIsActive = Node.IsActive;

            if (_nodeIsActive && SelfActive)
                InvokeActivated();
        }

        private void OnDetaching()
        {
            if (_nodeIsActive)
            {
                _nodeIsActive = false;

                if (SelfActive)
                    InvokeDeactivated();
            }
        }

        private void OnActivated()
        {
            if (_drawFields?._preSceneDrawCallbacksAdded != null)
            {
                foreach (DrawCallback d in _drawFields._preSceneDrawCallbacksAdded)
                    AddOneTimePreSceneDrawCallbackToRoot(d);
            }
            if (_updateFields?._preSceneUpdateCallbacksAdded != null)
            {
                foreach (UpdateCallback u in _updateFields._preSceneUpdateCallbacksAdded)
                    AddOneTimePreSceneUpdateCallbackToRoot(u);
            }
            if (_fuFields?._preSceneFixedUpdateCallbacksAdded != null)
            {
                foreach (FixedUpdateCallback f in _fuFields._preSceneFixedUpdateCallbacksAdded)
                    AddOneTimePreSceneFixedUpdateCallbackToRoot(f);
            }
            if (_inputFields?._preSceneInputCallbacksAdded != null)
            {
                foreach (InputCallback i in _inputFields._preSceneInputCallbacksAdded)
                    AddOneTimePreSceneInputCallbackToRoot(i);
            }


            if (OverridesDraw)
            {
                if (IsRenderBounded)
                    SetNeedsReBound();
                else if (RenderingEnabled)
                    RootNode.UnboundedRenderables.Add(this);
            }
            if (OverridesUpdate)
                ReAddUpdate();
            if (OverridesFixedUpdate)
                ReAddFixedUpdate();
            if (OverridesInput)
                ReAddInput();
        }

        private void OnDeactivated()
        {
            if (OverridesDraw)
            {
                if (IsRenderBounded)
                {
                    _drawFields._needsReBound = false;
                    if (_drawFields._curKey.HasValue)
                    {
                        RootNode.BoundedRenderables.Remove(_drawFields._curKey.Value);
                        _drawFields._curKey = null;
                    }
                }
                else if (RootNode != null && !IsRenderBounded && RenderingEnabled)
                    RootNode.UnboundedRenderables.Remove(this);
            }
            if (OverridesUpdate && _updateFields._curUpdateBucket.HasValue)
            {
                RootNode.Updateables.Remove(_updateFields._curUpdateBucket.Value, this);
                _updateFields._curUpdateBucket = null;
            }
            if (OverridesFixedUpdate && _fuFields._curFixedUpdateBucket.HasValue)
            {
                RootNode.FixedUpdateables.Remove(_fuFields._curFixedUpdateBucket.Value, this);
                _fuFields._curFixedUpdateBucket = null;
            }
            if (OverridesInput && _inputFields._curInputBucket.HasValue)
            {
                RootNode.Inputables.Remove(_inputFields._curInputBucket.Value, this);
                _inputFields._curInputBucket = null;
            }
        }

        private void ReAddUpdate()
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to re-update-add a component that " +
                    "does not override its Update method.");

            if (_updateFields == null)
                _updateFields = new UpdateFields();

            if (_updateFields._curUpdateBucket.HasValue)
                RootNode.Updateables.Remove(_updateFields._curUpdateBucket.Value, this);

            if (IsActive && UpdatingEnabled)
            {
                _updateFields._curUpdateBucket = UpdateBucket;
                RootNode.Updateables.Add(_updateFields._curUpdateBucket.Value, this);
            }
            else
                _updateFields._curUpdateBucket = null;
        }

        private void ReAddFixedUpdate()
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to re-fixed-update-add a component that " +
                    "does not override its FixedUpdate method.");

            if (_fuFields == null)
                _fuFields = new FixedUpdateFields();

            if (_fuFields._curFixedUpdateBucket.HasValue)
                RootNode.FixedUpdateables.Remove(_fuFields._curFixedUpdateBucket.Value, this);

            if (IsActive && FixedUpdatingEnabled)
            {
                _fuFields._curFixedUpdateBucket = FixedUpdateBucket;
                RootNode.FixedUpdateables.Add(_fuFields._curFixedUpdateBucket.Value, this);
            }
            else
                _fuFields._curFixedUpdateBucket = null;
        }

        private void ReAddInput()
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to re-input-add a component that " +
                    "does not override its Input method.");

            if (_inputFields == null)
                _inputFields = new InputFields();

            if (_inputFields._curInputBucket.HasValue)
                RootNode.Inputables.Remove(_inputFields._curInputBucket.Value, this);

            if (IsActive && InputingEnabled)
            {
                _inputFields._curInputBucket = InputBucket;
                RootNode.Inputables.Add(_inputFields._curInputBucket.Value, this);
            }
            else
                _inputFields._curInputBucket = null;
        }

        /// <summary>
        /// Instructs the underlying scene state structure that this
        /// component should recalculate the bounding box governing its
        /// drawing.  At or near the beginning of the next scene update
        /// cycle, <see cref="GetRenderBounds(Viewport, Camera, SceneRoot, Rect)"/>
        /// will be invoked.  This method can only be used when the user
        /// overrides <see cref="Draw"/> and <see cref="GetRenderBounds(Viewport, Camera, SceneRoot, Rect)"/>.
        /// </summary>
        protected void SetNeedsReBound()
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to set needs-re-bound of a " +
                    "component that does not override its Draw method.");
            if (!IsRenderBounded)
                throw new InvalidOperationException("Attempting to set needs-re-bound of a " +
                    "component that does not override its GetRenderBounds method.");

            if (_drawFields == null)
                _drawFields = new DrawFields();

            if (RootNode != null && !_drawFields._needsReBound)
            {
                _drawFields._needsReBound = true;

                if (_drawFields._reBoundCallback == null)
                    _drawFields._reBoundCallback = ReBound;

                AddOneTimePreSceneDrawCallback(_drawFields._reBoundCallback);
            }
        }

        private void ReBound(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            if (_drawFields._needsReBound)
            {
                Rect? bounds = (IsActive && RenderingEnabled ? GetRenderBounds(viewport, camera, root, viewRect) : null);

                if (_drawFields._curKey.HasValue)
                {
                    if (bounds.HasValue)
                        RootNode.BoundedRenderables.Move(_drawFields._curKey.Value, bounds.Value, RenderLayer);
                    else
                    {
                        RootNode.BoundedRenderables.Remove(_drawFields._curKey.Value);
                        _drawFields._curKey = null;
                    }
                }
                else if (bounds.HasValue)
                    _drawFields._curKey = RootNode.BoundedRenderables.AddGetKey(this, bounds.Value, RenderLayer);

                _drawFields._needsReBound = false;
            }
        }

        #region Override Detection

        private OverrideInfo GetOverrideInfo()
        {
            Type t = GetType();

            lock (s_overrideInfos)
            {
                OverrideInfo result;
                if (!s_overrideInfos.TryGetValue(t, out result))
                    s_overrideInfos.Add(t, result = CreateOverrideInfo());

                return result;
            }
        }

        private OverrideInfo CreateOverrideInfo()
        {
            DrawDelegate d = Draw;
            UpdateDelegate u = Update;
            FixedUpdateDelegate fu = FixedUpdate;
            InputDelegate i = Input;
            GetRenderBoundsDelegate rb = GetRenderBounds;
            OverrideInfo result;
            result = new OverrideInfo
            {
                OverridesDraw = (d.Method.DeclaringType != typeof(Component)),
                OverridesUpdate = (u.Method.DeclaringType != typeof(Component)),
                OverridesFixedUpdate = (fu.Method.DeclaringType != typeof(Component)),
                OverridesInput = (i.Method.DeclaringType != typeof(Component)),
                OverridesGetRenderBounds = (rb.Method.DeclaringType != typeof(Component))
            };

            if (result.OverridesGetRenderBounds && !result.OverridesDraw)
                throw new InvalidOperationException(string.Format("Scene component type " +
                    "'{0}' overrides GetRenderBounds() without overriding Draw().", GetType().Name));

            return result;
        }

        private partial class DrawFields
        {
        }

        private partial class UpdateFields
        {
        }

        private partial class FixedUpdateFields
        {
        }

        private partial class InputFields
        {
        }

        private partial class OverrideInfo
        {
        }

        #endregion

        #endregion



        #region Hooks

        /// <summary>
        /// This method is called immediately prior to this component being attached to
        /// a node.
        /// </summary>
        /// <param name="node">The node presently being attached to.</param>
        protected virtual void OnComponentAttaching(Node node)
        {
        }

        /// <summary>
        /// This method is called immediately after this component is attached to its
        /// node.  This method may be overridden by derived classes.  If it is, the
        /// underlying base class method must be explicitly invoked at an appropriate
        /// time in the derived class method!  Doing otherwise can result in state
        /// corruption.
        /// </summary>
        /// <param name="node">The node that was just attached to.</param>
        protected virtual void OnComponentAttached(Node node)
        {
        }

        /// <summary>
        /// This method is called immediately prior to this component being detached from
        /// a node.
        /// </summary>
        /// <param name="node">The node presently being detached from.</param>
        protected virtual void OnComponentDetaching(Node node)
        {
        }

        /// <summary>
        /// This method is called immediately after this component is detached from its
        /// node.  This method may be overridden by derived classes.  If it is, the
        /// underlying base class method must be explicitly invoked at an appropriate
        /// time in the derived class method!  Doing otherwise can result in state
        /// corruption.
        /// </summary>
        /// <param name="node">The node that was just detached from.</param>
        protected virtual void OnComponentDetached(Node node)
        {
        }

        /// <summary>
        /// This method is called when the component is activated.  This method may be
        /// overridden by derived classes.  If it is, the underlying base class method 
        /// must be explicitly invoked at an appropriate time in the derived class 
        /// method!  Doing otherwise can result in state corruption.
        /// </summary>
        protected virtual void OnComponentActivated()
        {
        }

        /// <summary>
        /// This method is called when the component is deactivated.  This method may be
        /// overridden by derived classes.  If it is, the underlying base class method 
        /// must be explicitly invoked at an appropriate time in the derived class 
        /// method!  Doing otherwise can result in state corruption.
        /// </summary>
        protected virtual void OnComponentDeactivated()
        {
        }

        internal void InvokeAttaching(Node node)
        {
            Attaching?.Invoke(this, new NodeEventArgs(node));
            OnComponentAttaching(node);
        }

        internal void InvokeAttached(Node node)
        {
            OnAttached();
            OnComponentAttached(node);
            Attached?.Invoke(this, new NodeEventArgs(node));
        }

        internal void InvokeDetaching(Node node)
        {
            Detaching?.Invoke(this, new NodeEventArgs(node));
            OnComponentDetaching(node);
            OnDetaching();
        }

        internal void InvokeDetached(Node node)
        {
            OnComponentDetached(node);
            Detached?.Invoke(this, new NodeEventArgs(node));
        }

        internal void OnNodeActivated()
        {
            if (!_nodeIsActive)
            {
                _nodeIsActive = true;

                if (SelfActive)
                    InvokeActivated();
            }
        }

        internal void OnNodeDeactivated()
        {
            if (_nodeIsActive)
            {
                _nodeIsActive = false;

                if (SelfActive)
                    InvokeDeactivated();
            }
        }

        private void InvokeActivated()
        {
            OnActivated();
            OnComponentActivated();
            Activated?.Invoke(this, EventArgs.Empty);
        }

        private void InvokeDeactivated()
        {
            OnDeactivated();
            OnComponentDeactivated();
            Deactivated?.Invoke(this, EventArgs.Empty);
        }

        #endregion



        #region Data

        private static Dictionary<Type, OverrideInfo> s_overrideInfos = new Dictionary<Type, OverrideInfo>();

        #endregion
    }
}
