using Halfling.Audio;
using Halfling.Developer.Profiling;
using Halfling.Graphics;
using Halfling.Math;
using Halfling.Network;
using Halfling.Serialization.Binary;
using Halfling.Timing;
using FarseerPhysics.Dynamics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DotNetUtils;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using System.Linq;
using Halfling.Storage;
using System.Collections;
using BrarevoCoreX;
using Halfling.Tween;
using Halfling.GameLoop;
using System.Runtime.CompilerServices;

namespace Halfling.Scene.Dim2
{
    public partial class SceneRoot : SceneNode
    {
        #region Events

        /// <summary>
        /// This event is raised before this root is tasked to draw
        /// </summary>
        public event EventHandler<DrawEventArgs> BeforeDraw;

        /// <summary>
        /// This event is raised after this root is tasked to draw
        /// </summary>
        public event EventHandler<DrawEventArgs> AfterDraw;

        /// <summary>
        /// This event is raised before this root updates itself
        /// </summary>
        public event EventHandler<UpdateEventArgs> BeforeUpdate;

        /// <summary>
        /// This event is raised after this root updates itself
        /// </summary>
        public event EventHandler<UpdateEventArgs> AfterUpdate;

        /// <summary>
        /// This event is raised before this root does its fixed updates
        /// </summary>
        public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate;

        /// <summary>
        /// This event is raised after this root does its fixed updates
        /// </summary>
        public event EventHandler<FixedUpdateEventArgs> AfterFixedUpdate;

        /// <summary>
        /// This event is raised before this root updates its physics world
        /// </summary>
        public event EventHandler<FixedUpdateEventArgs> BeforePhysicsUpdate;

        /// <summary>
        /// This event is raised after this root updates its physics world
        /// </summary>
        public event EventHandler<FixedUpdateEventArgs> AfterPhysicsUpdate;

        /// <summary>
        /// This event is raised before this root does its input updates
        /// </summary>
        public event EventHandler<InputEventArgs> BeforeInput;

        /// <summary>
        /// This event is raised after this root does its input updates
        /// </summary>
        public event EventHandler<InputEventArgs> AfterInput;

        /// <summary>
        /// This event is raised after this root has fully initialized its networking system.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingInitialized;

        #endregion Events

        #region Fields

        protected DualSortedList<int, IRenderableSceneObject> _renderBuckets = new DualSortedList<int, IRenderableSceneObject>(sort: true);
        protected DualSortedList<int, IUpdateableSceneObject> Updateables = new DualSortedList<int, IUpdateableSceneObject>(sort: false);
        protected DualSortedList<int, IFixedUpdateableSceneObject> FixedUpdateables = new DualSortedList<int, IFixedUpdateableSceneObject>(sort: false);
        protected DualSortedList<int, IInputableSceneObject> Inputables = new DualSortedList<int, IInputableSceneObject>(sort: false);

        protected UniformGridBoundsModel<IRenderableSceneObject> BoundedRenderables;
        protected List<IRenderableSceneObject> UnboundedRenderables = new List<IRenderableSceneObject>();

        protected List<Geo<IRenderableSceneObject, Rect>> _tempRenderables = new List<Geo<IRenderableSceneObject, Rect>>();
        protected IRenderableSceneObject[] _copiedRenderables;
        protected IUpdateableSceneObject[] _copiedUpdateables;
        protected IFixedUpdateableSceneObject[] _copiedFixedUpdateables;
        protected IInputableSceneObject[] _copiedInputables;

        protected Dictionary<int, CustomHandler<IUpdateableSceneObject>> _customUpdateBucketHandlers = new Dictionary<int, CustomHandler<IUpdateableSceneObject>>();
        protected Dictionary<int, CustomHandler<IFixedUpdateableSceneObject>> _customFixedUpdateBucketHandlers = new Dictionary<int, CustomHandler<IFixedUpdateableSceneObject>>();
        protected Dictionary<int, CustomHandler<IInputableSceneObject>> _customInputBucketHandlers = new Dictionary<int, CustomHandler<IInputableSceneObject>>();

