/*
 * Declares Component's state. This covers its node link and activity flags and, per phase, a
 * bucket and an enabled flag. It also holds four holders with each phase's events, task managers,
 * callback collections and current bucket. OverrideInfo carries one flag per phase method plus
 * render bounds. The private delegate types give the signatures of those five calls.
 */
namespace Halfling.Scene.Dim2
{
	using System;
	using System.Collections.Generic;

	using Geometry;
	using Async;
	using Timing;

	// Fields of Component (Component.cs): the per-phase field holders are created on first use.

	public abstract partial class Component
	{
		#region Properties

		/// <summary>
		/// Gets or sets whether this component is (self-) active: the same as <see cref="SelfActive"/>.
		/// </summary>
		public bool ComponentActive
		{
			// ComponentActive is only an alias; reading or writing either name affects the same
			// state.
			get { return SelfActive; }
			set { SelfActive = value; }
		}

		#endregion

		#region Fields

		internal Node _node;
		bool _nodeIsActive;

		/// <summary>
		/// Each phase has a bucket number and an enabled flag; drawing also has a render layer.
		/// </summary>
		bool p_selfActive;
		int p_renderBucket;
		int p_renderLayer;
		bool p_renderingEnabled;
		int p_updateBucket;
		bool p_updatingEnabled;
		int p_fixedUpdateBucket;
		bool p_fixedUpdatingEnabled;
		int p_inputBucket;
		bool p_inputingEnabled;

		/// <summary>
		/// All four holders share the same layout: before/after events, two task managers, a
		/// callback queue, an added-callbacks list, one scene callback and a nullable current
		/// bucket.
		/// </summary>
		DrawFields _drawFields;
		UpdateFields _updateFields;
		FixedUpdateFields _fuFields;
		InputFields _inputFields;
		/// <summary>
		/// Read-only, so it is assigned once at construction; only its flags can change afterwards.
		/// </summary>
		readonly OverrideInfo _overrideInfo;

		#endregion

		#region Override Detection Delegates

		/// <summary>
		/// These signatures match the phase calls, with render bounds returning a nullable Rect.
		/// </summary>
		private delegate void DrawDelegate(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect);
		private delegate void UpdateDelegate(SceneRoot root);
		private delegate void FixedUpdateDelegate(FixedUpdater fixedUpdater, SceneRoot root);
		private delegate void InputDelegate(Vector2D worldMouseLoc, Viewport viewport, SceneRoot root);
		private delegate Rect? GetRenderBoundsDelegate(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect);

		#endregion

		#region Field Holders

		private partial class DrawFields
		{
			public EventHandler<DrawEventArgs> e_beforeDraw;
			public EventHandler<DrawEventArgs> e_afterDraw;
			public CountingIntTaskManager<object> _drawTasks;
			public CountingIntTaskManager<object> _afterDrawTasks;
			/// <summary>
			/// Pending callbacks are held in a Queue, so they come out in the order they were
			/// added.
			/// </summary>
			public Queue<DrawCallback> _preDrawCallbacks;
			public List<DrawCallback> _preSceneDrawCallbacksAdded;
			public SceneDrawCallback _onSceneDrawCallback;
			/// <summary>
			/// Only the draw holder has rebound state: a callback, a needs-rebound flag and a
			/// current key.
			/// </summary>
			public DrawCallback _reBoundCallback;
			public bool _needsReBound;
			/// <summary>
			/// Nullable, so "no current key" is distinct from key 0; the bucket fields below work
			/// the same way.
			/// </summary>
			public int? _curKey;
		}

		private partial class UpdateFields
		{
			public EventHandler<UpdateEventArgs> e_beforeUpdate;
			public EventHandler<UpdateEventArgs> e_afterUpdate;
			public CountingIntTaskManager<object> _updateTasks;
			public CountingIntTaskManager<object> _afterUpdateTasks;
			public Queue<UpdateCallback> _preUpdateCallbacks;
			public List<UpdateCallback> _preSceneUpdateCallbacksAdded;
			public SceneUpdateCallback _onSceneUpdateCallback;
			public int? _curUpdateBucket;
		}

		private partial class FixedUpdateFields
		{
			public EventHandler<FixedUpdateEventArgs> e_beforeFixedUpdate;
			public EventHandler<FixedUpdateEventArgs> e_afterFixedUpdate;
			public CountingIntTaskManager<object> _fixedUpdateTasks;
			public CountingIntTaskManager<object> _afterFixedUpdateTasks;
			public Queue<FixedUpdateCallback> _preFixedUpdateCallbacks;
			public List<FixedUpdateCallback> _preSceneFixedUpdateCallbacksAdded;
			public SceneFixedUpdateCallback _onSceneFixedUpdateCallback;
			public int? _curFixedUpdateBucket;
		}

		private partial class InputFields
		{
			public EventHandler<InputEventArgs> e_beforeInput;
			public EventHandler<InputEventArgs> e_afterInput;
			public CountingIntTaskManager<object> _inputTasks;
			public CountingIntTaskManager<object> _afterInputTasks;
			public Queue<InputCallback> _preInputCallbacks;
			public List<InputCallback> _preSceneInputCallbacksAdded;
			public SceneInputCallback _onSceneInputCallback;
			public int? _curInputBucket;
		}

		private partial class OverrideInfo
		{
			/// <summary>
			/// One flag for each overridable call; there is no flag for anything else.
			/// </summary>
			public bool OverridesDraw;
			public bool OverridesUpdate;
			public bool OverridesFixedUpdate;
			public bool OverridesInput;
			public bool OverridesGetRenderBounds;
		}

		#endregion
	}
}
