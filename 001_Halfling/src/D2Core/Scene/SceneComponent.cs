/*
 * Forms the base class for 2D scene components. A component counts as active only while both its
 * own flag and its node are active, and while active it registers itself with the scene root's
 * draw, update, fixed-update and input registries under its bucket or render layer. Each of the
 * four phases is wrapped so that one-time pre/post callbacks, Before/After events and the counters
 * behind the Until* tasks run around the virtual method. Which phases a subclass takes part in is
 * found once per runtime type from the virtual methods it overrides, and using a phase it doesn't
 * override throws. Attach, detach and node-activation calls from the node side drive
 * OnActivated/OnDeactivated, which add and remove the registrations.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Halfling.Async;
using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
	public abstract partial class SceneComponent : IRenderableSceneObject, IUpdateableSceneObject, IFixedUpdateableSceneObject, IInputableSceneObject
	{
		/// <summary>
		/// Holds the draw-phase state, allocated lazily on first use so that a component that never
		/// uses these hooks carries only a null reference.
		/// </summary>
		private class DrawFields
		{
			/// <summary>
			/// One-time callbacks that the Draw wrapper drains just before and just after Draw.
			/// ConcurrentQueue lets them be enqueued from other threads while a drain is running.
			/// </summary>
			public ConcurrentQueue<DrawCallback> _preDrawCallbacks;
			public ConcurrentQueue<DrawCallback> _postDrawCallbacks;
			/// <summary>
			/// Counters that the Draw wrapper raises by one right before and right after each Draw
			/// call; UntilDraw and UntilAfterDraw build their tasks on them.
			/// </summary>
			public UntilValueTaskQueue<int> _drawTasks;
			public UntilValueTaskQueue<int> _afterDrawTasks;
            /// <summary>
            /// One-time scene-level callbacks that have not run yet. A callback leaves the list
            /// only when it runs, so OnActivated can register the rest again with the root, and the
            /// Remove in the scene handler stops a second run.
            /// </summary>
            public List<SceneComponent.DrawCallback> _preSceneDrawCallbacksAdded = null;
            public List<SceneComponent.DrawCallback> _postSceneDrawCallbacksAdded = null;
            /// <summary>
            /// A single cached delegate per component is passed to the root with each callback as
            /// custom data, so every registration goes through the same handler.
            /// </summary>
            public SceneDrawCallback _onScenePreDrawCallback = null;
            public SceneDrawCallback _onScenePostDrawCallback = null;
            /// <summary>
            /// Key returned by BoundedRenderables.AddGetKey while the component sits in the bounded
            /// set; null when it is not there.
            /// </summary>
            public int? _curKey = null;
            /// <summary>
            /// Cached delegate to ReBound, so the same instance is added to the pending
            /// scene-callback list each time.
            /// </summary>
            public DrawCallback _reBoundCallback = null;
            /// <summary>
            /// Kept as an int so Interlocked.CompareExchange can use it: 1 means a ReBound is
            /// scheduled and not yet done, 0 means none is pending.
            /// </summary>
            public int _needsReBound = 0;
            public EventHandler<DrawEventArgs> e_beforeDraw;
            public EventHandler<DrawEventArgs> e_afterDraw;
		}

        /// <summary>
        /// Update-phase state, laid out the same way as DrawFields but without any bounds tracking.
        /// </summary>
        private class UpdateFields
        {
			public ConcurrentQueue<UpdateCallback> _preUpdateCallbacks;
			public ConcurrentQueue<UpdateCallback> _postUpdateCallbacks;
			public UntilValueTaskQueue<int> _updateTasks;
            public UntilValueTaskQueue<int> _afterUpdateTasks;
            public List<SceneComponent.UpdateCallback> _preSceneUpdateCallbacksAdded = null;
            public List<SceneComponent.UpdateCallback> _postSceneUpdateCallbacksAdded = null;
            public SceneUpdateCallback _onScenePreUpdateCallback = null;
            public SceneUpdateCallback _onScenePostUpdateCallback = null;
			/// <summary>
			/// Bucket the component is currently registered under in RootNode.Updateables, or null
			/// when it is not registered. Removal uses this value and not UpdateBucket, which may
			/// already hold a new value.
			/// </summary>
			public int? _curUpdateBucket = null;
            public EventHandler<UpdateEventArgs> e_beforeUpdate;
            public EventHandler<UpdateEventArgs> e_afterUpdate;
		}

        /// <summary>
        /// Fixed-update-phase state, laid out the same way as UpdateFields and used through
        /// _fuFields.
        /// </summary>
        private class FixedUpdateFields
        {
            public ConcurrentQueue<FixedUpdateCallback> _preFixedUpdateCallbacks;
            public ConcurrentQueue<FixedUpdateCallback> _postFixedUpdateCallbacks;
            public UntilValueTaskQueue<int> _fixedUpdateTasks;
            public UntilValueTaskQueue<int> _afterFixedUpdateTasks;
            public List<SceneComponent.FixedUpdateCallback> _preSceneFixedUpdateCallbacksAdded = null;
            public List<SceneComponent.FixedUpdateCallback> _postSceneFixedUpdateCallbacksAdded = null;
            public SceneFixedUpdateCallback _onScenePreFixedUpdateCallback = null;
            public SceneFixedUpdateCallback _onScenePostFixedUpdateCallback = null;
            public int? _curFixedUpdateBucket = null;
            public EventHandler<FixedUpdateEventArgs> e_beforeFixedUpdate;
            public EventHandler<FixedUpdateEventArgs> e_afterFixedUpdate;
        }

        /// <summary>
        /// Input-phase state, laid out the same way as UpdateFields and used through _inputFields.
        /// </summary>
        private class InputFields
        {
            public ConcurrentQueue<InputCallback> _preInputCallbacks;
            public ConcurrentQueue<InputCallback> _postInputCallbacks;
            public UntilValueTaskQueue<int> _inputTasks;
            public UntilValueTaskQueue<int> _afterInputTasks;
            public List<SceneComponent.InputCallback> _preSceneInputCallbacksAdded = null;
            public List<SceneComponent.InputCallback> _postSceneInputCallbacksAdded = null;
            public SceneInputCallback _onScenePreInputCallback = null;
            public SceneInputCallback _onScenePostInputCallback = null;
            public int? _curInputBucket = null;
            public EventHandler<InputEventArgs> e_beforeInput;
            public EventHandler<InputEventArgs> e_afterInput;
        }

        /// <summary>
        /// Records which virtual methods a runtime type overrides. One instance is shared by every
        /// component of that type through s_overrideInfos.
        /// </summary>
        private class OverrideInfo
        {
			public bool OverridesDraw;
			public bool OverridesUpdate;
            public bool OverridesFixedUpdate;
            public bool OverridesInput;
			/// <summary>
			/// True only when GetRenderBounds is overridden; CreateOverrideInfo rejects a type that
			/// sets this without also overriding Draw.
			/// </summary>
			public bool OverridesGetRenderBounds;
		}
		
		/// <summary>
		/// Attach and detach events, raised from the Invoke* methods in the Internals region in the
		/// order those methods set.
		/// </summary>
		public event EventHandler<NodeEventArgs> Attaching;
		public event EventHandler<NodeEventArgs> Attached;
		public event EventHandler<NodeEventArgs> Detaching;
		public event EventHandler<NodeEventArgs> Detached;
		
		public event EventHandler<EventArgs> Activated;
		public event EventHandler<EventArgs> Deactivated;

		/// <summary>
		/// Every Before/After event accessor follows the same pattern: subscribing throws unless
		/// the matching method is overridden and allocates the phase state on demand, while
		/// unsubscribing is a no-op when that state was never created.
		/// </summary>
		public event EventHandler<DrawEventArgs> BeforeDraw
		{
			add
			{
				if( !OverridesDraw )
					throw new InvalidOperationException( "Attempting to subscribe to the BeforeDraw event of a component that does not override its Draw method." );

				// A subscription can arrive before any other draw hook has been used, so the field
				// object may not exist yet.
				LazyInitializer.EnsureInitialized<DrawFields>( ref _drawFields );
				_drawFields.e_beforeDraw += value;
			}
			// Removing a handler from a component that never got one does nothing and allocates no
			// state.
			remove
			{
				if( _drawFields != null )
					_drawFields.e_beforeDraw -= value;
			}
		}
		public event EventHandler<DrawEventArgs> AfterDraw
		{
			add
			{
				if( !OverridesDraw )
					throw new InvalidOperationException( "Attempting to subscribe to the AfterDraw event of a component that does not override its Draw method." );

				LazyInitializer.EnsureInitialized<DrawFields>( ref _drawFields );
				_drawFields.e_afterDraw += value;
			}
			remove
			{
				if( _drawFields != null )
					_drawFields.e_afterDraw -= value;
			}
		}
		
		public event EventHandler<UpdateEventArgs> BeforeUpdate
		{
			add
			{
				if( !OverridesUpdate )
					throw new InvalidOperationException( "Attempting to subscribe to the BeforeUpdate event of a component that does not override its Update method." );

				LazyInitializer.EnsureInitialized<UpdateFields>( ref _updateFields );
                _updateFields.e_beforeUpdate += value;
			}
			remove
			{
				if( _updateFields != null )
					_updateFields.e_beforeUpdate -= value;
			}
		}
		public event EventHandler<UpdateEventArgs> AfterUpdate
		{
			add
			{
				if( !OverridesUpdate )
					throw new InvalidOperationException( "Attempting to subscribe to the AfterUpdate event of a component that does not override its Update method." );

				LazyInitializer.EnsureInitialized<UpdateFields>( ref _updateFields );
                _updateFields.e_afterUpdate += value;
			}
			remove
			{
				if( _updateFields != null )
					_updateFields.e_afterUpdate -= value;
			}
		}

        public event EventHandler<FixedUpdateEventArgs> BeforeFixedUpdate
        {
            add
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeFixedUpdate event of a component that does not override its FixedUpdate method.");

                LazyInitializer.EnsureInitialized<FixedUpdateFields>(ref _fuFields);
                _fuFields.e_beforeFixedUpdate += value;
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
                
                LazyInitializer.EnsureInitialized<FixedUpdateFields>(ref _fuFields);
                _fuFields.e_afterFixedUpdate += value;
            }
            remove
            {
                if (_fuFields != null)
                    _fuFields.e_afterFixedUpdate -= value;
            }
        }

        public event EventHandler<InputEventArgs> BeforeInput
        {
            add
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to subscribe to the BeforeInput event of a component that does not override its Input method.");

                LazyInitializer.EnsureInitialized<InputFields>(ref _inputFields);
                _inputFields.e_beforeInput += value;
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

                LazyInitializer.EnsureInitialized<InputFields>(ref _inputFields);
                _inputFields.e_afterInput += value;
            }
            remove
            {
                if (_inputFields != null)
                    _inputFields.e_afterInput -= value;
            }
        }

		/// <summary>
		/// Example: a component with SelfActive true on an inactive node reports false, and it
		/// flips to true without any change to the component once the node activates (see
		/// OnNodeActivated).
		/// </summary>
		public bool IsActive
		{
			get{ return _nodeIsActive && SelfActive; }
		}
		public bool SelfActive
		{
			get{ return p_selfActive; }
			// Activation events fire only when the effective state really changes: with the node
			// inactive, only the flag is stored, and OnNodeActivated fires Activated later if the
			// flag is still true.
			set
			{
				if( value != p_selfActive )
				{
					p_selfActive = value;
					
					if( _nodeIsActive )
					{
						if( value )
							InvokeActivated();
						else
							InvokeDeactivated();
					}
				}
			}
		}

		/// <summary>
		/// The setter never writes _node itself; it only moves the component out of the old node's
		/// Components collection and into the new one, and setting null just detaches it.
		/// </summary>
		public SceneNode Node
		{
			get{ return _node; }
			set
			{
				// Reassigning the current node is a no-op, so the component is not removed and
				// re-added.
				if( ReferenceEquals(_node,value) )
					return;
				
				_node?.Components.Remove( this );
				value?.Components.Add( this );
			}
		}
		public SceneNode ParentNode
		{
			get{ return Node?.Parent; }
		}
		public SceneRoot RootNode
		{
			get{ return Node?.Root; }
		}

		/// <summary>
		/// Only stored here and read by the root through IRenderableSceneObject.RenderBucket; the
		/// guard ties it to components that draw.
		/// </summary>
		protected int RenderBucket
		{
			get{ return p_renderBucket; }
			set
			{
				if( !OverridesDraw )
					throw new InvalidOperationException( "Attempting to set the RenderBucket property of a component that does not override its Draw method." );
					
				p_renderBucket = value;
			}
		}
		/// <summary>
		/// Layer index passed to BoundedRenderables along with the bounds. A change schedules a
		/// rebound so the entry moves to the new layer.
		/// </summary>
		protected int RenderLayer
		{
			get{ return p_renderLayer; }
			set
			{
				if( !OverridesDraw )
					throw new InvalidOperationException( "Attempting to set the RenderLayer property of a component that does not override its Draw method." );
				// Example: 31 is accepted, while 32 or -1 throw before any state changes.
				if( value < 0 || value > 31 )
					throw new ArgumentOutOfRangeException( nameof(value), "The specified render layer must be between 0 and 31, inclusive." );

				if( value != p_renderLayer )
				{
					p_renderLayer = value;

					// Unbounded renderables carry no layer in the registry, so only bounded
					// components need work here.
					if( IsRenderBounded )
						SetNeedsReBound();
				}
			}
		}
		/// <summary>
		/// Turning rendering off or on changes registry membership: bounded components go through a
		/// rebound (ReBound removes the entry when rendering is off), and unbounded ones are added
		/// to or removed from UnboundedRenderables directly.
		/// </summary>
		protected bool RenderingEnabled
		{
			get{ return p_renderingEnabled; }
			set
			{
				if( !OverridesDraw )
					throw new InvalidOperationException( "Attempting to set the RenderingEnabeld property of a component that does not override its Draw method." );

				if( value != p_renderingEnabled )
				{
					p_renderingEnabled = value;

					if( IsRenderBounded )
						SetNeedsReBound();
					else if( IsActive )
					{
						// Only an active component is in the unbounded set, so an inactive one
						// just stores the flag and OnActivated picks it up later.
						if( value )
							RootNode.UnboundedRenderables.Add( this );
						else
							RootNode.UnboundedRenderables.Remove( this );
					}
				}
			}
		}

		/// <summary>
		/// Changing the bucket re-registers the component at once so the root's registry stays in
		/// step; ReAddUpdate touches the root only when the component is active or already
		/// registered.
		/// </summary>
		protected int UpdateBucket
		{
			get{ return p_updateBucket; }
			set
			{
				if( !OverridesUpdate )
					throw new InvalidOperationException( "Attempting to set the UpdateBucket property of a component that does not override its Update method." );
					
				if( value != p_updateBucket )
				{
					p_updateBucket = value;
					ReAddUpdate();
				}
			}
		}
		/// <summary>
		/// Shares ReAddUpdate with UpdateBucket: disabling removes the current registration, and
		/// enabling adds it back if the component is active.
		/// </summary>
		protected bool UpdatingEnabled
		{
			get{ return p_updatingEnabled; }
			set
			{
				if( !OverridesUpdate )
					throw new InvalidOperationException( "Attempting to set the UpdatingEnabled property of a component that does not override its Update method." );

				if( value != p_updatingEnabled )
				{
					p_updatingEnabled = value;
					ReAddUpdate();
				}
			}
		}

        protected int FixedUpdateBucket
        {
            get { return p_fixedUpdateBucket; }
            set
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to set the FixedUpdateBucket property of a component that does not override its FixedUpdate method.");

                if (value != p_fixedUpdateBucket)
                {
                    p_fixedUpdateBucket = value;
                    ReAddFixedUpdate();
                }
            }
        }
        protected bool FixedUpdatingEnabled
        {
            get { return p_fixedUpdatingEnabled; }
            set
            {
                if (!OverridesFixedUpdate)
                    throw new InvalidOperationException("Attempting to set the FixedUpdatingEnabled property of a component that does not override its FixedUpdate method.");

                if (value != p_fixedUpdatingEnabled)
                {
                    p_fixedUpdatingEnabled = value;
                    ReAddFixedUpdate();
                }
            }
        }

        protected int InputBucket
        {
            get { return p_inputBucket; }
            set
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to set the InputBucket property of a component that does not override its Input method.");

                if (value != p_inputBucket)
                {
                    p_inputBucket = value;
                    ReAddInput();
                }
            }
        }
        protected bool InputingEnabled
        {
            get { return p_inputingEnabled; }
            set
            {
                if (!OverridesInput)
                    throw new InvalidOperationException("Attempting to set the InputingEnabled property of a component that does not override its Input method.");

                if (value != p_inputingEnabled)
                {
                    p_inputingEnabled = value;
                    ReAddInput();
                }
            }
        }

		/// <summary>
		/// These values come from the per-type cache built in the constructor, so they are the same
		/// for every instance of one runtime type.
		/// </summary>
		public bool OverridesDraw
		{
			get{ return _overrideInfo.OverridesDraw; }
		}
		public bool OverridesUpdate
		{
			get{ return _overrideInfo.OverridesUpdate; }
		}
		public bool OverridesFixedUpdate
		{
			get { return _overrideInfo.OverridesFixedUpdate; }
		}
        public bool OverridesInput
        {
            get { return _overrideInfo.OverridesInput; }
        }
		/// <summary>
		/// Only components that both draw and report bounds go into the root's spatial
		/// BoundedRenderables; every other drawing component goes into UnboundedRenderables.
		/// </summary>
		public bool IsRenderBounded
		{
			get{ return _overrideInfo.OverridesDraw && _overrideInfo.OverridesGetRenderBounds; }
		}

		/// <summary>
		/// All four phases start enabled and the component starts self-active, but nothing is
		/// registered until it is attached to an active node.
		/// </summary>
		protected SceneComponent()
		{
			p_selfActive = true;
			p_renderingEnabled = true;
			p_updatingEnabled = true;
			p_fixedUpdatingEnabled = true;
			p_inputingEnabled = true;

			// Works in a constructor because building delegates to the virtual methods does not
			// call them; it only resolves which override is bound.
			_overrideInfo = GetOverrideInfo();
		}
		
		/// <summary>
		/// The clones dictionary maps originals to copies across one cloning pass, so a component
		/// reached twice, including through a cycle, yields the same copy.
		/// </summary>
		public SceneComponent Clone( IDictionary<object,object> clones )
		{
			if( clones == null )
				throw new ArgumentNullException( nameof(clones) );

			object cloneObj;
			// A component already copied in this pass is returned as-is without copying its
			// settings again.
			if( clones.TryGetValue(this,out cloneObj) )
				return (SceneComponent) cloneObj;

			SceneComponent clone = GetClone( clones );
			clone.SelfActive = SelfActive;
			// Settings are copied only for phases the type overrides, because the setters of the
			// others throw. The copy is unattached and therefore inactive, so the setters only
			// store values and register nothing.
			if( OverridesUpdate )
			{
				clone.UpdateBucket = UpdateBucket;
				clone.UpdatingEnabled = UpdatingEnabled;
			}
			if( OverridesFixedUpdate )
			{
				clone.FixedUpdateBucket = FixedUpdateBucket;
				clone.FixedUpdatingEnabled = FixedUpdatingEnabled;
			}
			if( OverridesDraw )
			{
				clone.RenderBucket = RenderBucket;
				clone.RenderLayer = RenderLayer;
				clone.RenderingEnabled = RenderingEnabled;
			}
            if( OverridesInput )
            {
                clone.InputBucket = InputBucket;
                clone.InputingEnabled = InputingEnabled;
            }
			// The entry is added after the settings are copied. Dictionary.Add throws if GetClone
			// already put this component in the map itself.
			clones.Add( this, clone );
			return clone;
		}

        /// <summary>
        /// The task comes from the _inputTasks counter, which the Input wrapper raises by one just
        /// before each Input call; the after variant uses the counter raised just after.
        /// </summary>
        public Task UntilInput( int count=1 )
        {
            if( !OverridesInput )
                throw new InvalidOperationException( "Attempting to get an UntilInput task for a SceneComponent that doesn't override its Input method." );

            LazyInitializer.EnsureInitialized<InputFields>( ref _inputFields );
            LazyInitializer.EnsureInitialized<UntilValueTaskQueue<int>>( ref _inputFields._inputTasks );
            return _inputFields._inputTasks.UntilDelta( count );
        }
        public Task UntilAfterInput( int count=1 )
        {
            if( !OverridesInput )
                throw new InvalidOperationException( "Attempting to get an UntilAfterInput task for a SceneComponent that doesn't override its Input method." );

            LazyInitializer.EnsureInitialized<InputFields>( ref _inputFields );
            LazyInitializer.EnsureInitialized<UntilValueTaskQueue<int>>( ref _inputFields._afterInputTasks );
            return _inputFields._afterInputTasks.UntilDelta( count );
        }

        /// <summary>
        /// Same scheme as the input tasks, driven by the counters around Draw.
        /// </summary>
        public Task UntilDraw( int count=1 )
		{
			if( !OverridesDraw )
				throw new InvalidOperationException( "Attempting to get an UntilDraw task for a SceneComponent that doesn't override its Draw method." );

			LazyInitializer.EnsureInitialized<DrawFields>( ref _drawFields );
            LazyInitializer.EnsureInitialized<UntilValueTaskQueue<int>>( ref _drawFields._drawTasks );
			return _drawFields._drawTasks.UntilDelta( count );
		}
		public Task UntilAfterDraw( int count=1 )
		{
			if( !OverridesDraw )
				throw new InvalidOperationException( "Attempting to get an UntilAfterDraw task for a SceneComponent that doesn't override its Draw method." );

			LazyInitializer.EnsureInitialized<DrawFields>( ref _drawFields );
			LazyInitializer.EnsureInitialized<UntilValueTaskQueue<int>>( ref _drawFields._afterDrawTasks );
			return _drawFields._afterDrawTasks.UntilDelta( count );
		}
		
		public Task UntilUpdate( int count=1 )
		{
			if( !OverridesUpdate )
				throw new InvalidOperationException( "Attempting to get an UntilUpdate task for a SceneComponent that doesn't override its Update method." );
		
			LazyInitializer.EnsureInitialized<UpdateFields>( ref _updateFields );
			LazyInitializer.EnsureInitialized<UntilValueTaskQueue<int>>( ref _updateFields._updateTasks );
			return _updateFields._updateTasks.UntilDelta(count);
		}
		public Task UntilAfterUpdate( int count=1 )
		{
			if( !OverridesUpdate )
				throw new InvalidOperationException( "Attempting to get an UntilAfterUpdate task for a SceneComponent that doesn't override its Update method." );

			LazyInitializer.EnsureInitialized<UpdateFields>( ref _updateFields );
			LazyInitializer.EnsureInitialized<UntilValueTaskQueue<int>>( ref _updateFields._afterUpdateTasks );
			return _updateFields._afterUpdateTasks.UntilDelta(count);
		}

        public Task UntilFixedUpdate( int count=1 )
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to get an UntilFixedUpdate task for a SceneComponent that doesn't override its FixedUpdate method.");

            LazyInitializer.EnsureInitialized<FixedUpdateFields>(ref _fuFields);
            LazyInitializer.EnsureInitialized<UntilValueTaskQueue<int>>(ref _fuFields._fixedUpdateTasks);
            return _fuFields._fixedUpdateTasks.UntilDelta(count);
        }
        public Task UntilAfterFixedUpdate( int count=1 )
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to get an UntilAfterFixedUpdate task for a SceneComponent that doesn't override its FixedUpdate method.");

            LazyInitializer.EnsureInitialized<FixedUpdateFields>(ref _fuFields);
            LazyInitializer.EnsureInitialized<UntilValueTaskQueue<int>>( ref _fuFields._afterFixedUpdateTasks );
            return _fuFields._afterFixedUpdateTasks.UntilDelta(count);
        }
		
		/// <summary>
		/// The explicit interface members expose the protected settings and the wrapped phase
		/// methods to the root, which calls them while it processes its registries.
		/// </summary>
		int IRenderableSceneObject.RenderBucket
		{
			get{ return RenderBucket; }
		}
		int IRenderableSceneObject.RenderLayer
		{
			get{ return RenderLayer; }
		}

		/// <summary>
		/// Order of one draw: queued pre-draw callbacks, BeforeDraw, the UntilDraw counter, Draw,
		/// the UntilAfterDraw counter, AfterDraw, then queued post-draw callbacks. With no draw
		/// state allocated, only Draw runs.
		/// </summary>
		void IRenderableSceneObject.Draw( SceneViewport viewport, SceneCamera camera, SceneRoot root, in RotRect viewRect )
		{
			if( _drawFields != null )
			{
				if( _drawFields._preDrawCallbacks != null )
				{
					// The loop drains until the queue is empty, so a callback that enqueues
					// another pre-draw callback gets it run in the same pass.
					while( _drawFields._preDrawCallbacks.TryDequeue( out DrawCallback callback ) )
						callback( viewport, camera, root, viewRect );
				}

				// A new args object is made for each event because the view rectangle arrives as
				// an in parameter and has to be copied into it.
				_drawFields.e_beforeDraw?.Invoke( this, new DrawEventArgs(viewport,camera,root,viewRect) );

				// The counter goes up before Draw, so a task waiting on UntilDraw resumes around
				// this draw and not after it.
				if( _drawFields._drawTasks != null )
					_drawFields._drawTasks.Value++;
				Draw( viewport, camera, root, viewRect );
				if( _drawFields._afterDrawTasks != null )
					_drawFields._afterDrawTasks.Value++;
				
				_drawFields.e_afterDraw?.Invoke( this, new DrawEventArgs(viewport,camera,root,viewRect) );

				if( _drawFields._postDrawCallbacks != null )
				{
					while( _drawFields._postDrawCallbacks.TryDequeue( out DrawCallback callback ) )
						callback( viewport, camera, root, viewRect );
				}
			}
			else
				Draw( viewport, camera, root, viewRect );
		}
		
		/// <summary>
		/// Same order as the draw wrapper: pre callbacks, BeforeUpdate, counter, Update, after
		/// counter, AfterUpdate, post callbacks.
		/// </summary>
		void IUpdateableSceneObject.Update( SceneRoot root )
		{
			if( _updateFields != null )
			{
				if( _updateFields._preUpdateCallbacks != null )
				{
					while( _updateFields._preUpdateCallbacks.TryDequeue( out UpdateCallback callback ) )
						callback( root );
				}

				_updateFields.e_beforeUpdate?.Invoke( this, new UpdateEventArgs(root) );

				if( _updateFields._updateTasks != null )
					_updateFields._updateTasks.Value++;
				Update( root );
                if( _updateFields._afterUpdateTasks != null )
                    _updateFields._afterUpdateTasks.Value++;
				
				_updateFields.e_afterUpdate?.Invoke( this, new UpdateEventArgs(root) );

				if( _updateFields._postUpdateCallbacks != null )
				{
					while( _updateFields._postUpdateCallbacks.TryDequeue( out UpdateCallback callback ) )
						callback( root );
				}
			}
			else
				Update( root );
		}

        /// <summary>
        /// Same order as the draw wrapper, with the fixed updater passed through to each callback
        /// and event.
        /// </summary>
        void IFixedUpdateableSceneObject.FixedUpdate( FixedUpdater fixedUpdater, SceneRoot root )
        {
            if (_fuFields != null)
            {
                if (_fuFields._preFixedUpdateCallbacks != null)
                {
                    while (_fuFields._preFixedUpdateCallbacks.TryDequeue(out FixedUpdateCallback callback))
                        callback(fixedUpdater,root);
                }

                _fuFields.e_beforeFixedUpdate?.Invoke(this,new FixedUpdateEventArgs(fixedUpdater,root));

                if (_fuFields._fixedUpdateTasks != null)
                    _fuFields._fixedUpdateTasks.Value++;
                FixedUpdate(fixedUpdater, root);
                if (_fuFields._afterFixedUpdateTasks != null)
                    _fuFields._afterFixedUpdateTasks.Value++;

                _fuFields.e_afterFixedUpdate?.Invoke(this,new FixedUpdateEventArgs(fixedUpdater,root));

                if (_fuFields._postFixedUpdateCallbacks != null)
                {
                    while (_fuFields._postFixedUpdateCallbacks.TryDequeue(out FixedUpdateCallback callback))
                        callback(fixedUpdater,root);
                }
            }
            else
                FixedUpdate(fixedUpdater, root);
        }

        /// <summary>
        /// Same order as the draw wrapper. The viewport reaches the events and Input, but the
        /// one-time input callbacks receive only the mouse location and root.
        /// </summary>
        void IInputableSceneObject.Input( in Vector2D worldMouseLoc, SceneViewport viewport, SceneRoot root )
        {
            if( _inputFields != null )
            {
                if( _inputFields._preInputCallbacks != null )
                {
                    // InputCallback has no viewport parameter, so queued callbacks get just the
                    // world mouse position and the root.
                    while( _inputFields._preInputCallbacks.TryDequeue( out InputCallback callback ) )
                        callback( worldMouseLoc, root );
                }

                _inputFields.e_beforeInput?.Invoke( this, new InputEventArgs(worldMouseLoc,viewport,root) );

                if( _inputFields._inputTasks != null )
                    _inputFields._inputTasks.Value++;
                Input( worldMouseLoc, viewport, root );
                if( _inputFields._afterInputTasks != null )
                    _inputFields._afterInputTasks.Value++;

                _inputFields.e_afterInput?.Invoke( this, new InputEventArgs(worldMouseLoc,viewport,root) );

                if( _inputFields._postInputCallbacks != null )
                {
                    while( _inputFields._postInputCallbacks.TryDequeue( out InputCallback callback ) )
                        callback( worldMouseLoc, root );
                }
            }
            else
                Input( worldMouseLoc, viewport, root );
        }
		
		/// <summary>
		/// The four phase methods throw if reached without an override, and CreateOverrideInfo uses
		/// exactly that override to decide whether the component takes part in the phase.
		/// </summary>
		protected virtual void Draw( SceneViewport viewport, SceneCamera camera, SceneRoot root, in RotRect viewRect )
		{
			throw new InvalidOperationException( "The Draw method has not been overridden in the derived class." );
		}
		protected virtual void Update( SceneRoot root )
		{
			throw new InvalidOperationException( "The Update method has not been overridden in the derived class." );
		}
        protected virtual void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            throw new InvalidOperationException("The FixedUpdate method has not been overridden in the derived class.");
        }
        protected virtual void Input(in Vector2D worldMouseLoc, SceneViewport viewport, SceneRoot root)
        {
            throw new InvalidOperationException("The Input method has not been overridden in the derived class.");
        }
		
		/// <summary>
		/// Unlike the per-component callbacks, this one runs on the root's pre-draw pass and needs
		/// no Draw override. It is stored first, so it survives if no root exists yet (RootNode
		/// null) and OnActivated can register it later.
		/// </summary>
		protected void AddOneTimePreSceneDrawCallback( DrawCallback callback )
		{
			LazyInitializer.EnsureInitialized( ref _drawFields );
			LazyInitializer.EnsureInitialized( ref _drawFields._preSceneDrawCallbacksAdded );
			// The list is locked because the scene handler removes entries from it under the same
			// lock.
			lock( _drawFields._preSceneDrawCallbacksAdded )
				_drawFields._preSceneDrawCallbacksAdded.Add( callback );
			// Registering while a root exists lets the callback run on its next pre-draw pass;
			// without a root this call does nothing.
			AddOneTimePreSceneDrawCallbackToRoot( callback );
		}
		private void AddOneTimePreSceneDrawCallbackToRoot( DrawCallback callback )
		{
			// The delegate is created once per component and reused, so every pending callback
			// reaches the root through the same handler and is told apart by custom data.
			LazyInitializer.EnsureInitialized( ref _drawFields._onScenePreDrawCallback, () => new SceneDrawCallback(OnScenePreDrawCallback) );
			RootNode?.AddOneTimePreDrawCallback( _drawFields._onScenePreDrawCallback, callback );
		}
		/// <summary>
		/// Called by the root with the real callback as custom data. It runs the callback only for
		/// the root the component belongs to now and only while it is active, so a stale
		/// registration on a former root is ignored.
		/// </summary>
		private void OnScenePreDrawCallback( SceneViewport viewport, SceneCamera camera, SceneRoot root, in RotRect viewRect, object customData )
		{
			var callback = (DrawCallback) customData;
			// When this check fails the callback stays in the pending list, and the next
			// OnActivated registers it with the current root.
			if( ReferenceEquals(root,RootNode) && IsActive )
			{
				lock( _drawFields._preSceneDrawCallbacksAdded )
				{
					// Remove succeeds once per pending entry, so if the root calls a callback that
					// was registered twice (before and after a reactivation), it still runs only
					// once.
					if( _drawFields._preSceneDrawCallbacksAdded.Remove(callback) )
						callback( viewport, camera, root, viewRect );
				}
			}
		}
		/// <summary>
		/// Post-draw mirror of AddOneTimePreSceneDrawCallback, going through the root's post-draw
		/// pass.
		/// </summary>
		protected void AddOneTimePostSceneDrawCallback( DrawCallback callback )
		{
			LazyInitializer.EnsureInitialized( ref _drawFields );
			LazyInitializer.EnsureInitialized( ref _drawFields._postSceneDrawCallbacksAdded );
			lock( _drawFields._postSceneDrawCallbacksAdded )
				_drawFields._postSceneDrawCallbacksAdded.Add( callback );
			AddOneTimePostSceneDrawCallbackToRoot( callback );
		}
		private void AddOneTimePostSceneDrawCallbackToRoot( DrawCallback callback )
		{
			LazyInitializer.EnsureInitialized( ref _drawFields._onScenePostDrawCallback, () => new SceneDrawCallback(OnScenePostDrawCallback) );
			RootNode?.AddOneTimePostDrawCallback( _drawFields._onScenePostDrawCallback, callback );
		}
		private void OnScenePostDrawCallback( SceneViewport viewport, SceneCamera camera, SceneRoot root, in RotRect viewRect, object customData )
		{
			var callback = (DrawCallback) customData;
			if( ReferenceEquals(root,RootNode) && IsActive )
			{
				lock( _drawFields._postSceneDrawCallbacksAdded )
				{
					if( _drawFields._postSceneDrawCallbacksAdded.Remove(callback) )
						callback( viewport, camera, root, viewRect );
				}
			}
		}

		/// <summary>
		/// Update-phase version of the scene-level one-time callbacks; the pending list, cached
		/// handler and once-only Remove work as in the draw versions.
		/// </summary>
		protected void AddOneTimePreSceneUpdateCallback( UpdateCallback callback )
		{
			LazyInitializer.EnsureInitialized( ref _updateFields );
			LazyInitializer.EnsureInitialized( ref _updateFields._preSceneUpdateCallbacksAdded );
			lock( _updateFields._preSceneUpdateCallbacksAdded )
				_updateFields._preSceneUpdateCallbacksAdded.Add( callback );
			AddOneTimePreSceneUpdateCallbackToRoot( callback );
		}
		private void AddOneTimePreSceneUpdateCallbackToRoot( UpdateCallback callback )
		{
			LazyInitializer.EnsureInitialized( ref _updateFields._onScenePreUpdateCallback, () => new SceneUpdateCallback(OnScenePreUpdateCallback) );
			RootNode?.AddOneTimePreUpdateCallback( _updateFields._onScenePreUpdateCallback, callback );
		}
		private void OnScenePreUpdateCallback( SceneRoot root, object customData )
		{
			var callback = (UpdateCallback) customData;
			if( ReferenceEquals(root,RootNode) && IsActive )
			{
				lock( _updateFields._preSceneUpdateCallbacksAdded )
				{
					if( _updateFields._preSceneUpdateCallbacksAdded.Remove(callback) )
						callback( root );
				}
			}
		}
		protected void AddOneTimePostSceneUpdateCallback( UpdateCallback callback )
		{
			LazyInitializer.EnsureInitialized( ref _updateFields );
			LazyInitializer.EnsureInitialized( ref _updateFields._postSceneUpdateCallbacksAdded );
			lock( _updateFields._postSceneUpdateCallbacksAdded )
				_updateFields._postSceneUpdateCallbacksAdded.Add( callback );
			AddOneTimePostSceneUpdateCallbackToRoot( callback );
		}
		private void AddOneTimePostSceneUpdateCallbackToRoot( UpdateCallback callback )
		{
			LazyInitializer.EnsureInitialized( ref _updateFields._onScenePostUpdateCallback, () => new SceneUpdateCallback(OnScenePostUpdateCallback) );
			RootNode?.AddOneTimePostUpdateCallback( _updateFields._onScenePostUpdateCallback, callback );
		}
		private void OnScenePostUpdateCallback( SceneRoot root, object customData )
		{
			var callback = (UpdateCallback) customData;
			if( ReferenceEquals(root,RootNode) && IsActive )
			{
				lock( _updateFields._postSceneUpdateCallbacksAdded )
				{
					if( _updateFields._postSceneUpdateCallbacksAdded.Remove(callback) )
						callback( root );
				}
			}
		}

        /// <summary>
        /// Fixed-update version of the scene-level one-time callbacks, with the same pending-list
        /// and once-only handling.
        /// </summary>
        protected void AddOneTimePreSceneFixedUpdateCallback( FixedUpdateCallback callback )
        {
            LazyInitializer.EnsureInitialized( ref _fuFields );
            LazyInitializer.EnsureInitialized( ref _fuFields._preSceneFixedUpdateCallbacksAdded );
            lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                _fuFields._preSceneFixedUpdateCallbacksAdded.Add(callback);
            AddOneTimePreSceneFixedUpdateCallbackToRoot(callback);
        }
        private void AddOneTimePreSceneFixedUpdateCallbackToRoot( FixedUpdateCallback callback )
        {
            LazyInitializer.EnsureInitialized( ref _fuFields._onScenePreFixedUpdateCallback, () => new SceneFixedUpdateCallback(OnScenePreFixedUpdateCallback) );
            RootNode?.AddOneTimePreFixedUpdateCallback( _fuFields._onScenePreFixedUpdateCallback, callback );
        }
        private void OnScenePreFixedUpdateCallback( FixedUpdater fixedUpdater, SceneRoot root, object customData )
        {
            var callback = (FixedUpdateCallback) customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                {
                    if( _fuFields._preSceneFixedUpdateCallbacksAdded.Remove(callback) )
                        callback( fixedUpdater, root );
                }
            }
        }
        protected void AddOneTimePostSceneFixedUpdateCallback( FixedUpdateCallback callback )
        {
            LazyInitializer.EnsureInitialized( ref _fuFields );
            LazyInitializer.EnsureInitialized( ref _fuFields._postSceneFixedUpdateCallbacksAdded );
            lock (_fuFields._postSceneFixedUpdateCallbacksAdded)
                _fuFields._postSceneFixedUpdateCallbacksAdded.Add(callback);
            AddOneTimePostSceneFixedUpdateCallbackToRoot(callback);
        }
        private void AddOneTimePostSceneFixedUpdateCallbackToRoot( FixedUpdateCallback callback )
        {
            LazyInitializer.EnsureInitialized( ref _fuFields._onScenePostFixedUpdateCallback, () => new SceneFixedUpdateCallback(OnScenePostFixedUpdateCallback) );
            RootNode?.AddOneTimePostFixedUpdateCallback( _fuFields._onScenePostFixedUpdateCallback, callback );
        }
        private void OnScenePostFixedUpdateCallback(FixedUpdater fixedUpdater, SceneRoot root, object customData)
        {
            var callback = (FixedUpdateCallback) customData;
            if (ReferenceEquals(root, RootNode) && IsActive)
            {
                lock (_fuFields._postSceneFixedUpdateCallbacksAdded)
                {
                    if( _fuFields._postSceneFixedUpdateCallbacksAdded.Remove(callback) )
                        callback( fixedUpdater, root );
                }
            }
        }
        
        /// <summary>
        /// Input version of the scene-level one-time callbacks, with the same pending-list and
        /// once-only handling.
        /// </summary>
        protected void AddOneTimePreSceneInputCallback( InputCallback callback )
        {
            LazyInitializer.EnsureInitialized( ref _inputFields );
            LazyInitializer.EnsureInitialized( ref _inputFields._preSceneInputCallbacksAdded );
            lock (_inputFields._preSceneInputCallbacksAdded)
                _inputFields._preSceneInputCallbacksAdded.Add(callback);
            AddOneTimePreSceneInputCallbackToRoot(callback);
        }
        private void AddOneTimePreSceneInputCallbackToRoot( InputCallback callback )
        {
            LazyInitializer.EnsureInitialized( ref _inputFields._onScenePreInputCallback, () => new SceneInputCallback(OnScenePreInputCallback) );
            RootNode?.AddOneTimePreInputCallback( _inputFields._onScenePreInputCallback, callback );
        }
        private void OnScenePreInputCallback( in Vector2D worldMouseLoc, SceneRoot root, object customData )
        {
            var callback = (InputCallback) customData;
            if( ReferenceEquals(root,RootNode) && IsActive )
            {
                lock( _inputFields._preSceneInputCallbacksAdded )
                {
                    if( _inputFields._preSceneInputCallbacksAdded.Remove(callback) )
                        callback( worldMouseLoc, root );
                }
            }
        }
        protected void AddOneTimePostSceneInputCallback( InputCallback callback )
        {
            LazyInitializer.EnsureInitialized( ref _inputFields );
            LazyInitializer.EnsureInitialized( ref _inputFields._postSceneInputCallbacksAdded );
            lock( _inputFields._postSceneInputCallbacksAdded )
                _inputFields._postSceneInputCallbacksAdded.Add(callback);
            AddOneTimePostSceneInputCallbackToRoot(callback);
        }
        private void AddOneTimePostSceneInputCallbackToRoot( InputCallback callback )
        {
            LazyInitializer.EnsureInitialized( ref _inputFields._onScenePostInputCallback, () => new SceneInputCallback(OnScenePostInputCallback) );
            RootNode?.AddOneTimePostInputCallback( _inputFields._onScenePostInputCallback, callback );
        }
        private void OnScenePostInputCallback( in Vector2D worldMouseLoc, SceneRoot root, object customData )
        {
            var callback = (InputCallback) customData;
            if( ReferenceEquals(root,RootNode) && IsActive )
            {
                lock( _inputFields._postSceneInputCallbacksAdded )
                {
                    if( _inputFields._postSceneInputCallbacksAdded.Remove(callback) )
                        callback( worldMouseLoc, root );
                }
            }
        }

		/// <summary>
		/// Per-component one-time callbacks: each is queued and runs exactly once, on the next
		/// wrapped Draw of this component, and then leaves the queue.
		/// </summary>
		protected void AddOneTimePreDrawCallback( DrawCallback callback )
		{
			if( !OverridesDraw )
				throw new InvalidOperationException( "Attempting to add a one-time pre-draw callback to a component that does not override its Draw method." );

			LazyInitializer.EnsureInitialized( ref _drawFields );
			LazyInitializer.EnsureInitialized( ref _drawFields._preDrawCallbacks );
			// No lock is needed: ConcurrentQueue allows enqueuing while the Draw wrapper is
			// dequeuing.
			_drawFields._preDrawCallbacks.Enqueue( callback );
		}
		protected void AddOneTimePostDrawCallback( DrawCallback callback )
		{
			if( !OverridesDraw )
				throw new InvalidOperationException( "Attempting to add a one-time post-draw callback to a component that does not override its Draw method." );

			LazyInitializer.EnsureInitialized( ref _drawFields );
			LazyInitializer.EnsureInitialized( ref _drawFields._postDrawCallbacks );
			_drawFields._postDrawCallbacks.Enqueue( callback );
		}

		protected void AddOneTimePreUpdateCallback( UpdateCallback callback )
		{
			if( !OverridesUpdate )
				throw new InvalidOperationException( "Attempting to add a one-time pre-update callback to a component that does not override its Update method." );

			LazyInitializer.EnsureInitialized( ref _updateFields );
			LazyInitializer.EnsureInitialized( ref _updateFields._preUpdateCallbacks );
			_updateFields._preUpdateCallbacks.Enqueue( callback );
		}
		protected void AddOneTimePostUpdateCallback( UpdateCallback callback )
		{
			if( !OverridesUpdate )
				throw new InvalidOperationException( "Attempting to add a one-time post-update callback to a component that does not override its Update method." );

			LazyInitializer.EnsureInitialized( ref _updateFields );
			LazyInitializer.EnsureInitialized( ref _updateFields._postUpdateCallbacks );
			_updateFields._postUpdateCallbacks.Enqueue( callback );
		}

        protected void AddOneTimePreFixedUpdateCallback( FixedUpdateCallback callback )
        {
            if( !OverridesFixedUpdate )
                throw new InvalidOperationException( "Attempting to add a one-time pre-fixed-update callback to a component that does not override its FixedUpdate method." );

            LazyInitializer.EnsureInitialized( ref _fuFields );
            LazyInitializer.EnsureInitialized( ref _fuFields._preFixedUpdateCallbacks );
            _fuFields._preFixedUpdateCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePostFixedUpdateCallback( FixedUpdateCallback callback )
        {
            if (!OverridesFixedUpdate)
                throw new InvalidOperationException("Attempting to add a one-time post-fixed-update callback to a component that does not override its FixedUpdate method.");

            LazyInitializer.EnsureInitialized( ref _fuFields );
            LazyInitializer.EnsureInitialized( ref _fuFields._postFixedUpdateCallbacks );
            _fuFields._postFixedUpdateCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePreInputCallback( InputCallback callback )
        {
            if( !OverridesInput )
                throw new InvalidOperationException( "Attempting to add a one-time pre-input callback to a component that does not override its Input method." );

            LazyInitializer.EnsureInitialized( ref _inputFields );
            LazyInitializer.EnsureInitialized( ref _inputFields._preInputCallbacks );
            _inputFields._preInputCallbacks.Enqueue(callback);
        }
        protected void AddOneTimePostInputCallback( InputCallback callback )
        {
            if (!OverridesInput)
                throw new InvalidOperationException("Attempting to add a one-time post-input callback to a component that does not override its Input method.");

            LazyInitializer.EnsureInitialized( ref _inputFields );
            LazyInitializer.EnsureInitialized( ref _inputFields._postInputCallbacks );
            _inputFields._postInputCallbacks.Enqueue(callback);
        }

		/// <summary>
		/// Called from InvokeAttached once the node is set. It copies the node's active state and
		/// activates the component if it is self-active as well.
		/// </summary>
		private void OnAttached()
		{
			_nodeIsActive = Node.IsActive;
			
			if( _nodeIsActive && SelfActive )
				InvokeActivated();
		}
		/// <summary>
		/// Runs while the component is still attached, so OnDeactivated can still reach RootNode to
		/// remove registrations.
		/// </summary>
		private void OnDetaching()
		{
			if( _nodeIsActive )
			{
				_nodeIsActive = false;

				if( SelfActive )
					InvokeDeactivated();
			}
		}
		
		/// <summary>
		/// Runs on each change from inactive to active. Each pending scene-level callback list is
		/// handed again to the current root, then the component registers with the render, update,
		/// fixed-update and input registries as its overrides and enabled flags allow.
		/// </summary>
		private void OnActivated()
		{
			if( _drawFields?._preSceneDrawCallbacksAdded != null )
			{
				lock( _drawFields._preSceneDrawCallbacksAdded )
				{
					// Every entry is registered again, even if an earlier registration on the same
					// root may still fire; the once-only Remove in the handler keeps each callback
					// to a single run.
					foreach( var callback in _drawFields._preSceneDrawCallbacksAdded )
						AddOneTimePreSceneDrawCallbackToRoot( callback );
				}
			}
			if( _drawFields?._postSceneDrawCallbacksAdded != null )
			{
				lock( _drawFields._postSceneDrawCallbacksAdded )
				{
					foreach( var callback in _drawFields._postSceneDrawCallbacksAdded )
						AddOneTimePostSceneDrawCallbackToRoot( callback );
				}
			}

			if( _updateFields?._preSceneUpdateCallbacksAdded != null )
			{
				lock( _updateFields._preSceneUpdateCallbacksAdded )
				{
					foreach( var callback in _updateFields._preSceneUpdateCallbacksAdded )
						AddOneTimePreSceneUpdateCallbackToRoot( callback );
				}
			}
			if( _updateFields?._postSceneUpdateCallbacksAdded != null )
			{
				lock( _updateFields._postSceneUpdateCallbacksAdded )
				{
					foreach( var callback in _updateFields._postSceneUpdateCallbacksAdded )
						AddOneTimePostSceneUpdateCallbackToRoot( callback );
				}
			}

            if (_fuFields?._preSceneFixedUpdateCallbacksAdded != null )
            {
                lock (_fuFields._preSceneFixedUpdateCallbacksAdded)
                {
                    foreach (var callback in _fuFields._preSceneFixedUpdateCallbacksAdded)
                        AddOneTimePreSceneFixedUpdateCallbackToRoot(callback);
                }
            }
            if (_fuFields?._postSceneFixedUpdateCallbacksAdded != null )
            {
                lock (_fuFields._postSceneFixedUpdateCallbacksAdded)
                {
                    foreach (var callback in _fuFields._postSceneFixedUpdateCallbacksAdded)
                        AddOneTimePostSceneFixedUpdateCallbackToRoot(callback);
                }
            }

            if( _inputFields?._preSceneInputCallbacksAdded != null )
            {
                lock( _inputFields._preSceneInputCallbacksAdded )
                {
                    foreach( var callback in _inputFields._preSceneInputCallbacksAdded )
                        AddOneTimePreSceneInputCallbackToRoot( callback );
                }
            }
            if( _inputFields?._postSceneInputCallbacksAdded != null )
            {
                lock( _inputFields._postSceneInputCallbacksAdded )
                {
                    foreach( var callback in _inputFields._postSceneInputCallbacksAdded )
                        AddOneTimePostSceneInputCallbackToRoot( callback );
                }
            }

			// Bounded components don't join the spatial set here; a rebound is scheduled so
			// GetRenderBounds can compute their rectangle during the next pre-draw pass.
			if( OverridesDraw )
			{
				if( IsRenderBounded )
					SetNeedsReBound();
				else if( RenderingEnabled )
					RootNode.UnboundedRenderables.Add( this );
			}

			// ReAdd* removes any stale registration and then adds under the current bucket, since
			// IsActive is now true.
			if( OverridesUpdate )
				ReAddUpdate();

            if (OverridesFixedUpdate)
                ReAddFixedUpdate();

            if (OverridesInput)
                ReAddInput();
		}
		/// <summary>
		/// Undoes OnActivated's registrations while RootNode is still reachable; the pending
		/// scene-level callback lists are kept for the next activation.
		/// </summary>
		private void OnDeactivated()
		{
			if( OverridesDraw )
			{
				if( IsRenderBounded )
				{
					// Clearing the flag makes a ReBound already queued on the root return at once,
					// and lets the next SetNeedsReBound schedule a new one.
					_drawFields._needsReBound = 0;

					if( _drawFields._curKey.HasValue )
					{
						RootNode.BoundedRenderables.Remove( _drawFields._curKey.Value );
						_drawFields._curKey = null;
					}
				}
				else if( RootNode != null && !IsRenderBounded && RenderingEnabled )
					RootNode.UnboundedRenderables.Remove( this );
			}

			// The bucket field is used rather than UpdateBucket, because it records where the
			// component was actually added.
			if( OverridesUpdate && _updateFields._curUpdateBucket.HasValue )
			{
				RootNode.Updateables.Remove( _updateFields._curUpdateBucket.Value, this );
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
		
		/// <summary>
		/// Keeps registration in step with the current settings. Example: registered in bucket 0,
		/// UpdateBucket set to 5 on an active component, so it leaves bucket 0, joins bucket 5 and
		/// records 5. If UpdatingEnabled is false, it leaves bucket 0 and records null.
		/// </summary>
		private void ReAddUpdate()
		{
			if( !OverridesUpdate )
				throw new InvalidOperationException( "Attempting to re-update-add a component that does not override its Update method." );
			
			LazyInitializer.EnsureInitialized( ref _updateFields );
			// RootNode is reached only when a registration exists, so an unattached component can
			// change its bucket without a root.
			if( _updateFields._curUpdateBucket.HasValue )
				RootNode.Updateables.Remove( _updateFields._curUpdateBucket.Value, this );

			// IsActive is checked first, so RootNode is non-null whenever the add runs.
			if( IsActive && UpdatingEnabled )
			{
				_updateFields._curUpdateBucket = UpdateBucket;
				RootNode.Updateables.Add( _updateFields._curUpdateBucket.Value, this );
			}
			else
				_updateFields._curUpdateBucket = null;
		}
		/// <summary>
		/// Same remove-then-add scheme as ReAddUpdate, for the FixedUpdateables registry.
		/// </summary>
		private void ReAddFixedUpdate()
		{
			if( !OverridesFixedUpdate )
				throw new InvalidOperationException( "Attempting to re-fixed-update-add a component that does not override its FixedUpdate method." );
			
			LazyInitializer.EnsureInitialized( ref _fuFields );
			if( _fuFields._curFixedUpdateBucket.HasValue )
				RootNode.FixedUpdateables.Remove( _fuFields._curFixedUpdateBucket.Value, this );

			if( IsActive && FixedUpdatingEnabled )
			{
				_fuFields._curFixedUpdateBucket = FixedUpdateBucket;
				RootNode.FixedUpdateables.Add( _fuFields._curFixedUpdateBucket.Value, this );
			}
			else
				_fuFields._curFixedUpdateBucket = null;
		}
        /// <summary>
        /// Same remove-then-add scheme as ReAddUpdate, for the Inputables registry.
        /// </summary>
        private void ReAddInput()
        {
            if( !OverridesInput )
                throw new InvalidOperationException( "Attempting to re-input-add a component that does not override its Input method." );
			
			LazyInitializer.EnsureInitialized( ref _inputFields );
			if( _inputFields._curInputBucket.HasValue )
				RootNode.Inputables.Remove( _inputFields._curInputBucket.Value, this );

			if( IsActive && InputingEnabled )
			{
				_inputFields._curInputBucket = InputBucket;
				RootNode.Inputables.Add( _inputFields._curInputBucket.Value, this );
			}
			else
				_inputFields._curInputBucket = null;
        }

		/// <summary>
		/// Asks for bounds to be recomputed on the root's next pre-draw pass. Many calls before
		/// that pass collapse into one ReBound.
		/// </summary>
		protected void SetNeedsReBound()
		{
			if( !OverridesDraw )
				throw new InvalidOperationException( "Attempting to set needs-re-bound of a component that does not override its Draw method." );
			if( !IsRenderBounded )
				throw new InvalidOperationException( "Attempting to set needs-re-bound of a component that does not override its GetRenderBounds method." );

			LazyInitializer.EnsureInitialized( ref _drawFields );
			// Only the caller that moves the flag from 0 to 1 schedules the callback; later
			// callers see 1 and return. With no root the flag stays 0, and OnActivated calls this
			// again after attaching.
			if( RootNode != null && Interlocked.CompareExchange(ref _drawFields._needsReBound,1,0) == 0 )
			{
                // The same delegate instance is queued each time so the pending list's Remove can
                // match it by delegate equality.
                LazyInitializer.EnsureInitialized( ref _drawFields._reBoundCallback, () => new DrawCallback(ReBound) );
				AddOneTimePreSceneDrawCallback( _drawFields._reBoundCallback );
			}
		}
		/// <summary>
		/// Runs as a scene-level pre-draw callback. It gets bounds from GetRenderBounds (null when
		/// inactive or rendering is disabled), then moves, adds or removes the entry in
		/// BoundedRenderables to match.
		/// </summary>
		private void ReBound( SceneViewport viewport, SceneCamera camera, SceneRoot root, in RotRect viewRect )
		{
			// A deactivation since scheduling cleared the flag, and the registration was already
			// removed then.
			if( _drawFields._needsReBound != 1 )
				return;

			// GetRenderBounds is not called while inactive or disabled; treating those states as
			// no bounds makes the code below drop the entry.
			Rect? newRect = IsActive && RenderingEnabled ? (Rect?) GetRenderBounds( viewport, camera, root, viewRect ) : null;
			// Cases: key and rect, so move the entry to the new rect and layer; key and no rect,
			// so remove it and clear the key; no key but a rect, so add and store the returned
			// key; neither, so nothing changes.
			if( _drawFields._curKey.HasValue )
			{
				if( newRect.HasValue )
					RootNode.BoundedRenderables.Move( _drawFields._curKey.Value, newRect.Value, RenderLayer );
				else
				{
					RootNode.BoundedRenderables.Remove( _drawFields._curKey.Value );
					_drawFields._curKey = null;
				}
			}
			else if( newRect.HasValue )
				_drawFields._curKey = RootNode.BoundedRenderables.AddGetKey( this, newRect.Value, RenderLayer );
			
			// Cleared last, so a SetNeedsReBound made during GetRenderBounds sees the flag still
			// at 1 and schedules nothing more.
			_drawFields._needsReBound = 0;
		}

		/// <summary>
		/// Overriding this (along with Draw) makes the component render-bounded; returning null
		/// keeps it out of the bounded set for that rebound.
		/// </summary>
		protected virtual Rect? GetRenderBounds( SceneViewport viewport, SceneCamera camera, SceneRoot root, in RotRect viewRect )
		{
			throw new InvalidOperationException( "The GetRenderBounds method has not been overridden in the derived class." );
		}
		
		/// <summary>
		/// Subclasses that support cloning return a new instance here; Clone then copies the shared
		/// base settings. Complex members can pass the same clones map to their own Clone calls.
		/// </summary>
		protected virtual SceneComponent GetClone( IDictionary<object,object> clones )
		{
			throw new NotSupportedException( "Cloning components of type '"+GetType().Name+"' is not supported." );
		}
		/// <summary>
		/// The override scan runs once per runtime type; later constructions read the cached
		/// result.
		/// </summary>
		private OverrideInfo GetOverrideInfo()
		{
			var type = GetType();
			// The lock guards the static dictionary, which components constructed on different
			// threads share.
			lock( s_overrideInfos )
			{
				if( !s_overrideInfos.TryGetValue(type,out OverrideInfo oi) )
					s_overrideInfos.Add( type, oi = CreateOverrideInfo() );
				return oi;
			}
		}
		/// <summary>
		/// Binding a delegate to a virtual method picks the most-derived override, so the declaring
		/// type of the bound method shows whether a subclass replaced it. Example: a type
		/// overriding only Update gets OverridesUpdate true and all other flags false.
		/// </summary>
		private OverrideInfo CreateOverrideInfo()
		{
			// The explicitly typed delegates pick the one overload that matches each signature.
			DrawDelegate overloadTest1 = Draw;
			UpdateDelegate overloadTest2 = Update;
            FixedUpdateDelegate overloadTest3 = FixedUpdate;
            InputDelegate overloadTest4 = Input;
			GetRenderBoundsDelegate overloadTest5 = GetRenderBounds;

			var oi = new OverrideInfo{
				OverridesDraw = (overloadTest1.Method.DeclaringType != typeof(SceneComponent)),
				OverridesUpdate = (overloadTest2.Method.DeclaringType != typeof(SceneComponent)),
				OverridesFixedUpdate = (overloadTest3.Method.DeclaringType != typeof(SceneComponent)),
                OverridesInput = (overloadTest4.Method.DeclaringType != typeof(SceneComponent)),
				OverridesGetRenderBounds = (overloadTest5.Method.DeclaringType != typeof(SceneComponent)),
			};

			// A type that reports bounds but never draws would be placed in the spatial set
			// without being drawable, so it is rejected when the first instance is built.
			if( oi.OverridesGetRenderBounds && !oi.OverridesDraw )
				throw new InvalidOperationException( "Scene component type '"+GetType().Name+"' overrides GetRenderBounds() without overriding Draw()." );

			return oi;
		}

		/// <summary>
		/// Hooks for subclasses; the Invoke* methods below set when each runs relative to the
		/// public events and the internal activation handling.
		/// </summary>
		protected virtual void OnComponentAttaching( SceneNode node )
		{
		}
		protected virtual void OnComponentAttached( SceneNode node )
		{
		}
		protected virtual void OnComponentDetaching( SceneNode node )
		{
		}
		protected virtual void OnComponentDetached( SceneNode node )
		{
		}
		
		/// <summary>
		/// Called after the base class has registered (activation) or unregistered (deactivation)
		/// the component, and before the public event.
		/// </summary>
		protected virtual void OnComponentActivated()
		{
		}
		protected virtual void OnComponentDeactivated()
		{
		}

		#region Internals

		/// <summary>
		/// Called by node code before the component joins a node: the public event first, then the
		/// subclass hook.
		/// </summary>
		internal void InvokeAttaching( SceneNode node )
		{
			Attaching?.Invoke( this, new NodeEventArgs(node) );
			OnComponentAttaching( node );
		}
		/// <summary>
		/// OnAttached runs first so the component is already active and registered when the
		/// subclass hook and Attached event run.
		/// </summary>
		internal void InvokeAttached( SceneNode node )
		{
			OnAttached();
			OnComponentAttached( node );
			Attached?.Invoke( this, new NodeEventArgs(node) );
		}
		/// <summary>
		/// Deactivation comes last, after the event and subclass hook, while the node link is still
		/// present.
		/// </summary>
		internal void InvokeDetaching( SceneNode node )
		{
			Detaching?.Invoke( this, new NodeEventArgs(node) );
			OnComponentDetaching( node );
			OnDetaching();
		}
		/// <summary>
		/// By now the component is inactive and unregistered; only notifications are left.
		/// </summary>
		internal void InvokeDetached( SceneNode node )
		{
			OnComponentDetached( node );
			Detached?.Invoke( this, new NodeEventArgs(node) );
		}
		
		/// <summary>
		/// Called when the node becomes active. The guard ignores a repeat call, so the component
		/// registers only once.
		/// </summary>
		internal void OnNodeActivated()
		{
			if( !_nodeIsActive )
			{
				_nodeIsActive = true;
				if( SelfActive )
					InvokeActivated();
			}
		}
		/// <summary>
		/// Mirror of OnNodeActivated; the component deactivates only if it was actually active, so
		/// a repeat call does nothing.
		/// </summary>
		internal void OnNodeDeactivated()
		{
			if( _nodeIsActive )
			{
				_nodeIsActive = false;
				if( SelfActive )
					InvokeDeactivated();
			}
		}
		/// <summary>
		/// Internal registration comes before the subclass hook and the public event, so both see a
		/// fully registered component.
		/// </summary>
		private void InvokeActivated()
		{
			OnActivated();
			OnComponentActivated();
			Activated?.Invoke( this, EventArgs.Empty );
		}
		/// <summary>
		/// Internal unregistration comes first here as well, so subclass code and handlers observe
		/// the component already out of the root's registries.
		/// </summary>
		private void InvokeDeactivated()
		{
			OnDeactivated();
			OnComponentDeactivated();
			Deactivated?.Invoke( this, EventArgs.Empty );
		}

		#endregion

		/// <summary>
		/// Per-type override cache shared by all components, filled by GetOverrideInfo under a lock
		/// on itself.
		/// </summary>
		private static readonly Dictionary<Type,OverrideInfo> s_overrideInfos = new Dictionary<Type, OverrideInfo>();
	}
}
