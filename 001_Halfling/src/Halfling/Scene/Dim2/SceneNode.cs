using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Performance;
using System.Runtime.CompilerServices;

namespace Halfling.Scene.Dim2
{
	//##################################################################################################################
	/// <summary>Represents a single node belonging to a scene (as represented by SceneRoot).
	/// A SceneNode has a local/scene hierarchy relationship with another
	/// SceneNode, called its 'parent' SceneNode, and zero or more child nodes,
	/// which can be reached via the Children property.
	/// Modifying the transform settings of a parent node will also
	/// transform the local, world, inverse-local, and inverse-world transformations
	/// of all of its descendent nodes, which can be reached via the Descendents property.
	/// This hierarchical node structure can be used to represent the spatial
	/// relationships between articles of geometry as they are arranged in a scene.
	/// <para>SceneNode instance members are not safe for concurrent modification.
	/// This means that all SceneNode instance members are intended to
	/// be accessed from the same thread that was passed to the SceneRoot constructor, 
	/// otherwise undefined behavior may occur.
	/// Obviously, threading can still be utilized via dependency injection and
	/// thread-safe collections if required.</para></summary>
	public class SceneNode : ICloneable, IDisposable
	{
		// We always have an empty node on hand, useful for conversions from no parent to
		static readonly SceneNode EMPTY_NODE = new SceneNode("unnamed node");

		// Backing store for the Children property 
		readonly List<SceneNode> _children = new List<SceneNode>();
		readonly HashSet<SceneComponent> _components = new HashSet<SceneComponent>();

		// We cache some derivitive values to avoid recomputing them consistenly
		readonly LockObject _cacheLock = new LockObject();
		Matrix _cachedLocalTransform;
		Matrix _cachedInverseLocalTransform;
		Matrix _cachedWorldTransform;
		Matrix _cachedInverseWorldTransform;
		bool _hasCachedLocalTransform;
		bool _hasCachedInverseLocalTransform;
		bool _hasCachedWorldTransform;
		bool _hasCachedInverseWorldTransform;

		// Holds the _local-space_ settings of this node's transformation, relative to its parent
		Vector2D p_location = Vector2D.Zero;
		Direction p_rotation = new Direction(0);
		Vector2D p_scale = Vector2D.One;
		bool p_selfActive = true;

		// The parent of this node, or null
		SceneNode _parent;

		// The scene root that this node is part of, or null
		SceneRoot _root;

		// Whether this node's parent is active
		bool _parentIsActive;

		// Backing events for event accessors
		EventHandler<NodeEventArgs> _childAddedEvent;
		EventHandler<NodeEventArgs> _childRemovedEvent;
		EventHandler<ComponentEventArgs> _componentAddedEvent;
		EventHandler<ComponentEventArgs> _componentRemovedEvent;
		EventHandler<EventArgs> _worldTransformChangedEvent;

		//==============================================================================================================
		/// <summary>Occurs before this node is parented to another node.</summary>
		public event EventHandler<NodeEventArgs> Parenting;

		/// <summary>Occurs after this node is parented to another node.</summary>
		public event EventHandler<NodeEventArgs> Parented;

		/// <summary>Occurs before this node is unparented from another node.</summary>
		public event EventHandler<NodeEventArgs> Unparenting;

		/// <summary>Occurs after this node is unparented from another node.</summary>
		public event EventHandler<NodeEventArgs> Unparented;

		/// <summary>Occurs when the local transform of this node is changed. This event does not
		/// occur when one of its ancestors' transforms are changed, and so the world transform of
		/// this node is not necessarily affected.</summary>	
		public event EventHandler<EventArgs> LocalTransformChanged;

		/// <summary>Occurs when the world transform of this node is changed. This event
		/// also occurs when the local transform of this node is changed, as well as
		/// when one or more of its ancestors' transforms are changed.</summary>	
		public event EventHandler<EventArgs> WorldTransformChanged
		{
			add
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				lock(_cacheLock)
				{
					if(_parent != null && !_hasCachedWorldTransform && _worldTransformChangedEvent == null)
					{
						_parent.WorldTransformChanged += OnParentWorldTransformChanged;
					}
					_worldTransformChangedEvent += value;
				}
			}

			remove
			{
				if(value == null) throw new ArgumentNullException(nameof(value));
				lock(_cacheLock)
				{
					_worldTransformChangedEvent -= value;
					if(_parent != null && !_hasCachedWorldTransform && _worldTransformChangedEvent == null)
					{
						_parent.WorldTransformChanged -= OnParentWorldTransformChanged;
					}
				}
			}
		}

		//==============================================================================================================
		/// <summary>Occurs after if <see cref="IsActive"/> switches from <b>false</b> to <b>true</b>.</summary>
		public event EventHandler<EventArgs> Activated;

		/// <summary>Occurs if <see cref="IsActive"/> switches from <b>true</b> to <b>false</b>.</summary>
		public event EventHandler<EventArgs> Deactivated;

		/// <summary>Gets or sets the name of this node.</summary>
		public string Name { get; set; }

		/// <summary>Gets or sets the node that is this node's parent, or null if this node has no parent.
		/// The parent-children relationship forms the heirarchical transformation-space structure of the scene,
		/// transforming all of the descendent node transforms of the parent node through it.
		/// The transformation space this node exists in is relative to the parent node's transform settings.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public virtual SceneNode Parent
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _parent; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				// Ignore redundant assignments
				SceneRoot root = Root;

				root?.AssertOnSceneThread();

