using System;
using System.Collections.Generic;
using System.Reflection;
using Halfling.Async;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Network;
using Halfling.Serialization.Binary;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
	// Construction, fields and bucket names of SceneRoot (SceneRoot.cs).

	public partial class SceneRoot
	{
		#region Construction

		/// <summary>
		/// Creates a scene root named "unnamed root" that fixed-updates 60 times a second.
		/// </summary>
		public SceneRoot()
			: this("unnamed root", 1f / 60f)
		{
		}

		/// <summary>
		/// Creates a scene root.
		/// </summary>
		/// <param name="name">The name of the root node.</param>
		/// <param name="fixedUpdateInterval">The interval, in seconds, of the fixed updates.</param>
		public SceneRoot(string name, float fixedUpdateInterval)
			: base(name)
		{
			// Scale the application clock (the director polls it); with no application clock, own one and poll it.
			Clock = App.Clock != null ? new ScaledClock(App.Clock, false) : new ScaledClock(new HighResClock(), true);
			FixedUpdater = new FixedUpdater(new Time(fixedUpdateInterval));
			BoundedRenderables = new GeoTree<IRenderableSceneObject, Rect>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets this root: a scene root is the root of its own scene (its descendents take it as their root).
		/// </summary>
		public override SceneRoot Root
		{
			get { return this; }
		}

		/// <summary>
		/// Gets or sets a function that may veto the drawing of a renderable; it receives the renderable and its
		/// render bounds (null for renderables without bounds) and returns whether to draw it.
		/// </summary>
		public Func<IRenderableSceneObject, Rect?, bool> CustomRenderCuller { get; set; }

		/// <summary>
		/// Gets the serializer used for RPC messages (set by InitializeNetworking).
		/// </summary>
		public BinarySerializer RpcSerializer { get; private set; }

		/// <summary>The audio listeners active in the scene (an AudioListener adds itself when activated).</summary>
		public List<AudioListener> AudioListeners { get; } = new List<AudioListener>();

		/// <summary>Display names of render buckets, by bucket number.</summary>
		public Dictionary<int, string> RenderBucketNames { get; } = new Dictionary<int, string>();

		/// <summary>Display names of update buckets, by bucket number.</summary>
		public Dictionary<int, string> UpdateBucketNames { get; } = new Dictionary<int, string>();

		/// <summary>Display names of fixed-update buckets, by bucket number.</summary>
		public Dictionary<int, string> FixedUpdateBucketNames { get; } = new Dictionary<int, string>();

		/// <summary>Display names of input buckets, by bucket number.</summary>
		public Dictionary<int, string> InputBucketNames { get; } = new Dictionary<int, string>();

		#endregion

		#region Bucket Names

		/// <summary>
		/// Fills a bucket-name map from the integer constants and static fields (or enum values) of a type:
		/// each bucket number gets the name of the member that holds it.
		/// </summary>
		public void SetBucketNames(Dictionary<int, string> names, Type bucketsType)
		{
			if (names == null)
				throw new ArgumentNullException(nameof(names));
			if (bucketsType == null)
				throw new ArgumentNullException(nameof(bucketsType));

			foreach (FieldInfo field in bucketsType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
			{
				object value = field.IsLiteral ? field.GetRawConstantValue() : field.GetValue(null);
				if (value is int || value is Enum)
					names[Convert.ToInt32(value)] = field.Name;
			}
		}

		#endregion

		#region Fields

		private partial struct CallbackWithData<TCallback>
		{
			public readonly TCallback Callback;
			public readonly object Data;
		}

		internal readonly BucketList<IUpdateableSceneObject> Updateables = new BucketList<IUpdateableSceneObject>();
		internal readonly BucketList<IFixedUpdateableSceneObject> FixedUpdateables = new BucketList<IFixedUpdateableSceneObject>();
		internal readonly BucketList<IInputableSceneObject> Inputables = new BucketList<IInputableSceneObject>();
		internal readonly GeoTree<IRenderableSceneObject, Rect> BoundedRenderables;
		internal readonly List<IRenderableSceneObject> UnboundedRenderables = new List<IRenderableSceneObject>();
		internal readonly GeoTree<Collidee, IBounded2DShape> Collidables = new GeoTree<Collidee, IBounded2DShape>();

		private readonly BucketList<IRenderableSceneObject> _renderBuckets = new BucketList<IRenderableSceneObject>();
		private readonly List<Geo<IRenderableSceneObject, Rect>> _tempRenderables = new List<Geo<IRenderableSceneObject, Rect>>();
		private IUpdateableSceneObject[] _copiedUpdateables = new IUpdateableSceneObject[0];
		private IFixedUpdateableSceneObject[] _copiedFixedUpdateables = new IFixedUpdateableSceneObject[0];
		private IInputableSceneObject[] _copiedInputables = new IInputableSceneObject[0];

		private readonly Dictionary<int, CustomHandler<IUpdateableSceneObject>> _customUpdateBucketHandlers = new Dictionary<int, CustomHandler<IUpdateableSceneObject>>();
		private readonly Dictionary<int, CustomHandler<IFixedUpdateableSceneObject>> _customFixedUpdateBucketHandlers = new Dictionary<int, CustomHandler<IFixedUpdateableSceneObject>>();
		private readonly Dictionary<int, CustomHandler<IInputableSceneObject>> _customInputBucketHandlers = new Dictionary<int, CustomHandler<IInputableSceneObject>>();

		private readonly Queue<CallbackWithData<SceneDrawCallback>> _preDrawCallbacks = new Queue<CallbackWithData<SceneDrawCallback>>();
		private readonly Queue<CallbackWithData<SceneUpdateCallback>> _preUpdateCallbacks = new Queue<CallbackWithData<SceneUpdateCallback>>();
		private readonly Queue<CallbackWithData<SceneFixedUpdateCallback>> _preFixedUpdateCallbacks = new Queue<CallbackWithData<SceneFixedUpdateCallback>>();
		private readonly Queue<CallbackWithData<SceneInputCallback>> _preInputCallbacks = new Queue<CallbackWithData<SceneInputCallback>>();

		private readonly CountingIntTaskManager<object> _drawTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _afterDrawTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _updateTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _afterUpdateTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _fixedUpdateTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _afterFixedUpdateTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _inputTasks = new CountingIntTaskManager<object>();
		private readonly CountingIntTaskManager<object> _afterInputTasks = new CountingIntTaskManager<object>();

		private readonly Repeater _networkStateRepeater = new Repeater(new Time(1.0 / 15.0), new Time(1.0 / 15.0));
		private IChannel _stateChannel;
		private readonly Dictionary<MessengerID, SortedDictionary<int, ReadStateCallback>> _readStateCallbacks = new Dictionary<MessengerID, SortedDictionary<int, ReadStateCallback>>();
		private readonly SortedDictionary<int, WriteStateCallback> _writeStateCallbacks = new SortedDictionary<int, WriteStateCallback>();
		private readonly Dictionary<ObjectID, object> _objectsByID = new Dictionary<ObjectID, object>();

		#endregion
	}
}
