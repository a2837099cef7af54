using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Performance;

namespace Halfling.Scene.Dim2
{
	/// <summary>
	/// A node within a scene. Nodes form a hierarchy, with each node having a local coordinate system.
	/// </summary>
	public class SceneNode : ICloneable, IDisposable
	{
		/// <summary>
		/// An event that fires when the node is about to have a parent assigned to it.
		/// </summary>
		public event EventHandler<NodeEventArgs> Parenting;

		/// <summary>
		/// An event that fires when the node is assigned to a new parent.
		/// </summary>
		public event EventHandler<NodeEventArgs> Parented;
		
		/// <summary>
		/// An event that fires when the node is about to be unassigned from its parent.
		/// </summary>
		public event EventHandler<NodeEventArgs> Unparenting;
		
		/// <summary>
		/// An event that fires when the node is unassigned from its parent.
		/// </summary>
		public event EventHandler<NodeEventArgs> Unparented;
		
		/// <summary>
		/// An event that fires when the <see cref="LocalTransform"/> property changes (i.e., <see cref="Location"/>, <see cref="Rotation"/> or <see cref="Scale"/> changes).
		/// </summary>
		public event EventHandler<EventArgs> LocalTransformChanged;

		private readonly LockObject _cacheLock;

		private bool _hasCachedLocalTransform = true;
		private bool _hasCachedInverseLocalTransform = true;

		private bool _hasCachedWorldTransform = true;
		private bool _hasCachedInverseWorldTransform = true;

		private Matrix _cachedLocalTransform = Matrix.Identity;
		private Matrix _cachedInverseLocalTransform = Matrix.Identity;

		private Matrix _cachedWorldTransform = Matrix.Identity;
		private Matrix _cachedInverseWorldTransform = Matrix.Identity;

		private SceneNode _parent;
		private SceneRoot _root;
		private readonly List<SceneNode> _children;
		private readonly HashSet<SceneComponent> _components;
		private bool _parentIsActive;

		private Vector2D p_location;
		private Direction p_rotation;
		private Vector2D p_scale;
		private bool p_selfActive;

		private EventHandler<EventArgs> _worldTransformChangedEvent;
		private EventHandler<NodeEventArgs> _childAddedEvent;
		private EventHandler<NodeEventArgs> _childRemovedEvent;
		private EventHandler<ComponentEventArgs> _componentAddedEvent;
		private EventHandler<ComponentEventArgs> _componentRemovedEvent;

