using Halfling.Async;
using Halfling.Geometry;
using Halfling.InteropServices;
using Halfling.Timing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Extended by objects which perform some action or actions within a scene as its graph of nodes and components is rendered, updated, and/or given input events.
    /// </summary>
    public abstract partial class SceneComponent : IRenderableSceneObject, IUpdateableSceneObject, IFixedUpdateableSceneObject, IInputableSceneObject
    {
        private OverrideInfo _overrideInfo;

        private bool p_selfActive;

        private SceneNode _node;
        private bool _nodeIsActive;

        private int p_renderBucket;
        private int p_renderLayer;
        private bool p_renderingEnabled;
        private DrawFields _drawFields;

        private int p_updateBucket;
        private bool p_updatingEnabled;
        private UpdateFields _updateFields;

        private int p_fixedUpdateBucket;
        private bool p_fixedUpdatingEnabled;
        private FixedUpdateFields _fuFields;

        private int p_inputBucket;
        private bool p_inputingEnabled;
        private InputFields _inputFields;

        private class DrawFields
        {
            // Event:
            public EventHandler<DrawEventArgs> e_beforeDraw, e_afterDraw;

            // PreSceneDraw Callbacks:
            public List<DrawCallback> _preSceneDrawCallbacksAdded;
            public SceneDrawCallback _onSceneDrawCallback;
            public ConcurrentQueue<DrawCallback> _preDrawCallbacks;

            // Bounds Rendering:
            public int _needsReBound;
            public int? _curKey;
            public DrawCallback _reBoundCallback;

            // Tasks:
            public CountingIntTaskManager<object> _drawTasks, _afterDrawTasks;

            public DrawFields()
            {
            }
        }

        private class UpdateFields
        {
            // Event:
            public EventHandler<UpdateEventArgs> e_beforeUpdate, e_afterUpdate;

            // PreSceneUpdate Callbacks:
            public List<UpdateCallback> _preSceneUpdateCallbacksAdded;
            public SceneUpdateCallback _onSceneUpdateCallback;
            public ConcurrentQueue<UpdateCallback> _preUpdateCallbacks;

            // Updateable Management:
            public int? _curUpdateBucket;

            // Tasks:
            public CountingIntTaskManager<object> _updateTasks, _afterUpdateTasks;

            public UpdateFields()
            {
            }
        }

        private class FixedUpdateFields
        {
            // Event:
            public EventHandler<FixedUpdateEventArgs> e_beforeFixedUpdate, e_afterFixedUpdate;

            // PreSceneFixedUpdate Callbacks:
            public List<FixedUpdateCallback> _preSceneFixedUpdateCallbacksAdded;
            public SceneFixedUpdateCallback _onSceneFixedUpdateCallback;
            public ConcurrentQueue<FixedUpdateCallback> _preFixedUpdateCallbacks;

            // FixedUpdateable Management:
            public int? _curFixedUpdateBucket;

            // Tasks:
            public CountingIntTaskManager<object> _fixedUpdateTasks, _afterFixedUpdateTasks;

            public FixedUpdateFields()
            {
            }
        }

        private class InputFields
        {
            // Event:
            public EventHandler<InputEventArgs> e_beforeInput, e_afterInput;

            // PreSceneInput Callbacks:
            public List<InputCallback> _preSceneInputCallbacksAdded;
            public SceneInputCallback _onSceneInputCallback;
            public ConcurrentQueue<InputCallback> _preInputCallbacks;

            // Inputable Management:
            public int? _curInputBucket;

            // Tasks:
            public CountingIntTaskManager<object> _inputTasks, _afterInputTasks;

            public InputFields()
            {
            }
        }

        /// <summary>
        /// An event that indicates the component is attaching to a node.
        /// </summary>
        public event EventHandler<NodeEventArgs> Attaching;

        /// <summary>
        /// An event that indicates the component has attached to a node.
        /// </summary>
        public event EventHandler<NodeEventArgs> Attached;

        /// <summary>
        /// An event that indicates the component is detaching from its node.
        /// </summary>
        public event EventHandler<NodeEventArgs> Detaching;

        /// <summary>
        /// An event that indicates the component has detached from its node.
        /// </summary>
        public event EventHandler<NodeEventArgs> Detached;

        /// <summary>
        /// An event that indicates that the component has activated.
        /// </summary>
        public event EventHandler<System.EventArgs> Activated;

        /// <summary>
        /// An event that indicates the component has deactivated.
        /// </summary>
        public event EventHandler<System.EventArgs> Deactivated;

        /// <summary>
        /// An event that indicates this component is about to draw.
        /// </summary>
        public event EventHandler<DrawEventArgs> BeforeDraw
        {
            add
            {
                if (!OverridesDraw)
                {
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeDraw event of a component that does not override its Draw method.");
                }

                LazyInitializer.EnsureInitialized(ref _drawFields);
                _drawFields.e_beforeDraw += value;
            }
            remove
            {
                if (_drawFields != null)
                {
                    _drawFields.e_beforeDraw -= value;
                }
            }
        }
        /// <summary>
        /// An event that indicates this component has drawn.
        /// </summary>
        public event EventHandler<DrawEventArgs> AfterDraw
        {
            add
            {
                if (!OverridesDraw)
                {
                    throw new InvalidOperationException("Attempting to subscribe to the AfterDraw event of a component that does not override its Draw method.");
                }

                LazyInitializer.EnsureInitialized(ref _drawFields);
                _drawFields.e_afterDraw += value;
            }
            remove
            {
                if (_drawFields != null)
                {
                    _drawFields.e_afterDraw -= value;
                }
            }
        }
        /// <summary>
        /// An event that indicates this component is about to update.
        /// </summary>
        public event EventHandler<UpdateEventArgs> BeforeUpdate
        {
            add
            {
                if (!OverridesUpdate)
                {
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeUpdate event of a component that does not override its Update method.");
                }

                LazyInitializer.EnsureInitialized(ref _updateFields);
                _updateFields.e_beforeUpdate += value;
            }
            remove
            {
                if (_updateFields != null)
                {
                    _updateFields.e_beforeUpdate -= value;
                }
            }
        }
        /// <summary>
        /// An event that indicates this component has updated.
        /// </summary>
        public event EventHandler<UpdateEventArgs> AfterUpdate
        {
            add
            {
                if (!OverridesUpdate)
                {
                    throw new InvalidOperationException("Attempting to subscribe to the AfterUpdate event of a component that does not override its Update method.");
                }

                LazyInitializer.EnsureInitialized(ref _updateFields);
                _updateFields.e_afterUpdate += value;
            }
            remove
            {
                if (_updateFields != null)
                {
                    _updateFields.e_afterUpdate -= value;
                }
            }
        }
        /// <summary>
        /// An event that indicates this component is about to fixed-update.
        /// </summary>
        public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate
        {
            add
            {
                if (!OverridesFixedUpdate)
                {
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeFixedUpdate event of a component that does not override its FixedUpdate method.");
                }

                LazyInitializer.EnsureInitialized(ref _fuFields);
                _fuFields.e_beforeFixedUpdate += value;
            }
            remove
            {
                if (_fuFields != null)
                {
                    _fuFields.e_beforeFixedUpdate -= value;
                }
            }
        }
        /// <summary>
        /// An event that indicates this component has fixed-updated.
        /// </summary>
        public event EventHandler<FixedUpdateEventArgs> AfterFixedUpdate
        {
            add
            {
                if (!OverridesFixedUpdate)
                {
                    throw new InvalidOperationException("Attempting to subscribe to the AfterFixedUpdate event of a component that does not override its FixedUpdate method.");
                }

                LazyInitializer.EnsureInitialized(ref _fuFields);
                _fuFields.e_afterFixedUpdate += value;
            }
            remove
            {
                if (_fuFields != null)
                {
                    _fuFields.e_afterFixedUpdate -= value;
                }
            }
        }
        /// <summary>
        /// An event that indicates this component is about to take input.
        /// </summary>
        public event EventHandler<InputEventArgs> BeforeInput
        {
            add
            {
                if (!OverridesInput)
                {
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeInput event of a component that does not override its Input method.");
                }

                LazyInitializer.EnsureInitialized(ref _inputFields);
                _inputFields.e_beforeInput += value;
            }
            remove
            {
                if (_inputFields != null)
                {
                    _inputFields.e_beforeInput -= value;
                }
            }
        }
        /// <summary>
        /// An event that indicates this component has taken input.
        /// </summary>
        public event EventHandler<InputEventArgs> AfterInput
        {
            add
            {
                if (!OverridesInput)
                {
                    throw new InvalidOperationException("Attempting to subscribe to the AfterInput event of a component that does not override its Input method.");
                }

                LazyInitializer.EnsureInitialized(ref _inputFields);
                _inputFields.e_afterInput += value;
            }
            remove
            {
                if (_inputFields != null)
                {
                    _inputFields.e_afterInput -= value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicateing whether or not this component is both self-active and that its node is active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _nodeIsActive && SelfActive;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not this component is active, without regard to the activity of its node.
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
                        {
                            InvokeActivated();
                        }
                        else
                        {
                            InvokeDeactivated();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the node that contains this scene component.
        /// </summary>
        public SceneNode Node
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
        /// Gets the node that is the parent of the node contains this scene component, or null if <see cref="Node"/> is null or it has no parent.
        /// </summary>
        public SceneNode ParentNode
        {
            get
            {
                return Node?.Parent;
            }
        }
        /// <summary>
        /// Gets the root node that is the root-most ancestor of the node that contains this scene component, or null if <see cref="Node"/> is null.
        /// </summary>
        public SceneRoot RootNode
        {
            get
            {
                return Node?.Root;
            }
        }

        /// <summary>
        /// Gets or sets the rendering bucket that this component will be drawn in.
        /// </summary>
        protected int RenderBucket
        {
            get
            {
                return p_renderBucket;
            }
            set
            {
                if (!OverridesDraw)
                {
                    throw new InvalidOperationException("Attempting to set the RenderBucket property of a component that does not override its Draw method.");
                }
                p_renderBucket = value;
            }
        }
        /// <summary>
        /// Gets or sets the rendering layer that this component will be culled by, if bounded.
        /// </summary>
        protected int RenderLayer
        {
            get
            {
                return p_renderLayer;
            }
            set
            {
                if (!OverridesDraw)
                {
                    throw new InvalidOperationException("Attempting to set the RenderLayer property of a component that does not override its Draw method.");
                }
                if (value < 0 || value > 31)
                {
                    throw new ArgumentOutOfRangeException("value", "The specified render layer must be between 0 and 31, inclusive.");
                }
                if (value != p_renderLayer)
                {
                    p_renderLayer = value;
                    if (IsRenderBounded)
                    {
                        SetNeedsReBound();
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not rendering is enabled for this component.
        /// </summary>
        protected bool RenderingEnabled
        {
            get
            {
                return p_renderingEnabled;
            }
            set
            {
                if (!OverridesDraw)
                {
                    throw new InvalidOperationException("Attempting to set the RenderingEnabeld property of a component that does not override its Draw method.");
                }
                if (value != p_renderingEnabled)
                {
                    p_renderingEnabled = value;
                    if (IsRenderBounded)
                    {
                        SetNeedsReBound();
                    }
                    else if (IsActive)
                    {
                        if (value)
                        {
                            RootNode.UnboundedRenderables.Add(this);
                        }
                        else
                        {
                            RootNode.UnboundedRenderables.Remove(this);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the bucket that this component will be updated in.
        /// </summary>
        protected int UpdateBucket
        {
            get
            {
                return p_updateBucket;
            }
            set
            {
                if (!OverridesUpdate)
                {
                    throw new InvalidOperationException("Attempting to set the UpdateBucket property of a component that does not override its Update method.");
                }
                if (value != p_updateBucket)
                {
                    p_updateBucket = value;
                    ReAddUpdate();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not updating is enabled for this component.
        /// </summary>
        protected bool UpdatingEnabled
        {
            get
            {
                return p_updatingEnabled;
            }
            set
            {
                if (!OverridesUpdate)
                {
                    throw new InvalidOperationException("Attempting to set the UpdatingEnabled property of a component that does not override its Update method.");
                }
                if (value != p_updatingEnabled)
                {
                    p_updatingEnabled = value;
                    ReAddUpdate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the bucket that this component will be fixed-updated in.
        /// </summary>
        protected int FixedUpdateBucket
        {
            get
            {
                return p_fixedUpdateBucket;
            }
            set
            {
                if (!OverridesFixedUpdate)
                {
                    throw new InvalidOperationException("Attempting to set the FixedUpdateBucket property of a component that does not override its FixedUpdate method.");
                }
                if (value != p_fixedUpdateBucket)
                {
                    p_fixedUpdateBucket = value;
                    ReAddFixedUpdate();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not fixed-updating is enabled for this component.
        /// </summary>
        protected bool FixedUpdatingEnabled
        {
            get
            {
                return p_fixedUpdatingEnabled;
            }
            set
            {
                if (!OverridesFixedUpdate)
                {
                    throw new InvalidOperationException("Attempting to set the FixedUpdatingEnabled property of a component that does not override its FixedUpdate method.");
                }
                if (value != p_fixedUpdatingEnabled)
                {
                    p_fixedUpdatingEnabled = value;
                    ReAddFixedUpdate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the bucket that this component will be given input by.
        /// </summary>
        protected int InputBucket
        {
            get
            {
                return p_inputBucket;
            }
            set
            {
                if (!OverridesInput)
                {
                    throw new InvalidOperationException("Attempting to set the InputBucket property of a component that does not override its Input method.");
                }
                if (value != p_inputBucket)
                {
                    p_inputBucket = value;
                    ReAddInput();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether or not inputing is enabled for this component.
        /// </summary>
        protected bool InputingEnabled
        {
            get
            {
                return p_inputingEnabled;
            }
            set
            {
                if (!OverridesInput)
                {
                    throw new InvalidOperationException("Attempting to set the InputingEnabled property of a component that does not override its Input method.");
                }
                if (value != p_inputingEnabled)
                {
                    p_inputingEnabled = value;
                    ReAddInput();
                }
            }
        }
        /// <summary>
        /// A value indicating whether or not this scene component overrides its Draw method.
        /// </summary>
        public bool OverridesDraw
        {
            get
            {
                return _overrideInfo.OverridesDraw;
            }
        }
        /// <summary>
        /// A value indicating whether or not this scene component overrides its Update method.
        /// </summary>
        public bool OverridesUpdate
        {
            get
            {
                return _overrideInfo.OverridesUpdate;
            }
        }
        /// <summary>
        /// A value indicating whether or not this scene component overrides its FixedUpdate method.
        /// </summary>
        public bool OverridesFixedUpdate
        {
            get
            {
                return _overrideInfo.OverridesFixedUpdate;
            }
        }
        /// <summary>
        /// A value indicating whether or not this scene component overrides its Input method.
        /// </summary>
        public bool OverridesInput
        {
            get
            {
                return _overrideInfo.OverridesInput;
            }
        }
        /// <summary>
        /// A value indicating whether or not this scene component is a bounded renderable.
        /// </summary>
        public bool IsRenderBounded
        {
            get
            {
                return _overrideInfo.OverridesDraw && _overrideInfo.OverridesGetRenderBounds;
            }
        }

        /// <summary>
        /// Constructs a scene component.
        /// </summary>
        protected SceneComponent()
        {
            p_selfActive = true;
            p_renderingEnabled = true;
            p_updatingEnabled = true;
            p_fixedUpdatingEnabled = true;
            p_inputingEnabled = true;
            _overrideInfo = GetOverrideInfo();
        }

        /// <summary>
        /// Clones this component, or returns its existing clone from the specified dictionary of already cloned objects, adding the new clone to the dictionary.
        /// </summary>
        public SceneComponent Clone(IDictionary<object, object> clones)
        {
            if (clones == null) { throw new ArgumentNullException("clones"); }
            object obj;
            if (clones.TryGetValue(this, out obj)) { return (SceneComponent)obj; }

            SceneComponent clone = GetClone(clones);
            clone.SelfActive = SelfActive;

            if (OverridesUpdate)
            {
                clone.UpdateBucket = UpdateBucket;
            }
            if (OverridesFixedUpdate)
            {
                clone.FixedUpdateBucket = FixedUpdateBucket;
            }
            if (OverridesDraw)
            {
                clone.RenderBucket = RenderBucket;
                clone.RenderLayer = RenderLayer;
            }
            if (OverridesInput)
            {
                clone.InputBucket = InputBucket;
            }

            clones.Add(this, clone);

            return clone;
        }
        /// <summary>
        /// Gets a task that is completed when the Input method has been called a specified number of times.
        /// </summary>
        /// <param name="count">The number of Input calls to wait for, which defaults to one.</param>
        public Task UntilInput(int count = 1)
        {
            if (!OverridesInput)
            {
                throw new InvalidOperationException("Attempting to get an UntilInput task for a SceneComponent that doesn't override its Input method.");
            }

            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._inputTasks);
            return _inputFields._inputTasks.CreateTask(count);
        }
        /// <summary>
        /// Gets a task that is completed when the Input method has been called and has returned, a specified number of times.
        /// </summary>
        /// <param name="count">The number of Input calls to wait for, which defaults to one.</param>
        public Task UntilAfterInput(int count = 1)
        {
            if (!OverridesInput)
            {
                throw new InvalidOperationException("Attempting to get an UntilAfterInput task for a SceneComponent that doesn't override its Input method.");
            }

            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._afterInputTasks);
            return _inputFields._afterInputTasks.CreateTask(count);
        }

        /// <summary>
        /// Gets a task that is completed when the Draw method has been called a specified number of times.
        /// </summary>
        /// <param name="count">The number of Draw calls to wait for, which defaults to one.</param>
        public Task UntilDraw(int count = 1)
        {
            if (!OverridesDraw)
            {
                throw new InvalidOperationException("Attempting to get an UntilDraw task for a SceneComponent that doesn't override its Draw method.");
            }
            else
            {
                LazyInitializer.EnsureInitialized(ref _drawFields);
                LazyInitializer.EnsureInitialized(ref _drawFields._drawTasks);
                return _drawFields._drawTasks.CreateTask(count);
            }
        }
        /// <summary>
        /// Gets a task that is completed when the Draw method has been called and has returned, a specified number of times.
        /// </summary>
        /// <param name="count">The number of Draw calls to wait for, which defaults to one.</param>
        public Task UntilAfterDraw(int count = 1)
        {
            if (!OverridesDraw)
            {
                throw new InvalidOperationException("Attempting to get an UntilAfterDraw task for a SceneComponent that doesn't override its Draw method.");
            }
            else
            {
                LazyInitializer.EnsureInitialized(ref _drawFields);
                LazyInitializer.EnsureInitialized(ref _drawFields._afterDrawTasks);
                return _drawFields._afterDrawTasks.CreateTask(count);
            }
        }
        /// <summary>
        /// Gets a task that is completed when the Update method has been called a specified number of times.
        /// </summary>
        /// <param name="count">The number of Update calls to wait for, which defaults to one.</param>
        public Task UntilUpdate(int count = 1)
        {
            if (!OverridesUpdate)
            {
                throw new InvalidOperationException("Attempting to get an UntilUpdate task for a SceneComponent that doesn't override its Update method.");
            }
            else
            {
                LazyInitializer.EnsureInitialized(ref _updateFields);
                LazyInitializer.EnsureInitialized(ref _updateFields._updateTasks);
                return _updateFields._updateTasks.CreateTask(count);
            }
        }
        /// <summary>
        /// Gets a task that is completed when the Update method has been called and has returned, a specified number of times.
        /// </summary>
        /// <param name="count">The number of Update calls to wait for, which defaults to one.</param>
        public Task UntilAfterUpdate(int count = 1)
        {
            if (!OverridesUpdate)
            {
                throw new InvalidOperationException("Attempting to get an UntilAfterUpdate task for a SceneComponent that doesn't override its Update method.");
            }
            else
            {
                LazyInitializer.EnsureInitialized(ref _updateFields);
                LazyInitializer.EnsureInitialized(ref _updateFields._afterUpdateTasks);
                return _updateFields._afterUpdateTasks.CreateTask(count);
            }
        }
        /// <summary>
        /// Gets a task that is completed when the FixedUpdate method has been called a specified number of times.
        /// </summary>
        /// <param name="count">The number of FixedUpdate calls to wait for, which defaults to one.</param>
        public Task UntilFixedUpdate(int count = 1)
        {
            if (!OverridesFixedUpdate)
            {
                throw new InvalidOperationException("Attempting to get an UntilFixedUpdate task for a SceneComponent that doesn't override its FixedUpdate method.");
            }
            else
            {
                LazyInitializer.EnsureInitialized(ref _fuFields);
                LazyInitializer.EnsureInitialized(ref _fuFields._fixedUpdateTasks);
                return _fuFields._fixedUpdateTasks.CreateTask(count);
            }
        }
        /// <summary>
        /// Gets a task that is completed when the FixedUpdate method has been called and has returned, a specified number of times.
        /// </summary>
        /// <param name="count">The number of FixedUpdate calls to wait for, which defaults to one.</param>
        public Task UntilAfterFixedUpdate(int count = 1)
        {
            if (!OverridesFixedUpdate)
            {
                throw new InvalidOperationException("Attempting to get an UntilAfterFixedUpdate task for a SceneComponent that doesn't override its FixedUpdate method.");
            }
            else
            {
                LazyInitializer.EnsureInitialized(ref _fuFields);
                LazyInitializer.EnsureInitialized(ref _fuFields._afterFixedUpdateTasks);
                return _fuFields._afterFixedUpdateTasks.CreateTask(count);
            }
        }

        int IRenderableSceneObject.RenderBucket
        {
            get
            {
                return RenderBucket;
            }
        }
        int IRenderableSceneObject.RenderLayer
        {
            get
            {
                return RenderLayer;
            }
        }
        void IRenderableSceneObject.Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
        {
            if (_drawFields != null)
            {
                if (_drawFields._preDrawCallbacks != null)
                {
                    DrawCallback callback;
                    while (_drawFields._preDrawCallbacks.TryDequeue(out callback))
                    {
                        callback(viewport, camera, root, viewRect);
                    }
                }

                if (_drawFields.e_beforeDraw != null)
                {
                    _drawFields.e_beforeDraw(this, new DrawEventArgs(viewport, camera, root, viewRect));
                }

                if (_drawFields._drawTasks != null)
                {
                    _drawFields._drawTasks.Increment(1, null);
                }
                Draw(viewport, camera, root, viewRect);
                if (_drawFields._afterDrawTasks != null)
                {
                    _drawFields._afterDrawTasks.Increment(1, null);
                }

                if (_drawFields.e_afterDraw != null)
                {
                    _drawFields.e_afterDraw(this, new DrawEventArgs(viewport, camera, root, viewRect));
                }
            }
            else
            {
                Draw(viewport, camera, root, viewRect);
            }
        }
        void IUpdateableSceneObject.Update(SceneRoot root)
        {
            if (_updateFields != null)
            {
                if (_updateFields._preUpdateCallbacks != null)
                {
                    UpdateCallback callback;
                    while (_updateFields._preUpdateCallbacks.TryDequeue(out callback))
                    {
                        callback(root);
                    }
                }

                if (_updateFields.e_beforeUpdate != null)
                {
                    _updateFields.e_beforeUpdate(this, new UpdateEventArgs(root));
                }

                if (_updateFields._updateTasks != null)
                {
                    _updateFields._updateTasks.Increment(1, null);
                }
                Update(root);
                if (_updateFields._afterUpdateTasks != null)
                {
                    _updateFields._afterUpdateTasks.Increment(1, null);
                }

                if (_updateFields.e_afterUpdate != null)
                {
                    _updateFields.e_afterUpdate(this, new UpdateEventArgs(root));
                }
            }
            else
            {
                Update(root);
            }
        }
        void IFixedUpdateableSceneObject.FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            if (_fuFields != null)
            {
                if (_fuFields._preFixedUpdateCallbacks != null)
                {
                    FixedUpdateCallback callback;
                    while (_fuFields._preFixedUpdateCallbacks.TryDequeue(out callback))
                    {
                        callback(fixedUpdater, root);
                    }
                }

                if (_fuFields.e_beforeFixedUpdate != null)
                {
                    _fuFields.e_beforeFixedUpdate(this, new FixedUpdateEventArgs(fixedUpdater, root));
                }

                if (_fuFields._fixedUpdateTasks != null)
                {
                    _fuFields._fixedUpdateTasks.Increment(1, null);
                }
                FixedUpdate(fixedUpdater, root);
                if (_fuFields._afterFixedUpdateTasks != null)
                {
                    _fuFields._afterFixedUpdateTasks.Increment(1, null);
                }

                if (_fuFields.e_afterFixedUpdate != null)
                {
                    _fuFields.e_afterFixedUpdate(this, new FixedUpdateEventArgs(fixedUpdater, root));
                }
            }
            else
            {
                FixedUpdate(fixedUpdater, root);
            }
        }
        void IInputableSceneObject.Input(Vector2D worldMouseLoc, SceneViewport viewport, SceneRoot root)
        {
            if (_inputFields != null)
            {
                if (_inputFields._preInputCallbacks != null)
                {
                    InputCallback callback;
                    while (_inputFields._preInputCallbacks.TryDequeue(out callback))
                    {
                        callback(worldMouseLoc, root);
                    }
                }

                if (_inputFields.e_beforeInput != null)
                {
                    _inputFields.e_beforeInput(this, new InputEventArgs(worldMouseLoc, viewport, root));
                }

                if (_inputFields._inputTasks != null)
                {
                    _inputFields._inputTasks.Increment(1, null);
                }
                Input(worldMouseLoc, viewport, root);
                if (_inputFields._afterInputTasks != null)
                {
                    _inputFields._afterInputTasks.Increment(1, null);
                }

                if (_inputFields.e_afterInput != null)
                {
                    _inputFields.e_afterInput(this, new InputEventArgs(worldMouseLoc, viewport, root));
                }
            }
            else
            {
                Input(worldMouseLoc, viewport, root);
            }
        }

        /// <summary>
        /// Override to provide rendering behavior for this scene component.
        /// </summary>
        protected virtual void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
        {
            throw new InvalidOperationException("The Draw method has not been overridden in the derived class.");
        }
        /// <summary>
        /// Override to provide update behavior for this scene component.
        /// </summary>
        protected virtual void Update(SceneRoot root)
        {
            throw new InvalidOperationException("The Update method has not been overridden in the derived class.");
        }
        /// <summary>
        /// Override to provide fixed-update behavior for this scene component.
        /// </summary>
        protected virtual void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            throw new InvalidOperationException("The FixedUpdate method has not been overridden in the derived class.");
        }
        /// <summary>
        /// Override to provide input behavior for this scene component.
        /// </summary>
        protected virtual void Input(Vector2D worldMouseLoc, SceneViewport viewport, SceneRoot root)
        {
            throw new InvalidOperationException("The Input method has not been overridden in the derived class.");
        }

        /// <summary>
        /// Adds a callback that will be fired on this component once before the next draw for the entire scene, after the current drawing pass.
        /// This is useful for components that want to draw a huge number of components not in their node, query the renderables, or have further 
        /// similar expensive interactions with the scene, to be performed once when the scene is drawn with the assurance that the full scene has been
        /// set up for rendering.
        /// </summary>
        /// <param name="callback">The callback to fire.</param>
        protected void AddOneTimePreSceneDrawCallback(DrawCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _drawFields);
            LazyInitializer.EnsureInitialized(ref _drawFields._preSceneDrawCallbacksAdded);
            lock (_drawFields._preSceneDrawCallbacksAdded)
            {
                _drawFields._preSceneDrawCallbacksAdded.Add(callback);
            }
            AddOneTimePreSceneDrawCallbackToRoot(callback);
        }
        private void AddOneTimePreSceneDrawCallbackToRoot(DrawCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _drawFields._onSceneDrawCallback, () => new SceneDrawCallback(OnSceneDrawCallback));
            RootNode?.AddOneTimePreDrawCallback(_drawFields._onSceneDrawCallback, callback);
        }
        private void OnSceneDrawCallback(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect, object customData)
        {
            DrawCallback callback = (DrawCallback)customData;
            if (root == RootNode && IsActive)
            {
                lock (_drawFields._preSceneDrawCallbacksAdded)
                {
                    if (_drawFields._preSceneDrawCallbacksAdded.Remove(callback))
                    {
                        callback(viewport, camera, root, viewRect);
                    }
                }
            }
        }
        /// <summary>
        /// Adds a callback that will be fired on this component once before the next update for the entire scene, after the current updating pass.
        /// This is useful for components that want to update a huge number of components not in their node, query the updateables, or have further 
        /// similar expensive interactions with the scene, to be performed once when the scene is updated with the assurance that the full scene has been
        /// set up for updating.
        /// </summary>
        /// <param name="callback">The callback to fire.</param>
        protected void AddOneTimePreSceneUpdateCallback(UpdateCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _updateFields);
            LazyInitializer.EnsureInitialized(ref _updateFields._preSceneUpdateCallbacksAdded);
            lock (_updateFields._preSceneUpdateCallbacksAdded)
            {
                _updateFields._preSceneUpdateCallbacksAdded.Add(callback);
            }
            AddOneTimePreSceneUpdateCallbackToRoot(callback);
        }
        private void AddOneTimePreSceneUpdateCallbackToRoot(UpdateCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _updateFields._onSceneUpdateCallback, () => new SceneUpdateCallback(OnSceneUpdateCallback));
            RootNode?.AddOneTimePreUpdateCallback(_updateFields._onSceneUpdateCallback, callback);
        }
        private void OnSceneUpdateCallback(SceneRoot root, object customData)
        {
            UpdateCallback callback = (UpdateCallback)customData;
            if (root == RootNode && IsActive)
            {
                lock (_updateFields._preSceneUpdateCallbacksAdded)
                {
                    if (_updateFields._preSceneUpdateCallbacksAdded.Remove(callback))
                    {
                        callback(root);
                    }
                }
            }
        }
        /// <summary>
        /// Adds a callback that will be fired on this component once before the next fixed-update for the entire scene, after the current fixed-updating pass.
        /// This is useful for components that want to fixed-update a huge number of components not in their node, query the fixed-updateables, or have further 
        /// similar expensive interactions with the scene, to be performed once when the scene is fixed-updated with the assurance that the full scene has been
        /// set up for fixed-updating.
        /// </summary>
        /// <param name="callback">The callback to fire.</param>
        protected void AddOneTimePreSceneFixedUpdateCallback(FixedUpdateCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _fuFields);
            LazyInitializer.EnsureInitialized(ref _fuFields._preSceneFixedUpdateCallbacksAdded);
            lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
            {
                _fuFields._preSceneFixedUpdateCallbacksAdded.Add(callback);
            }
            AddOneTimePreSceneFixedUpdateCallbackToRoot(callback);
        }
        private void AddOneTimePreSceneFixedUpdateCallbackToRoot(FixedUpdateCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _fuFields._onSceneFixedUpdateCallback, () => new SceneFixedUpdateCallback(OnSceneFixedUpdateCallback));
            RootNode?.AddOneTimePreFixedUpdateCallback(_fuFields._onSceneFixedUpdateCallback, callback);
        }
        private void OnSceneFixedUpdateCallback(FixedUpdater fixedUpdater, SceneRoot root, object customData)
        {
            FixedUpdateCallback callback = (FixedUpdateCallback)customData;
            if (root == RootNode && IsActive)
            {
                lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                {
                    if (_fuFields._preSceneFixedUpdateCallbacksAdded.Remove(callback))
                    {
                        callback(fixedUpdater, root);
                    }
                }
            }
        }
        /// <summary>
        /// Adds a callback that will be fired on this component once before the next input for the entire scene, after the current inputting pass.
        /// This is useful for components that want to input a huge number of components not in their node, query the inputtables, or have further 
        /// similar expensive interactions with the scene, to be performed once when the scene is given input with the assurance that the full scene has been
        /// set up for inputting.
        /// </summary>
        /// <param name="callback">The callback to fire.</param>
        protected void AddOneTimePreSceneInputCallback(InputCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._preSceneInputCallbacksAdded);
            lock (_inputFields._preSceneInputCallbacksAdded)
            {
                _inputFields._preSceneInputCallbacksAdded.Add(callback);
            }
            AddOneTimePreSceneInputCallbackToRoot(callback);
        }
        private void AddOneTimePreSceneInputCallbackToRoot(InputCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _inputFields._onSceneInputCallback, () => new SceneInputCallback(OnSceneInputCallback));
            RootNode?.AddOneTimePreInputCallback(_inputFields._onSceneInputCallback, callback);
        }
        private void OnSceneInputCallback(Vector2D worldMouseLoc, SceneRoot root, object customData)
        {
            InputCallback callback = (InputCallback)customData;
            if (root == RootNode && IsActive)
            {
                lock (_inputFields._preSceneInputCallbacksAdded)
                {
                    if (_inputFields._preSceneInputCallbacksAdded.Remove(callback))
                    {
                        callback(worldMouseLoc, root);
                    }
                }
            }
        }
        /// <summary>
        /// Adds a callback that will be fired on this component once before the next draw after the current drawing pass.
        /// </summary>
        /// <param name="callback">The callback to fire.</param>
        protected void AddOneTimePreDrawCallback(DrawCallback callback)
        {
            if (!OverridesDraw)
            {
                throw new InvalidOperationException("Attempting to add a one-time pre-draw callback to a component that does not override its Draw method.");
            }

            LazyInitializer.EnsureInitialized(ref _drawFields);
            LazyInitializer.EnsureInitialized(ref _drawFields._preDrawCallbacks);
            _drawFields._preDrawCallbacks.Enqueue(callback);
        }
        /// <summary>
        /// Adds a callback that will be fired on this component once before the next update after the current updating pass.
        /// </summary>
        /// <param name="callback">The callback to fire.</param>
        protected void AddOneTimePreUpdateCallback(UpdateCallback callback)
        {
            if (!OverridesUpdate)
            {
                throw new InvalidOperationException("Attempting to add a one-time pre-update callback to a component that does not override its Update method.");
            }

            LazyInitializer.EnsureInitialized(ref _updateFields);
            LazyInitializer.EnsureInitialized(ref _updateFields._preUpdateCallbacks);
            _updateFields._preUpdateCallbacks.Enqueue(callback);
        }
        /// <summary>
        /// Adds a callback that will be fired on this component once before the next fixed-update after the current fixed-updating pass.
        /// </summary>
        /// <param name="callback">The callback to fire.</param>
        protected void AddOneTimePreFixedUpdateCallback(FixedUpdateCallback callback)
        {
            if (!OverridesFixedUpdate)
            {
                throw new InvalidOperationException("Attempting to add a one-time pre-fixed-update callback to a component that does not override its FixedUpdate method.");
            }

            LazyInitializer.EnsureInitialized(ref _fuFields);
            LazyInitializer.EnsureInitialized(ref _fuFields._preFixedUpdateCallbacks);
            _fuFields._preFixedUpdateCallbacks.Enqueue(callback);
        }
        /// <summary>
        /// Adds a callback that will be fired on this component once before the next input after the current input pass.
        /// </summary>
        /// <param name="callback">The callback to fire.</param>
        protected void AddOneTimePreInputCallback(InputCallback callback)
        {
            if (!OverridesInput)
            {
                throw new InvalidOperationException("Attempting to add a one-time pre-input callback to a component that does not override its Input method.");
            }

            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._preInputCallbacks);
            _inputFields._preInputCallbacks.Enqueue(callback);
        }

        private void OnAttached()
        {
            _nodeIsActive = Node.IsActive;
            if (_nodeIsActive && SelfActive)
            {
                InvokeActivated();
            }
        }
        private void OnDetaching()
        {
            if (_nodeIsActive)
            {
                _nodeIsActive = false;
                if (SelfActive)
                {
                    InvokeDeactivated();
                }
            }
        }
        private void OnActivated()
        {
            if (_drawFields != null && _drawFields._preSceneDrawCallbacksAdded != null)
            {
                lock (_drawFields._preSceneDrawCallbacksAdded)
                {
                    foreach (DrawCallback callback in _drawFields._preSceneDrawCallbacksAdded)
                    {
                        AddOneTimePreSceneDrawCallbackToRoot(callback);
                    }
                }
            }
            if (_updateFields != null && _updateFields._preSceneUpdateCallbacksAdded != null)
            {
                lock (_updateFields._preSceneUpdateCallbacksAdded)
                {
                    foreach (UpdateCallback callback in _updateFields._preSceneUpdateCallbacksAdded)
                    {
                        AddOneTimePreSceneUpdateCallbackToRoot(callback);
                    }
                }
            }
            if (_fuFields != null && _fuFields._preSceneFixedUpdateCallbacksAdded != null)
            {
                lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                {
                    foreach (FixedUpdateCallback callback in _fuFields._preSceneFixedUpdateCallbacksAdded)
                    {
                        AddOneTimePreSceneFixedUpdateCallbackToRoot(callback);
                    }
                }
            }
            if (_inputFields != null && _inputFields._preSceneInputCallbacksAdded != null)
            {
                lock (_inputFields._preSceneInputCallbacksAdded)
                {
                    foreach (InputCallback callback in _inputFields._preSceneInputCallbacksAdded)
                    {
                        AddOneTimePreSceneInputCallbackToRoot(callback);
                    }
                }
            }
            if (OverridesDraw)
            {
                if (IsRenderBounded)
                {
                    SetNeedsReBound();
                }
                else if (RenderingEnabled)
                {
                    RootNode.UnboundedRenderables.Add(this);
                }
            }
            if (OverridesUpdate)
            {
                ReAddUpdate();
            }
            if (OverridesFixedUpdate)
            {
                ReAddFixedUpdate();
            }
            if (OverridesInput)
            {
                ReAddInput();
            }
        }
        private void OnDeactivated()
        {
            if (OverridesDraw)
            {
                if (IsRenderBounded)
                {
                    _drawFields._needsReBound = 0;
                    if (_drawFields._curKey.HasValue)
                    {
                        RootNode.BoundedRenderables.Remove(_drawFields._curKey.Value);
                        _drawFields._curKey = null;
                    }
                }
                else if (RootNode != null && !IsRenderBounded && RenderingEnabled)
                {
                    RootNode.UnboundedRenderables.Remove(this);
                }
            }
            if (OverridesUpdate)
            {
                if (_updateFields._curUpdateBucket.HasValue)
                {
                    RootNode.Updateables.Remove(_updateFields._curUpdateBucket.Value, this);
                    _updateFields._curUpdateBucket = null;
                }
            }
            if (OverridesFixedUpdate)
            {
                if (_fuFields._curFixedUpdateBucket.HasValue)
                {
                    RootNode.FixedUpdateables.Remove(_fuFields._curFixedUpdateBucket.Value, this);
                    _fuFields._curFixedUpdateBucket = null;
                }
            }
            if (OverridesInput)
            {
                if (_inputFields._curInputBucket.HasValue)
                {
                    RootNode.Inputables.Remove(_inputFields._curInputBucket.Value, this);
                    _inputFields._curInputBucket = null;
                }
            }
        }

        private void ReAddUpdate()
        {
            if (!OverridesUpdate)
            {
                throw new InvalidOperationException("Attempting to re-update-add a component that does not override its Update method.");
            }

            LazyInitializer.EnsureInitialized(ref _updateFields);
            if (_updateFields._curUpdateBucket.HasValue)
            {
                RootNode.Updateables.Remove(_updateFields._curUpdateBucket.Value, this);
            }
            if (IsActive && UpdatingEnabled)
            {
                _updateFields._curUpdateBucket = UpdateBucket;
                RootNode.Updateables.Add(_updateFields._curUpdateBucket.Value, this);
            }
            else
            {
                _updateFields._curUpdateBucket = null;
            }
        }
        private void ReAddFixedUpdate()
        {
            if (!OverridesFixedUpdate)
            {
                throw new InvalidOperationException("Attempting to re-fixed-update-add a component that does not override its FixedUpdate method.");
            }

            LazyInitializer.EnsureInitialized(ref _fuFields);
            if (_fuFields._curFixedUpdateBucket.HasValue)
            {
                RootNode.FixedUpdateables.Remove(_fuFields._curFixedUpdateBucket.Value, this);
            }
            if (IsActive && FixedUpdatingEnabled)
            {
                _fuFields._curFixedUpdateBucket = FixedUpdateBucket;
                RootNode.FixedUpdateables.Add(_fuFields._curFixedUpdateBucket.Value, this);
            }
            else
            {
                _fuFields._curFixedUpdateBucket = null;
            }
        }
        private void ReAddInput()
        {
            if (!OverridesInput)
            {
                throw new InvalidOperationException("Attempting to re-input-add a component that does not override its Input method.");
            }

            LazyInitializer.EnsureInitialized(ref _inputFields);
            if (_inputFields._curInputBucket.HasValue)
            {
                RootNode.Inputables.Remove(_inputFields._curInputBucket.Value, this);
            }
            if (IsActive && InputingEnabled)
            {
                _inputFields._curInputBucket = InputBucket;
                RootNode.Inputables.Add(_inputFields._curInputBucket.Value, this);
            }
            else
            {
                _inputFields._curInputBucket = null;
            }
        }
        
        /// <summary>
        /// Indicates that an update to the bounding rectangle needs to be performed due to a change in the object's dimensions.
        /// </summary>
        protected void SetNeedsReBound()
        {
            if (!OverridesDraw)
            {
                throw new InvalidOperationException("Attempting to set needs-re-bound of a component that does not override its Draw method.");
            }

            if (!IsRenderBounded)
            {
                throw new InvalidOperationException("Attempting to set needs-re-bound of a component that does not override its GetRenderBounds method.");
            }

            LazyInitializer.EnsureInitialized(ref _drawFields);
            if (RootNode != null && Interlocked.CompareExchange(ref _drawFields._needsReBound, 1, 0) == 0)
            {
                LazyInitializer.EnsureInitialized(ref _drawFields._reBoundCallback, () => new DrawCallback(ReBound));
                AddOneTimePreSceneDrawCallback(_drawFields._reBoundCallback);
            }
        }
        private void ReBound(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
        {
            if (_drawFields._needsReBound == 1)
            {
                Rect? newBounds;
                if (IsActive && RenderingEnabled)
                {
                    newBounds = GetRenderBounds(viewport, camera, root, viewRect);
                }
                else
                {
                    newBounds = null;
                }
                if (_drawFields._curKey.HasValue)
                {
                    if (newBounds.HasValue)
                    {
                        RootNode.BoundedRenderables.Move(_drawFields._curKey.Value, newBounds.Value, RenderLayer);
                    }
                    else
                    {
                        RootNode.BoundedRenderables.Remove(_drawFields._curKey.Value);
                        _drawFields._curKey = null;
                    }
                }
                else if (newBounds.HasValue)
                {
                    _drawFields._curKey = RootNode.BoundedRenderables.AddGetKey(this, newBounds.Value, RenderLayer);
                }
                _drawFields._needsReBound = 0;
            }
        }
        /// <summary>
        /// Override to provide a bounding rectangle for rendering purposes.  The rendering layer will no longer have an effect if this method is overridden, when
        /// the rectangle returned by this method has values across all layers.  For a component that has multiple renderable bits, at multiple render layers, 
        /// say, it is recommended to break that component into its bits, and give each its own component at its particular render layer, with an overload of
        /// this method that bounds that bit.
        /// </summary>
        protected virtual Rect? GetRenderBounds(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
        {
            throw new InvalidOperationException("The GetRenderBounds method has not been overridden in the derived class.");
        }

        /// <summary>
        /// Override this method to support cloning in your derived type.
        /// </summary>
        protected virtual SceneComponent GetClone(IDictionary<object, object> clones)
        {
            throw new NotSupportedException(string.Format("Cloning components of type '{0}' is not supported.", GetType().Name));
        }

        private static Dictionary<Type, OverrideInfo> s_overrideInfos = new Dictionary<Type, OverrideInfo>();
        private OverrideInfo GetOverrideInfo()
        {
            Type thisType = GetType();
            lock (s_overrideInfos)
            {
                OverrideInfo info;
                if (!s_overrideInfos.TryGetValue(thisType, out info))
                {
                    s_overrideInfos.Add(thisType, info = CreateOverrideInfo());
                }
                return info;
            }
        }

        private class OverrideInfo
        {
            public bool OverridesDraw;
            public bool OverridesUpdate;
            public bool OverridesFixedUpdate;
            public bool OverridesInput;
            public bool OverridesGetRenderBounds;

            public OverrideInfo()
            {
            }
        }

        private OverrideInfo CreateOverrideInfo()
        {
            DrawDelegate drawDel = Draw;
            UpdateDelegate updDel = Update;
            FixedUpdateDelegate fuDel = FixedUpdate;
            InputDelegate inpDel = Input;
            GetRenderBoundsDelegate getRBDel = GetRenderBounds;
            OverrideInfo info = new OverrideInfo()
            {
                OverridesDraw = drawDel.Method.DeclaringType != typeof(SceneComponent),
                OverridesUpdate = updDel.Method.DeclaringType != typeof(SceneComponent),
                OverridesFixedUpdate = fuDel.Method.DeclaringType != typeof(SceneComponent),
                OverridesInput = inpDel.Method.DeclaringType != typeof(SceneComponent),
                OverridesGetRenderBounds = getRBDel.Method.DeclaringType != typeof(SceneComponent)
            };
            if (info.OverridesGetRenderBounds && !info.OverridesDraw)
            {
                throw new InvalidOperationException(string.Format("Scene component type '{0}' overrides GetRenderBounds() without overriding Draw().", GetType().Name));
            }
            return info;
        }

        /// <summary>
        /// Override to provide behavior when attaching to a node.
        /// </summary>
        /// <param name="node"></param>
        protected virtual void OnComponentAttaching(SceneNode node) { }
        /// <summary>
        /// Override to provide behavior when this component has attached to a node.
        /// </summary>
        /// <param name="node"></param>
        protected virtual void OnComponentAttached(SceneNode node) { }
        /// <summary>
        /// Override to provide behavior when this component is detaching from its node.
        /// </summary>
        /// <param name="node"></param>
        protected virtual void OnComponentDetaching(SceneNode node) { }
        /// <summary>
        /// Override to provide behavior when the component has detached from a node.
        /// </summary>
        /// <param name="node"></param>
        protected virtual void OnComponentDetached(SceneNode node) { }
        /// <summary>
        /// Override to provide behavior when the component has activated.
        /// </summary>
        protected virtual void OnComponentActivated() { }
        /// <summary>
        /// Override to provide behavior when the component has deactivated.
        /// </summary>
        protected virtual void OnComponentDeactivated() { }

        internal void InvokeAttaching(SceneNode node)
        {
            Attaching?.Invoke(this, new NodeEventArgs(node));
            OnComponentAttaching(node);
        }
        internal void InvokeAttached(SceneNode node)
        {
            OnAttached();
            OnComponentAttached(node);
            Attached?.Invoke(this, new NodeEventArgs(node));
        }
        internal void InvokeDetaching(SceneNode node)
        {
            Detaching?.Invoke(this, new NodeEventArgs(node));
            OnComponentDetaching(node);
            OnDetaching();
        }
        internal void InvokeDetached(SceneNode node)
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
                {
                    InvokeActivated();
                }
            }
        }
        internal void OnNodeDeactivated()
        {
            if (_nodeIsActive)
            {
                _nodeIsActive = false;
                if (SelfActive)
                {
                    InvokeDeactivated();
                }
            }
        }
        private void InvokeActivated()
        {
            OnActivated();
            OnComponentActivated();
            Activated?.Invoke(this, System.EventArgs.Empty);
        }
        private void InvokeDeactivated()
        {
            OnDeactivated();
            OnComponentDeactivated();
            Deactivated?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
