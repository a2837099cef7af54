using FarseerPhysics.Dynamics;
using Halfling.Audio;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Network;
using Halfling.Serialization.Binary;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// First node in the scene hierarchy. Every other node either is a child of this or is nested within a chain of children that ultimately leads here.
	/// </summary>
	public partial class SceneRoot : SceneNode
	{
		/// <summary>
		/// Occurs before this scene draws any layers.
		/// </summary>
		public event EventHandler<DrawEventArgs> BeforeDraw;
		/// <summary>
		/// Occurs after this scene is finished drawing.
		/// </summary>
		public event EventHandler<DrawEventArgs> AfterDraw;
		/// <summary>
		/// Occurs before this scene updates its objects.
		/// </summary>
		public event EventHandler<UpdateEventArgs> BeforeUpdate;
		/// <summary>
		/// Occurs after this scene updates its objects.
		/// </summary>
		public event EventHandler<UpdateEventArgs> AfterUpdate;
		/// <summary>
		/// Occurs before this scene updates its objects with a fixed delta-time.
		/// </summary>
		public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate;
		/// <summary>
		/// Occurs after this scene updates its objects with a fixed delta-time.
		/// </summary>
		public event EventHandler<FixedUpdateEventArgs> AfterFixedUpdate;
		/// <summary>
		/// Occurs before this scene updates the physics world.
		/// </summary>
		public event EventHandler<FixedUpdateEventArgs> BeforePhysicsUpdate;
		/// <summary>
		/// Occurs after this scene updates the physics world.
		/// </summary>
		public event EventHandler<FixedUpdateEventArgs> AfterPhysicsUpdate;
		/// <summary>
		/// Occurs before this scene updates its objects responding to input.
		/// </summary>
		public event EventHandler<InputEventArgs> BeforeInput;
		/// <summary>
		/// Occurs after this scene updates its objects responding to input.
		/// </summary>
		public event EventHandler<InputEventArgs> AfterInput;
		/// <summary>
		/// Occurs after this scene has been fully initialized for networking. 
		/// <seealso cref="InitializeNetworking(Messenger, IChannel, IChannel, BinarySerializer, bool)"/>
		/// </summary>
		public event EventHandler<EventArgs> NetworkingInitialized;

		/// <summary>
		/// This must always be null for the SceneRoot
		/// </summary>
		public override SceneNode Parent { get { return null; } set { throw new InvalidOperationException("Setting the OTParentNode of a SceneRoot is not allowed."); } }
		/// <summary>
		/// For the SceneRoot this is the same as SelfActive
		/// </summary>
		public override bool IsActive { get { return SelfActive; } }

		/// <summary>
		/// The clock that relates game time and real time for this scene.
		/// </summary>
		public ScaledClock Clock { get; set; }

		/// <summary>
		/// The fixed updater that properly handles fixed-time updates for 'this'
		/// </summary>
		public FixedUpdater FixedUpdater { get; }

		/// <summary>
		/// The physics world that objects in this scene will interact with.
		/// </summary>
		public World PhysicsWorld { get; set; }
		public int PhysicsWorldBucket { get; set; }

		/// <summary>
		/// The default AudioGroup that most (or all) objects in this scene will use.
		/// </summary>
		public AudioGroup DefaultAudioGroup { get; set; }

		/// <summary>
		/// The object used to manage network message receiving and sending for this scene.
		/// <seealso cref="InitializeNetworking(Messenger, IChannel, IChannel, BinarySerializer, bool)"/>
		/// </summary>
		public Messenger Messenger { get; private set; }
		public Time NetworkStateInterval { get { return _networkStateRepeater.RepeatInterval; } set { _networkStateRepeater.InitialInterval = value; _networkStateRepeater.RepeatInterval = value; } }

		/// <summary>
		/// This is the channel to which RPC objects and ObjectIDs can be registered.
		/// <seealso cref="InitializeNetworking(Messenger, IChannel, IChannel, BinarySerializer, bool)"/>
		/// </summary>
		public ChannelObjectIDSplitter RpcObjectsSplitter { get; private set; }

		/// <summary>
		/// Whether or not this scene acts as the server in multiplayer.
		/// </summary>
		public bool IsServer { get; private set; }

		/// <summary>
		/// Setup multiplayer functionality for this scene with the given RPC and state channels. This must be called
		/// before any objects are added to the scene that will need to send or receive data over the network.
		/// </summary>
		public void InitializeNetworking(Messenger messenger, IChannel rpcChannel, IChannel stateChannel, BinarySerializer rpcSerializer, bool isServer)
		{
			if (messenger == null) { throw new ArgumentNullException(nameof(messenger)); }
			if (rpcChannel == null) { throw new ArgumentNullException(nameof(rpcChannel)); }
			if (stateChannel == null) { throw new ArgumentNullException(nameof(stateChannel)); }
			if (rpcSerializer == null) { throw new ArgumentNullException(nameof(rpcSerializer)); }
			Messenger = messenger;
			RpcObjectsSplitter = new ChannelObjectIDSplitter(rpcChannel, AliasSize.Bits16);
			if (isServer)
			{
				_stateChannel = new ChannelReflector(stateChannel, forwardToSenders: true, loopback: true);
			}
			else
			{
				_stateChannel = stateChannel;
			}
			RpcSerializer = rpcSerializer;
			IsServer = isServer;
			Messenger.BeforeSendMessages += OnSendState;
			_stateChannel.MessageReceived += OnReceiveState;
			NetworkingInitialized?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Registers a callback that deals with unreliable data originating from the same sender identified by the given objectID (defined on the sender).
		/// <seealso cref="ObjectID"/>
		/// </summary>
		public void AddStateReader(ObjectID objectID, ReadStateCallback callback)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			if (Messenger.UniqueID != objectID.OwnerID)//if we are the sender, then our callback is already available locally, no need to forward-declare on the channel
			{
				SortedDictionary<int, ReadStateCallback> callbacks;
				if (!_readStateCallbacks.TryGetValue(objectID.OwnerID, out callbacks))
				{
					_readStateCallbacks.Add(objectID.OwnerID, callbacks = new SortedDictionary<int, ReadStateCallback>());
				}
				callbacks.Add(objectID.ObjectIndex, callback);
			}
		}

		/// <summary>
		/// Unregisters a callback that deals with unreliable data originating from the same sender identified by the given objectID (defined on the sender).
		/// <seealso cref="ObjectID"/>
		/// </summary>
		public void RemoveStateReader(ObjectID objectID)
		{
			if (Messenger.UniqueID != objectID.OwnerID)//we never made them for ourselves
			{
				var readStateCallbacksByIndex = _readStateCallbacks[objectID.OwnerID];
				if (!readStateCallbacksByIndex.Remove(objectID.ObjectIndex))
				{
					throw new InvalidOperationException("The specified objectID was not registered.");
				}
				if (readStateCallbacksByIndex.Count == 0)//if that was their only reader, remove that too
				{
					_readStateCallbacks.Remove(objectID.OwnerID);
				}
			}
		}

		/// <summary>
		/// Registers a callback that sends sends unreliable data originating from this sender (identified by the given objectID defined locally).
		/// <seealso cref="ObjectID"/>
		/// </summary>
		public void AddStateWriter(ObjectID objectID, WriteStateCallback callback)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			if (Messenger.UniqueID == objectID.OwnerID)
			{
				_writeStateCallbacks.Add(objectID.ObjectIndex, callback);
			}
		}

		/// <summary>
		/// Unregisters a callback that sends sends unreliable data originating from this sender (identified by the given objectID defined locally).
		/// <seealso cref="ObjectID"/>
		/// </summary>
		public void RemoveStateWriter(ObjectID objectID)
		{
			if (Messenger.UniqueID == objectID.OwnerID && !_writeStateCallbacks.Remove(objectID.ObjectIndex))
			{
				throw new InvalidOperationException("The specified objectID was not registered.");
			}
		}

		/// <summary>
		/// Registers the given objectID as corresponding to the given object, so it may be retrieved and used in other ways.
		/// <seealso cref="ObjectID"/>
		/// </summary>
		public void RegisterObjectID(ObjectID id, object obj)
		{
			if (obj == null) { throw new ArgumentNullException(nameof(obj)); }
			_objectsByID.Add(id, obj);
		}

		/// <summary>
		/// Unregisters the given objectID. It will no longer be usable to retrieve associated objects.
		/// <seealso cref="ObjectID"/>
		/// </summary>
		public void UnregisterObjectID(ObjectID id)
		{
			if (!_objectsByID.Remove(id))
			{
				throw new InvalidOperationException($"The specified object ID '{id}' was not registered and so could not be removed.");
			}
		}

		/// <summary>
		/// Retrieves an object by the given objectID.
		/// <seealso cref="ObjectID"/>
		/// </summary>
		public object GetObjectByID(ObjectID id)
		{
			return _objectsByID[id];
		}

		/// <summary>
		/// Retrieves an object by the given objectID.
		/// <seealso cref="ObjectID"/>
		/// </summary>
		public T GetObjectByID<T>(ObjectID id)
		{
			object obj = _objectsByID[id];
			if (!(obj is T))
			{
				throw new InvalidOperationException($"Expected to retrieve object of type '{typeof(T)}' but found object of type '{obj.GetType()}");
			}
			return (T)obj;
		}

		/// <summary>
		/// Returns whether or not an object with the given ID exists.
		/// </summary>
		public bool ContainsObjectWithID(ObjectID id)
		{
			return _objectsByID.ContainsKey(id);
		}

		/// <summary>
		/// Attempt to retrieve an object by the the given objectID, returning it by the given out parameter.
		/// </summary>
		public bool TryGetObjectByID(ObjectID id, out object obj)
		{
			return _objectsByID.TryGetValue(id, out obj);
		}

		/// <summary>
		/// Attempt to retrieve an object by the the given objectID, returning it by the given out parameter.
		/// </summary>
		public bool TryGetObjectByID<T>(ObjectID id, out T obj)
		{
			object firstObj;
			if (_objectsByID.TryGetValue(id, out firstObj))
			{
				if (!(firstObj is T))
				{
					throw new InvalidOperationException($"Expected to retrieve object of type '{typeof(T)}' but found object of type '{firstObj.GetType()}");
				}
				obj = (T)firstObj;
				return true;
			}
			obj = default(T);
			return false;
		}

		/// <summary>
		/// Adds a callback that runs only once, just before the next draw-cycle.
		/// </summary>
		public void AddOneTimePreDrawCallback(SceneDrawCallback callback, object customData = null)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			_preDrawCallbacks.Enqueue((callback, customData));
		}

		/// <summary>
		/// Adds a callback that runs only once, just after the next draw-cycle.
		/// </summary>
		public void AddOneTimePostDrawCallback(SceneDrawCallback callback, object customData = null)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			_postDrawCallbacks.Enqueue((callback, customData));
		}

		/// <summary>
		/// Adds a callback that runs only once, just before the next update-cycle.
		/// </summary>
		public void AddOneTimePreUpdateCallback(SceneUpdateCallback callback, object customData = null)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			_preUpdateCallbacks.Enqueue((callback, customData));
		}

		/// <summary>
		/// Adds a callback that runs only once, just after the next update-cycle.
		/// </summary>
		public void AddOneTimePostUpdateCallback(SceneUpdateCallback callback, object customData = null)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			_postUpdateCallbacks.Enqueue((callback, customData));
		}

		/// <summary>
		/// Adds a callback that runs only once, just before the next fixed-update-cycle (which may be more than 1).
		/// </summary>
		public void AddOneTimePreFixedUpdateCallback(SceneFixedUpdateCallback callback, object customData = null)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			_preFixedUpdateCallbacks.Enqueue((callback, customData));
		}

		/// <summary>
		/// Adds a callback that runs only once, just after the next fixed-update-cycle (which may be more than 1).
		/// </summary>
		public void AddOneTimePostFixedUpdateCallback(SceneFixedUpdateCallback callback, object customData = null)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			_postFixedUpdateCallbacks.Enqueue((callback, customData));
		}

		/// <summary>
		/// Adds a callback that runs only once, just before the next input-cycle.
		/// </summary>
		public void AddOneTimePreInputCallback(SceneInputCallback callback, object customData = null)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			_preInputCallbacks.Enqueue((callback, customData));
		}

		/// <summary>
		/// Adds a callback that runs only once, just after the next input-cycle.
		/// </summary>
		public void AddOneTimePostInputCallback(SceneInputCallback callback, object customData = null)
		{
			if (callback == null) { throw new ArgumentNullException(nameof(callback)); }
			_postInputCallbacks.Enqueue((callback, customData));
		}

		/// <summary>
		/// Draws all layers. Only objects in the given rectangular viewing area will be drawn. Only objects on a <see cref="VisibilityLayer"/> with a corresponding bit
		/// int he given renderMask will be drawn. 
		/// </summary>
		public virtual void Draw(SceneViewport viewport, SceneCamera camera, RotRect viewRect, uint renderMask)
		{
			App.Graphics.SetFloat(BuiltinShaderConstantIDs.GameTime, (float)Clock.Time);
			while (_preDrawCallbacks.TryDequeue(out var tuple))
			{
				tuple.Item1.Invoke(viewport, camera, this, viewRect, tuple.Item2);
			}
			BeforeDraw?.Invoke(this, new DrawEventArgs(viewport, camera, this, viewRect));
			_drawTasks.Value++;

			//get all renderables, bucket sort them, and render
			BoundedRenderables.FindIntersectsWithApproximate(viewRect, _tempRenderables, renderMask);
			for (int i = 0; i < _tempRenderables.Count; i++)
			{
				var renderable = _tempRenderables[i].Object;
				if (CustomRenderCuller != null && !CustomRenderCuller(renderable, _tempRenderables[i].Position)) { continue; }
				_renderBuckets.Add(renderable.RenderBucket, renderable);
			}
			_tempRenderables.Clear();
			for (int i = 0; i < UnboundedRenderables.Count; i++)
			{
				var renderable = UnboundedRenderables[i];
				if (CustomRenderCuller != null && !CustomRenderCuller(renderable, null)) { continue; }
				if ((1 << renderable.RenderLayer & renderMask) != 0)
				{
					_renderBuckets.Add(renderable.RenderBucket, renderable);
				}
			}
			foreach (var bucket in _renderBuckets.Keys)
			{
				DrawForBucket(viewport, camera, viewRect, bucket);
			}
			_renderBuckets.Clear();

			_afterDrawTasks.Value++;
			AfterDraw?.Invoke(this, new DrawEventArgs(viewport, camera, this, viewRect));
			while (_postDrawCallbacks.TryDequeue(out var tuple))
			{
				tuple.Item1.Invoke(viewport, camera, this, viewRect, tuple.Item2);
			}
		}

		/// <summary>
		/// Updates all objects that are updateable and active.
		/// </summary>
		public virtual void Update()
		{
			Clock.Poll();
			DoFixedUpdates();

			while (_preUpdateCallbacks.TryDequeue(out var tuple))
			{
				tuple.Item1.Invoke(this, tuple.Item2);
			}
			BeforeUpdate?.Invoke(this, new UpdateEventArgs(this));
			_updateTasks.Value++;

			foreach (var bucket in Updateables.Keys)
			{
				UpdateForBucket(bucket);
			}

			_afterUpdateTasks.Value++;
			AfterUpdate?.Invoke(this, new UpdateEventArgs(this));
			while (_postUpdateCallbacks.TryDequeue(out var tuple))
			{
				tuple.Item1.Invoke(this, tuple.Item2);
			}
		}

		/// <summary>
		/// Updates all objects that respond to input.
		/// </summary>
		public virtual void Input(Vector2D worldMouseLoc, SceneViewport viewport)
		{
			while (_preInputCallbacks.TryDequeue(out var tuple))
			{
				tuple.Item1.Invoke(worldMouseLoc, this, tuple.Item2);
			}
			BeforeInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, this));
			_inputTasks.Value++;

			foreach (var bucket in Inputables.Keys)
			{
				InputForBucket(worldMouseLoc, viewport, bucket);
			}

			_afterInputTasks.Value++;
			AfterInput?.Invoke(this, new InputEventArgs(worldMouseLoc, viewport, this));
			while (_postInputCallbacks.TryDequeue(out var tuple))
			{
				tuple.Item1.Invoke(worldMouseLoc, this, tuple.Item2);
			}
		}

		/// <summary>
		/// Sets a custom bucket handler. Any objects in the given bucket will be passed to the given method to be updated.
		/// Doing this should be considered optional for most users since, by default, osbects will be updated via the "obj.Update(this)" method.
		/// You would instead set this handler if, for example, you wanted to perform some batch optimizations (pool enemy or physics processing/materials, etc).
		/// Passing a null handler removes the custom handler for the given bucket.
		/// </summary>
		public void SetCustomUpdateBucketHandler(int bucket, CustomHandler<IUpdateableSceneObject> handler)
		{
			if (handler != null)
			{
				_customUpdateBucketHandlers[bucket] = handler;
			}
			else
			{
				_customUpdateBucketHandlers.Remove(bucket);
			}
		}

		/// <summary>
		/// Sets a custom bucket handler. Any objects in the given bucket will be passed to the given method to be fixed-updated.
		/// Doing this should be considered optional for most users since, by default, osbects will be updated via the "obj.FixedUpdate(FixedUpdater, this)" method.
		/// You would instead set this handler if, for example, you wanted to perform some batch optimizations (pool enemy or physics processing/materials, etc).
		/// Passing a null handler removes the custom handler for the given bucket.
		/// </summary>
		public void SetCustomFixedUpdateBucketHandler(int bucket, CustomHandler<IFixedUpdateableSceneObject> handler)
		{
			if (handler != null)
			{
				_customFixedUpdateBucketHandlers[bucket] = handler;
			}
			else
			{
				_customFixedUpdateBucketHandlers.Remove(bucket);
			}
		}

		/// <summary>
		/// Sets a custom bucket handler. Any objects in the given bucket will be passed to the given method to handle input.
		/// Doing this should be considered optional for most users since, by default, osbects will be updated via the "obj.Input(worldMouseLoc, viewport, this)" method.
		/// You would instead set this handler if, for example, you wanted to perform some batch optimizations (pool enemy or physics processing/materials, etc).
		/// Passing a null handler removes the custom handler for the given bucket.
		/// </summary>
		public void SetCustomInputBucketHandler(int bucket, CustomHandler<IInputableSceneObject> handler)
		{
			if (handler != null)
			{
				_customInputBucketHandlers[bucket] = handler;
			}
			else
			{
				_customInputBucketHandlers.Remove(bucket);
			}
		}

		/// <summary>
		/// This is useful for awaiting a certain number of scene input cycles (i.e. this.Input()) for this scene.
		/// If awaiting the nth input cycle of the scene, in other words, this method
		/// waits until the nth input cycle begins. If you want to wait until the input cycle ends, use UntilAfterInput. 
		/// </summary>
		/// <param name="count">The (negative or positive) number of input cycles to wait. A value of 0 will cause the awaitable to complete immediately. 
		/// A negative value will will await |count| input cycles *after* the target scene's most recent input cycle (i.e. a step in the past)</param>
		public Task UntilInput(int count = 1)
		{
			return _inputTasks.UntilDelta(count);
		}

		/// <summary>
		/// This is useful for awaiting a certain number of scene input cycles (i.e. this.Input()) for this scene.
		/// If awaiting the nth input cycle of the scene, in other words, this method
		/// waits until the nth input cycle has finished. If you want to wait until the input cycle has begun, use UntilInput. 
		/// </summary>
		/// <param name="count">The (negative or positive) number of input cycles to wait. A value of 0 will cause the awaitable to complete immediately. 
		/// A negative value will will await |count| input cycles *after* the target scene's most recent input cycle (i.e. a step in the past)</param>
		public Task UntilAfterInput(int count = 1)
		{
			return _afterInputTasks.UntilDelta(count);
		}

		/// <summary>
		/// This is useful for awaiting a certain number of scene draw cycles (i.e. this.Draw()) for this scene.
		/// If awaiting the nth draw of the scene, in other words, this method waits until the nth draw 
		/// begins. If you want to wait until the draw-cycle ends, use UntilAfterDraw. 
		/// </summary>
		/// <param name="count">The (negative or positive) number of updates to wait. A value of 0 will cause the awaitable to complete immediately. 
		/// A negative value will will await |count| updates *after* the target scene's most recent update (i.e. a step in the past)</param>
		public Task UntilDraw(int count = 1)
		{
			return _drawTasks.UntilDelta(count);
		}


		/// <summary>
		/// This is useful for awaiting a certain number of scene draw cycles (i.e. this.Draw()) for this scene.
		/// If awaiting the nth draw of the scene, in other words, this method waits until the nth draw has 
		/// finished. If you want to wait until the draw-cycle has begun, use UntilDraw. 
		/// </summary>
		/// <param name="count">The (negative or positive) number of updates to wait. A value of 0 will cause the awaitable to complete immediately. 
		/// A negative value will will await |count| updates *after* the target scene's most recent update (i.e. a step in the past)</param>
		public Task UntilAfterDraw(int count = 1)
		{
			return _afterDrawTasks.UntilDelta(count);
		}

		/// <summary>
		/// This is useful for awaiting a certain number of scene update cycles (i.e. this.Update()) for this scene.
		/// This property measures the number of Updates occuring, not the number of draws occuring, so even if scene drawing is throttled
		/// this will report on the number of updates themselves. If awaiting the nth update of the scene, in other words, this method
		/// waits until the nth update begins. If you want to wait until the update ends, use UntilAfterUpdate. 
		/// </summary>
		/// <param name="count">The (negative or positive) number of updates to wait. A value of 0 will cause the awaitable to complete immediately. 
		/// A negative value will will await |count| updates *after* the target scene's most recent update (i.e. a step in the past)</param>
		public Task UntilUpdate(int count = 1)
		{
			return _updateTasks.UntilDelta(count);
		}

		/// <summary>
		/// This is useful for awaiting a certain number of scene update cycles (i.e. this.Update()) for this scene.
		/// This property measures the number of Updates occuring, not the number of draws occuring, so even if scene drawing is throttled
		/// this will report on the number of updates themselves. If awaiting the nth update of the scene, in other words, this method
		/// waits until the nth update has finished. If you want to wait until the update has begun, use UntilUpdate. 
		/// </summary>
		/// <param name="count">The (negative or positive) number of updates to wait. A value of 0 will cause the awaitable to complete immediately. 
		/// A negative value will will await |count| updates *after* the target scene's most recent update (i.e. a step in the past)</param>
		public Task UntilAfterUpdate(int count = 1)
		{
			return _afterUpdateTasks.UntilDelta(count);
		}

		/// <summary>
		/// This is useful for awaiting a certain number of scene fixed update cycles (i.e. this.FixedUpdate()) for this scene.
		/// This property measures the number of fixed updates occuring, not the number of draws occuring, so even if scene draw and scene update are throttled
		/// this will report on the number of fixed updates themselves. If awaiting the nth update of the scene, in other words, this method
		/// waits until the nth update begins. If you want to wait until the update ends, use UntilAfterFixedUpdate. 
		/// </summary>
		/// <param name="count">The (negative or positive) number of updates to wait. A value of 0 will cause the awaitable to complete immediately. 
		/// A negative value will will await |count| updates *after* the target scene's most recent fixed update (i.e. a step in the past)</param>
		public Task UntilFixedUpdate(int count = 1)
		{
			return _fixedUpdateTasks.UntilDelta(count);
		}

		/// <summary>
		/// This is useful for awaiting a certain number of scene fixed update cycles (i.e. this.FixedUpdate()) for this scene.
		/// This property measures the number of fixed updates occuring, not the number of draws occuring, so even if scene draw and scene update are throttled
		/// this will report on the number of fixed updates themselves. If awaiting the nth update of the scene, in other words, this method
		/// waits until the nth update has finished. If you want to wait until the update has begun, use UntilFixedUpdate. 
		/// </summary>
		/// <param name="count">The (negative or positive) number of updates to wait. A value of 0 will cause the awaitable to complete immediately. 
		/// A negative value will will await |count| updates *after* the target scene's most recent update (i.e. a step in the past)</param>
		public Task UntilAfterFixedUpdate(int count = 1)
		{
			return _afterFixedUpdateTasks.UntilDelta(count);
		}

		/// <summary>
		/// Assert that this method is being invoked on this scene's thread. This is a no-op and thus useless in non-debug builds.
		/// </summary>
		[Conditional("DEBUG")]
		public void AssertOnSceneThread()
		{
		}

		/// <summary>
		/// Draw the renderables in the given bucket.
		/// </summary>
		protected virtual void DrawForBucket(SceneViewport viewport, SceneCamera camera, RotRect viewRect, int bucket)
		{
			var bucketList = _renderBuckets.GetBucket(bucket);
			bucketList.Sort((o1, o2) => RuntimeHelpers.GetHashCode(o1) - RuntimeHelpers.GetHashCode(o2));
			for (int i = 0, length = bucketList.Count; i < length; i++)
			{
				bucketList[i].Draw(viewport, camera, this, viewRect);
			}
		}

		/// <summary>
		/// Update the updateables in the given bucket.
		/// </summary>
		protected virtual void UpdateForBucket(int bucket)
		{
			var bucketList = Updateables.GetBucket(bucket);
			int count = bucketList.Count;
			Util.EnsureCapacity(ref _copiedUpdateables, count, false);//we always copy so that the underlying list can change during the update
			bucketList.CopyTo(_copiedUpdateables);
			if (_customUpdateBucketHandlers.TryGetValue(bucket, out var customHandler))
			{
				customHandler.Invoke(_copiedUpdateables, 0, count);
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					_copiedUpdateables[i].Update(this);
				}
			}
			Array.Clear(_copiedUpdateables, 0, count);

		}

		/// <summary>
		/// Have the inputables update inputted events in the given bucket.
		/// </summary>
		protected virtual void InputForBucket(Vector2D worldMouseLoc, SceneViewport viewport, int bucket)
		{
			var bucketList = Inputables.GetBucket(bucket);
			int count = bucketList.Count;
			Util.EnsureCapacity(ref _copiedInputables, count, false);
			bucketList.CopyTo(_copiedInputables);
			if (_customInputBucketHandlers.TryGetValue(bucket, out var customHandler))
			{
				customHandler.Invoke(_copiedInputables, 0, count);
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					_copiedInputables[i].Input(worldMouseLoc, viewport, this);
				}
			}
			Array.Clear(_copiedInputables, 0, count);
		}

		/// <summary>
		/// Run as many fixed updates as the fixed updater calls for in the elapsed clock time.
		/// </summary>
		protected virtual void DoFixedUpdates()
		{
			FixedUpdater.Update(Clock.DeltaTime, FixedUpdate);
		}

		/// <summary>
		/// Actually run the fixed updates, dispatch events, etc
		/// </summary>
		protected virtual void FixedUpdate()
		{
			while (_preFixedUpdateCallbacks.TryDequeue(out var tuple))
			{
				tuple.Item1.Invoke(FixedUpdater, this, tuple.Item2);
			}
			BeforeFixedUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
			_fixedUpdateTasks.Value++;

			bool didPhysics = false;
			foreach (var bucket in FixedUpdateables.Keys)
			{
				if (!didPhysics && PhysicsWorld != null && bucket >= PhysicsWorldBucket)
				{
					UpdatePhysics();
					didPhysics = true;
				}
				if (FixedUpdateables.ContainsKey(bucket)) { FixedUpdateForBucket(bucket); }
			}
			if (!didPhysics && PhysicsWorld != null)
			{
				UpdatePhysics();
			}

			_afterFixedUpdateTasks.Value++;
			AfterFixedUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
			while (_postFixedUpdateCallbacks.TryDequeue(out var tuple))
			{
				tuple.Item1.Invoke(FixedUpdater, this, tuple.Item2);
			}
		}

		/// <summary>
		/// Fixed-Update the fixed-updateables in the given bucket.
		/// </summary>
		protected virtual void FixedUpdateForBucket(int bucket)
		{
			var bucketList = FixedUpdateables.GetBucket(bucket);
			int count = bucketList.Count;
			Util.EnsureCapacity(ref _copiedFixedUpdateables, count, false);
			bucketList.CopyTo(_copiedFixedUpdateables);
			if (_customFixedUpdateBucketHandlers.TryGetValue(bucket, out var customHandler))
			{
				customHandler.Invoke(_copiedFixedUpdateables, 0, count);
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					_copiedFixedUpdateables[i].FixedUpdate(FixedUpdater, this);
				}
			}
			Array.Clear(_copiedFixedUpdateables, 0, count);
		}

		protected virtual void OnSendState(object sender, EventArgs e)
		{
			if (!_networkStateRepeater.Tick(Messenger.ClockTime)) { return; }
			if (_writeStateCallbacks.Count > 0)
			{
				using (var message = MessageData.Alloc(0))
				{
					var writer = message.GetWriter(isLocal: true);
					foreach (var callback in _writeStateCallbacks.Values)
					{
						callback(writer);
					}
					_stateChannel.SendMessage(message, TransmitMode.Unreliable, dataOffset: 0, callback: null);
				}
			}
		}

		protected virtual void OnReceiveState(object sender, MessageReceivedEventArgs e)
		{
			var senderID = e.Message.SenderID.Value;
			if (!_readStateCallbacks.TryGetValue(senderID, out var callbacks)) { return; }
			var reader = e.Message.Data.GetReader(isLocal: true);
			foreach (var callback in callbacks.Values)
			{
				callback(reader);
			}
		}

		/// <summary>
		/// Steps through presently configured physics world.
		/// </summary>
		protected virtual void UpdatePhysics()
		{
			BeforePhysicsUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
			PhysicsWorld.Step((float)FixedUpdater.Interval);
			AfterPhysicsUpdate?.Invoke(this, new FixedUpdateEventArgs(FixedUpdater, this));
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