		/// <summary>
		/// An event that fires when the <see cref="WorldTransform"/> property changes (i.e., any of the affecting <see cref="Location"/>, <see cref="Rotation"/> or <see cref="Scale"/> changes, or a parent's <see cref="WorldTransform"/> changes).
		/// </summary>
		public event EventHandler<EventArgs> WorldTransformChanged
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			add
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				lock (_cacheLock)
				{
					if (_parent != null && !_hasCachedWorldTransform && _worldTransformChangedEvent == null)
					{
						_parent.WorldTransformChanged += OnParentWorldTransformChanged;
					}
					_worldTransformChangedEvent += value;
				}
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			remove
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				lock (_cacheLock)
				{
					_worldTransformChangedEvent -= value;
					if (_parent != null && !_hasCachedWorldTransform && _worldTransformChangedEvent == null)
					{
						_parent.WorldTransformChanged -= OnParentWorldTransformChanged;
					}
				}
			}
		}

		#region Signal events
		/// <summary>
		/// An event that fires when the node becomes active in the scene (indicated by <see cref="IsActive"/> becoming <see langword="true"/>).
		/// </summary>
		public event EventHandler<EventArgs> Activated;
		/// <summary>
		/// An event that fires when the node becomes inactive in the scene (indicated by <see cref="IsActive"/> becoming <see langword="false"/>).
		/// </summary>
		public event EventHandler<EventArgs> Deactivated;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the name of the node.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the parent node of this node, or <see langword="null"/> if this node has no parent and is therefore the root node.
		/// </summary>
		public virtual SceneNode Parent
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _parent;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				if (_parent != value)
				{
					_parent?.Children.Remove(this);
					value?.Children.Add(this);
				}
			}
		}

		/// <summary>
		/// Gets the node's root node.
		/// </summary>
		public SceneRoot Root => _root;

		/// <summary>
		/// Gets the collection of child nodes parented to this node.
		/// </summary>
		public NodeChildren Children { get; }

		/// <summary>
		/// Gets a sequence of all the nodes that are descendent from this node. Descendent nodes are the children of this node, plus the descendent nodes of those children.
		/// </summary>
		public IEnumerable<SceneNode> Descendents
		{
			get
			{
				yield return this;
				foreach (var child in _children)
				foreach (var childDescendent in child.Descendents)
					yield return childDescendent;
			}
		}

		/// <summary>
		/// Gets the collection of components attached to this node.
		/// </summary>
		public NodeComponents Components { get; }

		/// <summary>
		/// Gets a sequence of all the components that are attached to this node or to one of this node's descendents.
		/// </summary>
		public IEnumerable<SceneComponent> DescendentComponents
		{
			get
			{
				foreach (var node in Descendents)
				foreach (var component in node.Components)
					yield return component;
			}
		}

		/// <summary>
		/// Gets or sets the location of the node in the parent's coordinate space.
		/// </summary>
		public Vector2D Location
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => p_location;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				if (!value.Equals(p_location))
				{
					p_location = value;
					DoLocalTransformChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the location of the node in world space (the root coordinate space).
		/// </summary>
		public Vector2D WorldLocation
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Parent?.TransformPointToWorld(Location) ?? Location;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => Location = Parent?.TransformPointFromWorld(value) ?? value;
		}

		/// <summary>
		/// Gets or sets the X coordinate location of the node in the parent's coordinate space.
		/// </summary>
		public float X
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Location.X;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => Location = new Vector2D(value, Location.Y);
		}

		/// <summary>
		/// Gets or sets the X coordinate location of the node in world space (the root coordinate space).
		/// </summary>
		public float WorldX
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => WorldLocation.X;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => WorldLocation = new Vector2D(value, WorldLocation.Y);
		}

		/// <summary>
		/// Gets or sets the Y coordinate location of the node in the parent's coordinate space.
		/// </summary>
		public float Y
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Location.Y;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => Location = new Vector2D(Location.X, value);
		}

		/// <summary>
		/// Gets or sets the Y coordinate location of the node in world space (the root coordinate space).
		/// </summary>
		public float WorldY
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => WorldLocation.Y;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => WorldLocation = new Vector2D(WorldLocation.X, value);
		}

		/// <summary>
		/// Gets or sets the rotation of the node in the parent's coordinate space.
		/// </summary>
		public Direction Rotation
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => p_rotation;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				if (!value.Equals(p_rotation))
				{
					p_rotation = value;
					DoLocalTransformChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the rotation of the node in the world space (the root coordinate space).
		/// </summary>
		public Direction WorldRotation
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Parent?.TransformRotationToWorld(Rotation) ?? Rotation;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => Rotation = Parent?.TransformRotationFromWorld(value) ?? value;
		}

		/// <summary>
		/// Gets or sets the scale of the node relative to the parent's coordinate space.
		/// </summary>
		public Vector2D Scale
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => p_scale;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				if (!value.Equals(p_scale))
				{
					p_scale = value;
					DoLocalTransformChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the scale of the node relative to the world space (the root coordinate space).
		/// </summary>
		public Vector2D WorldScale
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Parent?.TransformScaleToWorld(Scale) ?? Scale;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => Scale = Parent?.TransformScaleFromWorld(value) ?? value;
		}

		/// <summary>
		/// Gets or sets the X-axis scale of the node in the parent's coordinate space.
		/// </summary>
		public float Width
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Scale.X;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => Scale = new Vector2D(value, Scale.Y);
		}

		/// <summary>
		/// Gets or sets the X-axis scale of the node in the world space (the root coordinate space).
		/// </summary>
		public float WorldWidth
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => WorldScale.X;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => WorldScale = new Vector2D(value, WorldScale.Y);
		}

		/// <summary>
		/// Gets or sets the Y-axis scale of the node in the parent's coordinate space.
		/// </summary>
		public float Height
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => Scale.Y;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => Scale = new Vector2D(Scale.X, value);
		}

		/// <summary>
		/// Gets or sets the Y-axis scale of the node in the world space (the root coordinate space).
		/// </summary>
		public float WorldHeight
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => WorldScale.Y;
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => WorldScale = new Vector2D(WorldScale.X, value);
		}

		/// <summary>
		/// Gets or sets the scale of the node in the parent's coordinate space, assuming it is a uniform scale (i.e., <see cref="Scale"/>.X equals <see cref="Scale"/>.Y).
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown by the getter when <see cref="Scale"/>.X does not equal <see cref="Scale"/>.Y.</exception>
		public float UniformScale
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				var s = Scale;
				if (!s.X.Equals(s.Y)) throw new InvalidOperationException("Cannot get the uniform scale because the scale is not uniform.");
				return s.X;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => Scale = new Vector2D(value, value);
		}

		/// <summary>
		/// Gets or sets the scale of the node in the world space (the root coordinate space), assuming it is a uniform scale (i.e., <see cref="WorldScale"/>.X equals <see cref="WorldScale"/>.Y).
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown by the getter when <see cref="WorldScale"/>.X does not equal <see cref="WorldScale"/>.Y.</exception>
		public float WorldUniformScale
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				var s = WorldScale;
				if (!s.X.Equals(s.Y)) throw new InvalidOperationException("Cannot get the uniform scale because the scale is not uniform.");
				return s.X;
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set => WorldScale = new Vector2D(value, value);
		}

		/// <summary>
		/// Gets the local transform of this node, which is the transformation from this node's local coordinate space to its parent's coordinate space.
		/// </summary>
		public Matrix LocalTransform
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				UpdateCachedLocalTransform();
				return _cachedLocalTransform;
			}
		}

		/// <summary>
		/// Gets the inverse local transform of this node, which is the transformation from its parent's coordinate space to this node's local coordinate space.
		/// </summary>
		public Matrix InverseLocalTransform
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				UpdateCachedInverseLocalTransform();
				return _cachedInverseLocalTransform;
			}
		}

		/// <summary>
		/// Gets the world transform of this node, which is the transformation from this node's local coordinate space to world space (the root coordinate space).
		/// </summary>
		public Matrix WorldTransform
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				UpdateCachedWorldTransform();
				return _cachedWorldTransform;
			}
		}

		/// <summary>
		/// Gets the inverse world transform of this node, which is the transformation from world space (the root coordinate space) to this node's local coordinate space.
		/// </summary>
		public Matrix InverseWorldTransform
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				UpdateCachedInverseWorldTransform();
				return _cachedInverseWorldTransform;
			}
		}

		/// <summary>
		/// Gets whether the node is active in the scene. <i>This is false if either the parent is inactive, or the <see cref="SelfActive"/> property is <see langword="false"/>.</i>
		/// </summary>
		public virtual bool IsActive => _parentIsActive && SelfActive;

		/// <summary>
		/// Gets or sets whether the node is salf-active. Note that the node can still be inactive due to the parent node being inactive.
		/// </summary>
		public bool SelfActive
		{
			get => p_selfActive;
			set
			{
				if (value != p_selfActive)
				{
					p_selfActive = value;
					if (_parentIsActive)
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
		#endregion

		/// <summary>
		/// Creates a new node with the specified name. If no name is specified, the name "unnamed node" is used.
		/// </summary>
		/// <param name="name">The name to give the node.</param>
		public SceneNode(string name = "unnamed node")
		{
			_children = new List<SceneNode>();
			_components = new HashSet<SceneComponent>();
			_cacheLock = new LockObject();
			this.p_location = Vector2D.Zero;
			this.p_rotation = new Direction(0);
			this.p_scale = Vector2D.One;
			this.p_selfActive = true;

			Name = name;
			Children = new NodeChildren(this);
			Components = new NodeComponents(this);

			_parentIsActive = GetInitParentIsActive();
			
			// Need to add events to self to handle active state changed when parented/unparented.
			Parented += OnParented;
			Unparenting += OnUnparenting;
			Unparented += OnUnparented;
		}

		/// <summary>
		/// Disposes the node and any components attached to it or any sub-nodes, recursively.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (var child in Children)
			{
				child.Dispose();
			}
			foreach (var component in Components)
			{
				(component as IDisposable)?.Dispose();
			}
		}

		#region Transformation helpers

		#region Get
		/// <summary>
		/// Gets the location of the node relative to the location of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="relativeTo">The node relative to which to obtain the location. If <see langword="null"/>, defaults to the parent node.</param>
		/// <returns>The location of this node relative to the location of <paramref name="relativeTo"/>.</returns>
		public Vector2D GetLocation(SceneNode relativeTo = null)
		{
			if (relativeTo != null && relativeTo != Parent)
			{
				return relativeTo.TransformPointFrom(Vector2D.Zero, this);
			}
			return Location;
		}

		/// <summary>
		/// Gets the X coordinate relative of the node to the X coordinate of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="relativeTo">The node relative to which to obtain the X coordinate. If <see langword="null"/>, defaults to the parent node.</param>
		/// <returns>The X coordinate of this node relative to the X coordinate of <paramref name="relativeTo"/>.</returns>
		public float GetX(SceneNode relativeTo = null)
		{
			return GetLocation(relativeTo).X;
		}

		/// <summary>
		/// Gets the Y coordinate relative of the node to the Y coordinate of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="relativeTo">The node relative to which to obtain the Y coordinate. If <see langword="null"/>, defaults to the parent node.</param>
		/// <returns>The Y coordinate of this node relative to the Y coordinate of <paramref name="relativeTo"/>.</returns>
		public float GetY(SceneNode relativeTo = null)
		{
			return GetLocation(relativeTo).Y;
		}

		/// <summary>
		/// Gets the rotation of the node relative to the rotation of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="relativeTo">The node relative to which to obtain the rotation. If <see langword="null"/>, defaults to the parent node.</param>
		/// <returns>The rotation of this node relative to the rotation of <paramref name="relativeTo"/>.</returns>
		public Direction GetRotation(SceneNode relativeTo = null)
		{
			if (relativeTo != null && relativeTo != Parent)
			{
				return relativeTo.TransformRotationFrom((Direction) 0f, this);
			}
			return Rotation;
		}

		/// <summary>
		/// Gets the scale of the node relative to the scale of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="relativeTo">The node relative to which to obtain the scale. If <see langword="null"/>, defaults to the parent node.</param>
		/// <returns>The scale of this node relative to the scale of <paramref name="relativeTo"/>.</returns>
		public Vector2D GetScale(SceneNode relativeTo = null)
		{
			if (relativeTo != null && relativeTo != Parent)
			{
				return relativeTo.TransformScaleFrom(Vector2D.One, this);
			}
			return Scale;
		}

		/// <summary>
		/// Gets the X-axis (width) scale of the node relative to the X-axis (width) scale of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="relativeTo">The node relative to which to obtain the width. If <see langword="null"/>, defaults to the parent node.</param>
		/// <returns>The width of this node relative to the width of <paramref name="relativeTo"/>.</returns>
		public float GetWidth(SceneNode relativeTo = null)
		{
			return GetScale(relativeTo).X;
		}

		/// <summary>
		/// Gets the Y-axis (height) scale of the node relative to the Y-axis (height) scale of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="relativeTo">The node relative to which to obtain the height. If <see langword="null"/>, defaults to the parent node.</param>
		/// <returns>The height of this node relative to the height of <paramref name="relativeTo"/>.</returns>
		public float GetHeight(SceneNode relativeTo = null)
		{
			return GetScale(relativeTo).Y;
		}
		#endregion

		#region Set
		/// <summary>
		/// <para>Sets the location, rotation of the node relative to the location, rotation of another node (optionally, the -parent node).</para>
		/// <para>This method can be used to measure "deltas" between two nodes, i.e., you can get the location/rotation of <paramref name="relativeTo"/> relative to another node, then set it as the relative location/rotation of this node which will result in it overlapping <paramref name="relativeTo"/>.</para>
		/// </summary>
		/// <param name="location">The location to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="rotation">The rotation to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the location and rotation. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetTransform(Vector2D location, Direction rotation, SceneNode relativeTo = null)
		{
			if (relativeTo != null && relativeTo != Parent)
			{
				var myParent = Parent ?? EMPTY_NODE;
				location = myParent.TransformPointFrom(location, relativeTo);
				rotation = myParent.TransformRotationFrom(rotation, relativeTo);
			}
			if (!location.Equals(p_location) || !rotation.Equals(p_rotation))
			{
				p_location = location;
				p_rotation = rotation;
				DoLocalTransformChanged();
			}
		}

		/// <summary>
		/// <para>Sets the location, rotation and scale of the node relative to the location, rotation and scale of another node (optionally, the -parent node).</para>
		/// <para>This method can be used to measure "deltas" between two nodes, i.e., you can get the location/rotation/scale of <paramref name="relativeTo"/> relative to another node, then set it as the relative location/rotation/scale of this node which will result in it overlapping <paramref name="relativeTo"/>.</para>
		/// </summary>
		/// <param name="location">The location to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="rotation">The rotation to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="scale">The scale to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the location, rotation and scale. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetTransform(Vector2D location, Direction rotation, Vector2D scale, SceneNode relativeTo = null)
		{
			if (relativeTo != null && relativeTo != Parent)
			{
				var myParent = Parent ?? EMPTY_NODE;
				location = myParent.TransformPointFrom(location, relativeTo);
				rotation = myParent.TransformRotationFrom(rotation, relativeTo);
				scale = myParent.TransformScaleFrom(scale, relativeTo);
			}
			if (!location.Equals(p_location) || !rotation.Equals(p_rotation) || !scale.Equals(p_scale))
			{
				p_location = location;
				p_rotation = rotation;
				p_scale = scale;
				DoLocalTransformChanged();
			}
		}

		/// <summary>
		/// <para>Sets the location, rotation and uniform scale of the node relative to the location, rotation and scale of another node (optionally, the -parent node).</para>
		/// <para>This method can be used to measure "deltas" between two nodes, i.e., you can get the location/rotation/scale of <paramref name="relativeTo"/> relative to another node, then set it as the relative location/rotation/scale of this node which will result in it overlapping <paramref name="relativeTo"/>.</para>
		/// </summary>
		/// <param name="location">The location to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="rotation">The rotation to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="uniformScale">The scale to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent), assuming it is a uniform scale (i.e., both axes are identical).</param>
		/// <param name="relativeTo">The node relative to which to assign the location, rotation and scale. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetTransform(Vector2D location, Direction rotation, float uniformScale, SceneNode relativeTo = null)
		{
			SetTransform(location, rotation, new Vector2D(uniformScale, uniformScale), relativeTo);
		}

		/// <summary>
		/// Sets the location of the node relative to the location of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="location">The location to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the location. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetLocation(Vector2D location, SceneNode relativeTo = null)
		{
			if (relativeTo != null && relativeTo != Parent)
			{
				Location = (Parent ?? EMPTY_NODE).TransformPointFrom(location, relativeTo);
			}
			else
			{
				Location = location;
			}
		}

		/// <summary>
		/// Sets the location of the node relative to the location of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="x">The X coordinate to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="y">The Y coordinate to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the location. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetLocation(float x, float y, SceneNode relativeTo = null)
		{
			SetLocation(new Vector2D(x, y), relativeTo);
		}

		/// <summary>
		/// Sets the X coordinate of the node relative to the X coordinate of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="x">The X coordinate to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the X coordinate. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetX(float x, SceneNode relativeTo = null)
		{
			SetLocation(x, GetY(relativeTo), relativeTo);
		}

		/// <summary>
		/// Sets the Y coordinate of the node relative to the Y coordinate of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="y">The Y coordinate to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the Y coordinate. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetY(float y, SceneNode relativeTo = null)
		{
			SetLocation(GetX(relativeTo), y, relativeTo);
		}

		/// <summary>
		/// Sets the rotation of the node relative to the rotation of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="rotation">The rotation to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the rotation. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetRotation(Direction rotation, SceneNode relativeTo = null)
		{
			if (relativeTo != null && relativeTo != Parent)
			{
				Rotation = (Parent ?? EMPTY_NODE).TransformRotationFrom(rotation, relativeTo);
			}
			else
			{
				Rotation = rotation;
			}
		}

		/// <summary>
		/// Sets the scale of the node relative to the scale of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="scale">The scale to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the scale. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetScale(Vector2D scale, SceneNode relativeTo = null)
		{
			if (relativeTo != null && relativeTo != Parent)
			{
				Scale = (Parent ?? EMPTY_NODE).TransformScaleFrom(scale, relativeTo);
			}
			else
			{
				Scale = scale;
			}
		}

		/// <summary>
		/// Sets the scale of the node relative to the scale of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="width">The X-axis (width) scale to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="height">The Y-axis (height) scale to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the width and height. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetScale(float width, float height, SceneNode relativeTo = null)
		{
			SetScale(new Vector2D(width, height), relativeTo);
		}

		/// <summary>
		/// Sets the X-axis (width) scale of the node relative to the X-axis (width) scale of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="width">The X-axis (width) scale to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the width. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetWidth(float width, SceneNode relativeTo = null)
		{
			SetScale(width, GetHeight(relativeTo), relativeTo);
		}

		/// <summary>
		/// Sets the Y-axis (height) scale of the node relative to the Y-axis (height) scale of another node (optionally, the -parent node).
		/// </summary>
		/// <param name="height">The Y-axis (height) scale to set relative to <paramref name="relativeTo"/> (or, if <see langword="null"/>, relative to the parent).</param>
		/// <param name="relativeTo">The node relative to which to assign the height. If <see langword="null"/>, defaults to the parent node.</param>
		public void SetHeight(float height, SceneNode relativeTo = null)
		{
			SetScale(GetWidth(relativeTo), height, relativeTo);
		}
		#endregion

		#region Other
		/// <summary>
		/// Rotates the node to look at another node's location. The offset is added to the rotation to be applied.
		/// </summary>
		/// <param name="node">The node to look at.</param>
		/// <param name="offset">An additional offset at which to look relative to <paramref name="node"/>.</param>
		public void LookAt(SceneNode node, Angle offset = default)
		{
			var point = node.GetLocation(Parent ?? EMPTY_NODE);
			this.Rotation = Location.DirectionTo(point) + (float) offset;
		}
		#endregion

		#region Transform conversions

		/// <summary>
		/// Transforms the specified point from this node's local coordinate space into world space.
		/// </summary>
		/// <param name="point">The point to transform.</param>
		/// <returns>The transformed point.</returns>
		public Vector2D TransformPointToWorld(Vector2D point)
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform.TransformPoint(point, false);
		}

		/// <summary>
		/// Transforms the specified point from world space into this node's local coordinate space.
		/// </summary>
		/// <param name="point">The point to transform.</param>
		/// <returns>The transformed point.</returns>
		public Vector2D TransformPointFromWorld(Vector2D point)
		{
			UpdateCachedInverseWorldTransform();
			return _cachedInverseWorldTransform.TransformPoint(point, false);
		}

		/// <summary>
		/// Transforms the specified point from the specified node's local coordinate space into this node's local coordinate space.
		/// </summary>
		/// <param name="point">The point to transform.</param>
		/// <returns>The transformed point.</returns>
		public Vector2D TransformPointFrom(Vector2D point, SceneNode node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (node == this) return point;
			return TransformPointFromWorld(node.TransformPointToWorld(point));
		}

		/// <summary>
		/// Transforms the specified shape from this node's local coordinate space into world space. This method exists mainly for circle shapes; for other shapes, it often results in an object of the same type whose vertices have been transformed.
		/// </summary>
		/// <typeparam name="T">The type of the shape to transform.</typeparam>
		/// <param name="shape">The shape to transform.</param>
		/// <returns>The transformed shape.</returns>
		public T TransformShapeToWorld<T>(T shape)
			where T : struct, IShape
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform.TransformShape(shape);
		}

		/// <summary>
		/// Transforms the specified shape from this node's local coordinate space into world space.
		/// </summary>
		/// <param name="shape">The shape to transform.</param>
		/// <returns>The transformed shape.</returns>
		public IShape TransformShapeToWorld(IShape shape)
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform.TransformShape(shape);
		}

		/// <summary>
		/// Transforms the specified shape from world space into this node's local coordinate space. This method exists mainly for circle shapes; for other shapes, it often results in an object of the same type whose vertices have been transformed.
		/// </summary>
		/// <typeparam name="T">The type of the shape to transform.</typeparam>
		/// <param name="shape">The shape to transform.</param>
		/// <returns>The transformed shape.</returns>
		public T TransformShapeFromWorld<T>(T shape)
			where T : struct, IShape
		{
			UpdateCachedInverseWorldTransform();
			return _cachedInverseWorldTransform.TransformShape(shape);
		}

		/// <summary>
		/// Transforms the specified shape from world space into this node's local coordinate space.
		/// </summary>
		/// <param name="shape">The shape to transform.</param>
		/// <returns>The transformed shape.</returns>
		public IShape TransformShapeFromWorld(IShape shape)
		{
			UpdateCachedInverseWorldTransform();
			return _cachedInverseWorldTransform.TransformShape(shape);
		}

		/// <summary>
		/// Transforms the specified shape from the specified node's local coordinate space into this node's local coordinate space.
		/// </summary>
		/// <param name="shape">The shape to transform.</param>
		/// <returns>The transformed shape.</returns>
		public T TransformShapeFrom<T>(T shape, SceneNode node)
			where T : struct, IShape
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (node == this) return shape;
			return TransformShapeFromWorld(node.TransformShapeToWorld(shape));
		}

		/// <summary>
		/// Transforms the specified shape from the specified node's local coordinate space into this node's local coordinate space.
		/// </summary>
		/// <param name="shape">The shape to transform.</param>
		/// <returns>The transformed shape.</returns>
		public IShape TransformShapeFrom(IShape shape, SceneNode node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (node == this) return shape;
			return TransformShapeFromWorld(node.TransformShapeToWorld(shape));
		}

		/// <summary>
		/// Transforms the specified offset from this node's local coordinate space into world space.
		/// </summary>
		/// <param name="offset">The offset to transform.</param>
		/// <returns>The transformed offset.</returns>
		public Vector2D TransformOffsetToWorld(Vector2D offset)
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform.TransformOffset(offset);
		}

		/// <summary>
		/// Transforms the specified offset from world space into this node's local coordinate space.
		/// </summary>
		/// <param name="offset">The offset to transform.</param>
		/// <returns>The transformed offset.</returns>
		public Vector2D TransformOffsetFromWorld(Vector2D offset)
		{
			UpdateCachedInverseWorldTransform();
			return _cachedInverseWorldTransform.TransformOffset(offset);
		}

		/// <summary>
		/// Transforms the specified offset from the specified node's local coordinate space into this node's local coordinate space.
		/// </summary>
		/// <param name="offset">The offset to transform.</param>
		/// <returns>The transformed offset.</returns>
		public Vector2D TransformOffsetFrom(Vector2D offset, SceneNode node)
		{
			// It's faster to test equality of node to this first, because most transforms are local
			// (node->this) or inverse local (this->node) in nature.
			if (node == this) return offset;
			return TransformOffsetFromWorld(node.TransformOffsetToWorld(offset));
		}

		/// <summary>
		/// Transforms the specified rotation as if it was rotating a local transform of this node into world space. The result of this method reflects the node's own <see cref="Rotation"/> as well as the <see cref="Rotation"/> of all of its ancestors.
		/// </summary>
		/// <param name="rotation">The rotation to transform.</param>
		/// <returns>The transformed rotation.</returns>
		public Direction TransformRotationToWorld(Direction rotation)
		{
			return rotation + GetCumulativeRotation();
		}

		/// <summary>
		/// Transforms the specified rotation as if it was rotating a world transform into this node's local space. The result of this method reflects the node's own <see cref="Rotation"/> as well as the <see cref="Rotation"/> of all of its ancestors.
		/// </summary>
		/// <param name="rotation">The rotation to transform.</param>
		/// <returns>The transformed rotation.</returns>
		public Direction TransformRotationFromWorld(Direction rotation)
		{
			return rotation - GetCumulativeRotation();
		}

		/// <summary>
		/// Transforms the specified rotation from the specified node's local transform into this node's local space. The result of this method reflects the node's own <see cref="Rotation"/> as well as the <see cref="Rotation"/> of all of its ancestors and as well as the relative rotation between this node and <paramref name="node"/>.
		/// </summary>
		/// <param name="rotation">The rotation to transform.</param>
		/// <returns>The transformed rotation.</returns>
		public Direction TransformRotationFrom(Direction rotation, SceneNode node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			// It's faster to test equality of node to this first, because most transforms are local (node->this) or inverse local (this->node) in nature.
			if (node == this) return rotation;
			return TransformRotationFromWorld(node.TransformRotationToWorld(rotation));
		}

		/// <summary>
		/// Transforms the specified scale as if it was scaling a local transform of this node into world space. The result of this method reflects the node's own <see cref="Scale"/> as well as the <see cref="Scale"/> of all of its ancestors.
		/// </summary>
		/// <param name="scale">The scale size to transform.</param>
		/// <returns>The transformed scale.</returns>
		public Vector2D TransformScaleToWorld(Vector2D scale)
		{
			return scale * GetCumulativeScaling();
		}

		/// <summary>
		/// Transforms the specified uniform scale as if it was scaling a local transform of this node into world space, using the X-axis of the cumulative scaling.
		/// </summary>
		/// <param name="scale">The scale to transform.</param>
		/// <returns>The transformed scale.</returns>
		public float TransformScaleToWorld(float scale)
		{
			return scale * GetCumulativeScaling().X;
		}

		/// <summary>
		/// Transforms the specified scale as if it scaling a world transform into this node's local space. The result of this method reflects the node's own <see cref="Scale"/> as well as the <see cref="Scale"/> of all of its ancestors.
		/// </summary>
		/// <param name="scale">The scale to transform.</param>
		/// <returns>The transformed scale.</returns>
		public Vector2D TransformScaleFromWorld(Vector2D scale)
		{
			return scale / GetCumulativeScaling();
		}

		/// <summary>
		/// Transforms the specified uniform scale as if it was scaling a world transform into this node's local space, using the X-axis of the cumulative scaling.
		/// </summary>
		/// <param name="scale">The scale to transform.</param>
		/// <returns>The transformed scale.</returns>
		public float TransformScaleFromWorld(float scale)
		{
			return scale / GetCumulativeScaling().X;
		}

		/// <summary>
		/// Transforms the specified scale from the specified node's local transform into this node's local space. The result of this method reflects the node's own <see cref="Scale"/> as well as the <see cref="Scale"/> of all of its ancestors and as well as the relative scale between this node and <paramref name="node"/>.
		/// </summary>
		/// <param name="scale">The scale to transform.</param>
		/// <returns>The transformed scale.</returns>
		public Vector2D TransformScaleFrom(Vector2D scale, SceneNode node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			// It's faster to test equality of node to this first, because most transforms are local (node->this) or inverse local (this->node) in nature.
			if (node == this) return scale;
			return node.TransformScaleToWorld(scale) / GetCumulativeScaling();
		}

		/// <summary>
		/// Transforms the specified uniform scale from the specified node's local transform into this node's local space, using the X-axis of the cumulative scalings.
		/// </summary>
		/// <param name="scale">The scale to transform.</param>
		/// <returns>The transformed scale.</returns>
		public float TransformScaleFrom(float scale, SceneNode node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (node == this) return scale;
			return node.TransformScaleToWorld(scale) / GetCumulativeScaling().X;
		}
		#endregion

		#endregion

		/// <summary>
		/// Gets a string whose value is the node name within curly braces.
		/// </summary>
		/// <returns>A string whose value is the node name within curly braces.</returns>
		public override string ToString()
		{
			return "{" + Name + "}";
		}

		#region Cloning logic

		/// <summary>
		/// Creates a clone of this node and its child nodes and components.
		/// </summary>
		/// <returns>A clone of this node and its child nodes and components.</returns>
		public virtual SceneNode Clone()
		{
			var clones = new Dictionary<object, object>();
			return Clone(clones);
		}

		/// <summary>
		/// Creates a clone of this node and its child nodes and components.
		/// </summary>
		/// <param name="clones">A reference dictionary for objects already cloned (where the key is the original object and the value is its clone). Normally should only be specified by clone logic, not code calling this method.</param>
		/// <returns>A clone of this node and its child nodes and components.</returns>
		public SceneNode Clone(IDictionary<object, object> clones)
		{
			if (clones == null) throw new ArgumentNullException(nameof(clones));

			if (clones.TryGetValue(this, out var clone))
			{
				return (SceneNode) clone;
			}

			var newClone = GetNewCloneableInstance();
			clones.Add(this, newClone);

			newClone.Name = Name;
			newClone.Location = Location;
			newClone.Rotation = Rotation;
			newClone.Scale = Scale;
			newClone.SelfActive = SelfActive;
			foreach (var component in Components)
			{
				newClone.Components.Add(component.Clone(clones));
			}
			foreach (var child in Children)
			{
				newClone.Children.Add(child.Clone(clones));
			}

			return newClone;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
		
		#region Instantiation helpers

		/// <summary>
		/// Instantiates a new node as a child of this node.
		/// </summary>
		/// <param name="name">The name of the new node, or <see langword="null"/> to use the default "unnamed node" value.</param>
		/// <param name="location">The location of the new node, or <see langword="null"/> to use the default of (0,0).</param>
		/// <param name="rotation">The rotation of the new node, or <see langword="null"/> to use the default of 0.</param>
		/// <returns>The new node instantiated as a child of this node.</returns>
		public SceneNode InstantiateChild(string name = "unnamed node", Vector2D location = default, Direction rotation = default)
		{
			return new SceneNode(name)
			{
				Parent = this,
				Location = location,
				Rotation = rotation
			};
		}

		/// <summary>
		/// Instantiates a new node as a child of this node based on a prototype node.
		/// </summary>
		/// <param name="prototype">The prototype node to base the new node on.</param>
		/// <returns>The new node instantiated as a child of this node.</returns>
		public SceneNode InstantiateChild(SceneNode prototype)
		{
			if (prototype == null) throw new ArgumentNullException(nameof(prototype));
			var node = prototype.Clone();
			node.Parent = this;
			return node;
		}

		/// <summary>
		/// Instantiates a new node as a child of this node based on a prototype node.
		/// </summary>
		/// <param name="prototype">The prototype node to base the new node on.</param>
		/// <returns>The new node instantiated as a child of this node.</returns>
		public SceneNode InstantiateChild(SceneNode prototype, Vector2D location, Direction rotation)
		{
			if (prototype == null) throw new ArgumentNullException(nameof(prototype));
			var node = prototype.Clone();
			node.Parent = this;
			node.Location = location;
			node.Rotation = rotation;
			return node;
		}
		#endregion

		#region Implementation logic

		private void SetRootRecursive(SceneRoot root)
		{
			if (_root != root)
			{
				_root = root;
				foreach (var child in _children)
				{
					child.SetRootRecursive(root);
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected Matrix GetChildWorldTransform(Matrix childLocalTransform)
		{
			UpdateCachedWorldTransform();
			return _cachedWorldTransform * childLocalTransform;
		}

		private void UpdateCachedLocalTransform()
		{
			if (!_hasCachedLocalTransform)
			{
				lock (_cacheLock)
				{
					if (!_hasCachedLocalTransform)
					{
						_cachedLocalTransform = Matrix.Transformation2D(Scale, (float) Rotation, Location);
						_hasCachedLocalTransform = true;
					}
				}
			}
		}

		private void UpdateCachedInverseLocalTransform()
		{
			if (!_hasCachedInverseLocalTransform)
			{
				lock (_cacheLock)
				{
					if (!_hasCachedInverseLocalTransform)
					{
						UpdateCachedLocalTransform();
						_cachedInverseLocalTransform = _cachedLocalTransform.Invert();
						_hasCachedInverseLocalTransform = true;
					}
				}
			}
		}

		private void UpdateCachedWorldTransform()
		{
			if (!_hasCachedWorldTransform)
			{
				lock (_cacheLock)
				{
					if (!_hasCachedWorldTransform)
					{
						UpdateCachedLocalTransform();
						if (_parent != null)
						{
							_cachedWorldTransform = Parent.GetChildWorldTransform(_cachedLocalTransform);
							if (!_hasCachedWorldTransform && _worldTransformChangedEvent == null)
							{
								_parent.WorldTransformChanged += OnParentWorldTransformChanged;
							}
						}
						else
						{
							_cachedWorldTransform = _cachedLocalTransform;
						}
						_hasCachedWorldTransform = true;
					}
				}
			}
		}

		private void UpdateCachedInverseWorldTransform()
		{
			if (!_hasCachedInverseWorldTransform)
			{
				lock (_cacheLock)
				{
					if (!_hasCachedInverseWorldTransform)
					{
						UpdateCachedWorldTransform();
						_cachedInverseWorldTransform = _cachedWorldTransform.Invert();
						_hasCachedInverseWorldTransform = true;
					}
				}
			}
		}

		private float GetCumulativeRotation()
		{
			var cumulative = (float) Rotation;
			if (Parent != null)
			{
				cumulative += Parent.GetCumulativeRotation();
			}
			return cumulative;
		}
		private Vector2D GetCumulativeScaling()
		{
			var cumulative = Scale;
			if (Parent != null)
			{
				cumulative *= Parent.GetCumulativeScaling();
			}
			return cumulative;
		}

		private void OnParented(object sender, NodeEventArgs e)
		{
			if (_hasCachedWorldTransform || _worldTransformChangedEvent != null)
			{
				e.Node.WorldTransformChanged += OnParentWorldTransformChanged;
			}
			DoWorldTransformChanged();
			_parent.Activated += OnParentActivated;
			_parent.Deactivated += OnParentDeactivated;
			_parentIsActive = _parent.IsActive;
			if (_parentIsActive && p_selfActive)
			{
				InvokeActivated();
			}
		}

		private void OnUnparenting(object sender, NodeEventArgs e)
		{
			_parent.Activated -= OnParentActivated;
			_parent.Deactivated -= OnParentDeactivated;
			if (_parentIsActive)
			{
				_parentIsActive = false;
				if (p_selfActive)
				{
					InvokeDeactivated();
				}
			}
		}

		private void OnUnparented(object sender, NodeEventArgs e)
		{
			if (_hasCachedWorldTransform || _worldTransformChangedEvent != null)
			{
				e.Node.WorldTransformChanged -= OnParentWorldTransformChanged;
			}
			DoWorldTransformChanged();
		}

		private void OnParentWorldTransformChanged(object sender, EventArgs e)
		{
			DoWorldTransformChanged();
		}

		private void OnParentActivated(object sender, EventArgs e)
		{
			if (!_parentIsActive)
			{
				_parentIsActive = true;
				if (p_selfActive)
				{
					InvokeActivated();
				}
			}
		}

		private void OnParentDeactivated(object sender, EventArgs e)
		{
			if (_parentIsActive)
			{
				_parentIsActive = false;
				if (p_selfActive)
				{
					InvokeDeactivated();
				}
			}
		}

		private void DoLocalTransformChanged()
		{
			_hasCachedLocalTransform = false;
			_hasCachedInverseLocalTransform = false;
			DoWorldTransformChanged();
			LocalTransformChanged?.Invoke(this, EventArgs.Empty);
		}
		private void DoWorldTransformChanged()
		{
			if (_hasCachedWorldTransform)
			{
				_hasCachedWorldTransform = false;
				_hasCachedInverseWorldTransform = false;
				if (_worldTransformChangedEvent == null && _parent != null)
				{
					_parent.WorldTransformChanged -= OnParentWorldTransformChanged;
				}
			}
			_worldTransformChangedEvent?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		protected virtual bool GetInitParentIsActive() => false;

		protected virtual SceneNode GetNewCloneableInstance() => new SceneNode("unnamed node");

		#region Invokation of signals
		private void InvokeActivated()
		{
			foreach (var component in _components)
			{
				component.OnNodeActivated();
			}
			Activated?.Invoke(this, EventArgs.Empty);
		}

		private void InvokeDeactivated()
		{
			foreach (var component in _components)
			{
				component.OnNodeDeactivated();
			}
			Deactivated?.Invoke(this, EventArgs.Empty);
		}
		#endregion
		
		private static readonly SceneNode EMPTY_NODE = new SceneNode("unnamed node");

		/// <summary>
		/// A collection of child nodes parented to a node.
		/// </summary>
		public class NodeChildren : ListBase<SceneNode>
		{
			private readonly SceneNode _node;

			/// <summary>
			/// An event that fires when a child node is added to the collection and thus becomes parented.
			/// </summary>
			public event EventHandler<NodeEventArgs> Added
			{
				add => _node._childAddedEvent += value;
				remove => _node._childAddedEvent -= value;
			}

			/// <summary>
			/// An event that fires when a child node is removed from the collection and thus becomes unparented.
			/// </summary>
			public event EventHandler<NodeEventArgs> Removed
			{
				add => _node._childRemovedEvent += value;
				remove => _node._childRemovedEvent -= value;
			}

			public NodeChildren(SceneNode node)
			{
				if (node == null) throw new ArgumentNullException(nameof(node));
				_node = node;
			}

			/// <summary>
			/// Gets the number of elements in the collection.
			/// </summary>
			public override int Count => _node._children.Count;

			/// <summary>
			/// Gets or sets the element at the specified index.
			/// </summary>
			/// <param name="index">The index of the element to get or set.</param>
			/// <exception cref="ArgumentNullException">Thrown when attempting to assign the element with <see langword="null"/> as the value.</exception>
			/// <returns>The element at the specified index.</returns>
			public override SceneNode this[int index]
			{
				get => _node._children[index];
				set
				{
					RemoveAt(index);
					Insert(index, value);
				}
			}

			/// <summary>
			/// Removes all elements from the collection.
			/// </summary>
			public override void Clear()
			{
				while (Count > 0)
				{
					RemoveAt(Count - 1);
				}
			}
			
			/// <summary>
			/// Inserts the given SceneNode into the collection, effectively parenting it to the parent node.
			/// </summary>
			/// <param name="index">The index at which to insert the given element.</param>
			/// <param name="child">The node to parent to the parent node.</param>
			public override void Insert(int index, SceneNode child)
			{
				if (child == null) throw new ArgumentNullException(nameof(child));

				if (child._parent != null)
				{
					throw new InvalidOperationException("The specified child must first be removed from its parent before being added to a new OTParentNode.");
				}

				child.Parenting?.Invoke(child, new NodeEventArgs(_node));

				_node._children.Insert(index, child);
				child._parent = _node;
				child.SetRootRecursive(_node.Root);
				child.Parented?.Invoke(child, new NodeEventArgs(_node));

				_node._childAddedEvent?.Invoke(_node, new NodeEventArgs(child));
			}

			/// <summary>
			/// Unparents the child node in the collection at the specified index.
			/// </summary>
			/// <param name="index">The index of the child node to unparent.</param>
			public override void RemoveAt(int index)
			{
				var child = _node._children[index];

				child.Unparenting?.Invoke(child, new NodeEventArgs(_node));

				_node._children.RemoveAt(index);
				child._parent = null;
				child.SetRootRecursive(null);
				child.Unparented?.Invoke(child, new NodeEventArgs(_node));

				_node._childRemovedEvent?.Invoke(_node, new NodeEventArgs(child));
			}
		}

		/// <summary>
		/// A collection of components attached to a node.
		/// </summary>
		public class NodeComponents : CollectionBase<SceneComponent>
		{
			private readonly SceneNode _node;

			/// <summary>
			/// An event that fires when a component is added to the collection.
			/// </summary>
			public event EventHandler<ComponentEventArgs> Added
			{
				add => _node._componentAddedEvent += value;
				remove => _node._componentAddedEvent -= value;
			}

			/// <summary>
			/// An event that fires when a component is removed from the collection.
			/// </summary>
			public event EventHandler<ComponentEventArgs> Removed
			{
				add => _node._componentRemovedEvent += value;
				remove => _node._componentRemovedEvent -= value;
			}

			public NodeComponents(SceneNode node)
			{
				if (node == null) throw new ArgumentNullException(nameof(node));
				_node = node;
			}

			/// <summary>
			/// Gets the number of elements in the collection.
			/// </summary>
			public override int Count => _node._components.Count;

			/// <summary>
			/// Adds the given component to the collection, effectively attaching it to the parent node.
			/// </summary>
			/// <param name="component">The component to attach. This component cannot already be attached to any node.</param>
			public override void Add(SceneComponent component)
			{
				if (component == null) throw new ArgumentNullException(nameof(component));

				if (component.Node != null)
				{
					throw new InvalidOperationException("The specified component is already attached to a node.");
				}

				component.InvokeAttaching(_node);

				_node._components.Add(component);
				component._node = _node;

				component.InvokeAttached(_node);

				_node._componentAddedEvent?.Invoke(_node, new ComponentEventArgs(component));
			}

			/// <summary>
			/// Removes all components from the collection.
			/// </summary>
			public override void Clear()
			{
				while (Count > 0)
				{
					Remove(this.First());
				}
			}

			/// <summary>
			/// Detaches the specified component from the parent node.
			/// </summary>
			/// <param name="component">The node to detach from the parent node.</param>
			/// <exception cref="ArgumentNullException">Thrown when <paramref name="component"/> is <see langword="null"/>.</exception>
			/// <returns><see langword="true"/> if the component is removed from the collection, otherwise <see langword="false"/> if the component does not exist in the parent's collection of components and therefore no operation was performed.</returns>
			public override bool Remove(SceneComponent component)
			{
				if (component == null) throw new ArgumentNullException(nameof(component));

				if (component.Node != _node)
				{
					return false;
				}

				component.InvokeDetaching(_node);

				component._node = null;
				_node._components.Remove(component);

				component.InvokeDetached(_node);

				_node._componentRemovedEvent?.Invoke(_node, new ComponentEventArgs(component));

				return true;
			}

			/// <summary>
			/// Returns an enumerator that iterates through the collection.
			/// </summary>
			/// <returns>An enumerator that iterates through the collection.</returns>
			public override IEnumerator<SceneComponent> GetEnumerator()
			{
				return _node._components.GetEnumerator();
			}

			/// <summary>
			/// Retrieves the first attached component with the specified type.
			/// </summary>
			/// <param name="type">The type of component to retrieve.</param>
			/// <exception cref="ArgumentNullException">Thrown when <paramref name="type"/> is <see langword="null"/>.</exception>
			/// <exception cref="InvalidOperationException">Thrown when there is no component with the specified type attached.</exception>
			/// <returns>
			/// A <see cref="SceneComponent"/> instance with the specified type.
			/// </returns>
			public SceneComponent Get(Type type)
			{
				if (type == null) throw new ArgumentNullException(nameof(type));
				return _node._components.First(type.IsInstanceOfType);
			}

			/// <summary>
			/// Retrieves the first attached component with the specified type.
			/// </summary>
			/// <typeparam name="T">The type of component to retrieve.</typeparam>
			/// <exception cref="InvalidOperationException">Thrown when there is no component with the specified type attached.</exception>
			/// <returns>
			/// A <typeparamref name="T"/> instance.
			/// </returns>
			public T Get<T>() where T : SceneComponent
			{
				return (T) _node._components.First(c => c is T);
			}

			/// <summary>
			/// Attempts to retrieve the first attached component with the specified type.
			/// </summary>
			/// <param name="type">The type of component to retrieve.</param>
			/// <param name="component">A reference to the component.</param>
			/// <returns>
			/// <see langword="true"/> when a component was found. <paramref name="component"/> will be a reference to the component.<br />
			/// <see langword="false"/> when when a component was not found. <paramref name="component"/> will be <see langword="null"/>.<br />
			/// </returns>
			public bool TryGet(Type type, out SceneComponent component)
			{
				component = _node._components.FirstOrDefault(type.IsInstanceOfType);
				return component != null;
			}

			/// <summary>
			/// Attempts to retrieve the first attached component with the specified type.
			/// </summary>
			/// <typeparam name="T">The type of component to retrieve.</typeparam>
			/// <param name="component">A reference to the component.</param>
			/// <returns>
			/// <see langword="true"/> when a component was found. <paramref name="component"/> will be a reference to the component.<br />
			/// <see langword="false"/> when when a component was not found. <paramref name="component"/> will be <see langword="null"/>.<br />
			/// </returns>
			public bool TryGet<T>(out T component) where T : SceneComponent
			{
				component = (T) _node._components.FirstOrDefault(c => c is T);
				return component != null;
			}

			/// <summary>
			/// Indicates whether the collection of components contains a component with the specified type.
			/// </summary>
			/// <param name="type">The type of component to check for.</param>
			/// <exception cref="ArgumentNullException">Thrown when <paramref name="type"/> is <see langword="null"/>.</exception>
			/// <returns><see langword="true"/> if the specified type exists as a component otherwise, <see langword="false"/></returns>
			public bool Has(Type type)
			{
				if (type == null) throw new ArgumentNullException(nameof(type));
				return _node._components.Exists(type.IsInstanceOfType);
			}

			/// <summary>
			/// Indicates whether the collection of components contains a component with the specified type.
			/// </summary>
			/// <typeparam name="T">The type of component to check for.</typeparam>
			/// <returns><see langword="true"/> if the specified type exists as a component otherwise, <see langword="false"/></returns>
			public bool Has<T>() where T : SceneComponent
			{
				return _node._components.Exists(c => c is T);
			}
		}
	}
}
