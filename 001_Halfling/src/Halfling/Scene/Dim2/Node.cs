namespace Halfling.Scene.Dim2
{
    #region Imports

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Halfling.Collections;
    using Halfling.Developer;
    using Halfling.Developer.Editing;
    using Halfling.Geometry;

    #endregion

    /// <summary>
    /// A 2-dimensional SceneRoot node.
    /// </summary>
    [ReflectiveEditable(Explicit = true)]
    public class Node : ICloneable<Node>, ICloneable, IComplexCloneable<Node>
    {
        /// <summary>
        /// A dummy node whose transformation should behave as the identity transformation.
        /// </summary>
        private static readonly Node EMPTY_NODE = new Node ();

        /// <summary>
        /// A name for this Node for ease in identification when scripting and during editing.
        /// </summary>
        [Editable]
        public string Name { get; set; }

        /// <summary>
        /// Gets the children of this node.
        /// </summary>
        /// <value>A list of this node's children.</value>
        [Editable]
        public NodeChildren Children { get; }

        /// <summary>
        /// Gets this node's parent.
        /// </summary>
        /// <value>This node's parent, or null when this node has no parent.</value>
        [Editable]
        public virtual Node Parent
        {
            get
            {
                return this._parent;
            }
            set
            {
                if (!ReferenceEquals(this._parent, value))
                {
                    this._parent?.Children.Remove(this);
                    value?.Children.Add(this);
                }
            }
        }

        /// <summary>
        /// Gets the scene root of this node.
        /// </summary>
        /// <value>The scene root to which this node belongs, or null if this node does
        /// not belong to a scene root.</value>
        [Editable]
        public virtual SceneRoot Root
        {
            get
            {
                return this._root;
            }
        }

        /// <summary>
        /// Gets an enumerable collection of this node followed by every descendent node
        /// of this node recursively.
        /// </summary>
        /// <value>A recursive enumerable collection of the node and its descendents.</value>
        [Editable]
        public IEnumerable<Node> Descendents
        {
            get
            {
                yield return this;

                foreach (var child in this._children)
                {
                    foreach (var descendent in child.Descendents)
                    {
                        yield return descendent;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a collection of all of the components directly attached to this node.
        /// </summary>
        /// <value>A list of the components attached to this node.</value>
        /// <seealso cref="DescendentComponents"/>
        [Editable]
        public NodeComponents Components { get; }

        /// <summary>
        /// Gets an enumeration of every component attached to this node in a recursive manner.
        /// </summary>
        /// <value>A recursive enumerable collection of the components attached to all descendent nodes.</value>
        [Editable]
        public IEnumerable<Component> DescendentComponents
        {
            get
            {
                foreach (var node in this.Descendents)
                {
                    foreach (var component in node.Components)
                    {
                        yield return component;
                    }
                }
            }
        }

        /// <summary>
        /// Gets this node's local position.
        /// </summary>
        /// <value>The 2-dimensional vector representing the position of
        /// this node relative to its parent.</value>
        [Editable]
        public Vector2D Location
        {
            get
            {
                return this.p_location;
            }
            set
            {
                bool changed;
                lock (this)
                {
                    changed = value != this.p_location;
                    if (changed)
                    {
                        this.p_location = value;
                    }
                }
                if (changed)
                {
                    this.DoLocalTransformChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the x-coordinate of this node's local position.
        /// </summary>
        public float X
        {
            get
            {
                return this.Location.X;
            }
            set
            {
                this.Location = new Vector2D(value, this.Location.Y);
            }
        }

        /// <summary>
        /// Gets or sets the y-coordinate of this node's local position.
        /// </summary>
        public float Y
        {
            get
            {
                return this.Location.Y;
            }
            set
            {
                this.Location = new Vector2D(this.Location.X, value);
            }
        }

        /// <summary>
        /// Gets this node's local rotation.
        /// </summary>
        /// <value>The rotation of this node relative to its parent.</value>
        [Editable]
        public Direction Rotation
        {
            get
            {
                return this.p_rotation;
            }
            set
            {
                bool changed;
                lock (this)
                {
                    changed = value != this.p_rotation;
                    if (changed)
                    {
                        this.p_rotation = value;
                    }
                }
                if (changed)
                {
                    this.DoLocalTransformChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the location of the node in world space (the root coordinate space).
        /// </summary>
        public Vector2D WorldLocation
        {
            get { return Parent != null ? Parent.TransformPointToWorld(Location) : Location; }
            set { Location = Parent != null ? Parent.TransformPointFromWorld(value) : value; }
        }

        /// <summary>
        /// Gets or sets the rotation of the node in world space (the root coordinate space).
        /// </summary>
        public Direction WorldRotation
        {
            get { return Parent != null ? Parent.TransformRotationToWorld(Rotation) : Rotation; }
            set { Rotation = Parent != null ? Parent.TransformRotationFromWorld(value) : value; }
        }

        /// <summary>
        /// Gets this node's local scale.
        /// </summary>
        /// <value>The scaling factors of this node relative to its parent.</value>
        [Editable]
        public Vector2D Scale
        {
            get
            {
                return this.p_scale;
            }
            set
            {
                bool changed;
                lock (this)
                {
                    changed = value != this.p_scale;
                    if (changed)
                    {
                        this.p_scale = value;
                    }
                }
                if (changed)
                {
                    this.DoLocalTransformChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the local width scaling factor of this node.
        /// </summary>
        public float Width
        {
            get
            {
                return this.Scale.X;
            }
            set
            {
                this.Scale = new Vector2D(value, this.Scale.Y);
            }
        }

        /// <summary>
        /// Gets or sets the local height scaling factor of this node.
        /// </summary>
        public float Height
        {
            get
            {
                return this.Scale.Y;
            }
            set
            {
                this.Scale = new Vector2D(this.Scale.X, value);
            }
        }

        /// <summary>
        /// Gets or sets the local scaling factor of this node, assuming the scaling is uniform.
        /// </summary>
        /// <exception cref="InvalidOperationException">This node has a non-uniform local scale.</exception>
        public float UniformScale
        {
            get
            {
                var scale = this.Scale;
                if (scale.X != scale.Y)
                {
                    throw new InvalidOperationException("Cannot get the uniform scale because the scale is not uniform.");
                }
                return scale.X;
            }
            set
            {
                this.Scale = new Vector2D(value, value);
            }
        }

        /// <summary>
        /// Gets the transformation matrix representing the scale, rotation, and translation of this
        /// node relative to its parent.
        /// </summary>
        public Matrix LocalTransform
        {
            get
            {
                lock (this)
                {
                    this.UpdateCachedLocalTransform();
                    return this._cachedLocalTransform;
                }
            }
        }

        /// <summary>
        /// Gets the inverse of the transformation matrix representing the scale, rotation, and translation of this
        /// node relative to its parent.
        /// </summary>
        public Matrix InverseLocalTransform
        {
            get
            {
                lock (this)
                {
                    this.UpdateCachedInverseLocalTransform();
                    return this._cachedInverseLocalTransform;
                }
            }
        }

        /// <summary>
        /// Gets the transformation matrix representing the scale, rotation, and translation of this
        /// node relative to the <see cref="Root"/> of the <see cref="Parent"/> of this node.
        /// </summary>
        public Matrix WorldTransform
        {
            get
            {
                lock (this)
                {
                    this.UpdateCachedWorldTransform();
                    return this._cachedWorldTransform;
                }
            }
        }

        /// <summary>
        /// Gets the inverse of the transformation matrix representing the scale, rotation, and translation of this
        /// node relative to the <see cref="Root"/> of the <see cref="Parent"/> of this node.
        /// </summary>
        public Matrix InverseWorldTransform
        {
            get
            {
                lock (this)
                {
                    this.UpdateCachedInverseWorldTransform();
                    return this._cachedInverseWorldTransform;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node is active, that is, whether it is active itself
        /// and has received activation from its parent.
        /// </summary>
        /// <value><c>true</c> if this node and its parent are active, otherwise <c>false</c>.</value>
        /// <seealso cref="NodeActive"/>
        [Editable]
        public virtual bool IsActive
        {
            get
            {
                return this._parentIsActive && this.NodeActive;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node is currently active.
        /// </summary>
        /// <value><c>true</c> if this node is active, otherwise <c>false</c>.</value>
        /// <seealso cref="IsActive"/>
        [Editable]
        public bool NodeActive
        {
            get
            {
                return this.p_nodeActive;
            }
            set
            {
                lock (this)
                {
                    if (value != this.p_nodeActive)
                    {
                        this.p_nodeActive = value;
                        if (this._parentIsActive)
                        {
                            if (value)
                            {
                                this.InvokeActivated();
                            }
                            else
                            {
                                this.InvokeDeactivated();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The list of the children of this node.
        /// </summary>
        private readonly List<Node> _children = new List<Node>();

        /// <summary>
        /// The set of the components attached to this node.
        /// </summary>
        private readonly HashSet<Component> _components = new HashSet<Component>();

        /// <summary>
        /// The field containing the value for the Parent property.
        /// </summary>
        private Node _parent = null;

        /// <summary>
        /// The field containing the value for the Root property.
        /// </summary>
        private SceneRoot _root = null;

        /// <summary>
        /// The handlers of the child added event.
        /// </summary>
        private EventHandler<NodeEventArgs> _childAddedEvent;

        /// <summary>
        /// The handlers of the child removed event.
        /// </summary>
        private EventHandler<NodeEventArgs> _childRemovedEvent;

        /// <summary>
        /// The handlers of the component added event.
        /// </summary>
        private EventHandler<ComponentEventArgs> _componentAddedEvent;

        /// <summary>
        /// The handlers of the component removed event.
        /// </summary>
        private EventHandler<ComponentEventArgs> _componentRemovedEvent;

        /// <summary>
        /// The cached local transformation matrix.
        /// </summary>
        private Matrix _cachedLocalTransform;

        /// <summary>
        /// Indicates whether the cached local transformation matrix is up to date.
        /// </summary>
        private bool _hasCachedLocalTransform;

        /// <summary>
        /// The cached inverse local transformation matrix.
        /// </summary>
        private Matrix _cachedInverseLocalTransform;

        /// <summary>
        /// Indicates whether the cached inverse local transformation matrix is up to date.
        /// </summary>
        private bool _hasCachedInverseLocalTransform;

        /// <summary>
        /// The cached world transformation matrix.
        /// </summary>
        private Matrix _cachedWorldTransform;

        /// <summary>
        /// Indicates whether the cached world transformation matrix is up to date.
        /// </summary>
        private bool _hasCachedWorldTransform;

        /// <summary>
        /// The cached inverse world transformation matrix.
        /// </summary>
        private Matrix _cachedInverseWorldTransform;

        /// <summary>
        /// Indicates whether the cached inverse world transformation matrix is up to date.
        /// </summary>
        private bool _hasCachedInverseWorldTransform;

        /// <summary>
        /// The field indicating whether the node has received activation via inheritance.
        /// </summary>
        private bool _parentIsActive;

        /// <summary>
        /// The field containing the value for the Location property.
        /// </summary>
        private Vector2D p_location = Vector2D.Zero;

        /// <summary>
        /// The field containing the value for the Rotation property.
        /// </summary>
        private Direction p_rotation = new Direction(0f);

        /// <summary>
        /// The field containing the value for the Scale property.
        /// </summary>
        private Vector2D p_scale = Vector2D.One;

        /// <summary>
        /// The field containing the value for the NodeActive property.
        /// </summary>
        private bool p_nodeActive = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Node"/> class.
        /// </summary>
        /// <param name="name">The name to assign to this node.</param>
        public Node(string name = "unnamed node")
        {
            this.Name = name;
            this.Children = new NodeChildren(this);
            this.Components = new NodeComponents(this);
            this._parentIsActive = this.GetInitParentIsActive();

            this.Parented += this.OnParented;
            this.Unparenting += this.OnUnparenting;
            this.Unparented += this.OnUnparented;
        }

        /// <summary>
        /// Occurs when this node is about to be added to the children of its parent.
        /// </summary>
        public event EventHandler<NodeEventArgs> Parenting;

        /// <summary>
        /// Occurs when this node has been added to the children of its parent.
        /// </summary>
        public event EventHandler<NodeEventArgs> Parented;

        /// <summary>
        /// Occurs when this node is about to be removed from the children of its parent.
        /// </summary>
        public event EventHandler<NodeEventArgs> Unparenting;

        /// <summary>
        /// Occurs when this node has been removed from the children of its parent.
        /// </summary>
        public event EventHandler<NodeEventArgs> Unparented;

        /// <summary>
        /// Occurs when <see cref="Location"/>, <see cref="Rotation"/>, <see cref="Scale"/>, or <see cref="LocalTransform"/> has changed.
        /// </summary>
        public event EventHandler<EventArgs> LocalTransformChanged;

        /// <summary>
        /// Occurs when <see cref="WorldTransform"/> may have changed.
        /// </summary>
        private EventHandler<EventArgs> _worldTransformChangedEvent;
        public event EventHandler<EventArgs> WorldTransformChanged
        {
            add
            {
                if (value == null) throw new ArgumentNullException("value");
                lock (this)
                {
                    if (this._parent != null && !this._hasCachedWorldTransform && this._worldTransformChangedEvent == null)
                    {
                        this._parent.WorldTransformChanged += this.OnParentWorldTransformChanged;
                    }
                    this._worldTransformChangedEvent += value;
                }
            }
            remove
            {
                if (value == null) throw new ArgumentNullException("value");
                lock (this)
                {
                    this._worldTransformChangedEvent -= value;
                    if (this._parent != null && !this._hasCachedWorldTransform && this._worldTransformChangedEvent == null)
                    {
                        this._parent.WorldTransformChanged -= this.OnParentWorldTransformChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when this node has been activated via inheritance and became active.
        /// </summary>
        /// <remarks>
        /// This event does not occur if this node receives activation via inheritance and is already active.
        /// </remarks>
        public event EventHandler<EventArgs> Activated;

        /// <summary>
        /// Occurres when this node has been deactivated via inheritance and became inactive.
        /// </summary>
        /// <remarks>
        /// This event does not occur if this node receives deactivation via inheritance and is already inactive.
        /// </remarks>
        public event EventHandler<EventArgs> Deactivated;

        /// <summary>
        /// Gets the location of this node relative to another node.
        /// </summary>
        /// <param name="relativeTo">The node relative to which to calculate the
        /// location; or <c>null</c> to get the location relative to the parent of
        /// this node.</param>
        /// <returns>The location of this node relative to <paramref name="relativeTo"/>.</returns>
        /// <remarks><para>This method may be used to get the exact same results as the <see cref="Location"/>
        /// property of this node by specifying either <c>null</c> or the <see cref="Parent"/>
        /// node of this node for the <paramref name="relativeTo"/>.</para></remarks>
        public Vector2D GetLocation(Node relativeTo = null)
        {
            if (relativeTo != null && !ReferenceEquals(relativeTo, this.Parent))
            {
                return relativeTo.TransformPointFrom(Vector2D.Zero, this);
            }
            return this.Location;
        }

        /// <summary>
        /// Gets the x-coordinate of the position of this node relative to another node.
        /// </summary>
        /// <param name="relativeTo">The node relative to which to calculate the
        /// location; or <c>null</c> to get the location relative to the parent of
        /// this node.</param>
        /// <returns>The x-coordinate of the position of this node relative to <paramref name="relativeTo"/>.</returns>
        /// <seealso cref="GetLocation"/>
        /// <remarks>
        /// This method is shorthand for (<c>GetLocation(relativeTo).X</c>).
        /// </remarks>
        public float GetX(Node relativeTo = null)
        {
            return this.GetLocation(relativeTo).X;
        }

        /// <summary>
        /// Gets the y-coordinate of the position of this node relative to another node.
        /// </summary>
        /// <param name="relativeTo">The node relative to which to calculate the
        /// location; or <c>null</c> to get the location relative to the parent of
        /// this node.</param>
        /// <returns>The y-coordinate of the position of this node relative to <paramref name="relativeTo"/>.</returns>
        /// <seealso cref="GetLocation"/>
        /// <remarks>
        /// This method is shorthand for (<c>GetLocation(relativeTo).Y</c>).
        /// </remarks>
        public float GetY(Node relativeTo = null)
        {
            return this.GetLocation(relativeTo).Y;
        }

        /// <summary>
        /// Gets the rotation of this node relative to another node.
        /// </summary>
        /// <param name="relativeTo">The node relative to which to calculate the
        /// rotation; or <c>null</c> to get the rotation relative to the parent of
        /// this node.</param>
        /// <returns>The rotation of this node relative to <paramref name="relativeTo"/>.</returns>
        /// <remarks><para>This method may be used to get the exact same results as the <see cref="Rotation"/>
        /// property of this node by specifying either <c>null</c> or the <see cref="Parent"/>
        /// node of this node for the <paramref name="relativeTo"/>.</para></remarks>
        public Direction GetRotation(Node relativeTo = null)
        {
            if (relativeTo != null && !ReferenceEquals(relativeTo, this.Parent))
            {
                return relativeTo.TransformRotationFrom(Direction.Zero, this);
            }
            return this.Rotation;
        }

        /// <summary>
        /// Gets the scale of this node relative to another node.
        /// </summary>
        /// <param name="relativeTo">The node relative to which to calculate the
        /// scaling; or <c>null</c> to get the scaling relative to the parent of
        /// this node.</param>
        /// <returns>The scaling of this node relative to <paramref name="relativeTo"/>.</returns>
        /// <remarks><para>This method may be used to get the exact same results as the <see cref="Scale"/>
        /// property of this node by specifying either <c>null</c> or the <see cref="Parent"/>
        /// node of this node for the <paramref name="relativeTo"/>.</para></remarks>
        public Vector2D GetScale(Node relativeTo = null)
        {
            if (relativeTo != null && !ReferenceEquals(relativeTo, this.Parent))
            {
                return relativeTo.TransformScaleFrom(Vector2D.One, this);
            }
            return this.Scale;
        }

        /// <summary>
        /// Gets the width scaling factor of this node relative to another node.
        /// </summary>
        /// <param name="relativeTo">The node relative to which to calculate the
        /// width scaling; or <c>null</c> to get the width scaling relative to the 
        /// parent of this node.</param>
        /// <returns>The width scaling of this node relative to <paramref name="relativeTo"/>.</returns>
        /// <seealso cref="GetScale"/>
        /// <remarks>
        /// This method is shorthand for (<c>GetScale(relativeTo).X</c>).
        /// </remarks>
        public float GetWidth(Node relativeTo = null)
        {
            return this.GetScale(relativeTo).X;
        }

        /// <summary>
        /// Gets the height scaling factor of this node relative to another node.
        /// </summary>
        /// <param name="relativeTo">The node relative to which to calculate the
        /// height scaling; or <c>null</c> to get the height scaling relative to the 
        /// parent of this node.</param>
        /// <returns>The height scaling of this node relative to <paramref name="relativeTo"/>.</returns>
        /// <seealso cref="GetScale"/>
        /// <remarks>
        /// This method is shorthand for (<c>GetScale(relativeTo).Y</c>).
        /// </remarks>
        public float GetHeight(Node relativeTo = null)
        {
            return this.GetScale(relativeTo).Y;
        }

        /// <summary>
        /// Sets the position of this node a specific position relative to the given node.
        /// </summary>
        /// <param name="location">The desired location of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to position this node; or <c>null</c>
        /// to position it relative to the parent of this node.</param>
        /// <remarks>This method neglects the rotation and scaling of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// locations due to the precision of floating point operations.</remarks>
        public void SetLocation(Vector2D location, Node relativeTo = null)
        {
            if (relativeTo != null && !ReferenceEquals(relativeTo, this.Parent))
            {
                this.Location = (this.Parent ?? EMPTY_NODE).TransformPointFrom(location, relativeTo);
            }
            else
            {
                this.Location = location;
            }
        }

        /// <summary>
        /// Sets the position of this node a specific position relative to the given node.
        /// </summary>
        /// <param name="x">The desired X-coordinate of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="y">The desired Y-coordinate of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to position this node; or <c>null</c>
        /// to position it relative to the parent of this node.</param>
        /// <remarks>This method neglects the rotation and scaling of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// locations due to the precision of floating point operations.</remarks>
        public void SetLocation(float x, float y, Node relativeTo = null)
        {
            this.SetLocation(new Vector2D(x, y), relativeTo);
        }

        /// <summary>
        /// Sets the X-coordinate of this node such that it is a certain distance from the given node.
        /// </summary>
        /// <param name="x">The desired X-coordinate of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to position this node; or <c>null</c>
        /// to position it relative to the parent of this node.</param>
        /// <remarks>
        /// <para>This method is equivalent to <c>SetLocation(x, GetY(relativeTo), relativeTo)</c>.</para>
        /// <para>This method neglects the rotation and scaling of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// locations due to the precision of floating point operations.</para>
        /// </remarks>
        public void SetX(float x, Node relativeTo = null)
        {
            this.SetLocation(x, this.GetY(relativeTo), relativeTo);
        }

        /// <summary>
        /// Sets the Y-coordinate of this node such that it is a certain distance from the given node.
        /// </summary>
        /// <param name="y">The desired Y-coordinate of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to position this node; or <c>null</c>
        /// to position it relative to the parent of this node.</param>
        /// <remarks>
        /// <para>This method is equivalent to <c>SetLocation(GetX(relativeTo), y, relativeTo)</c>.</para>
        /// <para>This method neglects the rotation and scaling of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// locations due to the precision of floating point operations.</para>
        /// </remarks>
        public void SetY(float y, Node relativeTo = null)
        {
            this.SetLocation(this.GetX(relativeTo), y, relativeTo);
        }

        /// <summary>
        /// Sets the rotation of this node relative to the parent of this node.
        /// </summary>
        /// <param name="rotation">The desired rotation of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to rotate this node; or <c>null</c>
        /// to rotate it relative to the parent of this node.</param>
        /// <remarks>This method neglects the location and scaling of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// rotations due to the precision of floating point operations.</remarks>
        public void SetRotation(Direction rotation, Node relativeTo = null)
        {
            if (relativeTo != null && !ReferenceEquals(relativeTo, this.Parent))
            {
                this.Rotation = (this.Parent ?? EMPTY_NODE).TransformRotationFrom(rotation, relativeTo);
            }
            else
            {
                this.Rotation = rotation;
            }
        }

        /// <summary>
        /// Sets the scale of this node relative to the parent of this node.
        /// </summary>
        /// <param name="scale">The desired scale of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to scale this node; or <c>null</c>
        /// to scale it relative to the parent of this node.</param>
        /// <remarks>This method neglects the location and rotation of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// scales due to the precision of floating point operations.</remarks>
        public void SetScale(Vector2D scale, Node relativeTo = null)
        {
            if (relativeTo != null && !ReferenceEquals(relativeTo, this.Parent))
            {
                this.Scale = (this.Parent ?? EMPTY_NODE).TransformScaleFrom(scale, relativeTo);
            }
            else
            {
                this.Scale = scale;
            }
        }

        /// <summary>
        /// Sets the scale of this node relative to the parent of this node.
        /// </summary>
        /// <param name="width">The desired width scale of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="height">The desired height scale of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to scale this node; or <c>null</c>
        /// to scale it relative to the parent of this node.</param>
        /// <remarks>This method neglects the location and rotation of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// scales due to the precision of floating point operations.</remarks>
        public void SetScale(float width, float height, Node relativeTo = null)
        {
            this.SetScale(new Vector2D(width, height), relativeTo);
        }

        /// <summary>
        /// Sets the width scaling factor of this node relative to the parent of this node.
        /// </summary>
        /// <param name="width">The desired width scale of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to scale this node; or <c>null</c>
        /// to scale it relative to the parent of this node.</param>
        /// <remarks>
        /// <para>This method is equivalent to <c>SetScale(width, GetHeight(relativeTo), relativeTo)</c>.</para>
        /// <para>This method neglects the location and rotation of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// scales due to the precision of floating point operations.</para>
        /// </remarks>
        public void SetWidth(float width, Node relativeTo = null)
        {
            this.SetScale(width, this.GetHeight(relativeTo), relativeTo);
        }

        /// <summary>
        /// Sets the height scaling factor of this node relative to the parent of this node.
        /// </summary>
        /// <param name="height">The desired height scale of this node relative to <paramref name="relativeTo"/>.</param>
        /// <param name="relativeTo">The node relative to which to scale this node; or <c>null</c>
        /// to scale it relative to the parent of this node.</param>
        /// <remarks>
        /// <para>This method is equivalent to <c>SetScale(GetWidth(relativeTo), height, relativeTo)</c>.</para>
        /// <para>This method neglects the location and rotation of this node relative to the
        /// given node, and hence may not produce exactly the same results as recalculating
        /// scales due to the precision of floating point operations.</para>
        /// </remarks>
        public void SetHeight(float height, Node relativeTo = null)
        {
            this.SetScale(this.GetWidth(relativeTo), height, relativeTo);
        }

        /// <summary>
        /// Sets the <see cref="Rotation"/> of this node to be pointed at the specified <see cref="Node"/>, offset by the specified <see cref="Angle"/>.
        /// </summary>
        /// <param name="node">The <see cref="Node"/> at which this node should be rotated.</param>
        /// <param name="offset">An angle by which to offset the rotation of this node.</param>
        public void LookAt(Node node, Angle offset = default(Angle))
        {
            Vector2D targetLocation;
            Vector2D location;
            lock (this)
            {
                targetLocation = node.GetLocation(this.Parent ?? EMPTY_NODE);

                location = this.Location;
            }
            this.Rotation = location.DirectionTo(targetLocation) + offset;
        }

        /// <summary>
        /// Transforms a point in the local space of this node into the world space, taking into
        /// account the scaling, rotation, and position of this node, and any ancestors of this node.
        /// </summary>
        /// <param name="point">The location to transform, relative to this node.</param>
        /// <returns>The location relative to the world.</returns>
        public Vector2D TransformPointToWorld(Vector2D point)
        {
            lock (this)
            {
                this.UpdateCachedWorldTransform();
                return this._cachedWorldTransform.Transform(point);
            }
        }

        /// <summary>
        /// Transforms a point in the world space into the local space of this node, taking into
        /// account the scaling, rotation, and position of this node, and any ancestors of this node.
        /// </summary>
        /// <param name="point">The location to transform, relative to the world.</param>
        /// <returns>The location transformed relative to the local space of this node.</returns>
        public Vector2D TransformPointFromWorld(Vector2D point)
        {
            lock (this)
            {
                this.UpdateCachedInverseWorldTransform();
                return this._cachedInverseWorldTransform.Transform(point);
            }
        }

        /// <summary>
        /// Transforms a point from a local space of the specified node into the local space of this node.
        /// </summary>
        /// <param name="point">A point in the local space of <paramref name="node"/>.</param>
        /// <param name="node">The node for whose local space the given point is relative.</param>
        /// <returns><paramref name="point"/> in the local space of this node, or the world if <paramref name="node"/>
        /// does not share a common ancestor with this node.</returns>
        public Vector2D TransformPointFrom(Vector2D point, Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (ReferenceEquals(node, this))
            {
                return point;
            }
            return this.TransformPointFromWorld(node.TransformPointToWorld(point));
        }

        /// <summary>
        /// Transforms a shape in the local space of this node into the world space, taking into
        /// account the scaling, rotation, and position of this node, and any ancestors of this node.
        /// </summary>
        /// <param name="shape">The shape to transform, relative to this node.</param>
        /// <returns>The shape relative to the world.</returns>
        public T TransformShapeToWorld<T>(T shape) where T : IShape
        {
            lock (this)
            {
                this.UpdateCachedWorldTransform();
                return this._cachedWorldTransform.Transform(shape);
            }
        }

        /// <summary>
        /// Transforms a shape in the world space into the local space of this node, taking into
        /// account the scaling, rotation, and position of this node, and any ancestors of this node.
        /// </summary>
        /// <param name="shape">The shape to transform, relative to the world.</param>
        /// <returns>The shape transformed relative to the local space of this node.</returns>
        public T TransformShapeFromWorld<T>(T shape) where T : IShape
        {
            lock (this)
            {
                this.UpdateCachedInverseWorldTransform();
                return this._cachedInverseWorldTransform.Transform(shape);
            }
        }

        /// <summary>
        /// Transforms a shape from a local space of the specified node into the local space of this node.
        /// </summary>
        /// <param name="shape">A shape in the local space of <paramref name="node"/>.</param>
        /// <param name="node">The node for whose local space the given shape is relative.</param>
        /// <returns><paramref name="shape"/> in the local space of this node, or world space,
        /// if <paramref name="node"/> does not share a common ancestor with this node.</returns>
        public T TransformShapeFrom<T>(T shape, Node node) where T : IShape
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (ReferenceEquals(node, this))
            {
                return shape;
            }
            return this.TransformShapeFromWorld<T>(node.TransformShapeToWorld<T>(shape));
        }

        /// <summary>
        /// Transforms a vector in the local space of this node into the world space, taking into
        /// account the scaling and rotation, of this node and its ancestors, but not the
        /// position.
        /// </summary>
        /// <param name="vector">The vector to transform, relative to this node.</param>
        /// <returns>The vector relative to the world.</returns>
        public Vector2D TransformVectorToWorld(Vector2D vector)
        {
            lock (this)
            {
                this.UpdateCachedWorldTransform();
                var vector4d = new Vector4D(vector, 0f, 0f);
                return (Vector2D)this._cachedWorldTransform.Transform(vector4d, false);
            }
        }

        /// <summary>
        /// Transforms a vector in the world space into the local space of this node, taking into
        /// account the scaling and rotation, of this node and its ancestors, but not the
        /// position.
        /// </summary>
        /// <param name="vector">The vector to transform, relative to the world.</param>
        /// <returns>The vector transformed relative to the local space of this node.</returns>
        public Vector2D TransformVectorFromWorld(Vector2D vector)
        {
            lock (this)
            {
                this.UpdateCachedInverseWorldTransform();
                var vector4d = new Vector4D(vector, 0f, 0f);
                return (Vector2D)this._cachedInverseWorldTransform.Transform(vector4d, false);
            }
        }

        /// <summary>
        /// Transforms a vector from a local space of the specified node into the local space of this node.
        /// </summary>
        /// <param name="vector">A vector in the local space of <paramref name="node"/>.</param>
        /// <param name="node">The node for whose local space the given vector is relative.</param>
        /// <returns><paramref name="vector"/> in the local space of this node, or the world space if
        /// <paramref name="node"/> does not share a common ancestor with this node.</returns>
        public Vector2D TransformVectorFrom(Vector2D vector, Node node)
        {
            if (ReferenceEquals(node, this))
            {
                return vector;
            }
            return this.TransformVectorFromWorld(node.TransformVectorToWorld(vector));
        }

        /// <summary>
        /// Transforms a rotation in the local space of this node into the world space, taking into
        /// account the rotation of this node and this node's ancestors.
        /// </summary>
        /// <param name="rotation">The rotation to transform, relative to this node.</param>
        /// <returns>The rotation relative to the world.</returns>
        public Direction TransformRotationToWorld(Direction rotation)
        {
            return rotation + this.GetCumulativeRotation();
        }

        /// <summary>
        /// Transforms a rotation in the local world of this node into the world space, taking into
        /// account the rotation of this node and this node's ancestors.
        /// </summary>
        /// <param name="rotation">The rotation to transform, relative to the world.</param>
        /// <returns>The rotation transformed relative to the local space of this node.</returns>
        public Direction TransformRotationFromWorld(Direction rotation)
        {
            return rotation - this.GetCumulativeRotation();
        }

        /// <summary>
        /// Transforms a rotation from a local space of the specified node into the local space of this node.
        /// </summary>
        /// <param name="rotation">A rotation in the local space of <paramref name="node"/>.</param>
        /// <param name="node">The node for whose local space the given rotation is relative.</param>
        /// <returns><paramref name="rotation"/> in the local space of this node, or the world space if
        /// <paramref name="node"/> does not share a common ancestor with this node.</returns>
        public Direction TransformRotationFrom(Direction rotation, Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (ReferenceEquals(node, this))
            {
                return rotation;
            }
            return this.TransformRotationFromWorld(node.TransformRotationToWorld(rotation));
        }

        /// <summary>
        /// Transforms a scale in the local space of this node into the world space, taking into
        /// account the scaling of this node and this node's ancestors.
        /// </summary>
        /// <param name="scale">The scale to transform, relative to this node.</param>
        /// <returns>The scale relative to the world.</returns>
        public Vector2D TransformScaleToWorld(Vector2D scale)
        {
            return Vector2D.ComponentMultiply(scale, this.GetCumulativeScaling());
        }

        /// <summary>
        /// Transforms a scale in the local space of this node into the world space, taking into
        /// account the scaling of this node and this node's ancestors.
        /// </summary>
        /// <param name="scale">The scale to transform, relative to this node.</param>
        /// <returns>The scale relative to the world.</returns>
        public float TransformScaleToWorld(float scale)
        {
            return scale * this.GetCumulativeScaling().X;
        }

        /// <summary>
        /// Transforms a scale in the world space into the local space of this node, taking into
        /// account the scaling of this node and this node's ancestors.
        /// </summary>
        /// <param name="scale">The scale to transform, relative to the world.</param>
        /// <returns>The scale transformed relative to the local space of this node.</returns>
        public Vector2D TransformScaleFromWorld(Vector2D scale)
        {
            return Vector2D.ComponentMultiply(scale, 1 / this.GetCumulativeScaling());
        }

        /// <summary>
        /// Transforms a scale in the world space into the local space of this node, taking into
        /// account the scaling of this node and this node's ancestors.
        /// </summary>
        /// <param name="scale">The scale to transform, relative to the world.</param>
        /// <returns>The scale transformed relative to the local space of this node.</returns>
        public float TransformScaleFromWorld(float scale)
        {
            return scale / this.GetCumulativeScaling().X;
        }

        /// <summary>
        /// Transforms a scale from a local space of the specified node into the local space of this node.
        /// </summary>
        /// <param name="scale">A scale in the local space of <paramref name="node"/>.</param>
        /// <param name="node">The node for whose local space the given scale is relative.</param>
        /// <returns><paramref name="scale"/> in the local space of this node, or the world space if
        /// <paramref name="node"/> does not share a common ancestor with this node.</returns>
        public Vector2D TransformScaleFrom(Vector2D scale, Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (!ReferenceEquals(node, this))
            {
                var worldSpaceScale = Vector2D.ComponentMultiply(scale, node.GetCumulativeScaling());
                return Vector2D.ComponentMultiply(worldSpaceScale, 1 / this.GetCumulativeScaling());
            }
            return scale;
        }

        /// <summary>
        /// Transforms a scale from a local space of the specified node into the local space of this node.
        /// </summary>
        /// <param name="scale">A scale in the local space of <paramref name="node"/>.</param>
        /// <param name="node">The node for whose local space the given scale is relative.</param>
        /// <returns><paramref name="scale"/> in the local space of this node, or the world space if
        /// <paramref name="node"/> does not share a common ancestor with this node.</returns>
        public float TransformScaleFrom(float scale, Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (!ReferenceEquals(node, this))
            {
                var worldSpaceScale = scale * node.GetCumulativeScaling().X;
                return worldSpaceScale / this.GetCumulativeScaling().X;
            }
            return scale;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{{{0}}}", this.Name);
        }

        /// <summary>
        /// Creates a deep clone of this node without using reflection.
        /// </summary>
        /// <returns>The cloned node.</returns>
        public virtual Node Clone()
        {
            var clones = new Dictionary<object, object>();
            return this.Clone(clones);
        }

        /// <summary>
        /// Clones this <see cref="Node"/> into the given dictionary of cloned objects.
        /// </summary>
        /// <param name="clones">A mutable mapping from original objects to clones.</param>
        /// <returns>A clone of this <see cref="Node"/>.</returns>
        public Node Clone(IDictionary<object, object> clones)
        {
            if (clones == null) throw new ArgumentNullException("clones");
            object objClone;
            if (clones.TryGetValue(this, out objClone)) return (Node)objClone;
            var clone = this.GetNewCloneableInstance();
            clones.Add(this, clone);

            // Clone properties.
            clone.Name = this.Name;
            clone.Location = this.Location;
            clone.Rotation = this.Rotation;
            clone.Scale = this.Scale;
            clone.NodeActive = this.NodeActive;

            // Clone components.
            foreach (var c in this.Components)
            {
                clone.Components.Add(c.Clone(clones));
            }

            // Clone children.
            foreach (var c in this.Children)
            {
                clone.Children.Add(c.Clone(clones));
            }

            // Return.
            return clone;
        }

        /// <summary>
        /// Creates a clone of this object.
        /// </summary>
        /// <returns>A clone of this <see cref="Node"/>.</returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Instantiates and attaches a new node as a child of this node.
        /// </summary>
        /// <param name="name">The name of the new node.</param>
        /// <param name="location">The location of the new node relative to this node.</param>
        /// <param name="rotation">The rotation of the new node relative to this node.</param>
        /// <returns>The child node.</returns>
        /// <seealso cref="Children"/>
        public Node InstantiateChild(string name = "unnamed node", Vector2D location = default(Vector2D), Direction rotation = default(Direction))
        {
            var child = new Node(name)
            {
                Parent = this,
                Location = location,
                Rotation = rotation
            };

            return child;
        }

        /// <summary>
        /// Instantiates and attaches a new node as a child of this node based on the specified prototype.
        /// </summary>
        /// <param name="prototype">The prototypical node to clone.</param>
        /// <returns>The child node.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="prototype"/> is <c>null</c></exception>
        /// <seealso cref="Children"/>
        public Node InstantiateChild(Node prototype)
        {
            if (prototype == null) throw new ArgumentNullException("prototype");
            var child = prototype.Clone();
            child.Parent = this;
            
            return child;
        }

        /// <summary>
        /// Instantiates and attaches a new node as a child of this node based on the specified prototype.
        /// </summary>
        /// <param name="prototype">The prototypical node to clone.</param>
        /// <param name="location">The location of the new node relative to this node.</param>
        /// <param name="rotation">The rotation of the new node relative to this node.</param>
        /// <returns>The child node.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="prototype"/> is <c>null</c></exception>
        /// <seealso cref="Children"/>
        public Node InstantiateChild(Node prototype, Vector2D location, Direction rotation)
        {
            if (prototype == null) throw new ArgumentNullException("prototype");
            var child = prototype.Clone();
            child.Parent = this;
            child.Location = location;
            child.Rotation = rotation;

            return child;
        }

        /// <summary>
        /// Sets the scene root of this node and all of its descendent nodes.
        /// </summary>
        /// <param name="root">The scene root of this node and its descendents.</param>
        private void SetRootRecursive(SceneRoot root)
        {
            if (!ReferenceEquals(this._root, root))
            {
                this._root = root;

                foreach (var child in this._children)
                {
                    child.SetRootRecursive(root);
                }
            }
        }

        /// <summary>
        /// Gets the transformation of a child of this <see cref="Node"/>.
        /// </summary>
        /// <param name="childLocalTransform">The <see cref="Node.LocalTransform"/> of the child <see cref="Node"/>.</param>
        /// <returns>The <see cref="Node.WorldTransform"/> of the child <see cref="Node"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected Matrix GetChildWorldTransform(Matrix childLocalTransform)
        {
            lock (this)
            {
                this.UpdateCachedWorldTransform();

                return Matrix.Product(this._cachedWorldTransform, childLocalTransform);
            }
        }

        /// <summary>
        /// Recalculates the cached local transformation if it is out of date.
        /// </summary>
        private void UpdateCachedLocalTransform()
        {
            lock (this)
            {
                if (!this._hasCachedLocalTransform)
                {
                    var rotation = new Vector3D(0f, 0f, (float)this.Rotation);
                    var scale = new Vector3D(this.Scale.X, this.Scale.Y, 1f);
                    Matrix.Transformation(scale, rotation, (Vector3D)this.Location, out this._cachedLocalTransform);
                    this._hasCachedLocalTransform = true;
                }
            }
        }

        /// <summary>
        /// Recalculates the cached inverse local transformation if it is out of date.
        /// </summary>
        private void UpdateCachedInverseLocalTransform()
        {
            lock (this)
            {
                if (!this._hasCachedInverseLocalTransform)
                {
                    this.UpdateCachedLocalTransform();
                    this._cachedLocalTransform.Invert(out this._cachedInverseLocalTransform);
                    this._hasCachedInverseLocalTransform = true;
                }
            }
        }

        /// <summary>
        /// Recalculates the cached world transformation if it is out of date.
        /// </summary>
        private void UpdateCachedWorldTransform()
        {
            lock (this)
            {
                if (!this._hasCachedWorldTransform)
                {
                    this.UpdateCachedLocalTransform();
                    if (this._parent != null)
                    {
                        this._cachedWorldTransform = this.Parent.GetChildWorldTransform(this._cachedLocalTransform);
                        if (!this._hasCachedWorldTransform && this._worldTransformChangedEvent == null)
                        {
                            this._parent.WorldTransformChanged += this.OnParentWorldTransformChanged;
                        }
                    }
                    else
                    {
                        this._cachedWorldTransform = this._cachedLocalTransform;
                    }
                    this._hasCachedWorldTransform = true;
                }
            }
        }

        /// <summary>
        /// Recalculates the cached inverse world transformation if it is out of date.
        /// </summary>
        private void UpdateCachedInverseWorldTransform()
        {
            lock (this)
            {
                if (!this._hasCachedInverseWorldTransform)
                {
                    this.UpdateCachedWorldTransform();
                    this._cachedWorldTransform.Invert(out this._cachedInverseWorldTransform);
                    this._hasCachedInverseWorldTransform = true;
                }
            }
        }

        /// <summary>
        /// Gets the sum of the rotations of this node and all of its ancestors.
        /// </summary>
        /// <returns>The cumulative rotation.</returns>
        private float GetCumulativeRotation()
        {
            float rotation = (float)this.Rotation;
            if (this.Parent != null)
            {
                rotation += this.Parent.GetCumulativeRotation();
            }
            return rotation;
        }

        /// <summary>
        /// Gets the product of the scales of this node and all of its ancestors.
        /// </summary>
        /// <returns>The cumulative scaling.</returns>
        private Vector2D GetCumulativeScaling()
        {
            var scaling = this.Scale;
            if (this.Parent != null)
            {
                scaling = Vector2D.ComponentMultiply(scaling, this.Parent.GetCumulativeScaling());
            }
            return scaling;
        }

        /// <summary>
        /// Handles this node being added to a parent.
        /// </summary>
        private void OnParented(object sender, NodeEventArgs e)
        {
            if (this._hasCachedWorldTransform || this._worldTransformChangedEvent != null)
            {
                e.Node.WorldTransformChanged += this.OnParentWorldTransformChanged;
            }
            this.DoWorldTransformChanged();

            this._parent.Activated += this.OnParentActivated;
            this._parent.Deactivated += this.OnParentDeactivated;
            this._parentIsActive = this._parent.IsActive;
            if (this._parentIsActive && this.NodeActive)
            {
                this.InvokeActivated();
            }
        }

        /// <summary>
        /// Handles this node being about to be removed from its parent.
        /// </summary>
        private void OnUnparenting(object sender, NodeEventArgs e)
        {
            this._parent.Activated -= this.OnParentActivated;
            this._parent.Deactivated -= this.OnParentDeactivated;
            if (this._parentIsActive)
            {
                this._parentIsActive = false;
                if (this.NodeActive)
                {
                    this.InvokeDeactivated();
                }
            }
        }

        /// <summary>
        /// Handles this node having been removed from its parent.
        /// </summary>
        private void OnUnparented(object sender, NodeEventArgs e)
        {
            if (this._hasCachedWorldTransform || this._worldTransformChangedEvent != null)
            {
                e.Node.WorldTransformChanged -= this.OnParentWorldTransformChanged;
            }
            this.DoWorldTransformChanged();
        }

        /// <summary>
        /// Handles a change of the world transformation of the parent.
        /// </summary>
        private void OnParentWorldTransformChanged(object sender, EventArgs e)
        {
            this.DoWorldTransformChanged();
        }

        /// <summary>
        /// Handles the activation of the parent.
        /// </summary>
        private void OnParentActivated(object sender, EventArgs e)
        {
            if (!this._parentIsActive)
            {
                this._parentIsActive = true;
                if (this.NodeActive)
                {
                    this.InvokeActivated();
                }
            }
        }

        /// <summary>
        /// Handles the deactivation of the parent.
        /// </summary>
        private void OnParentDeactivated(object sender, EventArgs e)
        {
            if (this._parentIsActive)
            {
                this._parentIsActive = false;
                if (this.NodeActive)
                {
                    this.InvokeDeactivated();
                }
            }
        }

        /// <summary>
        /// Invalidates the cached local transformations and raises the change events.
        /// </summary>
        private void DoLocalTransformChanged()
        {
            lock (this)
            {
                this._hasCachedLocalTransform = false;
                this._hasCachedInverseLocalTransform = false;
            }
            this.DoWorldTransformChanged();
            this.LocalTransformChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invalidates the cached world transformations and raises the <see cref="WorldTransformChanged"/> event.
        /// </summary>
        private void DoWorldTransformChanged()
        {
            EventHandler<EventArgs> handler;
            lock (this)
            {
                if (this._hasCachedWorldTransform)
                {
                    this._hasCachedWorldTransform = false;
                    this._hasCachedInverseWorldTransform = false;
                    if (this._worldTransformChangedEvent == null && this._parent != null)
                    {
                        this._parent.WorldTransformChanged -= this.OnParentWorldTransformChanged;
                    }
                }

                handler = this._worldTransformChangedEvent;
            }
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the initial value indicating whether this node has received activation via inheritance.
        /// </summary>
        /// <returns><c>true</c> if the node starts out with activation from its parent, otherwise <c>false</c>.</returns>
        protected virtual bool GetInitParentIsActive()
        {
            return false;
        }

        /// <summary>
        /// Creates a new instance into which this node is cloned.
        /// </summary>
        /// <returns>A new, empty instance.</returns>
        protected virtual Node GetNewCloneableInstance()
        {
            return new Node();
        }

        /// <summary>
        /// Notifies the components and raises the <see cref="Activated"/> event.
        /// </summary>
        private void InvokeActivated()
        {
            foreach (var component in this._components)
            {
                component.OnNodeActivated();
            }
            this.Activated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifies the components and raises the <see cref="Deactivated"/> event.
        /// </summary>
        private void InvokeDeactivated()
        {
            foreach (var component in this._components)
            {
                component.OnNodeDeactivated();
            }
            this.Deactivated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The list of the children of a node.
        /// </summary>
        public class NodeChildren : ListBase<Node>
        {
            /// <summary>
            /// The node whose children this list holds.
            /// </summary>
            private readonly Node _node;

            /// <summary>
            /// Initializes a new instance of the <see cref="NodeChildren"/> class.
            /// </summary>
            /// <param name="node">The node whose children this list holds.</param>
            public NodeChildren(Node node)
            {
                if (node == null) throw new ArgumentNullException("node");
                this._node = node;
            }

            /// <summary>
            /// Occurs when a child has been added.
            /// </summary>
            public event EventHandler<NodeEventArgs> Added
            {
                add
                {
                    this._node._childAddedEvent += value;
                }
                remove
                {
                    this._node._childAddedEvent -= value;
                }
            }

            /// <summary>
            /// Occurs when a child has been removed.
            /// </summary>
            public event EventHandler<NodeEventArgs> Removed
            {
                add
                {
                    this._node._childRemovedEvent += value;
                }
                remove
                {
                    this._node._childRemovedEvent -= value;
                }
            }

            /// <summary>
            /// Gets the number of children.
            /// </summary>
            public override int Count
            {
                get
                {
                    return this._node._children.Count;
                }
            }

            /// <summary>
            /// Gets or sets the child at the specified index.
            /// </summary>
            public override Node this[int index]
            {
                get
                {
                    return this._node._children[index];
                }
                set
                {
                    this.RemoveAt(index);
                    this.Insert(index, value);
                }
            }

            /// <summary>
            /// Removes all children.
            /// </summary>
            public override void Clear()
            {
                while (this.Count > 0)
                {
                    this.RemoveAt(this.Count - 1);
                }
            }

            /// <summary>
            /// Inserts a child at the specified index.
            /// </summary>
            /// <param name="index">The index at which to insert the child.</param>
            /// <param name="child">The child to insert.</param>
            public override void Insert(int index, Node child)
            {
                if (child == null) throw new ArgumentNullException("child");
                if (child._parent != null)
                {
                    throw new InvalidOperationException("The specified child must first be removed from its parent before being added to a new parent.");
                }

                child.Parenting?.Invoke(child, new NodeEventArgs(this._node));
                this._node._children.Insert(index, child);
                child._parent = this._node;
                child.SetRootRecursive(this._node.Root);
                child.Parented?.Invoke(child, new NodeEventArgs(this._node));
                this._node._childAddedEvent?.Invoke(this._node, new NodeEventArgs(child));
            }

            /// <summary>
            /// Removes the child at the specified index.
            /// </summary>
            /// <param name="index">The index of the child to remove.</param>
            public override void RemoveAt(int index)
            {
                var child = this._node._children[index];
                child.Unparenting?.Invoke(child, new NodeEventArgs(this._node));
                this._node._children.RemoveAt(index);
                child._parent = null;
                child.SetRootRecursive(null);
                child.Unparented?.Invoke(child, new NodeEventArgs(this._node));
                this._node._childRemovedEvent?.Invoke(this._node, new NodeEventArgs(child));
            }
        }

        /// <summary>
        /// The collection of the components attached to a node.
        /// </summary>
        public class NodeComponents : CollectionBase<Component>
        {
            /// <summary>
            /// The node whose components this collection holds.
            /// </summary>
            private readonly Node _node;

            /// <summary>
            /// Initializes a new instance of the <see cref="NodeComponents"/> class.
            /// </summary>
            /// <param name="node">The node whose components this collection holds.</param>
            public NodeComponents(Node node)
            {
                if (node == null) throw new ArgumentNullException("node");
                this._node = node;
            }

            /// <summary>
            /// Occurs when a component has been attached.
            /// </summary>
            public event EventHandler<ComponentEventArgs> Added
            {
                add
                {
                    this._node._componentAddedEvent += value;
                }
                remove
                {
                    this._node._componentAddedEvent -= value;
                }
            }

            /// <summary>
            /// Occurs when a component has been detached.
            /// </summary>
            public event EventHandler<ComponentEventArgs> Removed
            {
                add
                {
                    this._node._componentRemovedEvent += value;
                }
                remove
                {
                    this._node._componentRemovedEvent -= value;
                }
            }

            /// <summary>
            /// Gets the number of attached components.
            /// </summary>
            public override int Count
            {
                get
                {
                    return this._node._components.Count;
                }
            }

            /// <summary>
            /// Attaches a component to the node.
            /// </summary>
            /// <param name="component">The component to attach.</param>
            public override void Add(Component component)
            {
                if (component == null) throw new ArgumentNullException("component");
                if (component.Node != null)
                {
                    throw new InvalidOperationException("The specified component is already attached to a node.");
                }

                component.InvokeAttaching(this._node);
                this._node._components.Add(component);
                component._node = this._node;
                component.InvokeAttached(this._node);
                this._node._componentAddedEvent?.Invoke(this._node, new ComponentEventArgs(component));
            }

            /// <summary>
            /// Detaches all components.
            /// </summary>
            public override void Clear()
            {
                while (this.Count > 0)
                {
                    this.Remove(this.First());
                }
            }

            /// <summary>
            /// Detaches a component from the node.
            /// </summary>
            /// <param name="component">The component to detach.</param>
            /// <returns><c>true</c> if the component was attached to the node, otherwise <c>false</c>.</returns>
            public override bool Remove(Component component)
            {
                if (component == null) throw new ArgumentNullException("component");
                if (!ReferenceEquals(component.Node, this._node))
                {
                    return false;
                }

                component.InvokeDetaching(this._node);
                component._node = null;
                this._node._components.Remove(component);
                component.InvokeDetached(this._node);
                this._node._componentRemovedEvent?.Invoke(this._node, new ComponentEventArgs(component));
                return true;
            }

            /// <summary>
            /// Returns an enumerator over the attached components.
            /// </summary>
            public override IEnumerator<Component> GetEnumerator()
            {
                return this._node._components.GetEnumerator();
            }

            /// <summary>
            /// Gets the first attached component of the specified type.
            /// </summary>
            /// <param name="type">The type of the component.</param>
            /// <returns>The component.</returns>
            public Component Get(Type type)
            {
                if (type == null) throw new ArgumentNullException("type");
                return this._node._components.First(type.IsInstanceOfType);
            }

            /// <summary>
            /// Gets the first attached component of the specified type.
            /// </summary>
            /// <typeparam name="T">The type of the component.</typeparam>
            /// <returns>The component.</returns>
            public T Get<T>() where T : Component
            {
                return (T)this._node._components.First(c => c is T);
            }

            /// <summary>
            /// Tries to get the first attached component of the specified type.
            /// </summary>
            /// <param name="type">The type of the component.</param>
            /// <param name="component">The component found, or <c>null</c>.</param>
            /// <returns><c>true</c> if a component was found, otherwise <c>false</c>.</returns>
            public bool TryGet(Type type, out Component component)
            {
                component = this._node._components.FirstOrDefault(type.IsInstanceOfType);
                return component != null;
            }

            /// <summary>
            /// Tries to get the first attached component of the specified type.
            /// </summary>
            /// <typeparam name="T">The type of the component.</typeparam>
            /// <param name="component">The component found, or <c>null</c>.</param>
            /// <returns><c>true</c> if a component was found, otherwise <c>false</c>.</returns>
            public bool TryGet<T>(out T component) where T : Component
            {
                component = (T)this._node._components.FirstOrDefault(c => c is T);
                return component != null;
            }

            /// <summary>
            /// Determines whether a component of the specified type is attached.
            /// </summary>
            /// <param name="type">The type of the component.</param>
            /// <returns><c>true</c> if such a component is attached, otherwise <c>false</c>.</returns>
            public bool Has(Type type)
            {
                if (type == null) throw new ArgumentNullException("type");
                return Algorithms.Exists(this._node._components, type.IsInstanceOfType);
            }

            /// <summary>
            /// Determines whether a component of the specified type is attached.
            /// </summary>
            /// <typeparam name="T">The type of the component.</typeparam>
            /// <returns><c>true</c> if such a component is attached, otherwise <c>false</c>.</returns>
            public bool Has<T>() where T : Component
            {
                return Algorithms.Exists(this._node._components, c => c is T);
            }
        }
    }
}
