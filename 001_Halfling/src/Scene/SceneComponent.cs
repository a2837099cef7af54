/*
 * Base class for scene objects that join a scene root's draw, update, fixed-update and input
 * passes. It registers with the root only for the passes a derived type actually overrides. The
 * overrides are detected once per runtime type at construction and cached, and that result gates
 * every event subscription, property setter, awaitable and callback tied to a pass. Activity is
 * node activity combined with SelfActive. On each switch to active the component puts itself into
 * the root's bucketed collections and re-queues its pending scene callbacks; on deactivation it
 * withdraws. Per-pass state lives in holder objects created on demand, so a component that uses no
 * hooks keeps them null and its dispatch just calls the override.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Halfling.Async;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2
{
    public abstract partial class SceneComponent : IRenderableSceneObject, IUpdateableSceneObject,
        IFixedUpdateableSceneObject, IInputableSceneObject
    {
        private partial class DrawFields
        {
            /// <summary>
            /// LazyInitializer.EnsureInitialized(ref _drawFields) needs this public parameterless
            /// constructor to create the holder on demand. Until then _drawFields stays null and
            /// the draw dispatch takes its short path straight to Draw.
            /// </summary>
            public DrawFields()
            {
            }
        }

        private partial class UpdateFields
        {
            /// <summary>
            /// Created on demand through LazyInitializer, which requires this public parameterless
            /// constructor. A null _updateFields means no update events, awaitables or one-time
            /// callbacks have been set up, and Update is called directly.
            /// </summary>
            public UpdateFields()
            {
            }
        }

        private partial class FixedUpdateFields
        {
            /// <summary>
            /// Holder for fixed-update state, created through LazyInitializer. ReAddFixedUpdate
            /// also creates it to record the registered bucket, so a component that overrides
            /// FixedUpdate has one once it has been activated.
            /// </summary>
            public FixedUpdateFields()
            {
            }
        }

        private partial class InputFields
        {
            /// <summary>
            /// Holder for input state, created through LazyInitializer. ReAddInput creates it to
            /// record _curInputBucket, so an inputable component has one once it has been
            /// activated.
            /// </summary>
            public InputFields()
            {
            }
        }

        /// <summary>
        /// Field-like events raised by the internal Invoke methods near the end of the class, in
        /// the orders those methods fix relative to the matching virtual hooks.
        /// </summary>
        public event EventHandler<NodeEventArgs> Attaching;
        public event EventHandler<NodeEventArgs> Attached;
        public event EventHandler<NodeEventArgs> Detaching;
        public event EventHandler<NodeEventArgs> Detached;
        /// <summary>
        /// Raised from InvokeActivated and InvokeDeactivated each time IsActive actually flips,
        /// which needs both node activity and SelfActive. Changing either one while the other is
        /// false raises nothing.
        /// </summary>
        public event EventHandler<EventArgs> Activated;
        public event EventHandler<EventArgs> Deactivated;

        /// <summary>
        /// The custom accessors keep the delegate in the lazily created _drawFields rather than on
        /// the component itself. Subscribing throws when Draw is not overridden: OnActivated never
        /// adds such a component to the root's renderable collections, so the subscription would
        /// have no pass to attach to.
        /// </summary>
        public event EventHandler<DrawEventArgs> BeforeDraw
        {
            add
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeDraw event of a component that does not override its Draw method.");
                // EnsureInitialized returns the holder, creating it first if needed, so the +=
                // lands on the single published instance.
                LazyInitializer.EnsureInitialized(ref _drawFields)
                    .e_beforeDraw += value;
            }
            remove
            {
                // Removing never allocates. With no holder there can be no handler to take off, so
                // the call does nothing.
                if (_drawFields != null)
                    _drawFields.e_beforeDraw -= value;
            }
        }
        public event EventHandler<DrawEventArgs> AfterDraw
        {
            add
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to subscribe to the AfterDraw event of a component that does not override its Draw method.");
                LazyInitializer.EnsureInitialized(ref _drawFields)
                    .e_afterDraw += value;
            }
            remove
            {
                if (_drawFields != null)
                    _drawFields.e_afterDraw -= value;
            }
        }

        /// <summary>
        /// Same shape as the draw events, gated on OverridesUpdate and stored in _updateFields.
        /// BeforeUpdate is raised after the queued pre-update callbacks and before the update
        /// counter and Update run.
        /// </summary>
        public event EventHandler<UpdateEventArgs> BeforeUpdate
        {
            add
            {
                if (!OverridesUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeUpdate event of a component that does not override its Update method.");
                LazyInitializer.EnsureInitialized(ref _updateFields)
                    .e_beforeUpdate += value;
            }
            remove
            {
                if (_updateFields != null)
                    _updateFields.e_beforeUpdate -= value;
            }
        }
        public event EventHandler<UpdateEventArgs> AfterUpdate
        {
            add
            {
                if (!OverridesUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the AfterUpdate event of a component that does not override its Update method.");
                LazyInitializer.EnsureInitialized(ref _updateFields)
                    .e_afterUpdate += value;
            }
            remove
            {
                if (_updateFields != null)
                    _updateFields.e_afterUpdate -= value;
            }
        }

        /// <summary>
        /// Stored in _fuFields and gated on OverridesFixedUpdate. The remove accessor tolerates a
        /// null holder, so unsubscribing from a component that never used these events does
        /// nothing.
        /// </summary>
        public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate
        {
            add
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeFixedUpdate event of a component that does not override its FixedUpdate method.");
                LazyInitializer.EnsureInitialized(ref _fuFields)
                    .e_beforeFixedUpdate += value;
            }
            remove
            {
                if (_fuFields != null)
                    _fuFields.e_beforeFixedUpdate -= value;
            }
        }
        public event EventHandler<FixedUpdateEventArgs> AfterFixedUpdate
        {
            add
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the AfterFixedUpdate event of a component that does not override its FixedUpdate method.");
                LazyInitializer.EnsureInitialized(ref _fuFields)
                    .e_afterFixedUpdate += value;
            }
            remove
            {
                if (_fuFields != null)
                    _fuFields.e_afterFixedUpdate -= value;
            }
        }

        /// <summary>
        /// BeforeInput and AfterInput receive the viewport as well as the world mouse location. The
        /// one-time input callbacks get only the location and the root.
        /// </summary>
        public event EventHandler<InputEventArgs> BeforeInput
        {
            add
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeInput event of a component that does not override its Input method.");
                LazyInitializer.EnsureInitialized(ref _inputFields)
                    .e_beforeInput += value;
            }
            remove
            {
                if (_inputFields != null)
                    _inputFields.e_beforeInput -= value;
            }
        }
        public event EventHandler<InputEventArgs> AfterInput
        {
            add
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to subscribe to the AfterInput event of a component that does not override its Input method.");
                LazyInitializer.EnsureInitialized(ref _inputFields)
                    .e_afterInput += value;
            }
            remove
            {
                if (_inputFields != null)
                    _inputFields.e_afterInput -= value;
            }
        }

        /// <summary>
        /// True only when the owning node was last reported active (through OnAttached,
        /// OnNodeActivated or OnNodeDeactivated) and SelfActive is set. OnDetaching clears the node
        /// flag, so a component being detached reads inactive.
        /// </summary>
        public bool IsActive => _nodeIsActive && SelfActive;

        /// <summary>
        /// Local switch that is combined with node activity to form IsActive. The constructor sets
        /// it to true.
        /// </summary>
        public bool SelfActive
        {
            get => p_selfActive;
            set
            {
                // The thread assertion runs only while the component is attached to a scene. A
                // free-standing component, such as a clone not yet attached, is set without any
                // thread check.
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_selfActive;
                if (changing)
                {
                    p_selfActive = value;
                    // IsActive changes only when the node is active, so activation side effects
                    // run only then. Example: with the node active, setting SelfActive from true
                    // to false calls InvokeDeactivated, which unregisters from the root. With the
                    // node inactive, the same change only stores the flag.
                    if (_nodeIsActive)
                    {
                        if (value) InvokeActivated();
                        else       InvokeDeactivated();
                    }
                }
            }
        }

        /// <summary>
        /// Setting the node moves the component between nodes through their Components collections;
        /// this setter never writes _node itself. Assigning null only removes the component from
        /// its current node, and assigning the current node does nothing.
        /// </summary>
        public SceneNode Node
        {
            get => _node;
            set
            {
                RootNode?.AssertOnSceneThread();
                // Reference comparison, so any custom equality on SceneNode is ignored and a
                // different node object always counts as a change.
                bool changing = !ReferenceEquals(_node, value);
                if (changing)
                {
                    // The component is removed from the old node before it is added to the new
                    // one, so this setter never adds it to the new node while it is still in the
                    // old one.
                    _node?.Components.Remove(this);
                    value?.Components.Add(this);
                }
            }
        }
        /// <summary>
        /// Both are null for a component with no node. Many members use RootNode?. and quietly skip
        /// root work in that state.
        /// </summary>
        public SceneNode ParentNode => Node?.Parent;
        public SceneRoot RootNode => Node?.Root;

        /// <summary>
        /// Read back through the explicit IRenderableSceneObject.RenderBucket property. The setter
        /// stores the value and schedules nothing else.
        /// </summary>
        protected int RenderBucket
        {
            get => p_renderBucket;
            set
            {
                RootNode?.AssertOnSceneThread();
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to set the RenderBucket property of a component that does not override its Draw method.");
                p_renderBucket = value;
            }
        }
        /// <summary>
        /// Layer index passed to BoundedRenderables together with the render bounds. A change
        /// schedules a rebound, so on the next scene draw the stored entry is moved to the new
        /// layer.
        /// </summary>
        protected int RenderLayer
        {
            get => p_renderLayer;
            set
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to set the RenderLayer property of a component that does not override its Draw method.");
                // Accepted range is 0 through 31. A value of 31 is stored; 32 or -1 throws before
                // anything changes.
                if (value < 0 || value > 31)
                    throw new ArgumentOutOfRangeException("value", "The specified render layer must be between 0 and 31, inclusive.");
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_renderLayer;
                if (changing)
                {
                    p_renderLayer = value;
                    if (IsRenderBounded)
                        SetNeedsReBound();
                }
            }
        }
        /// <summary>
        /// Controls whether the component is drawn. A bounded component goes through a rebound,
        /// where a disabled component yields no bounds and is removed from BoundedRenderables. An
        /// unbounded one has the root set edited directly, but only while active; OnActivated and
        /// OnDeactivated handle the inactive case.
        /// </summary>
        protected bool RenderingEnabled
        {
            get => p_renderingEnabled;
            set
            {
                if (!OverridesDraw)
                    throw new InvalidOperationException("Attempting to set the RenderingEnabeld property of a component that does not override its Draw method.");
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_renderingEnabled;
                if (changing)
                {
                    p_renderingEnabled = value;
                    if (IsRenderBounded)
                        SetNeedsReBound();
                    else if (IsActive)
                    {
                        // Keeps an active, unbounded component in UnboundedRenderables exactly
                        // when RenderingEnabled is true. OnDeactivated relies on this when it
                        // removes only enabled components.
                        if (value) RootNode.UnboundedRenderables.Add(this);
                        else       RootNode.UnboundedRenderables.Remove(this);
                    }
                }
            }
        }

        /// <summary>
        /// A change re-registers the component at once. ReAddUpdate removes the entry under the
        /// bucket recorded at the last registration, then adds it under the new value if the
        /// component is active and updating is enabled.
        /// </summary>
        protected int UpdateBucket
        {
            get => p_updateBucket;
            set
            {
                if (!OverridesUpdate)
                    throw new InvalidOperationException("Attempting to set the UpdateBucket property of a component that does not override its Update method.");
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_updateBucket;
                if (changing)
                {
                    p_updateBucket = value;
                    ReAddUpdate();
                }
            }
        }
        /// <summary>
        /// Turning this off removes the component from the root's Updateables immediately through
        /// ReAddUpdate. Turning it on re-adds it under UpdateBucket if it is active; while
        /// inactive, only the stored flag changes.
        /// </summary>
        protected bool UpdatingEnabled
        {
            get => p_updatingEnabled;
            set
            {
                if (!OverridesUpdate)
                    throw new InvalidOperationException("Attempting to set the UpdatingEnabled property of a component that does not override its Update method.");
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_updatingEnabled;
                if (changing)
                {
                    p_updatingEnabled = value;
                    ReAddUpdate();
                }
            }
        }

        /// <summary>
        /// Mirrors UpdateBucket for the fixed-update pass, keeping FixedUpdateables in step through
        /// ReAddFixedUpdate.
        /// </summary>
        protected int FixedUpdateBucket
        {
            get => p_fixedUpdateBucket;
            set
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to set the FixedUpdateBucket property of a component that does not override its FixedUpdate method.");
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_fixedUpdateBucket;
                if (changing)
                {
                    p_fixedUpdateBucket = value;
                    ReAddFixedUpdate();
                }
            }
        }
        /// <summary>
        /// Mirrors UpdatingEnabled. Both fixed-update setters assert the scene thread before
        /// calling ReAddFixedUpdate, which has no assertion of its own.
        /// </summary>
        protected bool FixedUpdatingEnabled
        {
            get => p_fixedUpdatingEnabled;
            set
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to set the FixedUpdatingEnabled property of a component that does not override its FixedUpdate method.");
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_fixedUpdatingEnabled;
                if (changing)
                {
                    p_fixedUpdatingEnabled = value;
                    ReAddFixedUpdate();
                }
            }
        }

        /// <summary>
        /// Mirrors UpdateBucket for the input pass, keeping Inputables in step through ReAddInput.
        /// </summary>
        protected int InputBucket
        {
            get => p_inputBucket;
            set
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to set the InputBucket property of a component that does not override its Input method.");
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_inputBucket;
                if (changing)
                {
                    p_inputBucket = value;
                    ReAddInput();
                }
            }
        }
        /// <summary>
        /// Mirrors UpdatingEnabled for input. Disabling it drops the component from Inputables at
        /// once if it is registered.
        /// </summary>
        protected bool InputingEnabled
        {
            get => p_inputingEnabled;
            set
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to set the InputingEnabled property of a component that does not override its Input method.");
                RootNode?.AssertOnSceneThread();
                bool changing = value != p_inputingEnabled;
                if (changing)
                {
                    p_inputingEnabled = value;
                    ReAddInput();
                }
            }
        }

        /// <summary>
        /// Read from the per-type OverrideInfo fetched in the constructor. They are fixed for the
        /// object's lifetime and the same for all instances of one runtime type.
        /// </summary>
        public bool OverridesDraw            => _overrideInfo.OverridesDraw;
        public bool OverridesUpdate          => _overrideInfo.OverridesUpdate;
        public bool OverridesFixedUpdate     => _overrideInfo.OverridesFixedUpdate;
        public bool OverridesInput           => _overrideInfo.OverridesInput;
        /// <summary>
        /// Bounded rendering needs both overrides. CreateOverrideInfo rejects GetRenderBounds
        /// without Draw, so in practice this equals OverridesGetRenderBounds. Bounded components
        /// live in BoundedRenderables under their bounds; the others live in UnboundedRenderables.
        /// </summary>
        public bool IsRenderBounded          => _overrideInfo.OverridesDraw && _overrideInfo.OverridesGetRenderBounds;

        /// <summary>
        /// SelfActive and all enable flags start true, so a new component registers fully as soon
        /// as it is attached to an active node. GetOverrideInfo only creates delegates and compares
        /// types; it invokes no virtual method, so calling it from the base constructor before
        /// derived constructors run needs no derived state.
        /// </summary>
        protected SceneComponent()
        {
            p_selfActive         = true;
            p_renderingEnabled   = true;
            p_updatingEnabled    = true;
            p_fixedUpdatingEnabled = true;
            p_inputingEnabled    = true;

            _overrideInfo = GetOverrideInfo();
        }

        /// <summary>
        /// Entry point for copying a component. The clones map records originals that were already
        /// copied, so shared references resolve to one copy. GetClone builds the new instance, then
        /// this method copies the activity, bucket and enable settings for each overridden pass
        /// before recording the pair.
        /// </summary>
        public SceneComponent Clone(IDictionary<object, object> clones)
        {
            if (clones == null)
                throw new ArgumentNullException("clones");

            // A second visit to the same original returns the copy made the first time instead of
            // cloning again.
            if (clones.TryGetValue(this, out object val))
                return (SceneComponent)val;

            SceneComponent clone = GetClone(clones);

            // If the clone is not in a scene, RootNode is null, so these setters skip the thread
            // check and root registration. The settings take effect when the clone is attached.
            clone.SelfActive = SelfActive;

            // Each block is guarded by the original's override flags, because the matching setters
            // throw for a pass the type does not override.
            if (OverridesUpdate)
            {
                clone.UpdateBucket    = UpdateBucket;
                clone.UpdatingEnabled = UpdatingEnabled;
            }
            if (OverridesFixedUpdate)
            {
                clone.FixedUpdateBucket    = FixedUpdateBucket;
                clone.FixedUpdatingEnabled = FixedUpdatingEnabled;
            }
            if (OverridesDraw)
            {
                clone.RenderBucket    = RenderBucket;
                clone.RenderLayer     = RenderLayer;
                clone.RenderingEnabled = RenderingEnabled;
            }
            if (OverridesInput)
            {
                clone.InputBucket    = InputBucket;
                clone.InputingEnabled = InputingEnabled;
            }

            // The pair is recorded only after the copy is complete. IDictionary.Add throws if the
            // key is already present, so GetClone must not record this original itself.
            clones.Add(this, clone);
            return clone;
        }

        /// <summary>
        /// Returns a task from the input counter through UntilDelta, passing count unchanged. The
        /// Input dispatch advances that counter by one just before each call to Input.
        /// </summary>
        public Task UntilInput(int count = 1)
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to get an UntilInput task for a SceneComponent that doesn't override its Input method.");
            // Two-step lazy creation, first the holder and then the counter inside it, so a
            // component that never awaits input carries neither.
            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._inputTasks);
            return _inputFields._inputTasks.UntilDelta(count);
        }
        /// <summary>
        /// Same as UntilInput, but uses the counter advanced just after Input returns and before
        /// AfterInput is raised.
        /// </summary>
        public Task UntilAfterInput(int count = 1)
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to get an UntilAfterInput task for a SceneComponent that doesn't override its Input method.");
            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._afterInputTasks);
            return _inputFields._afterInputTasks.UntilDelta(count);
        }

        /// <summary>
        /// Draw counterpart of UntilInput. Its counter advances just before Draw, after the
        /// BeforeDraw handlers have run.
        /// </summary>
        public Task UntilDraw(int count = 1)
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to get an UntilDraw task for a SceneComponent that doesn't override its Draw method.");
            LazyInitializer.EnsureInitialized(ref _drawFields);
            LazyInitializer.EnsureInitialized(ref _drawFields._drawTasks);
            return _drawFields._drawTasks.UntilDelta(count);
        }
        public Task UntilAfterDraw(int count = 1)
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to get an UntilAfterDraw task for a SceneComponent that doesn't override its Draw method.");
            LazyInitializer.EnsureInitialized(ref _drawFields);
            LazyInitializer.EnsureInitialized(ref _drawFields._afterDrawTasks);
            return _drawFields._afterDrawTasks.UntilDelta(count);
        }

        /// <summary>
        /// Update counterpart. Its counter advances just before each Update call, after the
        /// BeforeUpdate handlers.
        /// </summary>
        public Task UntilUpdate(int count = 1)
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to get an UntilUpdate task for a SceneComponent that doesn't override its Update method.");
            LazyInitializer.EnsureInitialized(ref _updateFields);
            LazyInitializer.EnsureInitialized(ref _updateFields._updateTasks);
            return _updateFields._updateTasks.UntilDelta(count);
        }
        public Task UntilAfterUpdate(int count = 1)
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to get an UntilAfterUpdate task for a SceneComponent that doesn't override its Update method.");
            LazyInitializer.EnsureInitialized(ref _updateFields);
            LazyInitializer.EnsureInitialized(ref _updateFields._afterUpdateTasks);
            return _updateFields._afterUpdateTasks.UntilDelta(count);
        }

        /// <summary>
        /// Fixed-update counterpart, tied to the counter advanced just before each FixedUpdate
        /// call.
        /// </summary>
        public Task UntilFixedUpdate(int count = 1)
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to get an UntilFixedUpdate task for a SceneComponent that doesn't override its FixedUpdate method.");
            LazyInitializer.EnsureInitialized(ref _fuFields);
            LazyInitializer.EnsureInitialized(ref _fuFields._fixedUpdateTasks);
            return _fuFields._fixedUpdateTasks.UntilDelta(count);
        }
        public Task UntilAfterFixedUpdate(int count = 1)
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to get an UntilAfterFixedUpdate task for a SceneComponent that doesn't override its FixedUpdate method.");
            LazyInitializer.EnsureInitialized(ref _fuFields);
            LazyInitializer.EnsureInitialized(ref _fuFields._afterFixedUpdateTasks);
            return _fuFields._afterFixedUpdateTasks.UntilDelta(count);
        }

        // IRenderableSceneObject implementation.
        int IRenderableSceneObject.RenderBucket => RenderBucket;
        /// <summary>
        /// Explicit interface members expose the protected bucket and layer to the root without
        /// making them public.
        /// </summary>
        int IRenderableSceneObject.RenderLayer  => RenderLayer;

        /// <summary>
        /// Draw entry point reached through the interface. Each call runs in this order: drain the
        /// one-time pre-draw queue, raise BeforeDraw, advance the draw counter, call Draw, advance
        /// the after-draw counter, raise AfterDraw, then drain the post-draw queue. With no holder,
        /// none of these can exist, so Draw is called alone.
        /// </summary>
        void IRenderableSceneObject.Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
        {
            if (_drawFields != null)
            {
                // The TryDequeue loop runs until the queue is empty. A callback that enqueues
                // another pre-draw callback therefore gets it run in this same pass, and each
                // dequeued entry runs once.
                if (_drawFields._preDrawCallbacks != null)
                    while (_drawFields._preDrawCallbacks.TryDequeue(out var it))
                        it(viewport, camera, root, viewRect);
                _drawFields.e_beforeDraw?.Invoke(this, new DrawEventArgs(viewport, camera, root, viewRect));
                
                if (_drawFields._drawTasks != null) _drawFields._drawTasks.Value++;
                Draw(viewport, camera, root, viewRect);
                if (_drawFields._afterDrawTasks != null) _drawFields._afterDrawTasks.Value++;
                
                // A fresh DrawEventArgs is built for each event, so BeforeDraw and AfterDraw
                // handlers never share an args object.
                _drawFields.e_afterDraw?.Invoke(this, new DrawEventArgs(viewport, camera, root, viewRect));
                if (_drawFields._postDrawCallbacks != null)
                    while (_drawFields._postDrawCallbacks.TryDequeue(out var it))
                        it(viewport, camera, root, viewRect);
            }
            else
                Draw(viewport, camera, root, viewRect);
        }

        // IUpdateableSceneObject implementation.
        void IUpdateableSceneObject.Update(SceneRoot root)
        {
            // Update counterpart of the draw dispatch, with the same order of queued callbacks,
            // events, counters and the override call.
            if (_updateFields != null)
            {
                if (_updateFields._preUpdateCallbacks != null)
                    while (_updateFields._preUpdateCallbacks.TryDequeue(out var it))
                        it(root);
                _updateFields.e_beforeUpdate?.Invoke(this, new UpdateEventArgs(root));
                
                if (_updateFields._updateTasks != null) _updateFields._updateTasks.Value++;
                Update(root);
                if (_updateFields._afterUpdateTasks != null) _updateFields._afterUpdateTasks.Value++;

                _updateFields.e_afterUpdate?.Invoke(this, new UpdateEventArgs(root));
                if (_updateFields._postUpdateCallbacks != null)
                    while (_updateFields._postUpdateCallbacks.TryDequeue(out var it))
                        it(root);
            }
            else
                Update(root);
        }

        // IFixedUpdateableSceneObject implementation.
        void IFixedUpdateableSceneObject.FixedUpdate(Timing.FixedUpdater fixedUpdater, SceneRoot root)
        {
            // Fixed-update counterpart of the draw dispatch. The fixed updater is passed through
            // to the callbacks, the events and the override.
            if (_fuFields != null)
            {
                if (_fuFields._preFixedUpdateCallbacks != null)
                    while (_fuFields._preFixedUpdateCallbacks.TryDequeue(out var it))
                        it(fixedUpdater, root);
                _fuFields.e_beforeFixedUpdate?.Invoke(this, new FixedUpdateEventArgs(fixedUpdater, root));
                
                if (_fuFields._fixedUpdateTasks != null) _fuFields._fixedUpdateTasks.Value++;
                FixedUpdate(fixedUpdater, root);
                if (_fuFields._afterFixedUpdateTasks != null) _fuFields._afterFixedUpdateTasks.Value++;
                
                _fuFields.e_afterFixedUpdate?.Invoke(this, new FixedUpdateEventArgs(fixedUpdater, root));
                if (_fuFields._postFixedUpdateCallbacks != null)
                    while (_fuFields._postFixedUpdateCallbacks.TryDequeue(out var it))
                        it(fixedUpdater, root);
            }
            else
                FixedUpdate(fixedUpdater, root);
        }

        // IInputableSceneObject implementation.
        void IInputableSceneObject.Input(Vector2D worldMouseLoc, SceneViewport viewport, SceneRoot root)
        {
            // Input counterpart of the draw dispatch, with the same order of steps.
            if (_inputFields != null)
            {
                // The one-time input callbacks receive only the mouse location and the root. The
                // viewport goes only to the events and to Input.
                if (_inputFields._preInputCallbacks != null)
                    while (_inputFields._preInputCallbacks.TryDequeue(out var it))
                        it(worldMouseLoc, root);
                _inputFields.e_beforeInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, root));
                
                if (_inputFields._inputTasks != null) _inputFields._inputTasks.Value++;
                Input(worldMouseLoc, viewport, root);
                if (_inputFields._afterInputTasks != null) _inputFields._afterInputTasks.Value++;
                
                _inputFields.e_afterInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, root));
                if (_inputFields._postInputCallbacks != null)
                    while (_inputFields._postInputCallbacks.TryDequeue(out var it))
                        it(worldMouseLoc, root);
            }
            else
                Input(worldMouseLoc, viewport, root);
        }

        /// <summary>
        /// The default bodies throw. CreateOverrideInfo treats these base versions as not
        /// overridden, and an override must not call the base version or it throws.
        /// </summary>
        protected virtual void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
            => throw new InvalidOperationException("The Draw method has not been overridden in the derived class.");
        protected virtual void Update(SceneRoot root)
            => throw new InvalidOperationException("The Update method has not been overridden in the derived class.");
        protected virtual void FixedUpdate(Timing.FixedUpdater fixedUpdater, SceneRoot root)
            => throw new InvalidOperationException("The FixedUpdate method has not been overridden in the derived class.");
        protected virtual void Input(Vector2D worldMouseLoc, SceneViewport viewport, SceneRoot root)
            => throw new InvalidOperationException("The Input method has not been overridden in the derived class.");

        // These methods add one-time callbacks that happen when the component is in the scene.
        // If the component is removed from the scene, the callback will not be invoked.
        // If any callback was scheduled but did not run when the component was in the scene, it will be invoked when the component is added to the scene again.
        protected void AddOneTimePreSceneDrawCallback(DrawCallback callback)
        {
            // Unlike the per-component queues, these scene callbacks need no Draw override,
            // because they run from the root's pre-draw queue. The callback is first recorded in
            // the component's pending list, which decides whether it still has to run; the root
            // registration below is only a delivery attempt.
            LazyInitializer.EnsureInitialized(ref _drawFields);
            LazyInitializer.EnsureInitialized(ref _drawFields._preSceneDrawCallbacksAdded);
            lock (_drawFields._preSceneDrawCallbacksAdded)
            {
                _drawFields._preSceneDrawCallbacksAdded.Add(callback);
            }
            // With no root, the callback is only recorded. OnActivated re-registers every pending
            // entry with the root when the component becomes active.
            AddOneTimePreSceneDrawCallbackToRoot(callback);
        }
        /// <summary>
        /// Registers the shared trampoline with the root and passes the user callback as custom
        /// data. The same callback can be registered more than once, here and again from
        /// OnActivated; the trampoline's Remove check limits how often it runs.
        /// </summary>
        private void AddOneTimePreSceneDrawCallbackToRoot(DrawCallback callback)
        {
            // The trampoline delegate is created once per component and reused for every
            // registration.
            LazyInitializer.EnsureInitialized(ref _drawFields._onScenePreDrawCallback,
                () => new SceneDrawCallback(OnScenePreDrawCallback));
            RootNode?.AddOneTimePreDrawCallback(_drawFields._onScenePreDrawCallback, callback);
        }
        /// <summary>
        /// Runs from the root's one-time pre-draw queue, with customData holding the original
        /// DrawCallback. If the component has since moved to another root or is inactive, nothing
        /// happens and the callback stays pending for OnActivated to re-register.
        /// </summary>
        private void OnScenePreDrawCallback(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect, object customData)
        {
            DrawCallback callback = (DrawCallback)customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                // If the callback was removed while the invocation queue was running, skip it.
                lock (_drawFields._preSceneDrawCallbacksAdded)
                {
                    // Each successful Remove consumes one pending entry, so each recorded add runs
                    // at most once however many times the root delivers it. The callback runs
                    // while the lock is held; C# locks are re-entrant, so it may schedule another
                    // pre-scene draw callback on the same thread.
                    if (_drawFields._preSceneDrawCallbacksAdded.Remove(callback))
                        callback(viewport, camera, root, viewRect);
                }
            }
        }
        /// <summary>
        /// Post-draw twin of the pre-scene draw callback. It has its own pending list and
        /// trampoline, so pre and post entries never consume each other.
        /// </summary>
        protected void AddOneTimePostSceneDrawCallback(DrawCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _drawFields);
            LazyInitializer.EnsureInitialized(ref _drawFields._postSceneDrawCallbacksAdded);
            lock (_drawFields._postSceneDrawCallbacksAdded)
            {
                _drawFields._postSceneDrawCallbacksAdded.Add(callback);
            }
            AddOneTimePostSceneDrawCallbackToRoot(callback);
        }
        private void AddOneTimePostSceneDrawCallbackToRoot(DrawCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _drawFields._onScenePostDrawCallback,
                () => new SceneDrawCallback(OnScenePostDrawCallback));
            RootNode?.AddOneTimePostDrawCallback(_drawFields._onScenePostDrawCallback, callback);
        }
        private void OnScenePostDrawCallback(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect, object customData)
        {
            DrawCallback callback = (DrawCallback)customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                // If the callback was removed while the invocation queue was running, skip it.
                lock (_drawFields._postSceneDrawCallbacksAdded)
                {
                    if (_drawFields._postSceneDrawCallbacksAdded.Remove(callback))
                        callback(viewport, camera, root, viewRect);
                }
            }
        }

        /// <summary>
        /// Update versions of the pre and post scene callbacks. They follow the draw pattern step
        /// for step, with the callback receiving only the root.
        /// </summary>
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
            LazyInitializer.EnsureInitialized(ref _updateFields._onScenePreUpdateCallback,
                () => new SceneUpdateCallback(OnScenePreUpdateCallback));
            RootNode?.AddOneTimePreUpdateCallback(_updateFields._onScenePreUpdateCallback, callback);
        }
        private void OnScenePreUpdateCallback(SceneRoot root, object customData)
        {
            UpdateCallback callback = (UpdateCallback)customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                // If the callback was removed while the invocation queue was running, skip it.
                lock (_updateFields._preSceneUpdateCallbacksAdded)
                {
                    if (_updateFields._preSceneUpdateCallbacksAdded.Remove(callback))
                        callback(root);
                }
            }
        }
        protected void AddOneTimePostSceneUpdateCallback(UpdateCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _updateFields);
            LazyInitializer.EnsureInitialized(ref _updateFields._postSceneUpdateCallbacksAdded);
            lock (_updateFields._postSceneUpdateCallbacksAdded)
            {
                _updateFields._postSceneUpdateCallbacksAdded.Add(callback);
            }
            AddOneTimePostSceneUpdateCallbackToRoot(callback);
        }
        private void AddOneTimePostSceneUpdateCallbackToRoot(UpdateCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _updateFields._onScenePostUpdateCallback,
                () => new SceneUpdateCallback(OnScenePostUpdateCallback));
            RootNode?.AddOneTimePostUpdateCallback(_updateFields._onScenePostUpdateCallback, callback);
        }
        private void OnScenePostUpdateCallback(SceneRoot root, object customData)
        {
            UpdateCallback callback = (UpdateCallback)customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                // If the callback was removed while the invocation queue was running, skip it.
                lock (_updateFields._postSceneUpdateCallbacksAdded)
                {
                    if (_updateFields._postSceneUpdateCallbacksAdded.Remove(callback))
                        callback(root);
                }
            }
        }

        /// <summary>
        /// Fixed-update versions of the scene callbacks. They follow the same pattern and pass the
        /// fixed updater and root through.
        /// </summary>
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
            LazyInitializer.EnsureInitialized(ref _fuFields._onScenePreFixedUpdateCallback,
                () => new SceneFixedUpdateCallback(OnScenePreFixedUpdateCallback));
            RootNode?.AddOneTimePreFixedUpdateCallback(_fuFields._onScenePreFixedUpdateCallback, callback);
        }
        private void OnScenePreFixedUpdateCallback(Timing.FixedUpdater fixedUpdater, SceneRoot root, object customData)
        {
            FixedUpdateCallback callback = (FixedUpdateCallback)customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                // If the callback was removed while the invocation queue was running, skip it.
                lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                {
                    if (_fuFields._preSceneFixedUpdateCallbacksAdded.Remove(callback))
                        callback(fixedUpdater, root);
                }
            }
        }
        protected void AddOneTimePostSceneFixedUpdateCallback(FixedUpdateCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _fuFields);
            LazyInitializer.EnsureInitialized(ref _fuFields._postSceneFixedUpdateCallbacksAdded);
            lock (_fuFields._postSceneFixedUpdateCallbacksAdded)
            {
                _fuFields._postSceneFixedUpdateCallbacksAdded.Add(callback);
            }
            AddOneTimePostSceneFixedUpdateCallbackToRoot(callback);
        }
        private void AddOneTimePostSceneFixedUpdateCallbackToRoot(FixedUpdateCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _fuFields._onScenePostFixedUpdateCallback,
                () => new SceneFixedUpdateCallback(OnScenePostFixedUpdateCallback));
            RootNode?.AddOneTimePostFixedUpdateCallback(_fuFields._onScenePostFixedUpdateCallback, callback);
        }
        private void OnScenePostFixedUpdateCallback(Timing.FixedUpdater fixedUpdater, SceneRoot root, object customData)
        {
            FixedUpdateCallback callback = (FixedUpdateCallback)customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                // If the callback was removed while the invocation queue was running, skip it.
                lock (_fuFields._postSceneFixedUpdateCallbacksAdded)
                {
                    if (_fuFields._postSceneFixedUpdateCallbacksAdded.Remove(callback))
                        callback(fixedUpdater, root);
                }
            }
        }

        /// <summary>
        /// Input versions of the scene callbacks. They follow the same pattern and pass the world
        /// mouse location and root through.
        /// </summary>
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
            LazyInitializer.EnsureInitialized(ref _inputFields._onScenePreInputCallback,
                () => new SceneInputCallback(OnScenePreInputCallback));
            RootNode?.AddOneTimePreInputCallback(_inputFields._onScenePreInputCallback, callback);
        }
        private void OnScenePreInputCallback(Vector2D worldMouseLoc, SceneRoot root, object customData)
        {
            InputCallback callback = (InputCallback)customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                // If the callback was removed while the invocation queue was running, skip it.
                lock (_inputFields._preSceneInputCallbacksAdded)
                {
                    if (_inputFields._preSceneInputCallbacksAdded.Remove(callback))
                        callback(worldMouseLoc, root);
                }
            }
        }
        protected void AddOneTimePostSceneInputCallback(InputCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._postSceneInputCallbacksAdded);
            lock (_inputFields._postSceneInputCallbacksAdded)
            {
                _inputFields._postSceneInputCallbacksAdded.Add(callback);
            }
            AddOneTimePostSceneInputCallbackToRoot(callback);
        }
        private void AddOneTimePostSceneInputCallbackToRoot(InputCallback callback)
        {
            LazyInitializer.EnsureInitialized(ref _inputFields._onScenePostInputCallback,
                () => new SceneInputCallback(OnScenePostInputCallback));
            RootNode?.AddOneTimePostInputCallback(_inputFields._onScenePostInputCallback, callback);
        }
        private void OnScenePostInputCallback(Vector2D worldMouseLoc, SceneRoot root, object customData)
        {
            InputCallback callback = (InputCallback)customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                // If the callback was removed while the invocation queue was running, skip it.
                lock (_inputFields._postSceneInputCallbacksAdded)
                {
                    if (_inputFields._postSceneInputCallbacksAdded.Remove(callback))
                        callback(worldMouseLoc, root);
                }
            }
        }

        // These methods queue one-time callbacks that run directly before/after drawing, updating, fixed updating
        // or inputing this component.
        protected void AddOneTimePreDrawCallback(DrawCallback callback)
        {
            // These per-component one-time hooks need the override because they are drained inside
            // this component's own dispatch. They are queued without a lock and without checking
            // activity, so they wait until the component is next dispatched.
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to add a one-time pre-draw callback to a component that does not override its Draw method.");
            LazyInitializer.EnsureInitialized(ref _drawFields);
            LazyInitializer.EnsureInitialized(ref _drawFields._preDrawCallbacks);
            // There is no de-duplication: enqueuing the same delegate twice runs it twice in the
            // next pass.
            _drawFields._preDrawCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePostDrawCallback(DrawCallback callback)
        {
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to add a one-time post-draw callback to a component that does not override its Draw method.");
            LazyInitializer.EnsureInitialized(ref _drawFields);
            LazyInitializer.EnsureInitialized(ref _drawFields._postDrawCallbacks);
            _drawFields._postDrawCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePreUpdateCallback(UpdateCallback callback)
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to add a one-time pre-update callback to a component that does not override its Update method.");
            LazyInitializer.EnsureInitialized(ref _updateFields);
            LazyInitializer.EnsureInitialized(ref _updateFields._preUpdateCallbacks);
            _updateFields._preUpdateCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePostUpdateCallback(UpdateCallback callback)
        {
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to add a one-time post-update callback to a component that does not override its Update method.");
            LazyInitializer.EnsureInitialized(ref _updateFields);
            LazyInitializer.EnsureInitialized(ref _updateFields._postUpdateCallbacks);
            _updateFields._postUpdateCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePreFixedUpdateCallback(FixedUpdateCallback callback)
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to add a one-time pre-fixed-update callback to a component that does not override its FixedUpdate method.");
            LazyInitializer.EnsureInitialized(ref _fuFields);
            LazyInitializer.EnsureInitialized(ref _fuFields._preFixedUpdateCallbacks);
            _fuFields._preFixedUpdateCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePostFixedUpdateCallback(FixedUpdateCallback callback)
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to add a one-time post-fixed-update callback to a component that does not override its FixedUpdate method.");
            LazyInitializer.EnsureInitialized(ref _fuFields);
            LazyInitializer.EnsureInitialized(ref _fuFields._postFixedUpdateCallbacks);
            _fuFields._postFixedUpdateCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePreInputCallback(InputCallback callback)
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to add a one-time pre-input callback to a component that does not override its Input method.");
            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._preInputCallbacks);
            _inputFields._preInputCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePostInputCallback(InputCallback callback)
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to add a one-time post-input callback to a component that does not override its Input method.");
            LazyInitializer.EnsureInitialized(ref _inputFields);
            LazyInitializer.EnsureInitialized(ref _inputFields._postInputCallbacks);
            _inputFields._postInputCallbacks.Enqueue(callback);
        }

        // Activation callbacks from the node.
        // This component is active as long as:
        //   - It is attached to a node that is active, and
        //   - SelfActive == true
        // OnAttached: The component has been attached to a node and takes over the node's activity.
        // OnDetaching: The component is being detached from its node and is no longer active.
        private void OnAttached()
        {
            // Copies the new node's activity and activates at once if both it and SelfActive are
            // true. This runs before OnComponentAttached and the Attached event, so both see the
            // final activity state.
            _nodeIsActive = Node.IsActive;
            if (_nodeIsActive && SelfActive)
                InvokeActivated();
        }
        /// <summary>
        /// Called at the end of InvokeDetaching, after the Detaching handlers and
        /// OnComponentDetaching have run while the component was still active. It then drops node
        /// activity and deactivates if that made IsActive false.
        /// </summary>
        private void OnDetaching()
        {
            if (_nodeIsActive)
            {
                _nodeIsActive = false;
                if (SelfActive)
                    InvokeDeactivated();
            }
        }

        /// <summary>
        /// Runs on every switch to active. It first re-registers all scene callbacks still pending,
        /// since the root may be new or an earlier delivery may have been skipped while inactive.
        /// It then puts the component back into the root's collections for each overridden pass.
        /// </summary>
        private void OnActivated()
        {
            RootNode?.AssertOnSceneThread();
            // The ?. tolerates a holder that was never created. The lock is the same one taken by
            // the add methods and the trampolines.
            if (_drawFields?._preSceneDrawCallbacksAdded != null)
                lock (_drawFields._preSceneDrawCallbacksAdded)
                    foreach (var it in _drawFields._preSceneDrawCallbacksAdded)
                        AddOneTimePreSceneDrawCallbackToRoot(it);
            if (_drawFields?._postSceneDrawCallbacksAdded != null)
                lock (_drawFields._postSceneDrawCallbacksAdded)
                    foreach (var it in _drawFields._postSceneDrawCallbacksAdded)
                        AddOneTimePostSceneDrawCallbackToRoot(it);

            if (_updateFields?._preSceneUpdateCallbacksAdded != null)
                lock (_updateFields._preSceneUpdateCallbacksAdded)
                    foreach (var it in _updateFields._preSceneUpdateCallbacksAdded)
                        AddOneTimePreSceneUpdateCallbackToRoot(it);
            if (_updateFields?._postSceneUpdateCallbacksAdded != null)
                lock (_updateFields._postSceneUpdateCallbacksAdded)
                    foreach (var it in _updateFields._postSceneUpdateCallbacksAdded)
                        AddOneTimePostSceneUpdateCallbackToRoot(it);

            if (_fuFields?._preSceneFixedUpdateCallbacksAdded != null)
                lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                    foreach (var it in _fuFields._preSceneFixedUpdateCallbacksAdded)
                        AddOneTimePreSceneFixedUpdateCallbackToRoot(it);
            if (_fuFields?._postSceneFixedUpdateCallbacksAdded != null)
                lock (_fuFields._postSceneFixedUpdateCallbacksAdded)
                    foreach (var it in _fuFields._postSceneFixedUpdateCallbacksAdded)
                        AddOneTimePostSceneFixedUpdateCallbackToRoot(it);

            if (_inputFields?._preSceneInputCallbacksAdded != null)
                lock (_inputFields._preSceneInputCallbacksAdded)
                    foreach (var it in _inputFields._preSceneInputCallbacksAdded)
                        AddOneTimePreSceneInputCallbackToRoot(it);
            if (_inputFields?._postSceneInputCallbacksAdded != null)
                lock (_inputFields._postSceneInputCallbacksAdded)
                    foreach (var it in _inputFields._postSceneInputCallbacksAdded)
                        AddOneTimePostSceneInputCallbackToRoot(it);

            // A bounded component is re-inserted through a rebound on the next scene draw, because
            // GetRenderBounds needs the viewport, camera and view rectangle that only a draw
            // supplies. An unbounded one goes straight into UnboundedRenderables when rendering is
            // enabled.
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
        /// <summary>
        /// Undoes OnActivated for each overridden pass, using the keys and buckets recorded at
        /// registration, then clears them so a later ReAdd or ReBound starts from nothing. Pending
        /// scene callbacks stay in their lists, and the trampolines skip them while the component
        /// is inactive.
        /// </summary>
        private void OnDeactivated()
        {
            RootNode?.AssertOnSceneThread();
            if (OverridesDraw)
            {
                if (IsRenderBounded)
                {
                    // Clearing the flag lets the SetNeedsReBound that OnActivated issues queue a
                    // fresh rebound. ReBound itself ignores calls while the flag is 0.
                    _drawFields._needsReBound = 0;
                    if (_drawFields._curKey.HasValue)
                    {
                        RootNode.BoundedRenderables.Remove(_drawFields._curKey.Value);
                        _drawFields._curKey = null;
                    }
                }
                else if (RootNode != null && !IsRenderBounded && RenderingEnabled)
                    RootNode.UnboundedRenderables.Remove(this);
            }
            // _curUpdateBucket has a value only while the component is registered, so HasValue
            // means there is an entry to remove.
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

        // Re-register the component for updating, fixed updating or input if necessary, due to a property having changed.
        private void ReAddUpdate()
        {
            // Brings Updateables in line with the current state. It removes the entry under the
            // recorded bucket, which may differ from UpdateBucket because the setter has already
            // stored the new value, then adds under UpdateBucket only if the component is active
            // and enabled. Example: registered in bucket 2, UpdateBucket set to 7, so it is
            // removed from 2, added to 7, and _curUpdateBucket becomes 7.
            if (!OverridesUpdate)
                throw new InvalidOperationException("Attempting to re-update-add a component that does not override its Update method.");
            RootNode?.AssertOnSceneThread();
            LazyInitializer.EnsureInitialized(ref _updateFields);
            if (_updateFields._curUpdateBucket.HasValue)
                RootNode.Updateables.Remove(_updateFields._curUpdateBucket.Value, this);
            // When the component is inactive or disabled, the recorded bucket is cleared, so
            // OnDeactivated and the next call know there is nothing to remove.
            if (IsActive && UpdatingEnabled)
            {
                _updateFields._curUpdateBucket = UpdateBucket;
                RootNode.Updateables.Add(_updateFields._curUpdateBucket.Value, this);
            }
            else
                _updateFields._curUpdateBucket = null;
        }
        /// <summary>
        /// Same remove-then-add sequence for FixedUpdateables, tracked in _curFixedUpdateBucket.
        /// </summary>
        private void ReAddFixedUpdate()
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to re-fixed-update-add a component that does not override its FixedUpdate method.");
            LazyInitializer.EnsureInitialized(ref _fuFields);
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
        /// <summary>
        /// Same remove-then-add sequence for Inputables, tracked in _curInputBucket.
        /// </summary>
        private void ReAddInput()
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to re-input-add a component that does not override its Input method.");
            LazyInitializer.EnsureInitialized(ref _inputFields);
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

        // Refresh render bounds
        protected void SetNeedsReBound()
        {
            // Asks for the bounds entry to be recomputed at the next scene pre-draw. Both checks
            // come first, so misuse throws even while the component is detached.
            if (!OverridesDraw)
                throw new InvalidOperationException("Attempting to set needs-re-bound of a component that does not override its Draw method.");
            if (!IsRenderBounded)
                throw new InvalidOperationException("Attempting to set needs-re-bound of a component that does not override its GetRenderBounds method.");
            LazyInitializer.EnsureInitialized(ref _drawFields);
            // CompareExchange flips the flag from 0 to 1 atomically, and only the caller that saw
            // 0 queues the rebound. Example: three moves before the next draw set the flag once
            // and queue ReBound once, while the other two see 1 and return. With no root, nothing
            // is queued and the flag stays 0.
            if (RootNode != null && Interlocked.CompareExchange(ref _drawFields._needsReBound, 1, 0) == 0)
            {
                // ReBound is wrapped once and reused, so the same delegate goes into the pending
                // scene-callback list each time.
                LazyInitializer.EnsureInitialized(ref _drawFields._reBoundCallback, () => new DrawCallback(ReBound));
                AddOneTimePreSceneDrawCallback(_drawFields._reBoundCallback);
            }
        }
        /// <summary>
        /// Runs as a pre-scene draw callback with the current draw's view data. It brings the
        /// root's BoundedRenderables entry in line with the current bounds, in four cases depending
        /// on whether a key is held and whether bounds exist.
        /// </summary>
        private void ReBound(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
        {
            RootNode?.AssertOnSceneThread();
            if (_drawFields._needsReBound == 1)
            {
                // An inactive or rendering-disabled component gets no bounds, which is how
                // disabling removes it. A GetRenderBounds override that returns null has the same
                // effect.
                Rect? bbox = IsActive && RenderingEnabled ? GetRenderBounds(viewport, camera, root, viewRect) : null;
                // With an existing entry, it is moved to the new bounds and layer, or removed and
                // its key forgotten when there are no bounds. With no entry, one is added only
                // when bounds exist, and the returned key is kept for later moves and removal.
                if (_drawFields._curKey.HasValue)
                {
                    if (bbox.HasValue)
                        RootNode.BoundedRenderables.Move(_drawFields._curKey.Value, bbox.Value, RenderLayer);
                    else
                    {
                        RootNode.BoundedRenderables.Remove(_drawFields._curKey.Value);
                        _drawFields._curKey = null;
                    }
                }
                else
                {
                    if (bbox.HasValue)
                        _drawFields._curKey = RootNode.BoundedRenderables.AddGetKey(this, bbox.Value, RenderLayer);
                }
                // Cleared only after the entry has been updated, so a SetNeedsReBound made from
                // inside GetRenderBounds finds the flag still 1 and queues nothing.
                _drawFields._needsReBound = 0;
            }
        }

        /// <summary>
        /// Return null to stay out of BoundedRenderables. The default throws, and overriding this
        /// without Draw is rejected when the type is first constructed.
        /// </summary>
        protected virtual Rect? GetRenderBounds(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect)
            => throw new InvalidOperationException("The GetRenderBounds method has not been overridden in the derived class.");

        /// <summary>
        /// A derived type that supports cloning creates the copy here, and Clone then copies the
        /// base settings onto it. The clones map is passed along for the derived type's own use.
        /// </summary>
        protected virtual SceneComponent GetClone(IDictionary<object, object> clones)
            => throw new NotSupportedException($"Cloning components of type '{GetType().Name}' is not supported.");

        // The component caches a table of what methods it overrides from its base classes, and uses that info to optimize the event.
        private static readonly Dictionary<Type, OverrideInfo> s_overrideInfos
            = new Dictionary<Type, OverrideInfo>();
        /// <summary>
        /// The first instance of a runtime type computes the table, and later instances share it.
        /// The lock serializes access to the static Dictionary, which is not thread-safe, and keeps
        /// two threads from both adding the same type.
        /// </summary>
        private OverrideInfo GetOverrideInfo()
        {
            // Check the static dict of inheritance results.
            Type type = GetType();
            lock (s_overrideInfos)
            {
                if (!s_overrideInfos.TryGetValue(type, out OverrideInfo info))
                    s_overrideInfos.Add(type, info = CreateOverrideInfo());
                return info;
            }
        }
        /// <summary>
        /// Binding each virtual method to a delegate on this instance resolves it to the
        /// most-derived override. If the declaring type is still SceneComponent, the method is not
        /// overridden. Example: a type overriding only Draw and GetRenderBounds yields
        /// OverridesDraw and OverridesGetRenderBounds true and the rest false, so it is bounded and
        /// rejects update, fixed-update and input hooks.
        /// </summary>
        private OverrideInfo CreateOverrideInfo()
        {
            // determine the override results using type equality tests.
            DrawDelegate           drawMi    = Draw;
            UpdateDelegate         updateMi  = Update;
            FixedUpdateDelegate    fuMi      = FixedUpdate;
            InputDelegate          inputMi   = Input;
            GetRenderBoundsDelegate rbMi     = GetRenderBounds;
            OverrideInfo info = new OverrideInfo
            {
                OverridesDraw = drawMi.Method.DeclaringType != typeof(SceneComponent),
                OverridesUpdate = updateMi.Method.DeclaringType != typeof(SceneComponent),
                OverridesFixedUpdate = fuMi.Method.DeclaringType != typeof(SceneComponent),
                OverridesInput = inputMi.Method.DeclaringType != typeof(SceneComponent),
                OverridesGetRenderBounds = rbMi.Method.DeclaringType != typeof(SceneComponent)
            };
            // This throws from inside the constructor, so such a type cannot be instantiated. The
            // check runs before the dictionary add, so every later construction throws again.
            if (info.OverridesGetRenderBounds && !info.OverridesDraw)
                throw new InvalidOperationException($"Scene component type '{GetType().Name}' overrides GetRenderBounds() without overriding Draw().");
            return info;
        }

        // Callbacks for derived types.
        protected virtual void OnComponentAttaching(SceneNode node) { }
        /// <summary>
        /// Overridable hooks with empty bodies. They run between the internal bookkeeping and the
        /// public events, in the orders the Invoke methods below fix.
        /// </summary>
        protected virtual void OnComponentAttached(SceneNode node) { }
        protected virtual void OnComponentDetaching(SceneNode node) { }
        protected virtual void OnComponentDetached(SceneNode node) { }
        protected virtual void OnComponentActivated() { }
        protected virtual void OnComponentDeactivated() { }

        // Methods for SceneNode to call to raise events and callbacks.
        internal void InvokeAttaching(SceneNode node)
        {
            // Attaching raises the event first and then calls the virtual hook; activity does not
            // change here.
            Attaching?.Invoke(this, new NodeEventArgs(node));
            OnComponentAttaching(node);
        }
        /// <summary>
        /// Attached updates state first (OnAttached may activate and register), then calls the
        /// hook, then raises the event, so both see the final activity.
        /// </summary>
        internal void InvokeAttached(SceneNode node)
        {
            OnAttached();
            OnComponentAttached(node);
            Attached?.Invoke(this, new NodeEventArgs(node));
        }
        /// <summary>
        /// Detaching uses the reverse order: event, hook, then OnDetaching. Handlers therefore
        /// still observe the component active and registered.
        /// </summary>
        internal void InvokeDetaching(SceneNode node)
        {
            Detaching?.Invoke(this, new NodeEventArgs(node));
            OnComponentDetaching(node);
            OnDetaching();
        }
        /// <summary>
        /// Detached calls the hook and then raises the event, with no change to state.
        /// </summary>
        internal void InvokeDetached(SceneNode node)
        {
            OnComponentDetached(node);
            Detached?.Invoke(this, new NodeEventArgs(node));
        }
        /// <summary>
        /// Called when the node becomes active. The guard makes repeated calls have no effect, and
        /// activation happens only if SelfActive is also set.
        /// </summary>
        internal void OnNodeActivated()
        {
            if (!_nodeIsActive)
            {
                _nodeIsActive = true;
                if (SelfActive)
                    InvokeActivated();
            }
        }
        /// <summary>
        /// Mirror of OnNodeActivated. It deactivates only on a real change of node activity while
        /// SelfActive is set.
        /// </summary>
        internal void OnNodeDeactivated()
        {
            if (_nodeIsActive)
            {
                _nodeIsActive = false;
                if (SelfActive)
                    InvokeDeactivated();
            }
        }
        /// <summary>
        /// Internal registration runs before the hook and the event, so derived code sees the
        /// component already in the root's collections.
        /// </summary>
        private void InvokeActivated()
        {
            OnActivated();
            OnComponentActivated();
            Activated?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Unregistration runs before the hook and the event, so derived code and handlers see the
        /// component already removed from the root's collections.
        /// </summary>
        private void InvokeDeactivated()
        {
            OnDeactivated();
            OnComponentDeactivated();
            Deactivated?.Invoke(this, EventArgs.Empty);
        }

        private partial class OverrideInfo
        {
            /// <summary>
            /// Built through the object initializer in CreateOverrideInfo and shared, through
            /// s_overrideInfos, by every instance of the same runtime type.
            /// </summary>
            public OverrideInfo()
            {
            }
        }
    }
}