        protected Repeater _networkStateRepeater = new Repeater(new Time(1.0 / 15.0), new Time(1.0 / 15.0)); //15 Hz
        protected IChannel _stateChannel;
        protected SortedDictionary<MessengerID, SortedDictionary<int, ReadStateCallback>> _readStateCallbacks = new SortedDictionary<MessengerID, SortedDictionary<int, ReadStateCallback>>();
        protected SortedDictionary<int, WriteStateCallback> _writeStateCallbacks = new SortedDictionary<int, WriteStateCallback>();
        protected Dictionary<ObjectID, object> _objectsByID = new Dictionary<ObjectID, object>();

        protected Queue<(SceneDrawCallback, object)> _preDrawCallbacks = new Queue<(SceneDrawCallback, object)>();
        protected Queue<(SceneDrawCallback, object)> _postDrawCallbacks = new Queue<(SceneDrawCallback, object)>();

        protected Queue<(SceneUpdateCallback, object)> _preUpdateCallbacks = new Queue<(SceneUpdateCallback, object)>();
        protected Queue<(SceneUpdateCallback, object)> _postUpdateCallbacks = new Queue<(SceneUpdateCallback, object)>();

        protected Queue<(SceneFixedUpdateCallback, object)> _preFixedUpdateCallbacks = new Queue<(SceneFixedUpdateCallback, object)>();
        protected Queue<(SceneFixedUpdateCallback, object)> _postFixedUpdateCallbacks = new Queue<(SceneFixedUpdateCallback, object)>();

        protected Queue<(SceneInputCallback, object)> _preInputCallbacks = new Queue<(SceneInputCallback, object)>();
        protected Queue<(SceneInputCallback, object)> _postInputCallbacks = new Queue<(SceneInputCallback, object)>();

        protected Semaphore _inputTasks = new Semaphore();
        protected Semaphore _afterInputTasks = new Semaphore();

        protected Semaphore _drawTasks = new Semaphore();
        protected Semaphore _afterDrawTasks = new Semaphore();

        protected Semaphore _updateTasks = new Semaphore();
        protected Semaphore _afterUpdateTasks = new Semaphore();

        protected Semaphore _fixedUpdateTasks = new Semaphore();
        protected Semaphore _afterFixedUpdateTasks = new Semaphore();

        #endregion Fields

        #region Properties

        /// <summary>
        /// This SceneRoot should not have a parent.
        /// </summary>
        public override SceneNode Parent { get => null; set => throw new InvalidOperationException("Setting the OTParentNode of a SceneRoot is not allowed."); }

        /// <summary>
        /// A SceneRoot's activity depends only on itself.
        /// </summary>
        public override bool IsActive => SelfActive;

        /// <summary>
        /// Gets/sets the clock that governs time for this scene.
        /// </summary>
        public ScaledClock Clock { get; set; }

        /// <summary>
        /// The FixedUpdater that drives the scene's fixed updates and physics processing.
        /// </summary>
        public FixedUpdater FixedUpdater { get; }

        /// <summary>
        /// Gets/sets the physics world for this scene.
        /// </summary>
        public World PhysicsWorld { get; set; }

        /// <summary>
        /// The FixedUpdateable bucket whose FixedUpdate() calls intersperse the physics updates.
        /// </summary>
        public int PhysicsWorldBucket { get; set; }

        /// <summary>
        /// Gets/sets the default audio group that nodes added to this one should have.
        /// </summary>
        public AudioGroup DefaultAudioGroup { get; set; }

        /// <summary>
        /// The Messenger used to access networking.
        /// </summary>
        public Messenger Messenger { get; private set; }

        /// <summary>
        /// If not null, this can be used to modify the culling of certain scene objects.
        /// </summary>
        public Func<IRenderableSceneObject, Rect?, bool> CustomRenderCuller { get; set; }

        /// <summary>
        /// The interval at which state updates are sent.
        /// </summary>
        public Time NetworkStateInterval
        {
            get => _networkStateRepeater.RepeatInterval;
            set
            {
                _networkStateRepeater.InitialInterval = value;
                _networkStateRepeater.RepeatInterval = value;
            }
        }