				if(_parent != value)
				{
					// Have our current parent remove us from it's children
					_parent?.Children.Remove(this);

					// Add this node to the new paretn's children
					value?.Children.Add(this);
				}
			}
		}

		/// <summary>The the topmost (root) scene node in the node's hierarchy, or null if this is not part of a scene.</summary>
		/// <remarks>Thread safe.</remarks>
		public SceneRoot Root { get { return _root; } }

		/// <summary>Gets the <see cref="NodeChildren"/> collection containing this node's children.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Mutations: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public NodeChildren Children { get; }

		/// <summary>Gets an unmodifiable enumerable collection containing this node followed by its descendents.</summary>
		/// <remarks>
		/// Thread safe.
		/// Enumerator methods are NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public IEnumerable<SceneNode> Descendents
		{
			get
			{
				// Yield return this node, then its descendents in a depth first traversal
				yield return this;
				foreach(SceneNode child in _children)
				{
					foreach(SceneNode descendent in child.Descendents)
					{
						yield return descendent;
					}
				}
			}
		}

		/// <summary>Gets the <see cref="NodeComponents"/> collection containing this node's components.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Mutations: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public NodeComponents Components { get; }

		/// <summary>Gets an unmodifiable enumerable collection containing this node's and descendent nodes' components.</summary>
		/// <remarks>
		/// Thread safe.
		/// Enumerator methods are NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public IEnumerable<SceneComponent> DescendentComponents
		{
			get
			{
				// Yield return the components of this node and its descendents
				foreach(var component in Descendents)
				{
					foreach(var c in component.Components)
					{
						yield return c;
					}
				}
			}
		}

		/// <summary>Gets or sets the location of the origin of this node in the space of its parent.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public Vector2D Location
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return p_location; }

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				Debug.Assert(Mathx.IsFinite(value.X));
				Debug.Assert(Mathx.IsFinite(value.Y));

				SceneRoot root = Root;

				root?.AssertOnSceneThread();

				if(!value.Equals(p_location))
				{
					p_location = value;
					DoLocalTransformChanged();
				}
			}
		}

		/// <summary>Gets or sets the location of the origin of this node in the space of the scene, relative to the root scene node.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public Vector2D WorldLocation
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Parent?.TransformPointToWorld(Location) ?? Location; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Location = Parent?.TransformPointFromWorld(value) ?? value; }
		}

		/// <summary>Gets or sets the x-coordinate of the origin of this node in the space of its parent.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float X
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Location.X; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Location = new Vector2D(value, Location.Y); }
		}

		/// <summary>Gets or sets the x-coordinate of the origin of this node in the space of the scene, relative to the root scene node.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float WorldX
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return WorldLocation.X; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { WorldLocation = new Vector2D(value, WorldLocation.Y); }
		}

		/// <summary>Gets or sets the y-coordinate of the origin of this node in the space of its parent.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float Y
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Location.Y; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Location = new Vector2D(Location.X, value); }
		}

		/// <summary>Gets or sets the y-coordinate of the origin of this node in the space of the scene, relative to the root scene node.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float WorldY
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return WorldLocation.Y; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { WorldLocation = new Vector2D(WorldLocation.X, value); }
		}

		/// <summary>Gets or sets the rotation of this node in the space of its parent.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public Direction Rotation
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return p_rotation; }

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				Debug.Assert(Mathx.IsFinite((float)value));

				SceneRoot root = Root;

				root?.AssertOnSceneThread();

				if(!value.Equals(p_rotation))
				{
					p_rotation = value;
					DoLocalTransformChanged();
				}
			}
		}

		/// <summary>Gets or sets the rotation of this node in the space of the scene, relative to the root scene node.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public Direction WorldRotation
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Parent?.TransformRotationToWorld(Rotation) ?? Rotation; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Rotation = Parent?.TransformRotationFromWorld(value) ?? value; }
		}

		/// <summary>Gets or sets the scale of this node in the space of its parent.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public Vector2D Scale
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return p_scale; }

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				Debug.Assert(Mathx.IsFinite(value.X));
				Debug.Assert(Mathx.IsFinite(value.Y));

				SceneRoot root = Root;

				root?.AssertOnSceneThread();

				if(!value.Equals(p_scale))
				{
					p_scale = value;
					DoLocalTransformChanged();
				}

			}
		}

		/// <summary>Gets or sets the scale of the origin of this node in the space of the scene, relative to the root scene node.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public Vector2D WorldScale
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Parent?.TransformScaleToWorld(Scale)?? Scale; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Scale = Parent?.TransformScaleFromWorld(value) ?? value; }
		}

		/// <summary>Gets or sets the horizontal scale of this node in the space of its parent.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float Width
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Scale.X; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Scale = new Vector2D(value, Scale.Y); }
		}

		/// <summary>Gets or sets the horizontal scale of this node in the space of the scene, relative to the root scene node.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float WorldWidth
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return WorldScale.X; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { WorldScale = new Vector2D(value, WorldScale.Y); }
		}

		/// <summary>Gets or sets the vertical scale of this node in the space of its parent.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float Height
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return Scale.Y; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Scale = new Vector2D(Scale.X, value); }
		}

		/// <summary>Gets or sets the vertical scale of this node in the space of the scene, relative to the root scene node.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float WorldHeight
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return WorldScale.Y; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { WorldScale = new Vector2D(WorldScale.X, value); }
		}

		/// <summary>Gets or sets the uniform scale of this node in the space of its parent,
		/// throwing an <see cref="InvalidOperationException"/> if the horizontal and vertical
		/// scales of this node are different from each other.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float UniformScale
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				Vector2D scale = Scale;
				if(!scale.X.Equals(scale.Y))
				{
					throw new InvalidOperationException("Cannot get the uniform scale because the scale is not uniform.");
				}
				return scale.X;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { Scale = new Vector2D(value, value); }
		}

		/// <summary>Gets or sets the uniform scale of this node in the space of the scene, relative to the root scene node,
		/// throwing an <see cref="InvalidOperationException"/> if the horizontal and vertical
		/// scales of this node are different from each other.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public float WorldUniformScale
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				Vector2D scale = WorldScale;
				if(!scale.X.Equals(scale.Y))
				{
					throw new InvalidOperationException("Cannot get the uniform scale because the scale is not uniform.");
				}
				return scale.X;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set { WorldScale = new Vector2D(value, value); }
		}

		/// <summary>Gets the matrix transformation, in units of this node's parent, that represents this node
		/// transforming its own (local) geometry space to parent space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Matrix LocalTransform { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { UpdateCachedLocalTransform(); return _cachedLocalTransform; } }

		/// <summary>Gets the matrix transformation, in units of the parent's parent, that represents the parent
		/// transforming its parent's geometry space to this node's geometry space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Matrix InverseLocalTransform { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { UpdateCachedInverseLocalTransform(); return _cachedInverseLocalTransform; } }

		/// <summary>Gets the matrix transformation, in scene scale, that represents this node
		/// transforming its own (local) geometry space to world space (the space associated with the root scene node).</summary>
		/// <remarks>Thread safe.</remarks>
		public Matrix WorldTransform { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { UpdateCachedWorldTransform(); return _cachedWorldTransform; } }

		/// <summary>Gets the matrix transformation, in scene scale, that represents the root scene node
		/// transforming world geometry space to this node's geometry space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Matrix InverseWorldTransform { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { UpdateCachedInverseWorldTransform(); return _cachedInverseWorldTransform; } }

		/// <summary>Gets a value indicating whether this node is "active".
		/// Derived classes will often use this value to take an action such
		/// as hide themselves from the renderable area in some way, or suspend
		/// any physics-related activity they may have.
		/// If the value of <see cref="SelfActive"/> is <b>false</b>, this
		/// value will always return false. If the <see cref="SelfActive"/> is
		/// <b>true</b>, this value will be the same as <see cref="Parent"/>.<see cref="IsActive"/>
		/// for non-root nodes, and default to true for the root node.
		/// This is useful to determine whether it is appropriate to actually do work
		/// on behalf of the node. For example, on the client-side, particle-emitter nodes attached
		/// to a ship-sprite node would not require work to be performed on behalf of it if the
		/// ship-sprite node was inactive because the ship has been destroyed.</summary>
		/// <remarks>Thread safe Getter.</remarks>
		public virtual bool IsActive { get { return _parentIsActive && SelfActive; } }

		/// <summary>Gets or sets a value indicating whether this node returns true
		/// when <see cref="IsActive"/> is queried from elsewhere. Some derived classes
		/// may hide themselves from the renderable area in some way if this value is 'false',
		/// or suspend physics-related actiity as well.
		/// Note that some derivatives may implicitly set this reference 'false' if some action is taken
		/// on the part of derivative (for example, a server-side ship-sprite node being set to inactive
		/// when it has been destroyed).
		/// Note also that it is common for concrete classes to automatically release resources and dependencies
		/// when this value is set to false, and restore them when it is set true again.
		/// For example, a server-side ship-sprite node might remove itself from the collidable quad-tree when
		/// it is set to <b>false</b>, and re-add itself when it is set to <b>true</b> again.</summary>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public bool SelfActive
		{
			get { return p_selfActive; }

			set
			{
				SceneRoot root = Root;

				root?.AssertOnSceneThread();

				if(value != p_selfActive)
				{
					p_selfActive = value;
					if(_parentIsActive)
					{
						if(value)
						{
							InvokeActivated();
						} else
						{
							InvokeDeactivated();
						}
					}
				}
			}
		}

		//==============================================================================================================
		/// <summary>Creates a root node (no parent) with an identity transformation.</summary>
		public SceneNode(string name = "unnamed node")
		{
			// Initiliaze this node's name
			Name = name;

			// Create children and component collections with reference to this node
			Children = new NodeChildren(this);
			Components = new NodeComponents(this);

			// Set initial parent is active state
			_parentIsActive = GetInitParentIsActive();

			// Handle parent-chilren hierarchy events
			Parented += OnParented;
			Unparenting += OnUnparenting;
			Unparented += OnUnparented;
		}

		//==============================================================================================================
		/// <summary>Disposes the node by disposing of all of its children and
		/// components that implement IDisposable.</summary>
		public virtual void Dispose()
		{
			// Dispose of child nodes (yikes)
			foreach(SceneNode c in Children) c.Dispose();

			// Dispose of components that implement IDispodable
			foreach(var c in Components) (c as IDisposable)?.Dispose();
		}

		//==============================================================================================================
		/// <summary>Gets <see cref="Location"/> of this node, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/> the result of this function is the same as the value of the <see cref="Location"/> property.</summary>
		/// <param name="relativeTo">The node to get the location relative to, or null to get the untransformed <see cref="Location"/> value.</param>
		/// <remarks>Thread safe.</remarks>
		public Vector2D GetLocation(SceneNode relativeTo = null)
		{
			if(relativeTo != null && relativeTo != Parent) return relativeTo.TransformPointFrom(Vector2D.Zero, this);
			return Location;
		}

		/// <summary>Short-hand for <code>GetLocation(relativeTo).X</code>.</summary>
		/// <remarks>Thread safe.</remarks>
		public float GetX(SceneNode relativeTo = null) { return GetLocation(relativeTo).X; }

		/// <summary>Short-hand for <code>GetLocation(relativeTo).Y</code>.</summary>
		/// <remarks>Thread safe.</remarks>
		public float GetY(SceneNode relativeTo = null) { return GetLocation(relativeTo).Y; }

		/// <summary>Gets the <see cref="Rotation"/> of this node, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/> the result of this function is the same as the value of the <see cref="Rotation"/> property.</summary>
		/// <param name="relativeTo">The node to get the rotation relative to, or null to get the untransformed <see cref="Rotation"/> value.</param>
		/// <remarks>Thread safe.</remarks>
		public Direction GetRotation(SceneNode relativeTo = null)
		{
			if(relativeTo != null && relativeTo != Parent) return relativeTo.TransformRotationFrom((Direction)0f, this);
			return Rotation;
		}

		/// <summary>Gets the <see cref="Scale"/> of this node, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/> the result of this function is the same as the value of the <see cref="Scale"/> property.</summary>
		/// <param name="relativeTo">The node to get the scale relative to, or null to get the untransformed <see cref="Rotation"/> value.</param>
		/// <remarks>Thread safe.</remarks>
		public Vector2D GetScale(SceneNode relativeTo = null)
		{
			if(relativeTo != null && relativeTo != Parent) return relativeTo.TransformScaleFrom(Vector2D.One, this);
			return Scale;
		}

		/// <summary>Short-hand for <code>GetScale(relativeTo).X</code>.</summary>
		/// <remarks>Thread safe.</remarks>
		public float GetWidth(SceneNode relativeTo = null) { return GetScale(relativeTo).X; }
		
		/// <summary>Short-hand for <code>GetScale(relativeTo).Y</code>.</summary>
		/// <remarks>Thread safe.</remarks>
		public float GetHeight(SceneNode relativeTo = null) { return GetScale(relativeTo).Y; }

		/// <summary>Sets <see cref="Location"/> and <see cref="Rotation"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the settings have been assigned to the respective properties directly.</summary>
		/// <param name="location">The value to assign to the <see cref="Location"/> property.</param>
		/// <param name="rotation">The value to assign to the <see cref="Rotation"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetTransform(Vector2D location, Direction rotation, SceneNode relativeTo = null)
		{
			if(relativeTo != null && relativeTo != Parent)
			{
				SceneNode parent = (Parent ?? EMPTY_NODE);
				location = parent.TransformPointFrom(location, relativeTo);
				rotation = parent.TransformRotationFrom(rotation, relativeTo);
			}
			if(!(location.Equals(p_location) && rotation.Equals(p_rotation)))
			{
				p_location = location;
				p_rotation = rotation;
				DoLocalTransformChanged();
			}
		}

		/// <summary>Sets <see cref="Location"/>, <see cref="Rotation"/>, and <see cref="Scale"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the settings have been assigned to the respective properties directly.</summary>
		/// <param name="location">The value to assign to the <see cref="Location"/> property.</param>
		/// <param name="rotation">The value to assign to the <see cref="Rotation"/> property.</param>
		/// <param name="scale">The value to assign to the <see cref="Scale"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetTransform(Vector2D location, Direction rotation, Vector2D scale, SceneNode relativeTo = null)
		{
			if(relativeTo != null && relativeTo != Parent)
			{
				SceneNode parent = (Parent ?? EMPTY_NODE);
				location = parent.TransformPointFrom(location, relativeTo);
				rotation = parent.TransformRotationFrom(rotation, relativeTo);
				scale = parent.TransformScaleFrom(scale, relativeTo);
			}
			if(!(location.Equals(p_location) && rotation.Equals(p_rotation)) || !scale.Equals(p_scale))
			{
				p_location = location;
				p_rotation = rotation;
				p_scale = scale;
				DoLocalTransformChanged();
			}
		}

		/// <summary>Sets <see cref="Location"/>, <see cref="Rotation"/>, and <see cref="Scale"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the <see cref="Location"/> and <see cref="Rotation"/> setting have been assigned to the respective properties directly.</summary>
		/// <param name="location">The value to assign to the <see cref="Location"/> property.</param>
		/// <param name="rotation">The value to assign to the <see cref="Rotation"/> property.</param>
		/// <param name="uniformScale">The value to assign to the horizonatal (<see cref="Scale.X"/>) and vertical (<see cref="Scale.Y"/>) components of each <see cref="Scale"/> value.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetTransform(Vector2D location, Direction rotation, float uniformScale, SceneNode relativeTo = null)
		{
			SetTransform(location, rotation, new Vector2D(uniformScale, uniformScale), relativeTo);
		}

		/// <summary>Sets <see cref="Location"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="Location"/> property directly.</summary>
		/// <param name="location">The value to assign to the <see cref="Location"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetLocation(Vector2D location, SceneNode relativeTo = null)
		{
			if(relativeTo != null && relativeTo != Parent) Location = (Parent ?? EMPTY_NODE).TransformPointFrom(location, relativeTo);
			else Location = location;
		}

		/// <summary>Sets <see cref="Location"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="Location"/> property directly.</summary>
		/// <param name="x">The value to assign to the X-component on the <see cref="Location"/> property.</param>
		/// <param name="y">The value to assign to the Y-component on the <see cref="Location"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetLocation(float x, float y, SceneNode relativeTo = null) { SetLocation(new Vector2D(x, y), relativeTo); }

		/// <summary>Sets <see cref="X"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="X"/> property directly.</summary>
		/// <param name="x">The value to assign to the X-component on the <see cref="Location"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetX(float x, SceneNode relativeTo = null) { SetLocation(x, GetY(relativeTo), relativeTo); }

		/// <summary>Sets <see cref="Y"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="Y"/> property directly.</summary>
		/// <param name="y">The value to assign to the Y-component on the <see cref="Location"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetY(float y, SceneNode relativeTo = null) { SetLocation(GetX(relativeTo), y, relativeTo); }

		/// <summary>Sets <see cref="Rotation"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="Rotation"/> property directly.</summary>
		/// <param name="rotation">The value to assign to the <see cref="Rotation"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetRotation(Direction rotation, SceneNode relativeTo = null)
		{
			if(relativeTo != null && relativeTo != Parent) Rotation = (Parent ?? EMPTY_NODE).TransformRotationFrom(rotation, relativeTo);
			else Rotation = rotation;
		}

		/// <summary>Sets <see cref="Scale"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="Scale"/> property directly.</summary>
		/// <param name="scale">The value to assign to the <see cref="Scale"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetScale(Vector2D scale, SceneNode relativeTo = null)
		{
			if(relativeTo != null && relativeTo != Parent) Scale = (Parent ?? EMPTY_NODE).TransformScaleFrom(scale, relativeTo);
			else Scale = scale;
		}

		/// <summary>Sets <see cref="Scale"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="Scale"/> property directly.</summary>
		/// <param name="width">The value to assign to the X-component on the <see cref="Scale"/> property.</param>
		/// <param name="height">The value to assign to the Y-component on the <see cref="Scale"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetScale(float width, float height, SceneNode relativeTo = null) { SetScale(new Vector2D(width, height), relativeTo); }

		/// <summary>Sets <see cref="Width"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="Width"/> property directly.</summary>
		/// <param name="width">The value to assign to the X-component on the <see cref="Scale"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetWidth(float width, SceneNode relativeTo = null) { SetScale(width, GetHeight(relativeTo), relativeTo); }

		/// <summary>Sets <see cref="Height"/>, optionally relative to another node.
		/// If <paramref name="relativeTo"/> is null or its <see cref="Parent"/>, the result of this function is the same as if the setting have been assigned to the <see cref="Height"/> property directly.</summary>
		/// <param name="height">The value to assign to the Y-component on the <see cref="Scale"/> property.</param>
		/// <param name="relativeTo">The node to set the properties relative to, or null to assign the values directly.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void SetHeight(float height, SceneNode relativeTo = null) { SetScale(GetWidth(relativeTo), height, relativeTo); }

		/// <summary>Sets the <see cref="Rotation"/> to point at the specified target node.</summary>
		/// <param name="node">The node to point to.</param>
		/// <param name="offset">The value to add to the new <see cref="Rotation"/>.</param>
		/// <remarks>
		/// Getter: Thread safe.
		/// Setter: NOT thread safe. Must be called from SceneNode thread.
		/// </remarks>
		public void LookAt(SceneNode node, Angle offset = default(Angle))
		{
			// Get the relative location of the target node in our own space
			Vector2D point = node.GetLocation(Parent ?? EMPTY_NODE);

			// Set the rotation
			Rotation = Location.DirectionTo(point) + (float)offset;
		}
		
		//==============================================================================================================
		/// <summary>Transforms a <see cref="Vector2D"/> value from this node's space to the root node's space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformPointToWorld(Vector2D point)
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform.TransformPoint(point, false);
		}

		/// <summary>Transforms a <see cref="Vector2D"/> value from the root node's space to this node's space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformPointFromWorld(Vector2D point)
		{
			UpdateCachedInverseWorldTransform();
			return _cachedInverseWorldTransform.TransformPoint(point, false);
		}

		/// <summary>Transforms a point value that relative to another node's space into this node's space.</summary>
		/// <param name="point">The point to transform.</param>
		/// <param name="node">The node whose space the value is relative to.</param>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformPointFrom(Vector2D point, SceneNode node)
		{
			if(node == null) throw new ArgumentNullException(nameof(node));
			return node == this ? point : TransformPointFromWorld(node.TransformPointToWorld(point));
		}

		/// <summary>Transforms an <see cref="IShape"/> from this node's space to the root node's space. A new <see cref="IShape"/> instance is returned.
		/// Because this method must do a look up to determine the true run-time type of the shape, it is not as fast as the <see cref="TransformShapeToWorld{T}(T)"/> method.</summary>
		/// <remarks>Thread safe.</remarks>
		public T TransformShapeToWorld<T>(T shape) where T : struct, IShape
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform.TransformShape<T>(shape);
		}

		/// <summary>Transforms an <see cref="IShape"/> from this node's space to the root node's space. A new <see cref="IShape"/> instance is returned.
		/// Because this method must do a look up to determine the true run-time type of the shape, it is not as fast as the <see cref="TransformShapeToWorld(IShape)"/> method.</summary>
		/// <remarks>Thread safe.</remarks>
		public IShape TransformShapeToWorld(IShape shape)
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform.TransformShape(shape);
		}

		/// <summary>Transforms an <see cref="IShape"/> from the root node's space to this node's space. A new <see cref="IShape"/> instance is returned.
		/// Because this method must do a look up to determine the true run-time type of the shape, it is not as fast as the <see cref="TransformShapeToWorld{T}(T)"/> method.</summary>
		/// <remarks>Thread safe.</remarks>
		public T TransformShapeFromWorld<T>(T shape) where T : struct, IShape
		{
			UpdateCachedInverseWorldTransform();
			return _cachedInverseWorldTransform.TransformShape<T>(shape);
		}

		/// <summary>Transforms an <see cref="IShape"/> from the root node's space to this node's space. A new <see cref="IShape"/> instance is returned.
		/// Because this method must do a look up to determine the true run-time type of the shape, it is not as fast as the <see cref="TransformShapeToWorld(IShape)"/> method.</summary>
		/// <remarks>Thread safe.</remarks>
		public IShape TransformShapeFromWorld(IShape shape)
		{
			UpdateCachedInverseWorldTransform();
			return _cachedInverseWorldTransform.TransformShape(shape);
		}

		/// <summary>Transforms an <see cref="IShape"/> that relative to another node's space into this node's space.
		/// Because this method must do a look up to determine the true run-time type of the shape, it is not as fast as the <see cref="TransformShapeFromWorld{T}(T)"/> method.</summary>
		/// <param name="shape">The shape to transform.</param>
		/// <param name="node">The node whose space the value is relative to.</param>
		/// <remarks>Thread safe.</remarks>
		public T TransformShapeFrom<T>(T shape, SceneNode node) where T : struct, IShape
		{
			if(node == null) throw new ArgumentNullException(nameof(node));
			return node == this ? shape : TransformShapeFromWorld<T>(node.TransformShapeToWorld<T>(shape));
		}

		/// <summary>Transforms an <see cref="IShape"/> that relative to another node's space into this node's space.
		/// Because this method must do a look up to determine the true run-time type of the shape, it is not as fast as the <see cref="TransformShapeFromWorld(IShape)"/> method.</summary>
		/// <param name="shape">The shape to transform.</param>
		/// <param name="node">The node whose space the value is relative to.</param>
		/// <remarks>Thread safe.</remarks>
		public IShape TransformShapeFrom(IShape shape, SceneNode node)
		{
			if(node == null) throw new ArgumentNullException(nameof(node));
			return node == this ? shape : TransformShapeFromWorld(node.TransformShapeToWorld(shape));
		}

		/// <summary>Transforms a <see cref="Vector2D"/> offset from this node's space to the root node's space.
		/// The difference between an offset and a point is that an offset retains its magnitude
		/// regardless of scaling, whereas a point is effected by both scaling and translation.</summary>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformOffsetToWorld(Vector2D offset)
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform.TransformOffset(offset);
		}

		/// <summary>Transforms a <see cref="Vector2D"/> offset from the root node's space to this node's space.
		/// The difference between an offset and a point is that an offset retains its magnitude
		/// regardless of scaling, whereas a point is effected by both scaling and translation.</summary>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformOffsetFromWorld(Vector2D offset)
		{
			UpdateCachedInverseWorldTransform();
			return _cachedInverseWorldTransform.TransformOffset(offset);
		}

		/// <summary>Transforms a <see cref="Vector2D"/> offset that relative to another node's space into this node's space.
		/// The difference between an offset and a point is that an offset retains its magnitude
		/// regardless of scaling, whereas a point is effected by both scaling and translation.</summary>
		/// <param name="offset">The offset to transform.</param>
		/// <param name="node">The node whose space the value is relative to.</param>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformOffsetFrom(Vector2D offset, SceneNode node)
		{
			return node == this ? offset : TransformOffsetFromWorld(node.TransformOffsetToWorld(offset));
		}

		/// <summary>Transforms a <see cref="Direction"/> value from this node's space to the root node's space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Direction TransformRotationToWorld(Direction rotation)
		{
			return rotation + GetCumulativeRotation();
		}

		/// <summary>Transforms a <see cref="Direction"/> value from the root node's space to this node's space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Direction TransformRotationFromWorld(Direction rotation)
		{
			return rotation - GetCumulativeRotation();
		}

		/// <summary>Transforms a <see cref="Direction"/> value that relative to another node's space into this node's space.</summary>
		/// <param name="rotation">The rotation to transform.</param>
		/// <param name="node">The node whose space the value is relative to.</param>
		/// <remarks>Thread safe.</remarks>
		public Direction TransformRotationFrom(Direction rotation, SceneNode node)
		{
			if(node == null) throw new ArgumentNullException(nameof(node));
			return node == this ? rotation : TransformRotationFromWorld(node.TransformRotationToWorld(rotation));
		}

		/// <summary>Transforms a <see cref="Vector2D"/> value from this node's space to the root node's space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformScaleToWorld(Vector2D scale)
		{
			return scale * GetCumulativeScaling();
		}

		/// <summary>Transforms a <see cref="Single"/> value from this node's space to the root node's space.</summary>
		/// <remarks>Thread safe.</remarks>
		public float TransformScaleToWorld(float scale)
		{
			return scale * GetCumulativeScaling().X;
		}

		/// <summary>Transforms a <see cref="Vector2D"/> value from the root node's space to this node's space.</summary>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformScaleFromWorld(Vector2D scale)
		{
			return scale / GetCumulativeScaling();
		}

		/// <summary>Transforms a <see cref="Single"/> value from the root node's space to this node's space.</summary>
		/// <remarks>Thread safe.</remarks>
		public float TransformScaleFromWorld(float scale)
		{
			return scale / GetCumulativeScaling().X;
		}

		/// <summary>Transforms a scale value that is relative to another node's space into this node's space.</summary>
		/// <param name="scale">The scale to transform.</param>
		/// <param name="node">The node whose space the value is relative to.</param>
		/// <remarks>Thread safe.</remarks>
		public Vector2D TransformScaleFrom(Vector2D scale, SceneNode node)
		{
			if(node == null) throw new ArgumentNullException(nameof(node));
			if(node != this)
			{
				Vector2D relativeScaling = scale * node.GetCumulativeScaling();
				return relativeScaling / GetCumulativeScaling();
			}
			return scale;
		}

		/// <summary>Transforms a scale value that is relative to another node's space into this node's space.</summary>
		/// <param name="scale">The scale to transform.</param>
		/// <param name="node">The node whose space the value is relative to.</param>
		/// <remarks>Thread safe.</remarks>
		public float TransformScaleFrom(float scale, SceneNode node)
		{
			if(node == null) throw new ArgumentNullException(nameof(node));
			if(node != this)
			{
				float relativeScaling = scale * node.GetCumulativeScaling().X;
				return relativeScaling / GetCumulativeScaling().X;
			}
			return scale;
		}

		/// <summary>Provides the <see cref="Name"/> of this node.</summary>
		/// <returns>The value of <see cref="Name"/>.</returns>
		/// <remarks>Thread safe.</remarks>
		public override string ToString()
		{
			return "{" + Name + "}";
		}

		/// <summary>Creates a new <see cref="SceneNode"/> with its <see cref="Name"/>, <see cref="Location"/>, <see cref="Rotation"/>, and <see cref="Scale"/> set to the same values as this object.</summary>
		public virtual SceneNode Clone()
		{
			Dictionary<object, object> clones = new Dictionary<object, object>();
			return Clone(clones);
		}

		/// <summary>
		/// Clones the node using the provided tracking cache.
		/// </summary>
		/// <param name="clones">The cache.</param>
		/// <returns>The child node.</returns>
		public SceneNode Clone(IDictionary<object, object> clones)
		{
			// Check arguments
			if(clones == null) throw new ArgumentNullException(nameof(clones));

			// Check if we are done
			if(clones.TryGetValue(this, out object value)) return (SceneNode)value;

			// Make a copy of this node
			SceneNode clone = GetNewCloneableInstance();
			clones.Add(this, clone);

			// Clone values over to the copy
			clone.Name = Name;
			clone.Location = Location;
			clone.Rotation = Rotation;
			clone.Scale = Scale;
			clone.SelfActive = SelfActive;

			// Add our components to the clone
			foreach(SceneComponent c in Components)
			{
				clone.Components.Add(c.Clone(clones));
			}

			// Add our children to the clone
			foreach(SceneNode c in Children)
			{
				clone.Children.Add(c.Clone(clones));
			}

			// Return the clone
			return clone;
		}

		/// <summary>Creates a new <see cref="ICloneable"/> interface with its <see cref="Name"/>, <see cref="Location"/>, 
		/// <see cref="Rotation"/>, and <see cref="Scale"/> set to the same values as this object.
		/// Both the this instance and cloned objects are parented to the null parent.
		/// Sets the local, world, inverse local, and inverse world transforms of the clone to invalid values, causing them to
		/// be recalculated as needed.</summary>
		object ICloneable.Clone() { return this.Clone(); }

		/// <summary>Creates a child node with the specified name and parent.</summary>
		public SceneNode InstantiateChild(string name = "unnamed node", Vector2D location = default, Direction rotation = default)
		{
			return new SceneNode(name) { Parent = this, Location = location, Rotation = rotation };
		}

		/// <summary>Creates a copy of the specified node with the specified name and parents.</summary>
		public SceneNode InstantiateChild(SceneNode prototype)
		{
			if(prototype == null) throw new ArgumentNullException(nameof(prototype));
			SceneNode clone = prototype.Clone();
			clone.Parent = this;
			return clone;
		}

		/// <summary>Instantiates a copy of the specified node setting the copy's name, location, and rotation.</summary>
		public SceneNode InstantiateChild(SceneNode prototype, Vector2D location, Direction rotation)
		{
			if(prototype == null) throw new ArgumentNullException(nameof(prototype));
			SceneNode clone = prototype.Clone();
			clone.Parent = this;
			clone.Location = location;
			clone.Rotation = rotation;
			return clone;
		}
		
		/// <summary>Sets root node of the scene hierarchy.</summary>
		/// <param name="root">The new root.</param>
		private void SetRootRecursive(SceneRoot root)
		{
			if(_root != root)
			{
				_root = root;
				foreach(var child in _children)
				{
					child.SetRootRecursive(root);
				}
			}
		}

		/// <summary>Gets the effective world transform of a direct child node with the specified
		/// local transform assuming it were this node's direct child.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected Matrix GetChildWorldTransform(Matrix childLocalTransform)
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform * childLocalTransform;
		}

		/// <summary>Updates the cached local transform, if it has been invalidated.</summary>
		private void UpdateCachedLocalTransform()
		{
			if(!_hasCachedLocalTransform)
			{
				lock(_cacheLock)
				{
					if(!_hasCachedLocalTransform)
					{
						_cachedLocalTransform = Matrix.Transformation2D(Scale, (float)Rotation, Location);
						_hasCachedLocalTransform = true;
					}
				}
			}
		}

		/// <summary>Updates the cached local transform and the cached inverse local
		/// transform, if either have been invalidated.
		/// The cached inverse local transforms defaults to None, whereas the cached local transform defaults to Identity,
		/// so it is important to call UpdateCachedLocalTransform at the beginning of this method.</summary>
		private void UpdateCachedInverseLocalTransform()
		{
			if(!_hasCachedInverseLocalTransform)
			{
				lock(_cacheLock)
				{
					if(!_hasCachedInverseLocalTransform)
					{
						UpdateCachedLocalTransform();
						_cachedInverseLocalTransform = _cachedLocalTransform.Invert();
						_hasCachedInverseLocalTransform = true;
					}
				}
			}
		}

		/// <summary>Updates the cached world and the cached local
		/// transform, if either have been invalidated.
		/// The cached world transform defaults to None, whereas the cached local transform defaults to Identity,
		/// so it is important to call UpdateCachedLocalTransform at the beginning of this method.</summary>
		private void UpdateCachedWorldTransform()
		{
			if(!_hasCachedWorldTransform)
			{
				lock(_cacheLock)
				{
					if(!_hasCachedWorldTransform)
					{
						UpdateCachedLocalTransform();
						if(_parent != null)
						{
							_cachedWorldTransform = Parent.GetChildWorldTransform(_cachedLocalTransform);
							if(!_hasCachedWorldTransform && _worldTransformChangedEvent == null)
							{
								_parent.WorldTransformChanged += OnParentWorldTransformChanged;
							}
						} else
						{
							_cachedWorldTransform = _cachedLocalTransform;
						}
						_hasCachedWorldTransform = true;
					}
				}
			}
		}

		/// <summary>Updates the cached inverse world transform if it has been invalidated.
		/// The cached inverse world transforms defaults to None, so it is important to call
		/// UpdateCachedWorldTransform at the beginning of this method.</summary>
		private void UpdateCachedInverseWorldTransform()
		{
			if(!_hasCachedInverseWorldTransform)
			{
				lock(_cacheLock)
				{
					if(!_hasCachedInverseWorldTransform)
					{
						UpdateCachedWorldTransform();
						_cachedInverseWorldTransform = _cachedWorldTransform.Invert();
						_hasCachedInverseWorldTransform = true;
					}
				}
			}
		}

		/// <summary>Calculates the accumulated rotation from this node and any/all of its ancestors.</summary>
		private float GetCumulativeRotation()
		{
			float cumulativeRotation = (float)Rotation;
			if(Parent != null)
				cumulativeRotation += Parent.GetCumulativeRotation();
			return cumulativeRotation;
		}

		/// <summary>Calculates the accumulated scaling from this node and any/all of its ancestors.</summary>
		private Vector2D GetCumulativeScaling()
		{
			Vector2D cumulativeScale = Scale;

			if(Parent != null)
				cumulativeScale *= Parent.GetCumulativeScaling();
			return cumulativeScale;
		}

		/// <summary>Called from the <see cref="Parented"/> event of this node.</summary>
		private void OnParented(object sender, NodeEventArgs e)
		{
			if(_hasCachedWorldTransform || _worldTransformChangedEvent != null)
			{ e.Node.WorldTransformChanged += OnParentWorldTransformChanged; }
			DoWorldTransformChanged();

			// Handle parent active and deactive events
			_parent.Activated += OnParentActivated;
			_parent.Deactivated += OnParentDeactivated;
			_parentIsActive = _parent.IsActive;
			if(_parentIsActive && SelfActive) InvokeActivated();
		}

		/// <summary>Called from the <see cref="Unparenting"/> event of this node.</summary>
		private void OnUnparenting(object sender, NodeEventArgs e)
		{
			// Deregister active or deactive events from the parent
			_parent.Activated -= OnParentActivated;
			_parent.Deactivated -= OnParentDeactivated;
			if(_parentIsActive)
			{
				_parentIsActive = false;
				if(SelfActive) InvokeDeactivated();
			}
		}

		/// <summary>Called from the <see cref="Unparented"/> event of this node.</summary>
		private void OnUnparented(object sender, NodeEventArgs e)
		{
			if(_hasCachedWorldTransform || _worldTransformChangedEvent != null)
			{ e.Node.WorldTransformChanged -= OnParentWorldTransformChanged; }
			DoWorldTransformChanged();
		}

		/// <summary>Called from the <see cref="WorldTransformChanged"/> event of this node's parent.</summary>
		private void OnParentWorldTransformChanged(object sender, EventArgs e)
		{
			DoWorldTransformChanged();
		}
		
		/// <summary>Called from the <see cref="SceneNode.Activated"/> event of this node's parent.</summary>
		private void OnParentActivated(object sender, EventArgs e)
		{
			if(!_parentIsActive)
			{
				_parentIsActive = true;
				if(SelfActive) InvokeActivated();
			}
		}

		/// <summary>Called from the <see cref="SceneNode.Deactivated"/> event of this node's parent.</summary>
		private void OnParentDeactivated(object sender, EventArgs e)
		{
			if(_parentIsActive)
			{
				_parentIsActive = false;
				if(SelfActive) InvokeDeactivated();
			}
		}

		/// <summary>Invalidates the local transform value, and then calls
		/// <see cref="DoWorldTransformChanged"/> to handle routing
		/// the event to this node and its descendents.</summary>
		private void DoLocalTransformChanged()
		{
			_hasCachedLocalTransform = false;
			_hasCachedInverseLocalTransform = false;
			DoWorldTransformChanged();
			LocalTransformChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Invalidates the world transform values, and then
		/// handles the <see cref="WorldTransformChanged"/> event and routes
		/// the event to descendents in the heirachy.</summary>
		private void DoWorldTransformChanged()
		{
			if(_hasCachedWorldTransform)
			{
				_hasCachedWorldTransform = false;
				_hasCachedInverseWorldTransform = false;
				if(_worldTransformChangedEvent == null && _parent != null)
				{
					_parent.WorldTransformChanged -= OnParentWorldTransformChanged;
				}
			}
			_worldTransformChangedEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Returns the initial value of a node's "active" state, given its newly connected parent.</summary>
		protected virtual bool GetInitParentIsActive() { return false; }

		/// <summary>Returns a new instance that can be cloned into if needed.</summary>
		protected virtual SceneNode GetNewCloneableInstance() { return new SceneNode(); }

		/// <summary>Calls the <see cref="SceneComponent.OnNodeActivated"/>method of all components, followed by the <see cref="Activated"/> event.</summary>
		private void InvokeActivated()
		{
			foreach(SceneComponent component in _components)
			{
				component.OnNodeActivated();
			}
			Activated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Calls the <see cref="SceneComponent.OnNodeDeactivated"/>method of all components, followed by the <see cref="Deactivated"/> event.</summary>
		private void InvokeDeactivated()
		{
			foreach(SceneComponent component in _components)
			{
				component.OnNodeDeactivated();
			}
			Deactivated?.Invoke(this, EventArgs.Empty);
		}

		//##############################################################################################################
		/// <summary>A collection that contains the child nodes of a parent node.</summary>
		public class NodeChildren : ListBase<SceneNode>
		{
			// The node owning this collection
			readonly SceneNode _node;

			/// <summary>Occurs after a child node is added to the end or inserted into the
			/// middle of the collection.</summary>
			public event EventHandler<NodeEventArgs> Added
			{
				add { _node._childAddedEvent += value; }
				remove  { _node._childAddedEvent -= value; }
			}

			/// <summary>Occurs after a child node is removed from the collection.</summary>
			public event EventHandler<NodeEventArgs> Removed
			{
				add { _node._childRemovedEvent += value; }
				remove { _node._childRemovedEvent -= value; }
			}

			//==========================================================================================================
			/// <summary>Construct a <see cref="NodeChildren"/> collection instance.
			/// Should only be called from the constructor of <see cref="SceneNode"/>.</summary>
			public NodeChildren(SceneNode node)
			{
				if(node == null) throw new ArgumentNullException(nameof(node));
				_node = node;
			}

			//==========================================================================================================
			/// <summary>Gets the number of child nodes in this collection.</summary>
			public override int Count { get { return _node._children.Count; } }

			//==========================================================================================================
			/// <summary>Gets or sets the child node at the specified index.</summary>
			/// <remarks>A <see cref="NodeChildren"/> collection cannot contain a null entry.</remarks>
			public override SceneNode this[int index]
			{
				get { return _node._children[index]; }
				set
				{
					RemoveAt(index);
					Insert(index, value);
				}
			}

			//==========================================================================================================
			public override void Clear()
			{
				while(Count > 0) RemoveAt(Count - 1);
			}

			//==========================================================================================================
			public override void Insert(int index, SceneNode child)
			{
				// Error checking
				if(child == null)
				{
					throw new ArgumentNullException(nameof(child));
				}
				if(child._parent != null)
				{
					throw new InvalidOperationException("The specified child must first be removed from its parent before being added to a new OTParentNode.");
				}

				// Invoke parenting events
				_node.Root?.AssertOnSceneThread();
				child.Parenting?.Invoke(child, new NodeEventArgs(_node));

				// Insert the child node and update the parent reference
				_node._children.Insert(index, child);
				child._parent = _node;
				child.SetRootRecursive(_node.Root);

				// Invoke parented events
				child.Parented?.Invoke(child, new NodeEventArgs(_node));
				_node._childAddedEvent?.Invoke(_node, new NodeEventArgs(child));
			}

			//==========================================================================================================
			public override void RemoveAt(int index)
			{
				// Error checking
				_node.Root?.AssertOnSceneThread();

				// Callback
				SceneNode child = _node._children[index];
				child.Unparenting?.Invoke(child, new NodeEventArgs(_node));

				// Remove the child
				_node._children.RemoveAt(index);
				child._parent = null;
				child.SetRootRecursive(null);

				// Callback
				child.Unparented?.Invoke(child, new NodeEventArgs(_node));
				_node._childRemovedEvent?.Invoke(_node, new NodeEventArgs(child));
			}
		}

		//##############################################################################################################
		/// <summary>A collection that contains a node's scene components.</summary>
		public class NodeComponents : CollectionBase<SceneComponent>
		{
			// The node owning this collection
			readonly SceneNode _node;

			/// <summary>Occurs after a component has been added to the collection.</summary>
			public event EventHandler<ComponentEventArgs> Added
			{
				add { _node._componentAddedEvent += value; }
				remove { _node._componentAddedEvent -= value; }
			}

			/// <summary>Occurs after a component has been removed from the collection.</summary>
			public event EventHandler<ComponentEventArgs> Removed
			{
				add { _node._componentRemovedEvent += value; }
				remove { _node._componentRemovedEvent -= value; }
			}
			
			//==========================================================================================================
			public NodeComponents(SceneNode node)
			{
				if(node == null) throw new ArgumentNullException(nameof(node));
				_node = node;
			}

			//==========================================================================================================
			public override int Count { get { return _node._components.Count; } }

			//==========================================================================================================
			public override void Add(SceneComponent component)
			{
				// Error checking
				if(component == null)
				{
					throw new ArgumentNullException(nameof(component));
				}
				if(component.Node != null)
				{
					throw new InvalidOperationException("The specified component is already attached to a node.");
				}

				// Attach the component
				_node.Root?.AssertOnSceneThread();
				component.InvokeAttaching(_node);
				_node._components.Add(component);
				component._node = _node;

				// Invoked attached events
				component.InvokeAttached(_node);
				_node._componentAddedEvent?.Invoke(_node, new ComponentEventArgs(component));
			}

			//==========================================================================================================
			public override void Clear()
			{
				_node.Root?.AssertOnSceneThread();
				while(Count > 0)
				{
					Remove(System.Linq.Enumerable.First(this));
				}
			}

			//==========================================================================================================
			public override bool Remove(SceneComponent component)
			{
				// Error checking
				if(component == null)
				{
					throw new ArgumentNullException(nameof(component));
				}
				if(component.Node != _node)
				{
					return false; // Already (successfully) removed, or belongs to another node
				}

				// Detach the component
				_node.Root?.AssertOnSceneThread();
				component.InvokeDetaching(_node);
				component._node = null;
				_node._components.Remove(component);

				// Invoke detached events
				component.InvokeDetached(_node);
				_node._componentRemovedEvent?.Invoke(_node, new ComponentEventArgs(component));

				// True indicates the component was removed
				return true;
			}

			//==========================================================================================================
			public override IEnumerator<SceneComponent> GetEnumerator()
			{
				return _node._components.GetEnumerator();
			}

			//==========================================================================================================
			/// <summary>Gets the first element in the collection that is the specified type.</summary>
			/// <exception cref="InvalidOperationException">No element that matches the type was found.</exception>
			/// <remarks>Thread safe.</remarks>
			public SceneComponent Get(Type type)
			{
				if(type == null) throw new ArgumentNullException(nameof(type));
				return _node._components.First(type.IsInstanceOfType);
			}

			//==========================================================================================================
			/// <summary>Gets the first element in the collection that is of type <typeparamref name="T"/>.</summary>
			/// <exception cref="InvalidOperationException">No element that matches the type was found.</exception>
			/// <remarks>Thread safe.</remarks>
			public T Get<T>() where T : SceneComponent
			{
				return (T)_node._components.First(c => c is T);
			}

			//==========================================================================================================
			/// <summary>Gets the first element in the collection that is the specified type.</summary>
			/// <returns>True if an object was found in the collection that matches the specified type,
			/// otherwise false.</returns>
			/// <remarks>Thread safe.</remarks>
			public bool TryGet(Type type, out SceneComponent component)
			{
				component = _node._components.FirstOrDefault(type.IsInstanceOfType);
				return component != null;
			}

			//==========================================================================================================
			/// <summary>Gets the first element in the collection that is of type <typeparamref name="T"/>.</summary>
			/// <returns>True if an object was found in the collection that matches the specified type,
			/// otherwise false.</returns>
			/// <remarks>Thread safe.</remarks>
			public bool TryGet<T>(out T component) where T : SceneComponent
			{
				component = (T)_node._components.FirstOrDefault(c => c is T);
				return component != null;
			}

			//==========================================================================================================
			/// <summary>Gets a boolean value indicating wheter any elements in the collection match the specified type.</summary>
			/// <remarks>Thread safe.</remarks>
			public bool Has(Type type)
			{
				if(type == null) throw new ArgumentNullException(nameof(type));
				return Algorithms.Exists<SceneComponent>(_node._components, type.IsInstanceOfType);
			}

			//==========================================================================================================
			/// <summary>Gets a boolean value indicating wheter any elements in the collection match the specified type.</summary>
			/// <remarks>Thread safe.</remarks>
			public bool Has<T>() where T : SceneComponent
			{
				return Algorithms.Exists<SceneComponent>(_node._components, c => c is T);
			}
		}
	}
}
