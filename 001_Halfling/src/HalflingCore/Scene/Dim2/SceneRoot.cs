/*
 * Runs a 2D scene's frame: per-frame update, fixed-step update with an optional physics step,
 * input, drawing, and optional network state sync. Update polls the clock and lets FixedUpdater
 * call back into RunFixedUpdate before the frame's own update work. Draw, Update, Input and
 * RunFixedUpdate follow the same order: drain one-time callbacks, raise the Before event, advance
 * the counter used by the Until* tasks, walk the object buckets, advance the after-counter, then
 * raise the After event. Networking must be initialized first, because the state reader and writer
 * methods read Messenger and OnSendState and OnReceiveState only run once they are hooked to the
 * messenger and state channel.
 */
using FarseerPhysics.Dynamics;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Graphics;
using Halfling.Network;
using Halfling.Serialization.Binary;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Halfling.Scene.Dim2
{
    public partial class SceneRoot : SceneNode
    {
        public event EventHandler<DrawEventArgs> BeforeDraw;
        public event EventHandler<DrawEventArgs> AfterDraw;
        public event EventHandler<UpdateEventArgs> BeforeUpdate;
        public event EventHandler<UpdateEventArgs> AfterUpdate;
        public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate;
        public event EventHandler<FixedUpdateEventArgs> AfterFixedUpdate;
        /// <summary>
        /// Raised inside RunFixedUpdate around each PhysicsWorld.Step, so handlers see the world
        /// just before and just after one fixed physics step.
        /// </summary>
        public event EventHandler<FixedUpdateEventArgs> BeforePhysicsUpdate;
        public event EventHandler<FixedUpdateEventArgs> AfterPhysicsUpdate;
        public event EventHandler<InputEventArgs> BeforeInput;
        public event EventHandler<InputEventArgs> AfterInput;
        public event EventHandler<EventArgs> NetworkingInitialized;

        /// <summary>
        /// The root never has a parent: the getter always yields null and any attempt to assign one
        /// throws.
        /// </summary>
        public override SceneNode Parent
        {
            get { return null; }
            set { throw new InvalidOperationException("Setting the OTParentNode of a SceneRoot is not allowed."); }
        }

        /// <summary>
        /// With no parent to inherit from, the root's activity is just its own flag.
        /// </summary>
        public override bool IsActive
        {
            get { return this.SelfActive; }
        }

        public ScaledClock Clock { get; set; }
        public FixedUpdater FixedUpdater { get; }

        public World PhysicsWorld { get; set; }
        public int PhysicsWorldBucket { get; set; }
        public AudioGroup DefaultAudioGroup { get; set; }

        public Messenger Messenger { get; private set; }

        /// <summary>
        /// Reading returns the repeat interval; writing sets both the initial and repeat intervals
        /// so the first send waits the same span as later ones.
        /// </summary>
        public Time NetworkStateInterval
        {
            get { return _networkStateRepeater.RepeatInterval; }
            set
            {
                _networkStateRepeater.InitialInterval = value;
                _networkStateRepeater.RepeatInterval = value;
            }
        }

        public ChannelObjectIDSplitter RpcObjectsSplitter {get; private set;}
        public bool IsServer {get; private set;}

        /// <summary>
        /// All four references are checked before any field is assigned, so a bad argument leaves
        /// the root unchanged. Calling this a second time subscribes the handlers again.
        /// </summary>
        public void InitializeNetworking(Messenger messenger, IChannel rpcChannel, IChannel stateChannel,
            BinarySerializer rpcSerializer, bool isServer)
        {
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
            if (rpcChannel == null) throw new ArgumentNullException(nameof(rpcChannel));
            if (stateChannel == null) throw new ArgumentNullException(nameof(stateChannel));
            if (rpcSerializer == null) throw new ArgumentNullException(nameof(rpcSerializer));

            Messenger = messenger;
            RpcObjectsSplitter = new ChannelObjectIDSplitter(rpcChannel, AliasSize.Bits16);

            // On a server the state channel is wrapped in a ChannelReflector; clients use the
            // given channel directly.
            if (isServer)
            {
                _stateChannel = new ChannelReflector(stateChannel, true, true);
            }
            else
            {
                _stateChannel = stateChannel;
            }

            this.RpcSerializer = rpcSerializer;
            this.IsServer = isServer;

            // State is written when the messenger is about to send its messages and is read
            // whenever the state channel delivers a message.
            Messenger.BeforeSendMessages += OnSendState;
            _stateChannel.MessageReceived += OnReceiveState;

            NetworkingInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Registers a reader only for objects owned by another peer; for this peer's own objects
        /// the call does nothing. Readers are grouped by owner ID, then sorted by ObjectIndex, and
        /// a duplicate index for the same owner makes SortedDictionary.Add throw.
        /// </summary>
        public void AddStateReader(ObjectID objectID, ReadStateCallback callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));

            if (Messenger.UniqueID != objectID.OwnerID)
            {
                SortedDictionary<int, ReadStateCallback> callbacks;

                if (!_readStateCallbacks.TryGetValue(objectID.OwnerID, out callbacks))
                {
                    _readStateCallbacks.Add(objectID.OwnerID, callbacks = new SortedDictionary<int, ReadStateCallback>());
                }

                callbacks.Add(objectID.ObjectIndex, callback);
            }
        }

        public void RemoveStateReader(ObjectID objectID)
        {
            // Objects owned by this peer were never stored as readers, so removal is a no-op for
            // them. When an owner's last reader is removed, its inner dictionary is removed too,
            // so OnReceiveState then ignores that sender.
            if (Messenger.UniqueID != objectID.OwnerID)
            {
                var callbacks = _readStateCallbacks[objectID.OwnerID];

                if (!callbacks.Remove(objectID.ObjectIndex))
                {
                    throw new InvalidOperationException("The specified objectID was not registered.");
                }

                if (callbacks.Count == 0)
                {
                    _readStateCallbacks.Remove(objectID.OwnerID);
                }
            }
        }

        /// <summary>
        /// Writers are kept only for objects this peer owns and are keyed by ObjectIndex alone,
        /// because every writer produces state for this peer's outgoing message.
        /// </summary>
        public void AddStateWriter(ObjectID objectID, WriteStateCallback callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));

            if (Messenger.UniqueID == objectID.OwnerID)
            {
                _writeStateCallbacks.Add(objectID.ObjectIndex, callback);
            }
        }

        public void RemoveStateWriter(ObjectID objectID)
        {
            if (Messenger.UniqueID == objectID.OwnerID)
            {
                if (!_writeStateCallbacks.Remove(objectID.ObjectIndex))
                {
                    throw new InvalidOperationException("The specified objectID was not registered.");
                }
            }
        }

        /// <summary>
        /// Null objects are rejected, so lookups never return null, and the type-mismatch message
        /// can always call obj.GetType().
        /// </summary>
        public void RegisterObjectID(ObjectID id, object obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            _objectsByID.Add(id, obj);
        }

        public void UnregisterObjectID(ObjectID id)
        {
            if (!_objectsByID.Remove(id))
            {
                throw new InvalidOperationException(string.Format("The specified object ID '{0}' was not registered and so could not be removed.", id));
            }
        }

        public object GetObjectByID(ObjectID id)
        {
            return _objectsByID[id];
        }

        /// <summary>
        /// Unlike a plain cast, a stored object of the wrong type throws InvalidOperationException
        /// naming both the expected and the actual type.
        /// </summary>
        public T GetObjectByID<T>(ObjectID id)
        {
            object obj = _objectsByID[id];
            if (!(obj is T))
            {
                throw new InvalidOperationException(string.Format("Expected to retrieve object of type '{0}' but found object of type '{1}", typeof(T), obj.GetType()));
            }

            return (T)obj;
        }

        public bool ContainsObjectWithID(ObjectID id)
        {
            return _objectsByID.ContainsKey(id);
        }

        public bool TryGetObjectByID(ObjectID id, out object obj)
        {
            return _objectsByID.TryGetValue(id, out obj);
        }

        /// <summary>
        /// Returns false only when the ID is absent; an ID that is present but holds the wrong type
        /// throws instead of returning false.
        /// </summary>
        public bool TryGetObjectByID<T>(ObjectID id, out T obj)
        {
            if (_objectsByID.TryGetValue(id, out object objUntyped))
            {
                if (objUntyped is T objTyped)
                {
                    obj = objTyped;
                    return true;
                }

                throw new InvalidOperationException(string.Format("Expected to retrieve object of type '{0}' but found object of type '{1}", typeof(T), objUntyped.GetType()));
            }

            obj = default(T);
            return false;
        }

        /// <summary>
        /// The queued callback and its customData run once, at the start of the next Draw, and are
        /// then dropped from the queue.
        /// </summary>
        public void AddOneTimePreDrawCallback(SceneDrawCallback callback, object customData = null)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            _preDrawCallbacks.Enqueue(new ValueTuple<SceneDrawCallback, object>(callback, customData));
        }

        public void AddOneTimePreUpdateCallback(SceneUpdateCallback callback, object customData = null)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            _preUpdateCallbacks.Enqueue(new ValueTuple<SceneUpdateCallback, object>(callback, customData));
        }

        public void AddOneTimePreFixedUpdateCallback(SceneFixedUpdateCallback callback, object customData = null)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            _preFixedUpdateCallbacks.Enqueue(new ValueTuple<SceneFixedUpdateCallback, object>(callback, customData));
        }

        public void AddOneTimePreInputCallback(SceneInputCallback callback, object customData = null)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            _preInputCallbacks.Enqueue(new ValueTuple<SceneInputCallback, object>(callback, customData));
        }

        public virtual void Draw(SceneViewport viewport, SceneCamera camera, RotRect viewRect, uint renderMask)
        {
            // Upload the total game time to the shaders.
            App.Graphics.SetFloat(BuiltinShaderConstantIDs.GameTime, (float)this.Clock.Time);

            // The loop runs until the queue is empty, so a callback that enqueues another one-time
            // callback has it run in this same pass.
            while (_preDrawCallbacks.TryDequeue(out ValueTuple<SceneDrawCallback, object> preDrawCallback))
            {
                preDrawCallback.Item1(viewport, camera, this, viewRect, preDrawCallback.Item2);
            }

            BeforeDraw?.Invoke(this, new DrawEventArgs(viewport, camera, this, viewRect));

            // Advances the counter that UntilDraw tasks are created from, after BeforeDraw and
            // before any renderable is drawn.
            this._drawTasks.Increment(1, null);

            // Find all (possibly bounded) objects that need to be rendered.
            BoundedRenderables.FindIntersectsWithApproximate(viewRect, _tempRenderables, renderMask);
            // Bounded renderables come from a spatial query against the view rectangle and render
            // mask. They can be rejected by the custom culler, which also gets their position, and
            // are then grouped by RenderBucket.
            for (int i = 0; i < _tempRenderables.Count; i++)
            {
                var renderable = _tempRenderables[i].Object;

                if (this.CustomRenderCuller != null)
                {
                    if (!this.CustomRenderCuller(renderable, _tempRenderables[i].Position))
                    {
                        continue;
                    }
                }

                _renderBuckets.Add(renderable.RenderBucket, renderable);
            }
            // The temporary list is reused each frame, so it must be emptied before the next query
            // fills it.
            _tempRenderables.Clear();

            // Find all unbounded scene renderables.
            for (int i = 0; i < UnboundedRenderables.Count; i++)
            {
                // Unbounded renderables skip the spatial query, so the culler gets a null position
                // and the render layer is checked here by hand.
                var renderable = UnboundedRenderables[i];

                if (this.CustomRenderCuller != null)
                {
                    if (!this.CustomRenderCuller(renderable, null))
                    {
                        continue;
                    }
                }

                // If the renderable isn't in the current high-level render layer, ignore it.
                int bit = 1 << renderable.RenderLayer;
                // For example, RenderLayer 3 gives bit 8 (binary 1000); a renderMask of 10 (binary
                // 1010) shares that bit, so the object is kept, while a mask of 2 would skip it.
                if ((bit & renderMask) == 0)
                {
                    continue;
                }

                _renderBuckets.Add(renderable.RenderBucket, renderable);
            }

            // Buckets are drawn in the order their keys are enumerated, and objects within a
            // bucket in the order they were added.
            foreach (int renderBucket in _renderBuckets.Keys)
            {
                List<IRenderableSceneObject> renderables = _renderBuckets.GetBucket(renderBucket);

                int renderablesCount = renderables.Count;
                for (int i = 0; i < renderablesCount; i++)
                {
                    var renderable = renderables[i];
                    renderable.Draw(viewport, camera, this, viewRect);
                }
            }
            // Buckets are refilled from scratch every Draw, so they are cleared once all have been
            // drawn.
            this._renderBuckets.Clear();

            this._afterDrawTasks.Increment(1, null);
            AfterDraw?.Invoke(this, new DrawEventArgs(viewport, camera, this, viewRect));
        }

        /// <summary>
        /// Polling the clock first gives DeltaTime for this frame. FixedUpdater then receives
        /// RunFixedUpdate as its callback, so any fixed steps for this frame run before the frame's
        /// one-time callbacks and variable update.
        /// </summary>
        public virtual void Update()
        {
            this.Clock.Poll();
            this.FixedUpdater.Update(this.Clock.DeltaTime, RunFixedUpdate);

            while (_preUpdateCallbacks.TryDequeue(out ValueTuple<SceneUpdateCallback, object> preUpdateCallback))
            {
                preUpdateCallback.Item1(this, preUpdateCallback.Item2);
            }

            this.BeforeUpdate?.Invoke(this, new UpdateEventArgs(this));

            this._updateTasks.Increment(1, null);

            foreach (int updateBucket in this.Updateables.Keys)
            {
                List<IUpdateableSceneObject> updateables = this.Updateables.GetBucket(updateBucket);

                int updateablesCount = updateables.Count;
                // Each bucket is copied into a reusable array, so objects added to or removed from
                // the bucket during their own Update do not change the loop in progress.
                Util.EnsureCapacity(ref _copiedUpdateables, updateablesCount, exactSize: false);
                updateables.CopyTo(_copiedUpdateables);

                // A custom handler for a bucket replaces the per-object Update calls entirely and
                // gets the copied array with start 0 and the bucket's count.
                if (_customUpdateBucketHandlers.TryGetValue(updateBucket, out var customUpdateHandler))
                {
                    customUpdateHandler(_copiedUpdateables, 0, updateablesCount);
                }
                else
                {
                    for (int i = 0; i < updateablesCount; i++)
                    {
                        var updateable = _copiedUpdateables[i];
                        updateable.Update(this);
                    }
                }

                // Clearing the used part of the reused array drops its references, so removed
                // objects are not kept alive by the buffer.
                Array.Clear(_copiedUpdateables, 0, updateablesCount);
            }

            this._afterUpdateTasks.Increment(1, null);
            this.AfterUpdate?.Invoke(this, new UpdateEventArgs(this));
        }

        /// <summary>
        /// Follows the same steps as Update: one-time input callbacks, BeforeInput, the input
        /// counter, then each bucket through a copied array or its custom handler.
        /// </summary>
        public virtual void Input(Vector2D worldMouseLoc, SceneViewport viewport)
        {
            while (_preInputCallbacks.TryDequeue(out ValueTuple<SceneInputCallback, object> preInputCallback))
            {
                preInputCallback.Item1(worldMouseLoc, this, preInputCallback.Item2);
            }

            this.BeforeInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, this));

            this._inputTasks.Increment(1, null);

            foreach (int inputBucket in this.Inputables.Keys)
            {
                List<IInputableSceneObject> inputables = this.Inputables.GetBucket(inputBucket);

                int inputablesCount = inputables.Count;
                Util.EnsureCapacity(ref _copiedInputables, inputablesCount, exactSize: false);
                inputables.CopyTo(_copiedInputables);

                if (_customInputBucketHandlers.TryGetValue(inputBucket, out var customInputHandler))
                {
                    customInputHandler(_copiedInputables, 0, inputablesCount);
                }
                else
                {
                    for (int i = 0; i < inputablesCount; i++)
                    {
                        var inputable = _copiedInputables[i];
                        inputable.Input(worldMouseLoc, viewport, this);
                    }
                }

                Array.Clear(_copiedInputables, 0, inputablesCount);
            }

            this._afterInputTasks.Increment(1, null);
            this.AfterInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, this));
        }

        /// <summary>
        /// Passing null removes the custom handler, so the bucket falls back to calling Input,
        /// Update or FixedUpdate on each object.
        /// </summary>
        public void SetCustomUpdateBucketHandler(int bucket, CustomHandler<IUpdateableSceneObject> handler)
        {
            if (handler != null)
            {
                this._customUpdateBucketHandlers[bucket] = handler;
            }
            else
            {
                this._customUpdateBucketHandlers.Remove(bucket);
            }
        }

        public void SetCustomFixedUpdateBucketHandler(int bucket, CustomHandler<IFixedUpdateableSceneObject> handler)
        {
            if (handler != null)
            {
                this._customFixedUpdateBucketHandlers[bucket] = handler;
            }
            else
            {
                this._customFixedUpdateBucketHandlers.Remove(bucket);
            }
        }

        public void SetCustomInputBucketHandler(int bucket, CustomHandler<IInputableSceneObject> handler)
        {
            if (handler != null)
            {
                this._customInputBucketHandlers[bucket] = handler;
            }
            else
            {
                this._customInputBucketHandlers.Remove(bucket);
            }
        }

        /// <summary>
        /// Each task is created from a counter that is advanced once per matching pass, and count
        /// says how many passes are waited for.
        /// </summary>
        public Task UntilInput(int count = 1) => this._inputTasks.CreateTask(count);
        public Task UntilAfterInput(int count = 1) => this._afterInputTasks.CreateTask(count);

        public Task UntilDraw(int count = 1) => this._drawTasks.CreateTask(count);
        public Task UntilAfterDraw(int count = 1) => this._afterDrawTasks.CreateTask(count);

        public Task UntilUpdate(int count = 1) => this._updateTasks.CreateTask(count);
        public Task UntilAfterUpdate(int count = 1) => this._afterUpdateTasks.CreateTask(count);

        public Task UntilFixedUpdate(int count = 1) => this._fixedUpdateTasks.CreateTask(count);
        public Task UntilAfterFixedUpdate(int count = 1) => this._afterFixedUpdateTasks.CreateTask(count);

        [Conditional("DEBUG")]
        public void AssertOnSceneThread()
        {
        }

        /// <summary>
        /// Sends nothing until the repeater reports that an interval has passed on the messenger
        /// clock, and also sends nothing when this peer has no writers.
        /// </summary>
        protected virtual void OnSendState(object sender, EventArgs e)
        {
            if(!_networkStateRepeater.Tick(Messenger.ClockTime))
            {
                return;
            }

            if (_writeStateCallbacks.Count > 0)
            {
                // All writers append to one message through a shared writer, so one unreliable
                // message carries every owned object's state for this tick.
                using (MessageData data = MessageData.Alloc(0))
                {
                    BinaryWriter writer = data.GetWriter(true);

                    foreach (var callback in _writeStateCallbacks.Values)
                    {
                        callback(writer);
                    }

                    _stateChannel.SendMessage(data, TransmitMode.Unreliable, null);
                }
            }
        }

        protected virtual void OnReceiveState(object sender, MessageReceivedEventArgs e)
        {
            // Messages from a sender with no registered readers are ignored. Otherwise every
            // reader for that sender consumes the same BinaryReader in ascending ObjectIndex, so
            // the bytes must arrive in that same order.
            int senderID = e.Message.SenderID.Value;

            if (!_readStateCallbacks.TryGetValue(senderID, out var callbacks))
            {
                return;
            }

            BinaryReader reader = e.Message.Data.GetReader(true);

            foreach (var callback in callbacks.Values)
            {
                callback(reader);
            }
        }

        /// <summary>
        /// The world advances by exactly one fixed interval, converted to float for the physics
        /// engine.
        /// </summary>
        protected virtual void UpdatePhysics()
        {
            BeforePhysicsUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
            PhysicsWorld.Step((float)FixedUpdater.Interval);
            AfterPhysicsUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
        }

        /// <summary>
        /// The root has no parent, so its starting parent-active state is taken as true.
        /// </summary>
        protected override bool GetInitParentIsActive() => true;

        protected override SceneNode GetNewCloneableInstance()
        {
            return new SceneRoot("unnamed root", 0.016666f);
        }

        /// <summary>
        /// Called by FixedUpdater from Update, once for each fixed step it runs.
        /// </summary>
        void RunFixedUpdate()
        {
            while (_preFixedUpdateCallbacks.TryDequeue(out ValueTuple<SceneFixedUpdateCallback, object> preFixedUpdateCallback))
            {
                preFixedUpdateCallback.Item1(this.FixedUpdater, this, preFixedUpdateCallback.Item2);
            }

            this.BeforeFixedUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));

            this._fixedUpdateTasks.Increment(1, null);

            // Physics steps once, just before the first enumerated bucket whose number is at least
            // PhysicsWorldBucket. For example, with buckets 0, 5 and 10 and PhysicsWorldBucket 5,
            // bucket 0 runs, then physics, then 5 and 10. The flag stops a second step in later
            // buckets.
            bool hadUpdatedPhysics = false;
            foreach (int fixedUpdateBucket in this.FixedUpdateables.Keys)
            {
                if (!hadUpdatedPhysics && this.PhysicsWorld != null && fixedUpdateBucket >= this.PhysicsWorldBucket)
                {
                    UpdatePhysics();
                    hadUpdatedPhysics = true;
                }

                List<IFixedUpdateableSceneObject> fixedUpdateables = this.FixedUpdateables.GetBucket(fixedUpdateBucket);

                int fixedUpdateablesCount = fixedUpdateables.Count;
                // Uses the same snapshot-and-clear scheme as Update, so the bucket can change
                // while its objects are running.
                Util.EnsureCapacity(ref _copiedFixedUpdateables, fixedUpdateablesCount, exactSize: false);
                fixedUpdateables.CopyTo(_copiedFixedUpdateables);

                if (_customFixedUpdateBucketHandlers.TryGetValue(fixedUpdateBucket, out var customFixedUpdateHandler))
                {
                    customFixedUpdateHandler(_copiedFixedUpdateables, 0, fixedUpdateablesCount);
                }
                else
                {
                    for (int i = 0; i < fixedUpdateablesCount; i++)
                    {
                        var fixedUpdateable = _copiedFixedUpdateables[i];
                        fixedUpdateable.FixedUpdate(this.FixedUpdater, this);
                    }
                }

                Array.Clear(_copiedFixedUpdateables, 0, fixedUpdateablesCount);
            }

            // If no bucket reached the physics bucket, the physics update runs after all fixed updates.
            if (!hadUpdatedPhysics && this.PhysicsWorld != null)
            {
                // For example, with PhysicsWorldBucket 20 and buckets 0 to 10, the step falls
                // through to here and runs after every fixed update, or it runs alone when there
                // are no buckets.
                UpdatePhysics();
            }

            this._afterFixedUpdateTasks.Increment(1, null);
            this.AfterFixedUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
        }
    }
}