        /// <summary>
        /// Incoming and outgoing RPC messages.
        /// </summary>
        public ChannelObjectIDSplitter RpcObjectsSplitter { get; private set; }

        /// <summary>
        /// True if this root is the server.
        /// </summary>
        public bool IsServer { get; private set; }

        #endregion Properties

        /// <summary>
        /// Call this and then call <see cref="Messenger.Host(string, ushort, string)"/> or <see cref="Messenger.Join(string, ushort, string)"/>
        /// to activate the rest of the networking system.
        /// </summary>
        public void InitializeNetworking(Messenger messenger, IChannel rpcChannel, IChannel stateChannel, BinarySerializer rpcSerializer, bool isServer)
        {
            if (null == messenger) throw new ArgumentNullException(nameof(messenger));
            if (null == rpcChannel) throw new ArgumentNullException(nameof(rpcChannel));
            if (null == stateChannel) throw new ArgumentNullException(nameof(stateChannel));
            if (null == rpcSerializer) throw new ArgumentNullException(nameof(rpcSerializer));
            AssertOnSceneThread();

            Messenger = messenger;
            RpcObjectsSplitter = new ChannelObjectIDSplitter(rpcChannel, AliasSize.Bits16);
            if (isServer)
                _stateChannel = new ChannelReflector(stateChannel, true, true);
            else
                _stateChannel = stateChannel;
            RpcSerializer = rpcSerializer;
            IsServer = isServer;

            Messenger.BeforeSendMessages += OnSendState;
            _stateChannel.MessageReceived += OnReceiveState;

            NetworkingInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Causes the specified callback to be fired when the scene is being drawn.
        /// The callback will only be called once and of course will be called on the scene thread.
        /// </summary>
        public void AddOneTimePreDrawCallback(SceneDrawCallback callback, object customData = null)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            _preDrawCallbacks.Enqueue((callback, customData));
        }

        /// <summary>
        /// Causes the specified callback to be fired after the scene has been drawn.
        /// The callback will only be called once and of course will be called on the scene thread.
        /// </summary>
        public void AddOneTimePostDrawCallback(SceneDrawCallback callback, object customData = null)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            _postDrawCallbacks.Enqueue((callback, customData));
        }

