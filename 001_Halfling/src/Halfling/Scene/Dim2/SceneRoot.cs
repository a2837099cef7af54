using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FarseerPhysics.Dynamics;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Graphics;
using Halfling.Network;
using Halfling.Serialization.Binary;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// The top node of a hierarchy of <see cref="IMultiDimSceneObject"/>s.
	/// </summary>
	public partial class SceneRoot : Node
	{
		/// <summary>
		/// Raised before drawing all registered <see cref="IRenderable"/> objects.
		/// </summary>
		public event EventHandler<DrawEventArgs> BeforeDraw;

		/// <summary>
		/// Raised after drawing all registered <see cref="IRenderable"/> objects.
		/// </summary>
		public event EventHandler<DrawEventArgs> AfterDraw;

		/// <summary>
		/// Raised before updating all registered <see cref="IUpdateable"/> objects.
		/// </summary>
		public event EventHandler<UpdateEventArgs> BeforeUpdate;

		/// <summary>
		/// Raised after updating all registered <see cref="IUpdateable"/> objects.
		/// </summary>
		public event EventHandler<UpdateEventArgs> AfterUpdate;

		/// <summary>
		/// Raised before calling <see cref="IFixedUpdateable.FixedUpdate"/> on all registered <see cref="IFixedUpdateable"/> and 
		/// <see cref="IPhysicsFixedUpdateable"/> objects.
		/// </summary>
		public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate;

		/// <summary>
		/// Raised after calling <see cref="IFixedUpdateable.FixedUpdate"/> on all registered <see cref="IFixedUpdateable"/> and
		/// <see cref="IPhysicsFixedUpdateable"/> objects.
		/// </summary>
		public event EventHandler<FixedUpdateEventArgs> AfterFixedUpdate;

		/// <summary>
		/// Raised before calling <see cref="IPhysicsFixedUpdateable.PhysicsUpdate"/> on all registered <see cref="IPhysicsFixedUpdateable"/> objects.
		/// </summary>
		public event EventHandler<FixedUpdateEventArgs> BeforePhysicsUpdate;

		/// <summary>
		/// Raised after calling <see cref="IPhysicsFixedUpdateable.PhysicsUpdate"/> on all registered <see cref="IPhysicsFixedUpdateable"/> objects.
		/// </summary>
		public event EventHandler<FixedUpdateEventArgs> AfterPhysicsUpdate;

		/// <summary>
		/// Raised before calling <see cref="IInputableSceneObject.Input"/> on all registered <see cref="IInputableSceneObject"/> objects.
		/// </summary>
		public event EventHandler<InputEventArgs> BeforeInput;

		/// <summary>
		/// Raised after calling <see cref="IInputableSceneObject.Input"/> on all registered <see cref="IInputableSceneObject"/> objects.
		/// </summary>
		public event EventHandler<InputEventArgs> AfterInput;

		/// <summary>
		/// Raised when <see cref="InitializeNetworking(Messenger, IChannel, IChannel, BinarySerializer, bool)"/> is called and all
		/// default networking features are initialized.
		/// </summary>
		public event EventHandler<EventArgs> NetworkingInitialized;

		private partial struct CallbackWithData<TCallback>
		{
			public CallbackWithData(TCallback callback, object data)
			{
				Callback = callback;
				Data = data;
			}
		}

		/// <summary>
		/// Gets the parent of this node, which is always null.
		/// </summary>
		public override Node Parent
		{
			get
			{
				return null;
			}
			set
			{
				throw new InvalidOperationException("Setting the OTParentNode of a SceneRoot is not allowed.");
			}
		}

		/// <summary>
		/// Gets a value indicating whether this object is active and can interact with the scene.
		/// </summary>
		public override bool IsActive
		{
			get
			{
				return NodeActive;
			}
		}


		/// <summary>
		/// Gets or sets the clock used to update this scene.
		/// </summary>
		public ScaledClock Clock { get; set; }

		/// <summary>
		/// Gets an object that performs fixed-interval updates on objects in this scene. You can invoke <see cref="FixedUpdater.Update(Double, Action)"/>
		/// on this object to manage how updates are performed.
		/// </summary>
		public FixedUpdater FixedUpdater { get; }

		private void PerformFixedUpdate()
		{
			// Process all queued fixed update callbacks.
			while (_preFixedUpdateCallbacks.Count > 0)
			{
				var cb = _preFixedUpdateCallbacks.Dequeue();
				cb.Callback(FixedUpdater, this, cb.Data);
			}

			// Call the BeforeFixedUpdate event.
			if (BeforeFixedUpdate != null)
				BeforeFixedUpdate(this, new FixedUpdateEventArgs(FixedUpdater, this));

			// Signal update tasks.
			_fixedUpdateTasks.Increment(1);

			// Fixed update all fixed updateable objects.
			bool didPhysicsUpdate = false;
			foreach(int bucket in FixedUpdateables.Keys)
			{
				// If this is the bucket at which the physics update should take place,
				// do it here.
				if (!didPhysicsUpdate && PhysicsWorld != null && bucket >= PhysicsWorldBucket)
				{
					// Update the physics world.
					UpdatePhysics();
					didPhysicsUpdate = true;
				}

				List<IFixedUpdateableSceneObject> copyList = FixedUpdateables.GetBucket(bucket);

				// Copy values out of the list into the temp list.
				int count = copyList.Count;

				Util.EnsureCapacity(ref _copiedFixedUpdateables, count, false);
				copyList.CopyTo(_copiedFixedUpdateables);

				CustomHandler<IFixedUpdateableSceneObject> customHandler;
				if (_customFixedUpdateBucketHandlers.TryGetValue(bucket, out customHandler))
				{
					// Call the custom handler function.
					customHandler(_copiedFixedUpdateables, 0, count);
				}
				else
				{
					// Loop through the copied list and call FixedUpdate on each object.
					for (int i = 0; i < count; i++)
					{
						// FixedUpdate will be called even if the object is inactive, because on the next frame
						// it might be active, and we want to make sure it's initialized properly.
						_copiedFixedUpdateables[i].FixedUpdate(FixedUpdater, this);
					}
				}

				// Clear our temp list to make sure old references are cleared away.
				Array.Clear(_copiedFixedUpdateables, 0, count);
			}

			if (!didPhysicsUpdate && PhysicsWorld != null)
				UpdatePhysics();

			// Signal update tasks.
			_afterFixedUpdateTasks.Increment(1);

			// Call the AfterFixedUpdate event.
			if (AfterFixedUpdate != null)
				AfterFixedUpdate(this, new FixedUpdateEventArgs(FixedUpdater, this));
		}


		#region Networking

		/// <summary>
		/// Gets or sets the world used for physics simulation in this scene. Set this value to an instance of <see cref="World"/>
		/// to enable automatic updating of physics every fixed-interval update.
		/// </summary>
		public World PhysicsWorld { get; set; }

		/// <summary>
		/// Gets or sets the update bucket in which the <see cref="PhysicsWorld"/> is updated. This value is ignored if
		/// <see cref="PhysicsWorld"/> is null.
		/// </summary>
		public int PhysicsWorldBucket { get; set; }

		/// <summary>
		/// Gets or sets the default audio group shared by any <see cref="SoundEmitter"/> instances which are created and
		/// do not already have a <see cref="SoundEmitter.Group"/> defined.
		/// </summary>
		public AudioGroup DefaultAudioGroup { get; set; }

		/// <summary>
		/// Gets the messenger that distributes messages to other peers in a networked game.
		/// </summary>
		/// <remarks>
		/// This value is null if networking has not been initialized. Call <see cref="InitializeNetworking(Messenger, IChannel, IChannel, BinarySerializer, bool)"/>
		/// to initialize networking.
		/// </remarks>
		public Messenger Messenger { get; private set; }

		/// <summary>
		/// Gets or sets the amount of time between estimated state messages sent to network peers.
		/// </summary>
		public Time NetworkStateInterval
		{
			get
			{
				return _networkStateRepeater.RepeatInterval;
			}
			set
			{
				_networkStateRepeater.InitialInterval = value;
				_networkStateRepeater.RepeatInterval = value;
			}
		}

		/// <summary>
		/// Gets the object that splits incoming messages on the RPC channel into separate streams
		/// based on the message sender and the object ID being send to.
		/// </summary>
		/// <remarks>
		/// This splitter wraps the channel that you provide to <see cref="InitializeNetworking(Messenger, IChannel, IChannel, BinarySerializer, bool)"/>. Messages being consumed from
		/// the provided channel will be forwarded to the appropriate event and to children of this splitter if they
		/// have matching index values.
		/// </remarks>
		public ChannelObjectIDSplitter RpcObjectsSplitter { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this peer is a server.
		/// </summary>
		/// <remarks>
		/// This value is undefined until networking has been initialized.
		/// </remarks>
		public bool IsServer { get; private set; }

		/// <summary>
		/// Initializes the default networking features of this scene.
		/// </summary>
		/// <param name="messenger">The messenger to use for default scene networking messages.</param>
		/// <param name="rpcChannel">The channel that will be used for handling RPC messages.</param>
		/// <param name="stateChannel">The channel that will be used for communicating remote state information and queries.</param>
		/// <param name="rpcSerializer">The <see cref="BinarySerializer"/> instance to use when serializing RPC messages.</param>
		/// <param name="isServer">A value indicating whether this peer is the network authority.</param>
		public void InitializeNetworking(Messenger messenger, IChannel rpcChannel, IChannel stateChannel, BinarySerializer rpcSerializer, bool isServer)
		{
			if (messenger == null)
				throw new ArgumentNullException("messenger");
			if (rpcChannel == null)
				throw new ArgumentNullException("rpcChannel");
			if (stateChannel == null)
				throw new ArgumentNullException("stateChannel");
			if (rpcSerializer == null)
				throw new ArgumentNullException("rpcSerializer");

			Messenger = messenger;

			// Allocate a splitter object to split RPC messages when we get them.
			RpcObjectsSplitter = new ChannelObjectIDSplitter(rpcChannel, AliasSize.Bits16);

			// Setup state reflector.
			if (isServer)
			{
				_stateChannel = new ChannelReflector(stateChannel, true, true);
			}
			else
			{
				_stateChannel = stateChannel;
			}
			

			// Store the serializer to use for RPC serialization.
			RpcSerializer = rpcSerializer;

			// Store the server state.
			IsServer = isServer;

			// Register to be called when we need to send messages.
			Messenger.BeforeSendMessages += OnSendState;

			// Register to receive state messages.
			_stateChannel.MessageReceived += OnReceiveState;

			// Call the networking initialized event.
			if (NetworkingInitialized != null)
				NetworkingInitialized(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds a state callback that is invoked when state updates are received from a remote peer to be read into
		/// a scene object.
		/// </summary>
		/// <param name="objectID">The ID of the network object.</param>
		/// <param name="callback">The callback that is invoked to read state data for the object.</param>
		/// <remarks>
		/// This method only has an effect when the object ID specifies an object that was not created locally. For locally-
		/// created objects that are to be synchronized, use <see cref="AddStateWriter(ObjectID, WriteStateCallback)"/>.
		/// </remarks>
		public void AddStateReader(ObjectID objectID, ReadStateCallback callback)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			if (Messenger.UniqueID != objectID.OwnerID)
			{
				// Only add the reader if the ID was not created locally.
				// Get or create the collection of reading callbacks.
				SortedDictionary<int, ReadStateCallback> di;
				if (!_readStateCallbacks.TryGetValue(objectID.OwnerID, out di))
				{
					// Reader was not created, so make one and add it.
					_readStateCallbacks.Add(objectID.OwnerID, di = new SortedDictionary<int, ReadStateCallback>());
				}

				// Store the new reader in the collection.
				di.Add(objectID.ObjectIndex, callback);
			}
		}

		/// <summary>
		/// Removes a state reader that is invoked when state reads are received from a remote peer to be read into
		/// a scene object.
		/// </summary>
		/// <param name="objectID">The object ID the reader should be removed for.</param>
		public void RemoveStateReader(ObjectID objectID)
		{
			if (Messenger.UniqueID != objectID.OwnerID)
			{
				// Remove the object.
				SortedDictionary<int, ReadStateCallback> di = _readStateCallbacks[objectID.OwnerID];
				// Remove the object's callback.
				if (!di.Remove(objectID.ObjectIndex))
					throw new InvalidOperationException("The specified objectID was not registered.");

				// If the collection is empty, remove it too.
				if (di.Count == 0)
					_readStateCallbacks.Remove(objectID.OwnerID);
			}
		}

		/// <summary>
		/// Adds a state callback that is invoked when state updates need to be written to network peers.
		/// </summary>
		/// <param name="objectID">The ID of the network object.</param>
		/// <param name="callback">The callback that is invoked to write state data for the network object.</param>
		/// <remarks>
		/// This method only has an effect when the object ID was created locally. To read state information for a remotely-
		/// created object, use <see cref="AddStateReader(ObjectID, ReadStateCallback)"/>.
		/// </remarks>
		public void AddStateWriter(ObjectID objectID, WriteStateCallback callback)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			if (Messenger.UniqueID == objectID.OwnerID)
			{
				// Only add the writer if the ID was created locally.
				_writeStateCallbacks.Add(objectID.ObjectIndex, callback);
			}
		}

		/// <summary>
		/// Removes a state callback that is invoked when state updates need to be written to network peers.
		/// </summary>
		/// <param name="objectID">The object ID to remove the state writer for.</param>
		public void RemoveStateWriter(ObjectID objectID)
		{
			if (Messenger.UniqueID == objectID.OwnerID)
			{
				// Remove existing writer here.
				if (!_writeStateCallbacks.Remove(objectID.ObjectIndex))
					throw new InvalidOperationException("The specified objectID was not registered.");
			}
		}

		/// <summary>
		/// Adds an object that is bound to a specific <see cref="ObjectID"/> and can be referenced in RPCs.
		/// </summary>
		/// <param name="id">The ID to register the object to.</param>
		/// <param name="obj">The object that is to be associated with the specified object ID.</param>
		public void RegisterObjectID(ObjectID id, object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// Add the object to the dictionary.
			_objectsByID.Add(id, obj);
		}

		/// <summary>
		/// Removes the object reference for the given ID.
		/// </summary>
		/// <param name="id">The ID of the object that is to be unregistered.</param>
		public void UnregisterObjectID(ObjectID id)
		{
			// Remove the object.
			if (!_objectsByID.Remove(id))
				throw new InvalidOperationException(String.Format("The specified object ID '{0}' was not registered and so could not be removed.", id));
		}

		/// <summary>
		/// Gets the object with the specified ID.
		/// </summary>
		/// <param name="id">The ID of the object to retrieve.</param>
		/// <returns>The object with the specified ID, or <b>null</b> if no object was registered to the ID.</returns>
		public object GetObjectByID(ObjectID id)
		{
			return _objectsByID[id];
		}

		/// <summary>
		/// Gets the object with the specified ID.
		/// </summary>
		/// <typeparam name="T">The type of object to retrieve.</typeparam>
		/// <param name="id">The ID of the object to retrieve.</param>
		/// <returns>The object with the specified ID, or <b>null</b> if no object was registered to the ID.</returns>
		/// <exception cref="System.InvalidOperationException">
		/// Thrown if an object was registered for the specified ID, but was not an object of type <typeparamref name="T"/>.
		/// </exception>
		public T GetObjectByID<T>(ObjectID id)
		{
			object obj = _objectsByID[id];
			if (!(obj is T))
				throw new InvalidOperationException(String.Format("Expected to retrieve object of type '{0}' but found object of type '{1}", typeof(T), obj.GetType()));

			return (T)obj;
		}

		/// <summary>
		/// Returns a value indicating whether the given object ID has an object registered to it.
		/// </summary>
		/// <param name="id">The ID to check for registered objects.</param>
		/// <returns>True if the specified <paramref name="id"/> has an associated object, or false otherwise.</returns>
		public bool ContainsObjectWithID(ObjectID id)
		{
			return _objectsByID.ContainsKey(id);
		}

		/// <summary>
		/// Attempts to retrieve the object with the given ID.
		/// </summary>
		/// <param name="id">The ID of the object to retrieve.</param>
		/// <param name="obj">Outputs the object associated with the given ID, if an object was associated with it, or null otherwise.</param>
		/// <returns>True if an object was registered under the given ID, or false otherwise.</returns>
		public bool TryGetObjectByID(ObjectID id, out object obj)
		{
			return _objectsByID.TryGetValue(id, out obj);
		}

		/// <summary>
		/// Attempts to retrieve the object with the given ID.
		/// </summary>
		/// <typeparam name="T">The type of object to retrieve.</typeparam>
		/// <param name="id">The ID of the object to retrieve.</param>
		/// <param name="obj">Outputs the object associated with the given ID, if an object was associated with it, or null otherwise.</param>
		/// <returns>True if an object was registered under the given ID, or false otherwise.</returns>
		public bool TryGetObjectByID<T>(ObjectID id, out T obj)
		{
			object tryOut;
			if (_objectsByID.TryGetValue(id, out tryOut))
			{
				// Found the object, does it cast to the proper type?
				if (!(tryOut is T))
					throw new InvalidOperationException(String.Format("Expected to retrieve object of type '{0}' but found object of type '{1}", typeof(T), tryOut.GetType()));

				obj = (T)tryOut;
				return true;
			}

			obj = default(T);
			return false;
		}
		#endregion

		#region Callbacks/Tasks

		/// <summary>
		/// Adds a callback that is invoked before the next drawing operation.
		/// </summary>
		/// <param name="callback">The callback to invoke.</param>
		/// <param name="customData">The data to pass in to the callback.</param>
		public void AddOneTimePreDrawCallback(SceneDrawCallback callback, object customData = null)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			_preDrawCallbacks.Enqueue(new CallbackWithData<SceneDrawCallback>(callback, customData));
		}

		/// <summary>
		/// Adds a callback that is invoked before the next update operation.
		/// </summary>
		/// <param name="callback">The callback to invoke.</param>
		/// <param name="customData">The data to pass in to the callback.</param>
		public void AddOneTimePreUpdateCallback(SceneUpdateCallback callback, object customData = null)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			_preUpdateCallbacks.Enqueue(new CallbackWithData<SceneUpdateCallback>(callback, customData));
		}

		/// <summary>
		/// Adds a callback that is invoked before the next fixed update operation.
		/// </summary>
		/// <param name="callback">The callback to invoke.</param>
		/// <param name="customData">The data to pass in to the callback.</param>
		public void AddOneTimePreFixedUpdateCallback(SceneFixedUpdateCallback callback, object customData = null)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			_preFixedUpdateCallbacks.Enqueue(new CallbackWithData<SceneFixedUpdateCallback>(callback, customData));
		}

		/// <summary>
		/// Adds a callback that is invoked before the next input handling operation.
		/// </summary>
		/// <param name="callback">The callback to invoke.</param>
		/// <param name="customData">The data to pass in to the callback.</param>
		public void AddOneTimePreInputCallback(SceneInputCallback callback, object customData = null)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			_preInputCallbacks.Enqueue(new CallbackWithData<SceneInputCallback>(callback, customData));
		}

		/// <summary>
		/// Sets a custom bucket handler for updates for a given update bucket number. When set, any
		/// registered <see cref="IUpdateableSceneObject"/> in the given bucket will not be automatically updated,
		/// and will instead be handled by the defined bucket handler.
		/// </summary>
		/// <param name="bucket">The bucket to set the handler for.</param>
		/// <param name="handler">The handler to set, or null to clear the handler.</param>
		/// <remarks>
		/// By specifying a custom bucket handler, the numbers used to specify bucket values become less
		/// meaningful, and the object's intended render order must defined in bucket handler implementation.
		/// </remarks>
		public void SetCustomUpdateBucketHandler(int bucket, CustomHandler<IUpdateableSceneObject> handler)
		{
			if (handler != null)
				_customUpdateBucketHandlers[bucket] = handler;
			else
				_customUpdateBucketHandlers.Remove(bucket);
		}

		/// <summary>
		/// Sets a custom bucket handler for fixed updates for a given update bucket number. When set, any
		/// registered <see cref="IFixedUpdateableSceneObject"/> in the given bucket will not be automatically updated,
		/// and will instead be handled by the defined bucket handler.
		/// </summary>
		/// <param name="bucket">The bucket to set the handler for.</param>
		/// <param name="handler">The handler to set, or null to clear the handler.</param>
		/// <remarks>
		/// By specifying a custom bucket handler, the numbers used to specify bucket values become less
		/// meaningful, and the object's intended render order must defined in bucket handler implementation.
		/// </remarks>
		public void SetCustomFixedUpdateBucketHandler(int bucket, CustomHandler<IFixedUpdateableSceneObject> handler)
		{
			if (handler != null)
				_customFixedUpdateBucketHandlers[bucket] = handler;
			else
				_customFixedUpdateBucketHandlers.Remove(bucket);
		}

		/// <summary>
		/// Sets a custom bucket handler for inputs for a given update bucket number. When set, any
		/// registered <see cref="IInputableSceneObject"/> in the given bucket will not be automatically updated,
		/// and will instead be handled by the defined bucket handler.
		/// </summary>
		/// <param name="bucket">The bucket to set the handler for.</param>
		/// <param name="handler">The handler to set, or null to clear the handler.</param>
		/// <remarks>
		/// By specifying a custom bucket handler, the numbers used to specify bucket values become less
		/// meaningful, and the object's intended render order must defined in bucket handler implementation.
		/// </remarks>
		public void SetCustomInputBucketHandler(int bucket, CustomHandler<IInputableSceneObject> handler)
		{
			if (handler != null)
				_customInputBucketHandlers[bucket] = handler;
			else
				_customInputBucketHandlers.Remove(bucket);
		}

		/// <summary>
		/// Returns a task that will complete the next time <see cref="Input(Vector2D, Viewport)"/> is called. Note that if
		/// multiple tasks are waiting, they will be executed in an undefined order.
		/// </summary>
		/// <param name="count">The number of input iterations to wait for before completing the task.</param>
		/// <returns>A task that performs asynchronous waiting for the next input iteration.</returns>
		public Task UntilInput(int count = 1)
		{
			return _inputTasks.CreateTask(count);
		}

		/// <summary>
		/// Returns a task that will complete the next time <see cref="Input(Vector2D, Viewport)"/> completes input iteration. 
		/// Note that if multiple tasks are waiting, they will be executed in an undefined order.
		/// </summary>
		/// <param name="count">The number of input iterations to wait for before completing the task.</param>
		/// <returns>A task that performs asynchronous waiting for the next input iteration.</returns>
		public Task UntilAfterInput(int count = 1)
		{
			return _afterInputTasks.CreateTask(count);
		}

		/// <summary>
		/// Returns a task that will complete the next time this scene is drawn. Note that if multiple draw tasks are waiting,
		/// they will be executed in an undefined order.
		/// </summary>
		/// <param name="count">The number of draw iterations to wait for before completing the task.</param>
		/// <returns>A task that performs asynchronous waiting for the next draw.</returns>
		public Task UntilDraw(int count = 1)
		{
			return _drawTasks.CreateTask(count);
		}

		/// <summary>
		/// Returns a task that will complete the next time this scene is drawn. Note that if multiple draw tasks are waiting,
		/// they will be executed in an undefined order.
		/// </summary>
		/// <param name="count">The number of draw iterations to wait for before completing the task.</param>
		/// <returns>A task that performs asynchronous waiting for the next draw.</returns>
		public Task UntilAfterDraw(int count = 1)
		{
			return _afterDrawTasks.CreateTask(count);
		}

		/// <summary>
		/// Returns a task that will complete the next time this scene is updated. Note that if multiple update tasks are waiting,
		/// they will be executed in an undefined order.
		/// </summary>
		/// <param name="count">The number of update iterations to wait for before completing the task.</param>
		/// <returns>A task that performs asynchronous waiting for the next update.</returns>
		public Task UntilUpdate(int count = 1)
		{
			return _updateTasks.CreateTask(count);
		}

		/// <summary>
		/// Returns a task that will complete the next time this scene completes an update iteration. Note that if multiple update tasks are waiting,
		/// they will be executed in an undefined order.
		/// </summary>
		/// <param name="count">The number of update iterations to wait for before completing the task.</param>
		/// <returns>A task that performs asynchronous waiting for the next update.</returns>
		public Task UntilAfterUpdate(int count = 1)
		{
			return _afterUpdateTasks.CreateTask(count);
		}

		/// <summary>
		/// Returns a task that will complete the next time this scene is fixed-updated. Note that if multiple fixed update tasks are waiting,
		/// they will be executed in an undefined order.
		/// </summary>
		/// <param name="count">The number of fixed update iterations to wait for before completing the task.</param>
		/// <returns>A task that performs asynchronous waiting for the next fixed update.</returns>
		public Task UntilFixedUpdate(int count = 1)
		{
			return _fixedUpdateTasks.CreateTask(count);
		}

		/// <summary>
		/// Returns a task that will complete the next time this scene is fixed-updated. Note that if multiple fixed update tasks are waiting,
		/// they will be executed in an undefined order.
		/// </summary>
		/// <param name="count">The number of fixed update iterations to wait for before completing the task.</param>
		/// <returns>A task that performs asynchronous waiting for the next fixed update.</returns>
		public Task UntilAfterFixedUpdate(int count = 1)
		{
			return _afterFixedUpdateTasks.CreateTask(count);
		}

		#endregion

		/// <summary>
		/// Draws all the <see cref="IRenderableSceneObject"/> objects in this scene.
		/// </summary>
		/// <param name="viewport">The view port this scene is being drawn to.</param>
		/// <param name="camera">The camera being used to view this scene.</param>
		/// <param name="viewRect">The area of the scene that is in view of the camera.</param>
		/// <param name="renderMask">A bitwise mask indicating which render layers are to be rendered.</param>
		public virtual void Draw(Viewport viewport, Camera camera, Rect viewRect, uint renderMask)
		{
			App.Graphics.SetFloat(BuiltinShaderConstantIDs.GameTime, (float)Clock.Time);

			// Process any pending draw callbacks.
			while (_preDrawCallbacks.Count > 0)
			{
				var cb = _preDrawCallbacks.Dequeue();
				cb.Callback(viewport, camera, this, viewRect, cb.Data);
			}

			// Call the BeforeDraw event.
			if (BeforeDraw != null)
				BeforeDraw(this, new DrawEventArgs(viewport, camera, this, viewRect));

			// Signal the any draw tasks.
			_drawTasks.Increment(1);

			// Find all renderables in BoundedRenderables which intersects with the view rect.
			BoundedRenderables.FindIntersectsWithApproximate(viewRect, _tempRenderables, renderMask);

			// Process each renderable, sorting them into draw buckets.
			for (int i = 0; i < _tempRenderables.Count; i++)
			{
				IRenderableSceneObject renderable = _tempRenderables[i].Object;

				// Check custom render culler, if it has been assigned
				if (CustomRenderCuller != null)
				{
					if (!CustomRenderCuller(renderable, _tempRenderables[i].Position))
					{
						continue;
					}
				}

				// Add the renderable to the stored render bucket.
				_renderBuckets.Add(renderable.RenderBucket, renderable);
			}

			// Clear the temp renderables list.
			_tempRenderables.Clear();

			// Iterate through UnboundedRenderables, and add items that match the render mask.
			for (int i = 0; i < UnboundedRenderables.Count; i++)
			{
				IRenderableSceneObject renderable = UnboundedRenderables[i];

				// Check custom render culler, if it has been assigned.
				if (CustomRenderCuller != null)
				{
					if (!CustomRenderCuller(renderable, null))
					{
						continue;
					}
				}

				// Check to make sure the renderable will render with this layer mask value.
				if ((1 << renderable.RenderLayer & renderMask) != 0)
				{
					// Add the renderable to the stored render bucket.
					_renderBuckets.Add(renderable.RenderBucket, renderable);
				}
			}

			// Go through the bucket list, and draw all the items stored in each bucket -- they are already sorted so buckets with
			// a lower number are already first to render.
			foreach (int bucket in _renderBuckets.Keys)
			{
				List<IRenderableSceneObject> list = _renderBuckets.GetBucket(bucket);

				int count = list.Count;

				for (int i = 0; i < count; i++)
				{
					list[i].Draw(viewport, camera, this, viewRect);
				}
			}

			// Clear the render bucket list in preparation for the next draw.
			_renderBuckets.Clear();

			// Signal any task based after draw calls.
			_afterDrawTasks.Increment(1);

			// Call the AfterDraw event.
			if (AfterDraw != null)
				AfterDraw(this, new DrawEventArgs(viewport, camera, this, viewRect));
		}

		/// <summary>
		/// Updates all the <see cref="IUpdateableSceneObject"/> objects in this scene.
		/// </summary>
		public virtual void Update()
		{
			// Poll the clock to update our time.
			Clock.Poll();

			// Process fixed updates -- this takes into account elapsed time.
			FixedUpdater.Update(Clock.DeltaTime, PerformFixedUpdate);

			// Process any pending update callbacks.
			while (_preUpdateCallbacks.Count > 0)
			{
				var cb = _preUpdateCallbacks.Dequeue();
				cb.Callback(this, cb.Data);
			}

			// Call the BeforeUpdate event.
			if (BeforeUpdate != null)
				BeforeUpdate(this, new UpdateEventArgs(this));

			// Signal any update tasks.
			_updateTasks.Increment(1);

			// Update all updateable objects.
			foreach(int bucket in Updateables.Keys)
			{
				List<IUpdateableSceneObject> copyList = Updateables.GetBucket(bucket);

				int count = copyList.Count;
				Util.EnsureCapacity(ref _copiedUpdateables, count, false);

				// Copy values out of the list into the temp list.
				copyList.CopyTo(_copiedUpdateables);

				// Call the appropriate update method for this bucket -- the custom handler, or the default handler.
				CustomHandler<IUpdateableSceneObject> customHandler;
				if (_customUpdateBucketHandlers.TryGetValue(bucket, out customHandler))
				{
					// Call the custom handler function.
					customHandler(_copiedUpdateables, 0, count);
				}
				else
				{
					// Loop through the copied list and call Update on each object.
					for (int i = 0; i < count; i++)
					{
						// Update will be called even if the object is inactive, because on the next frame
						// it might be active, and we want to make sure it's initialized properly.
						_copiedUpdateables[i].Update(this);
					}
				}

				// *Clear* our temp list to make sure old items are explicitly deleted.
				Array.Clear(_copiedUpdateables, 0, count);
			}

			// Signal update tasks.
			_afterUpdateTasks.Increment(1);

			// Call the AfterUpdate event.
			if (AfterUpdate != null)
				AfterUpdate(this, new UpdateEventArgs(this));
		}

		/// <summary>
		/// Handles player input for <see cref="IInputableSceneObject"/> objects.
		/// </summary>
		/// <param name="worldMouseLoc">The location of the mouse in world coordinates.</param>
		/// <param name="viewport">The view port the input is being captured on.</param>
		public virtual void Input(Vector2D worldMouseLoc, Viewport viewport)
		{
			// Process any pending input callbacks.
			while (_preInputCallbacks.Count > 0)
			{
				var cb = _preInputCallbacks.Dequeue();
				cb.Callback(worldMouseLoc, this, cb.Data);
			}

			// Call the BeforeInput event.
			if (BeforeInput != null)
				BeforeInput(this, new InputEventArgs(worldMouseLoc, viewport, this));

			// Signal any input tasks.
			_inputTasks.Increment(1);

			// Perform input processing.
			foreach(int bucket in Inputables.Keys)
			{
				List<IInputableSceneObject> copyList = Inputables.GetBucket(bucket);

				// Copy values out of the list into the temp list.
				int count = copyList.Count;
				Util.EnsureCapacity(ref _copiedInputables, count, false);

				copyList.CopyTo(_copiedInputables);

				// Call the appropriate update method for this bucket -- the custom handler, or the default handler.
				CustomHandler<IInputableSceneObject> customHandler;
				if (_customInputBucketHandlers.TryGetValue(bucket, out customHandler))
				{
					// Call the custom handler function.
					customHandler(_copiedInputables, 0, count);
				}
				else
				{
					// Loop through the copied list and call Input on each object.
					for (int i = 0; i < count; i++)
					{
						// Input will be called even if the object is inactive, because on the next frame
						// it might be active, and we want to make sure it's initialized properly.
						_copiedInputables[i].Input(worldMouseLoc, viewport, this);
					}
				}

				// Clear our temp list to make sure old references are cleared away.
				Array.Clear(_copiedInputables, 0, count);
			}

			// Signal after input tasks.
			_afterInputTasks.Increment(1);

			// Call the AfterInput event.
			if (AfterInput != null)
				AfterInput(this, new InputEventArgs(worldMouseLoc, viewport, this));
		}

		/// <summary>
		/// Asserts that the current running thread is the scene thread.
		/// </summary>
		/// <remarks>The scene thread is the thread on which any part of the scene hierarchy is updated or
		/// drawn. It is typically the main thread of an application, but may differ in other execution
		/// scenarios. This method is intended for internal use to verify thread correctness in debug builds.</remarks>
		[Conditional("DEBUG")]
		public void AssertOnSceneThread()
		{
		}

		/// <summary>
		/// Called when messages that are destined for only clients (but not this client) are to be sent,
		/// and the server needs to estimate the state of the scene.
		/// </summary>
		/// <param name="sender">The object that raised this event; cast the <see cref="IMessenger"/></param>
		/// <param name="e">Basic event arguments that is unused but is still provided.</param>
		protected virtual void OnSendState(object sender, EventArgs e)
		{
			// Tick the state timing object and see if it's time to send state.
			if (!_networkStateRepeater.Tick(Messenger.ClockTime))
				return;

			// Initialize remote state message.
			if (_writeStateCallbacks.Count > 0)
			{
				using (MessageData msg = MessageData.Alloc())
				{
					BinaryWriter writer = msg.GetWriter(true);

					// Write the current position of all objects to the packet.
					foreach (WriteStateCallback cb in _writeStateCallbacks.Values)
					{
						cb(writer);
					}

					// Send the message.
					_stateChannel.SendMessage(msg, TransmitMode.Unreliable);
				}
			}
		}

		/// <summary>
		/// Called when a new scene message has been received.
		/// </summary>
		protected virtual void OnReceiveState(object sender, MessageReceivedEventArgs e)
		{
			// Get the sender's ID.
			MessengerID senderID = e.Message.SenderID.Value;

			// Get state callbacks for this peer.
			SortedDictionary<int, ReadStateCallback> di;
			if (!_readStateCallbacks.TryGetValue(senderID, out di))
				return;

			BinaryReader reader = e.Message.Data.GetReader(true);

			// Read in the estimated state information.
			foreach(ReadStateCallback callback in di.Values)
			{
				// Read state for this index.
				callback(reader);
			}
		}

		/// <summary>
		/// Performs a physics update if <see cref="PhysicsWorld"/> is non-null, and raises the appropriate events.
		/// </summary>
		protected virtual void UpdatePhysics()
		{
			// Call the BeforePhysicsUpdate event.
			if (BeforePhysicsUpdate != null)
				BeforePhysicsUpdate(this, new FixedUpdateEventArgs(FixedUpdater, this));

			// Update the physics system.
			PhysicsWorld.Step((float)FixedUpdater.Interval);

			// Call the AfterPhysicsUpdate event.
			if (AfterPhysicsUpdate != null)
				AfterPhysicsUpdate(this, new FixedUpdateEventArgs(FixedUpdater, this));
		}

		/// <summary>
		/// Returns a value indicating whether a child that is being added to this node should have its
		/// parent active status match this node's active status.
		/// </summary>
		/// <returns>Always returns true.</returns>
		protected override bool GetInitParentIsActive()
		{
			return true;
		}

		///<inheritdoc />
		protected override Node GetNewCloneableInstance()
		{
			return new SceneRoot("unnamed root", 0.016666f);
		}
	}
}