        /// <summary>
        /// Causes the specified callback to be fired when the scene updates before all user tasks.
        /// The callback will only be called once and of course will be called on the scene thread.
        /// </summary>
        public void AddOneTimePreUpdateCallback(SceneUpdateCallback callback, object customData = null)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            _preUpdateCallbacks.Enqueue((callback, customData));
        }

        /// <summary>
        /// Causes the specified callback to be fired when the scene updates after all user tasks.
        /// The callback will only be called once and of course will be called on the scene thread.
        /// </summary>
        public void AddOneTimePostUpdateCallback(SceneUpdateCallback callback, object customData = null)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            _postUpdateCallbacks.Enqueue((callback, customData));
        }

        /// <summary>
        /// Causes the specified callback to be fired when the scene does fixed updates before all user tasks.
        /// The callback will only be called once and of course will be called on the scene thread.
        /// </summary>
        public void AddOneTimePreFixedUpdateCallback(SceneFixedUpdateCallback callback, object customData = null)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            _preFixedUpdateCallbacks.Enqueue((callback, customData));
        }

        /// <summary>
        /// Causes the specified callback to be fired when the scene does fixed updates after all user tasks.
        /// The callback will only be called once and of course will be called on the scene thread.
        /// </summary>
        public void AddOneTimePostFixedUpdateCallback(SceneFixedUpdateCallback callback, object customData = null)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            _postFixedUpdateCallbacks.Enqueue((callback, customData));
        }

        /// <summary>
        /// Causes the specified callback to be fired before the scene handles input.
        /// The callback will only be called once and of course will be called on the scene thread.
        /// </summary>
        public void AddOneTimePreInputCallback(SceneInputCallback callback, object customData = null)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            _preInputCallbacks.Enqueue((callback, customData));
        }

        /// <summary>
        /// Causes the specified callback to be fired after the scene has handled input.
        /// The callback will only be called once and of course will be called on the scene thread.
        /// </summary>
        public void AddOneTimePostInputCallback(SceneInputCallback callback, object customData = null)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            _postInputCallbacks.Enqueue((callback, customData));
        }

        /// <summary>
        /// Starts this scene drawing.
        /// </summary>
        public virtual void Draw(SceneViewport viewport, SceneCamera camera, RotRect viewRect, uint renderMask)
        {
            AssertOnSceneThread();
            App.Graphics.SetFloat(BuiltinShaderConstantIDs.GameTime, (float)Clock.Time);

            Profiler.BeginSample("pre-draw callbacks");
            while (_preDrawCallbacks.TryDequeue(out var t))
            {
                t.Item1(viewport, camera, this, viewRect, t.Item2);
            }
            Profiler.EndSample();

            Profiler.BeginSample("before draw events");
            BeforeDraw?.Invoke(this, new DrawEventArgs(viewport, camera, this, viewRect));
            Profiler.EndSample();

            Profiler.BeginSample("before draw tasks");
            _drawTasks.Value++;
            Profiler.EndSample();

            Profiler.BeginSample("cull objects");
            BoundedRenderables.FindIntersectsWithApproximate(viewRect, _tempRenderables, renderMask);
            for (int i = 0; i < _tempRenderables.Count; i++)
            {
                var o = _tempRenderables[i].Object;
                if (null == this.CustomRenderCuller || this.CustomRenderCuller(o, _tempRenderables[i].Position))
                    _renderBuckets.Add(o.RenderBucket, o);
            }
            _tempRenderables.Clear();
            Profiler.EndSample();

            for (int i = 0; i < UnboundedRenderables.Count; i++)
            {
                var o = UnboundedRenderables[i];
                if (null == this.CustomRenderCuller || this.CustomRenderCuller(o, null))
                {
                    if ((1 << o.RenderLayer & (int)renderMask) != 0)
                        _renderBuckets.Add(o.RenderBucket, o);
                }
            }

            Profiler.BeginSample("draw objects");
            foreach (var bucket in _renderBuckets.Keys)
            {
                if (RenderBucketNames.TryGetValue(bucket, out var bucketName))
                    Profiler.BeginSample("bucket #" + bucket + " \"" + bucketName + "\"");
                else
                    Profiler.BeginSample("bucket #" + bucket);
                DrawForBucket(viewport, camera, viewRect, bucket);
                Profiler.EndSample();
            }
            Profiler.EndSample();
            _renderBuckets.Clear();

            Profiler.BeginSample("after draw events");
            _afterDrawTasks.Value++;
            Profiler.EndSample();

            Profiler.BeginSample("after draw tasks");
            AfterDraw?.Invoke(this, new DrawEventArgs(viewport, camera, this, viewRect));
            Profiler.EndSample();

            Profiler.BeginSample("post-draw callbacks");
            while (_postDrawCallbacks.TryDequeue(out var t))
            {
                t.Item1(viewport, camera, this, viewRect, t.Item2);
            }
            Profiler.EndSample();
        }

        /// <summary>
        /// Causes this scene to poll the clock and then perform "fixed update" iterations in which physics collisions are resolved.
        /// </summary>
        public virtual void Update()
        {
            AssertOnSceneThread();
            Profiler.BeginSample("SceneRoot.Update");

            Clock.Poll();
            DoFixedUpdates();

            Profiler.BeginSample("pre-update callbacks");
            while (_preUpdateCallbacks.TryDequeue(out var t))
            {
                t.Item1(this, t.Item2);
            }
            Profiler.EndSample();

            Profiler.BeginSample("before update events");
            BeforeUpdate?.Invoke(this, new UpdateEventArgs(this));
            Profiler.EndSample();

            Profiler.BeginSample("before update tasks");
            _updateTasks.Value++;
            Profiler.EndSample();

            Profiler.BeginSample("update objects");
            foreach (var bucket in Updateables.Keys)
            {
                if (UpdateBucketNames.TryGetValue(bucket, out var bucketName))
                    Profiler.BeginSample("bucket #" + bucket + " \"" + bucketName + "\"");
                else
                    Profiler.BeginSample("bucket #" + bucket);
                UpdateForBucket(bucket);
                Profiler.EndSample();
            }
            Profiler.EndSample();

            Profiler.BeginSample("after update events");
            _afterUpdateTasks.Value++;
            Profiler.EndSample();

            Profiler.BeginSample("after update tasks");
            AfterUpdate?.Invoke(this, new UpdateEventArgs(this));
            Profiler.EndSample();

            Profiler.BeginSample("post-update callbacks");
            while (_postUpdateCallbacks.TryDequeue(out var t))
            {
                t.Item1(this, t.Item2);
            }
            Profiler.EndSample();

            Profiler.EndSample();
        }

        public virtual void Input(Vector2D worldMouseLoc, SceneViewport viewport)
        {
            AssertOnSceneThread();
            Profiler.BeginSample("SceneRoot.Input");

            Profiler.BeginSample("pre-input callbacks");
            while (_preInputCallbacks.TryDequeue(out var t))
            {
                t.Item1(worldMouseLoc, this, t.Item2);
            }
            Profiler.EndSample();

            Profiler.BeginSample("before input events");
            BeforeInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, this));
            Profiler.EndSample();

            Profiler.BeginSample("before input tasks");
            _inputTasks.Value++;
            Profiler.EndSample();

            Profiler.BeginSample("input objects");
            foreach (var bucket in Inputables.Keys)
            {
                if (InputBucketNames.TryGetValue(bucket, out var bucketName))
                    Profiler.BeginSample("bucket #" + bucket + " \"" + bucketName + "\"");
                else
                    Profiler.BeginSample("bucket #" + bucket);
                InputForBucket(worldMouseLoc, viewport, bucket);
                Profiler.EndSample();
            }
            Profiler.EndSample();

            Profiler.BeginSample("after input events");
            _afterInputTasks.Value++;
            Profiler.EndSample();

            Profiler.BeginSample("after input tasks");
            AfterInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, this));
            Profiler.EndSample();

            Profiler.BeginSample("post-input callbacks");
            while (_postInputCallbacks.TryDequeue(out var t))
            {
                t.Item1(worldMouseLoc, this, t.Item2);
            }
            Profiler.EndSample();

            Profiler.EndSample();
        }

        protected virtual void DrawForBucket(SceneViewport viewport, SceneCamera camera, RotRect viewRect, int bucket)
        {
            var l = _renderBuckets.GetBucket(bucket);
            l.Sort((o1, o2) => RuntimeHelpers.GetHashCode(o1) - RuntimeHelpers.GetHashCode(o2));
            int count = l.Count;
            for (int i = 0; i < count; i++)
                l[i].Draw(viewport, camera, this, viewRect);
        }

        protected virtual void UpdateForBucket(int bucket)
        {
            var l = Updateables.GetBucket(bucket);
            int count = l.Count;
            Util.EnsureCapacity(ref _copiedUpdateables, count, false);
            l.CopyTo(_copiedUpdateables);

            if (_customUpdateBucketHandlers.TryGetValue(bucket, out var customHandler))
            {
                customHandler(_copiedUpdateables, 0, count);
            }
            else
            {
                for (int i = 0; i < count; i++)
                    _copiedUpdateables[i].Update(this);
            }

            Array.Clear(_copiedUpdateables, 0, count);
        }

        protected virtual void InputForBucket(Vector2D worldMouseLoc, SceneViewport viewport, int bucket)
        {
            var l = Inputables.GetBucket(bucket);
            int count = l.Count;
            Util.EnsureCapacity(ref _copiedInputables, count, false);
            l.CopyTo(_copiedInputables);

            if (_customInputBucketHandlers.TryGetValue(bucket, out var customHandler))
            {
                customHandler(_copiedInputables, 0, count);
            }
            else
            {
                for (int i = 0; i < count; i++)
                    _copiedInputables[i].Input(worldMouseLoc, viewport, this);
            }

            Array.Clear(_copiedInputables, 0, count);
        }

        public void SetCustomUpdateBucketHandler(int bucket, CustomHandler<IUpdateableSceneObject> handler)
        {
            AssertOnSceneThread();
            if (null != handler)
                _customUpdateBucketHandlers[bucket] = handler;
            else
                _customUpdateBucketHandlers.Remove(bucket);
        }

        public void SetCustomFixedUpdateBucketHandler(int bucket, CustomHandler<IFixedUpdateableSceneObject> handler)
        {
            AssertOnSceneThread();
            if (null != handler)
                _customFixedUpdateBucketHandlers[bucket] = handler;
            else
                _customFixedUpdateBucketHandlers.Remove(bucket);
        }

        public void SetCustomInputBucketHandler(int bucket, CustomHandler<IInputableSceneObject> handler)
        {
            AssertOnSceneThread();
            if (null != handler)
                _customInputBucketHandlers[bucket] = handler;
            else
                _customInputBucketHandlers.Remove(bucket);
        }

        protected virtual void DoFixedUpdates()
        {
            FixedUpdater.Update(Clock.DeltaTime, FixedUpdate);
        }

        protected virtual void FixedUpdate()
        {
            Profiler.BeginSample("pre-fixed update callbacks");
            bool updatedPhysics = false;
            while (_preFixedUpdateCallbacks.TryDequeue(out var t))
            {
                t.Item1(FixedUpdater, this, t.Item2);
            }
            Profiler.EndSample();

            Profiler.BeginSample("before fixed update events");
            BeforeFixedUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
            Profiler.EndSample();

            Profiler.BeginSample("before fixed update tasks");
            _fixedUpdateTasks.Value++;
            Profiler.EndSample();

            Profiler.BeginSample("fixed update", new Color(1, 0.5f, 0));
            foreach (var bucket in FixedUpdateables.Keys)
            {
                if (!updatedPhysics && PhysicsWorld != null && bucket >= PhysicsWorldBucket)
                {
                    UpdatePhysics();
                    updatedPhysics = true;
                }

                //Because FixedUpdateables can change while this is running,
                // in case a bucket is removed, we need to check the existence of the bucket each loop iteration
                if (!FixedUpdateables.ContainsKey(bucket))
                    continue;

                if (FixedUpdateBucketNames.TryGetValue(bucket, out var bucketName))
                    Profiler.BeginSample("bucket #" + bucket + " \"" + bucketName + "\"");
                else
                    Profiler.BeginSample("bucket #" + bucket);
                FixedUpdateForBucket(bucket);
                Profiler.EndSample();
            }
            if (!updatedPhysics && PhysicsWorld != null)
                UpdatePhysics();
            Profiler.EndSample();

            Profiler.BeginSample("after fixed update events");
            _afterFixedUpdateTasks.Value++;
            Profiler.EndSample();

            Profiler.BeginSample("after fixed update tasks");
            AfterFixedUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
            Profiler.EndSample();

            Profiler.BeginSample("post-fixed update callbacks");
            while (_postFixedUpdateCallbacks.TryDequeue(out var t))
            {
                t.Item1(FixedUpdater, this, t.Item2);
            }
            Profiler.EndSample();
        }

        protected virtual void FixedUpdateForBucket(int bucket)
        {
            var l = FixedUpdateables.GetBucket(bucket);
            int count = l.Count;
            Util.EnsureCapacity(ref _copiedFixedUpdateables, count, false);
            l.CopyTo(_copiedFixedUpdateables);

            if (_customFixedUpdateBucketHandlers.TryGetValue(bucket, out var customHandler))
            {
                customHandler(_copiedFixedUpdateables, 0, count);
            }
            else
            {
                for (int i = 0; i < count; i++)
                    _copiedFixedUpdateables[i].FixedUpdate(FixedUpdater, this);
            }

            Array.Clear(_copiedFixedUpdateables, 0, count);
        }

        protected virtual void OnSendState(object sender, EventArgs e)
        {
            if (!_networkStateRepeater.Tick(Messenger.ClockTime))
                return;

            if (_writeStateCallbacks.Count > 0)
            {
                using (var msg = MessageData.Alloc(0))
                {
                    var writer = msg.GetWriter(true);
                    foreach (var (objectIndex, writeCb) in _writeStateCallbacks)
                    {
                        writer.Write(objectIndex);

                        using (var stateMsg = MessageData.Alloc(0))
                        {
                            writeCb(stateMsg.GetWriter(setToBeginning: true));
                            writer.Write(stateMsg.Length);
                            writer.Write(stateMsg.GetStream(setToBeginning: true).GetBuffer(), 0, stateMsg.Length);
                        }
                    }

                    _stateChannel.SendMessage(msg, TransmitMode.Unreliable, 0, null);
                }
            }
        }

        protected virtual void OnReceiveState(object sender, MessageReceivedEventArgs e)
        {
            var senderID = e.Message.SenderID.Value;
            if (!_readStateCallbacks.TryGetValue(senderID, out var readers))
                return;
            var reader = e.Message.Data.GetReader(setToBeginning: true);
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                int rmtObjectIndex = reader.ReadInt32();

                int rmtBytes = reader.ReadInt32();
                long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
                if (rmtBytes < 0 || rmtBytes > remainingBytes)
                    throw new InvalidOperationException($"Expected between 0 and {remainingBytes} bytes of state but received a length of {rmtBytes} bytes.");
                if (!readers.TryGetValue(rmtObjectIndex, out var readCb))
                {
                    reader.BaseStream.Position += rmtBytes;
                    continue;
                }
                using (var stateMsg = MessageData.Alloc(reader.BaseStream, rmtBytes))
                {
                    readCb(stateMsg.GetReader(setToBeginning: true));
                    long pos = stateMsg.GetStream(setToBeginning: false).Position;
                    if (pos < stateMsg.Length)
                        throw new InvalidOperationException($"Expected to read {stateMsg.Length} bytes but only read {pos} bytes.");
                }
            }
        }

        /// <summary>
        /// Adds the specified state-reading callback to this scene.
        /// </summary>
        /// <param name="callback">The method that will read the object's state.</param>
        public void AddStateReader(ObjectID objectID, ReadStateCallback callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            AssertOnSceneThread();

            if (Messenger.UniqueID != objectID.OwnerID)
            {
                if (!_readStateCallbacks.TryGetValue(objectID.OwnerID, out var map))
                    _readStateCallbacks.Add(objectID.OwnerID, map = new SortedDictionary<int, ReadStateCallback>());
                map.Add(objectID.ObjectIndex, callback);
            }
        }

        /// <summary>
        /// Removes the specified state-reading callback from this scene.
        /// </summary>
        public void RemoveStateReader(ObjectID objectID)
        {
            AssertOnSceneThread();

            if (Messenger.UniqueID != objectID.OwnerID)
            {
                var map = _readStateCallbacks[objectID.OwnerID];
                if (!map.Remove(objectID.ObjectIndex))
                    throw new InvalidOperationException("The specified objectID was not registered.");
                if (map.Count == 0)
                    _readStateCallbacks.Remove(objectID.OwnerID);
            }
        }

        /// <summary>
        /// Adds the specified state-writing callback to this scene.
        /// </summary>
        /// <param name="callback">The method that will write the object's state.</param>
        public void AddStateWriter(ObjectID objectID, WriteStateCallback callback)
        {
            if (null == callback) throw new ArgumentNullException(nameof(callback));
            AssertOnSceneThread();

            if (Messenger.UniqueID == objectID.OwnerID)
            {
                _writeStateCallbacks.Add(objectID.ObjectIndex, callback);
            }
        }

        /// <summary>
        /// Removes the specified state-writing callback from this scene.
        /// </summary>
        public void RemoveStateWriter(ObjectID objectID)
        {
            AssertOnSceneThread();

            if (Messenger.UniqueID == objectID.OwnerID)
            {
                if (!_writeStateCallbacks.Remove(objectID.ObjectIndex))
                    throw new InvalidOperationException("The specified objectID was not registered.");
            }
        }

        public void RegisterObjectID(ObjectID id, object obj)
        {
            if (null == obj) throw new ArgumentNullException(nameof(obj));
            AssertOnSceneThread();

            _objectsByID.Add(id, obj);
        }

        public void UnregisterObjectID(ObjectID id)
        {
            AssertOnSceneThread();

            if (!_objectsByID.Remove(id))
                throw new InvalidOperationException($"The specified object ID '{id}' was not registered and so could not be removed.");
        }

        public object GetObjectByID(ObjectID id)
        {
            return _objectsByID[id];
        }

        public T GetObjectByID<T>(ObjectID id)
        {
            var obj = _objectsByID[id];
            if (obj is T t) return t;
            throw new InvalidOperationException($"Expected to retrieve object of type '{typeof(T)}' but found object of type '{obj.GetType()}");
        }

        public bool ContainsObjectWithID(ObjectID id)
        {
            return _objectsByID.ContainsKey(id);
        }

        public bool TryGetObjectByID(ObjectID id, out object obj)
        {
            return _objectsByID.TryGetValue(id, out obj);
        }

        public bool TryGetObjectByID<T>(ObjectID id, out T obj)
        {
            if (_objectsByID.TryGetValue(id, out var objRaw))
            {
                if (objRaw is T t) { obj = t; return true; }
                else throw new InvalidOperationException($"Expected to retrieve object of type '{typeof(T)}' but found object of type '{objRaw.GetType()}");
            }
            obj = default(T);
            return false;
        }

        /// <summary>
        /// Call this to order this SceneRoot to update its physics simulation.
        /// </summary>
        protected virtual void UpdatePhysics()
        {
            BeforePhysicsUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
            Profiler.BeginSample("physics");
            PhysicsWorld.Step((float)FixedUpdater.Interval);
            Profiler.EndSample();
            AfterPhysicsUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
        }

        /// <summary>
        /// Returns a task that waits for input.
        /// </summary>
        public Task UntilInput(int count = 1) => _inputTasks.UntilDelta(count);

        /// <summary>
        /// Returns a task that waits after input.
        /// </summary>
        public Task UntilAfterInput(int count = 1) => _afterInputTasks.UntilDelta(count);

        /// <summary>
        /// Returns a task that waits for drawing.
        /// </summary>
        public Task UntilDraw(int count = 1) => _drawTasks.UntilDelta(count);


        /// <summary>
        /// Returns a task that waits after drawing.
        /// </summary>
        public Task UntilAfterDraw(int count = 1) => _afterDrawTasks.UntilDelta(count);

        /// <summary>
        /// Returns a task that waits for updating.
        /// </summary>
        public Task UntilUpdate(int count = 1) => _updateTasks.UntilDelta(count);

        /// <summary>
        /// Returns a task that waits after updating.
        /// </summary>
        public Task UntilAfterUpdate(int count = 1) => _afterUpdateTasks.UntilDelta(count);

        /// <summary>
        /// Returns a task that waits for fixed updating.
        /// </summary>
        public Task UntilFixedUpdate(int count = 1) => _fixedUpdateTasks.UntilDelta(count);

        public Task UntilAfterFixedUpdate(int count = 1) => _afterFixedUpdateTasks.UntilDelta(count);

        [Conditional("DEBUG")]
        public void AssertOnSceneThread()
        {
            System.Diagnostics.Debug.Assert(SceneThread == null || Thread.CurrentThread == SceneThread);
        }

        protected override bool GetInitParentIsActive()
        {
            return true;
        }

        protected override SceneNode GetNewCloneableInstance()
        {
            return new SceneRoot("unnamed root", 0.016666f);
        }
    }
}
