using Halfling.Geometry;
using Halfling.Utilities.Disposal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Graphics.RenderTrees {
    /// <summary>
    /// Represents a node in a render tree that can be inserted into other nodes. 
    /// </summary>
    public partial class InternalNode : IRenderTreeInternalNode, ICloneable<InternalNode> {
        public event Action BatchingInvalidated {
            add {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }
                if (e_batchingInvalidated == null && IsEnabled
                    && PerformanceMode != RenderPerformanceMode.Dynamic) {
                    RegisterChildren();
                }
                e_batchingInvalidated += value;
            }
            remove {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }
                e_batchingInvalidated -= value;
                if (e_batchingInvalidated == null && IsEnabled
                    && PerformanceMode != RenderPerformanceMode.Dynamic) {
                    UnregisterChildren();
                }
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether or not this node and all its children 
        /// are enabled to render.
        /// </summary>
        public bool IsEnabled {
            get { return p_isEnabled; }
            set {
                if (value != p_isEnabled) {
                    p_isEnabled = value;
                    if (e_batchingInvalidated != null) {
                        if (PerformanceMode != RenderPerformanceMode.Dynamic) {
                            if (value) {
                                RegisterChildren();
                            } else {
                                UnregisterChildren();
                            }
                        }
                        if (_children.Count > 0 || PerformanceMode == RenderPerformanceMode.Dynamic) {
                            InvokeBatchingInvalidated();
                        }
                    }
                }
            }
        }
        IRenderTreeInternalNode IRenderTreeNode.Parent {
            get { return Parent; }
            set { Parent = value; }
        }
        /// <summary>
        /// Gets or sets the parent node of this node. This can be set to null.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Thrown when attempting to set the parent of a node that already has a 
        /// parent OTParentNode.
        /// </exception>
        public IRenderTreeInternalNode Parent {
            get { return p_parent; }
            private set {
                if (p_parent != null && value != null) {
                    throw new InvalidOperationException("Attempting to set parent of a render tree node that already has a OTParentNode.");
                }
                p_parent = value;
            }
        }
        public RenderPerformanceMode PerformanceMode {
            get { return p_performanceMode; }
            set {
                if (value != p_performanceMode) {
                    p_performanceMode = value;

                    if (IsEnabled && e_batchingInvalidated != null) {
                        if (value != RenderPerformanceMode.Dynamic) {
                            RegisterChildren();
                        } else {
                            UnregisterChildren();
                        }
                        InvokeBatchingInvalidated();
                    }
                }
            }
        }
        /// <summary>
        /// Gets the number of child nodes this node has.
        /// </summary>
        public int Count {
            get { return _children.Count; }
        }
        #region IList<IRenderTreeNode>
        /// <summary>
        /// Gets or sets the child node at the specified index.
        /// </summary>
        /// <param name="index">The index of the child node to get or set.</param>
        /// <returns>The child node at the specified index.</returns>
        public IRenderTreeNode this[int index] {
            get { return _children[index]; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }
                IRenderTreeNode oldNode = _children[index];
                if (value != oldNode) {
                    _children[index] = value;
                    if (IsEnabled && e_batchingInvalidated != null && PerformanceMode != RenderPerformanceMode.Dynamic) {
                        oldNode.BatchingInvalidated -= InvokeBatchingInvalidated;
                        value.BatchingInvalidated += InvokeBatchingInvalidated;
                        InvokeBatchingInvalidated();
                    }
                }
            }
        }
        /// <summary>
        /// Gets a boolean value indicating if this node is readonly.
        /// </summary>
        bool ICollection<IRenderTreeNode>.IsReadOnly {
            get { return false; }
        }
        #endregion IList<IRenderTreeNode>
        /// <summary>
        /// When not null, child nodes will only be rendered within the specified rect bounds.
        /// </summary>
        public Rect? Clipper {
            get { return p_clipper; }
            set {
                if (!value.Equals(p_clipper)) {
                    p_clipper = value;
                    if (IsEnabled && _children.Count > 0 && PerformanceMode != RenderPerformanceMode.Dynamic) {
                        InvokeBatchingInvalidated();
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets a transformation matrix to apply to child rendering.
        /// </summary>
        public Matrix Transform {
            get { return p_transform; }
            set {
                if (!value.Equals(p_transform)) {
                    p_transform = value;
                    if (IsEnabled && _children.Count > 0 && PerformanceMode != RenderPerformanceMode.Dynamic) {
                        InvokeBatchingInvalidated();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a color scale which child nodes will render with.
        /// </summary>
        public Color ColorScale {
            get { return p_colorScale; }
            set {
                if (!value.Equals(p_colorScale)) {
                    p_colorScale = value;
                    if (IsEnabled && _children.Count > 0 && PerformanceMode != RenderPerformanceMode.Dynamic) {
                        InvokeBatchingInvalidated();
                    }
                }
            }
        }
        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public InternalNode() {
            _children = new List<IRenderTreeNode>();
            p_isEnabled = true;
            p_transform = Matrix.Identity;
            p_colorScale = Color.White;
        }
        /// <summary>
        /// Initializes an instance of this class with child nodes.
        /// </summary>
        /// <param name="nodes">Child nodes to initialize this tree node with.</param>
        public InternalNode(IEnumerable<IRenderTreeNode> nodes)
            : this() {
            AddRange(nodes);
        }
        #region IList<IRenderTreeNode>
        /// <summary>
        /// Adds a node to this tree node.
        /// </summary>
        /// <param name="node">The OTNode to add to this node.</param>
        public void Add(IRenderTreeNode node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            _children.Add(node);
            if (IsEnabled && e_batchingInvalidated != null && PerformanceMode != RenderPerformanceMode.Dynamic) {
                node.BatchingInvalidated += InvokeBatchingInvalidated;
                InvokeBatchingInvalidated();
            }
        }
        public void AddRange(IEnumerable<IRenderTreeNode> nodes) {
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            var newNodes = nodes.ToList();
            _children.AddRange(newNodes);
            if (IsEnabled && e_batchingInvalidated != null && PerformanceMode != RenderPerformanceMode.Dynamic) {
                foreach (IRenderTreeNode child in newNodes) {
                    child.BatchingInvalidated += InvokeBatchingInvalidated;
                }
                InvokeBatchingInvalidated();
            }
        }
        /// <summary>
        /// Inserts a child node at the specified index.
        /// </summary>
        /// <param name="index">The index to insert the child node at.</param>
        /// <param name="node">The child node to insert at the specified index.</param>
        public void Insert(int index, IRenderTreeNode node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            _children.Insert(index, node);
            if (IsEnabled && e_batchingInvalidated != null && PerformanceMode != RenderPerformanceMode.Dynamic) {
                node.BatchingInvalidated += InvokeBatchingInvalidated;
                InvokeBatchingInvalidated();
            }
        }
        /// <summary>
        /// Removes a child node.
        /// </summary>
        /// <param name="node">The node to remove.</param>
        /// <returns>True if the node was removed, false if nothing was removed (typically because it wasn't
        /// found to begin with).</returns>
        public bool Remove(IRenderTreeNode node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            int index = _children.IndexOf(node);
            if (index >= 0) {
                RemoveAt(index);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Removes the child node at the specified index.
        /// </summary>
        /// <param name="index">The index of the child node to remove.</param>
        public void RemoveAt(int index) {
            IRenderTreeNode child = _children[index];
            _children.RemoveAt(index);
            if (IsEnabled && e_batchingInvalidated != null && PerformanceMode != RenderPerformanceMode.Dynamic) {
                child.BatchingInvalidated -= InvokeBatchingInvalidated;
                InvokeBatchingInvalidated();
            }
        }
        /// <summary>
        /// Clears the child nodes of this tree node.
        /// </summary>
        public void Clear() {
            if (IsEnabled && e_batchingInvalidated != null && PerformanceMode != RenderPerformanceMode.Dynamic) {
                int count = _children.Count;
                for (int i = 0; i < count; i++) {
                    _children[i].BatchingInvalidated -= InvokeBatchingInvalidated;
                }
                _children.Clear();
                InvokeBatchingInvalidated();
            } else {
                _children.Clear();
            }
        }
        /// <summary>
        /// Determines if this node contains the specified child node.
        /// </summary>
        /// <param name="node">The node to check against this node for containment.</param>
        /// <returns>True if the node is contained within this node, false otherwise.</returns>
        public bool Contains(IRenderTreeNode node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            return _children.Contains(node);
        }
        /// <summary>
        /// Returns the index of the specified child node.
        /// </summary>
        /// <param name="node">The child node to get the index of.</param>
        /// <returns>The index of the given node, or -1 if not found.</returns>
        public int IndexOf(IRenderTreeNode node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            return _children.IndexOf(node);
        }
        /// <summary>
        /// Returns an enumerator to enumerate the child nodes in this node.
        /// </summary>
        public IEnumerator<IRenderTreeNode> GetEnumerator() {
            return _children.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return _children.GetEnumerator();
        }
        void ICollection<IRenderTreeNode>.CopyTo(IRenderTreeNode[] array, int arrayIndex) {
            _children.CopyTo(array, arrayIndex);
        }

        #endregion IList<IRenderTreeNode>
        /// <summary>
        /// Deep clone this node returning a new instance.
        /// </summary>
        /// <returns>A new InternalNode instance that is a deep copy of this node.</returns>
        public InternalNode Clone() {
            var res = new InternalNode();
            res.Transform = Transform;
            res.Clipper = Clipper;
            res.ColorScale = ColorScale;
            res.IsEnabled = IsEnabled;
            res.PerformanceMode = PerformanceMode;
            for (int i = 0; i < _children.Count; i++) {
                res.Add(_children[i].Clone());
            }
            return res;
        }
        object ICloneable.Clone() {
            return Clone();
        }

        IRenderTreeNode ICloneable<IRenderTreeNode>.Clone() {
            return Clone();
        }

        void IRenderTreeInternalNode.GetRenderSettings(
            out RenderTreeRoot.InternalRenderSettings renderSettings) {
            renderSettings.Clipper = Clipper;
            renderSettings.Transform = Transform;
            renderSettings.ColorScale = ColorScale;
        }

        List<IRenderTreeNode> IRenderTreeInternalNode.GetChildren() {
            return _children;
        }

        private void RegisterChildren() {
            var children = _children;
            int count = children.Count;
            for (int i = 0; i < count; i++) {
                children[i].BatchingInvalidated += InvokeBatchingInvalidated;
            }
        }

        private void UnregisterChildren() {
            var children = _children;
            int count = children.Count;
            for (int i = 0; i < count; i++) {
                children[i].BatchingInvalidated -= InvokeBatchingInvalidated;
            }
        }

        protected void InvokeBatchingInvalidated() {
            e_batchingInvalidated?.Invoke();
        }
    }

    /// <summary>
    /// Represents a render tree leaf node with a batching mode and other traits. Internally
    /// holds a collection of quads to render.
    /// </summary>
    public partial class QuadListNode : BaseRenderTreeLeafNode<QuadListNode>, IList<Quad> {
        /// <summary>
        /// Gets the number of quads this leaf node manages.
        /// </summary>
        public int Count {
            get { return _quads.Count; }
        }
        bool ICollection<Quad>.IsReadOnly { get { return false; } }
        public Quad this[int index] {
            get { return _quads[index]; }
            set {
                if (value != _quads[index]) {
                    _quads[index] = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        public Shader Shader {
            get { return _mat.Shader; }
            set {
                if (value != _mat.Shader) {
                    _mat.Shader = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        public ShaderConstantCollection ShaderConstants {
            get { return _mat.ShaderConstants; }
            set {
                if (value != _mat.ShaderConstants) {
                    if (_mat.ShaderConstants != null) {
                        _mat.ShaderConstants.ConstantAdded -= OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantRemoved -= OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantModified -= OnShaderConstantsChanged;
                    }
                    _mat.ShaderConstants = value;
                    if (_mat.ShaderConstants != null) {
                        _mat.ShaderConstants.ConstantAdded += OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantRemoved += OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantModified += OnShaderConstantsChanged;
                    }
                    OnShaderConstantsChanged(null, null);
                }
            }
        }
        public Texture Texture {
            get { return _mat.Texture; }
            set {
                if (value != _mat.Texture) {
                    _mat.Texture = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        public Color Color {
            get { return _mat.Color; }
            set {
                if (!value.Equals(_mat.Color)) {
                    _mat.Color = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        public TargetBlendMode TargetBlendMode {
            get { return _mat.TargetBlendMode; }
            set {
                if (value != _mat.TargetBlendMode) {
                    _mat.TargetBlendMode = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public QuadListNode() {
            _quads = new List<Quad>();
            _mat = new Material(null, Color.White);
        }
        /// <summary>
        /// Initialies an instance of this class.
        /// </summary>
        /// <param name="quads">Initial collection of quads.</param>
        public QuadListNode(IEnumerable<Quad> quads) {
            _quads = new List<Quad>();
            _mat = new Material(null, Color.White);
            AddRange(quads);
        }
        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        /// <param name="material">Initial material to use to to render.</param>
        public QuadListNode(IMaterial material) {
            _quads = new List<Quad>();
            _mat = new Material(null, Color.White);
            SetTo(material);
        }
        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        /// <param name="quads">Initial collection of quads.</param>
        /// <param name="material">Initial material to use to to render.</param>
        public QuadListNode(IEnumerable<Quad> quads, IMaterial material) {
            _quads = new List<Quad>();
            _mat = new Material(null, Color.White);
            SetTo(material);
            AddRange(quads);
        }
        /// <summary>
        /// Sets the material for this quad list.
        /// </summary>
        /// <param name="material">The material to set to.</param>
        public void SetTo(IMaterial material) {
            if (material != null) {
                this.Shader = material.Shader;
                ShaderConstants?.Clear();
                if (material.ShaderConstants != null && material.ShaderConstants.Count > 0) {
                    if (ShaderConstants == null) {
                        ShaderConstants = new ShaderConstantCollection();
                    }
                    ShaderConstants.AddRange(material.ShaderConstants);
                }
                this.Texture = material.Texture;
                this.Color = material.Color;
                this.TargetBlendMode = material.TargetBlendMode;
            } else {
                this.Shader = null;
                ShaderConstants?.Clear();
                this.Texture = null;
                this.Color = Color.White;
                this.TargetBlendMode = TargetBlendMode.AlphaBlend;
            }
        }
        #region IList<Quad>
        /// <summary>
        /// Adds a quad.
        /// </summary>
        /// <param name="quad">The quad to add.</param>
        public void Add(Quad quad) {
            _quads.Add(quad);
            InvokeBatchingInvalidated();
        }
        /// <summary>
        /// Adds a collection of quads.
        /// </summary>
        /// <param name="quads">The collection of quads to add.</param>
        public void AddRange(IEnumerable<Quad> quads) {
            _quads.AddRange(quads);
            InvokeBatchingInvalidated();
        }
        /// <summary>
        /// Inserts a quad at the specified index.
        /// </summary>
        /// <param name="index">The index to insert the quad at.</param>
        /// <param name="quad">The quad to insert.</param>
        public void Insert(int index, Quad quad) {
            _quads.Insert(index, quad);
            InvokeBatchingInvalidated();
        }
        /// <summary>
        /// Removes a quad at the specified index.
        /// </summary>
        /// <param name="index">The index of the quad to remove.</param>
        public void RemoveAt(int index) {
            _quads.RemoveAt(index);
            InvokeBatchingInvalidated();
        }
        /// <summary>
        /// Removes a quad.
        /// </summary>
        /// <param name="quad">The quad to remove.</param>
        /// <returns>True if it was removed, false otherwise.</returns>
        public bool Remove(Quad quad) {
            if (_quads.Remove(quad)) {
                InvokeBatchingInvalidated();
                return true;
            } else {
                return false;
            }
        }
        /// <summary>
        /// Clears all quads.
        /// </summary>
        public void Clear() {
            _quads.Clear();
            InvokeBatchingInvalidated();
        }
        /// <summary>
        /// Returns the index of the specified quad.
        /// </summary>
        /// <param name="quad">The quad to get the index of.</param>
        /// <returns>The index of the specified quad, if it was contained. -1 otherwise.</returns>
        public int IndexOf(Quad quad) {
            return _quads.IndexOf(quad);
        }
        /// <summary>
        /// Determines if a quad is contained.
        /// </summary>
        /// <param name="quad">The quad to test for list containment.</param>
        /// <returns>True if the quad is contained in this collection, false otherwise.</returns>
        public bool Contains(Quad quad) {
            return _quads.Contains(quad);
        }
        /// <summary>
        /// Returns an enumerator to enumerate the quads in this node.
        /// </summary>
        public IEnumerator<Quad> GetEnumerator() {
            return _quads.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        public void CopyTo(Quad[] array, int arrayIndex) {
            _quads.CopyTo(array, arrayIndex);
        }
        #endregion IList<Quad>
        #region ICloneable
        /// <summary>
        /// Clones this node along with its quads and material.
        /// </summary>
        public override QuadListNode Clone() {
            return new QuadListNode(_quads, _mat);
        }
        #endregion ICloneable
        #region BaseTreeLeafNode
        protected override void DrawDynamic(GraphicsManager gfx, Color vertexColorScale) {
            gfx.SetToMaterial(_mat);
            int count = _quads.Count;
            for (int i = 0; i < count; i++) {
                Quad quad = _quads[i];
                quad.V1.Color *= vertexColorScale;
                quad.V2.Color *= vertexColorScale;
                quad.V3.Color *= vertexColorScale;
                quad.V4.Color *= vertexColorScale;
                gfx.Draw(ref quad);
            }
        }
        protected override Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings) {
            Rect? result = null;
            int count = _quads.Count;
            for (int i = 0; i < count; i++) {
                Quad quad = _quads[i];
                var p1 = renderSettings.Transform.TransformPoint(quad.V1.Location, true).XY;
                var p2 = renderSettings.Transform.TransformPoint(quad.V2.Location, true).XY;
                var p3 = renderSettings.Transform.TransformPoint(quad.V3.Location, true).XY;
                var p4 = renderSettings.Transform.TransformPoint(quad.V4.Location, true).XY;
                Rect newRect = Rect.BoundPoints(p1, p2, p3, p4);
                result = result == null ? newRect
                    : Rect.BoundRects(result.Value, newRect);
            }
            return result ?? new Rect(float.MinValue, float.MinValue, 0, 0);
        }
        protected override IRenderBatch CreateRenderBatch(GraphicsManager gfx,
            RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds) {
            return new RenderBatch(gfx, this, renderSettings, preComputedBounds);
        }
        private void OnShaderConstantsChanged(object sender, ShaderConstantEventArgs e) {
            InvokeBatchingInvalidated();
        }

        #endregion BaseTreeLeafNode

        private partial class RenderBatch : IRenderBatch, IDisposable {
            /// <summary>
            /// Initializes an instance of this class.
            /// </summary>
            public RenderBatch(GraphicsManager gfx, QuadListNode firstNode, RenderTreeRoot.InternalRenderSettings renderSettings,
                Rect? preComputedBounds) {
                _bounds = new List<Rect>();
                _quads = new GraphicsList<Quad>(gfx, PerformanceMode.Static);
                _mat = new Material(firstNode._mat);
                int quadCount = firstNode._quads.Count;
                for (int j = 0; j < quadCount; j++) {
                    Quad quad = firstNode._quads[j];
                    RenderBatchUtil.TransformQuad(ref quad, ref renderSettings);
                    _quads.Add(quad);
                }
                _bounds.Add(preComputedBounds.Value);
                _clipper = RenderBatchUtil.NeedsClip(preComputedBounds, renderSettings.Clipper) ? renderSettings.Clipper : null;
            }

            public void Dispose() {
                _quads.Dispose();
            }

            public void Draw(GraphicsManager gfx) {
                gfx.Transform = gfx.BaseTransform;
                gfx.Clipper = (IntRect?)_clipper;
                gfx.SetToMaterial(_mat);
                _quads.Draw(gfx);
            }

            public bool TryAddToBatch(IRenderTreeLeafNode leafNode,
                RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds) {
                if (leafNode is QuadListNode node) {
                    if (node._mat.Equals(_mat)
                        && RenderBatchUtil.AreClippersCompatible(_clipper, preComputedBounds, renderSettings.Clipper)) {
                        int count = node._quads.Count;
                        for (int i = 0; i < count; i++) {
                            Quad quad = node._quads[i];
                            RenderBatchUtil.TransformQuad(ref quad, ref renderSettings);
                            _quads.Add(quad);
                        }
                        _bounds.Add(preComputedBounds.Value);
                        return true;
                    }
                }
                return false;
            }
            public bool CanRenderAfter(Rect rect) {
                int count = _bounds.Count;
                for (int i = 0; i < count; i++) {
                    if (_bounds[i].IntersectsWith(rect)) {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    /// <summary>
    /// Represents a render tree leaf node with a batching mode and other traits. Internally
    /// holds a single quad.
    /// </summary>
    public partial class QuadNode : BaseRenderTreeLeafNode<QuadNode> {
        public Quad Quad {
            get { return _quad; }
            set {
                if (value != _quad) {
                    _quad = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        public Shader Shader {
            get { return _mat.Shader; }
            set {
                if (value != _mat.Shader) {
                    _mat.Shader = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        public ShaderConstantCollection ShaderConstants {
            get { return _mat.ShaderConstants; }
            set {
                if (value != _mat.ShaderConstants) {
                    if (_mat.ShaderConstants != null) {
                        _mat.ShaderConstants.ConstantAdded -= OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantRemoved -= OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantModified -= OnShaderConstantsChanged;
                    }
                    _mat.ShaderConstants = value;
                    if (_mat.ShaderConstants != null) {
                        _mat.ShaderConstants.ConstantAdded += OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantRemoved += OnShaderConstantsChanged;
                        _mat.ShaderConstants.ConstantModified += OnShaderConstantsChanged;
                    }
                    OnShaderConstantsChanged(null, null);
                }
            }
        }
        public Texture Texture {
            get { return _mat.Texture; }
            set {
                if (value != _mat.Texture) {
                    _mat.Texture = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        public Color Color {
            get { return _mat.Color; }
            set {
                if (!value.Equals(_mat.Color)) {
                    _mat.Color = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        public TargetBlendMode TargetBlendMode {
            get { return _mat.TargetBlendMode; }
            set {
                if (value != _mat.TargetBlendMode) {
                    _mat.TargetBlendMode = value;
                    InvokeBatchingInvalidated();
                }
            }
        }
        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public QuadNode() {
            _mat = new Material(null, Color.White);
        }
        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        /// <param name="quad">The initial quad.</param>
        /// <param name="material">Initial material to use to to render.</param>
        public QuadNode(Quad quad, IMaterial material) {
            _mat = new Material(null, Color.White);
            Quad = quad;
            SetTo(material);
        }
        /// <summary>
        /// Sets the material for this quad node.
        /// </summary>
        /// <param name="material">The material to set to.</param>
        public void SetTo(IMaterial material) {
            if (material != null) {
                this.Shader = material.Shader;
                ShaderConstants?.Clear();
                if (material.ShaderConstants != null && material.ShaderConstants.Count > 0) {
                    if (ShaderConstants == null) {
                        ShaderConstants = new ShaderConstantCollection();
                    }
                    ShaderConstants.AddRange(material.ShaderConstants);
                }
                this.Texture = material.Texture;
                this.Color = material.Color;
                this.TargetBlendMode = material.TargetBlendMode;
            } else {
                this.Shader = null;
                ShaderConstants?.Clear();
                this.Texture = null;
                this.Color = Color.White;
                this.TargetBlendMode = TargetBlendMode.AlphaBlend;
            }
        }
        #region ICloneable
        /// <summary>
        /// Clones this node along with its quad and material.
        /// </summary>
        /// <returns>A clone of this quad node it self.</returns>
        public override QuadNode Clone() {
            return new QuadNode(_quad, _mat);
        }
        #endregion ICloneable
        #region BaseTreeLeafNode
        protected override void DrawDynamic(GraphicsManager gfx, Color vertexColorScale) {
            gfx.SetToMaterial(_mat);
            Quad quad = _quad;
            quad.V1.Color *= vertexColorScale;
            quad.V2.Color *= vertexColorScale;
            quad.V3.Color *= vertexColorScale;
            quad.V4.Color *= vertexColorScale;
            gfx.Draw(ref quad);
        }
        protected override Rect? GetBounds(RenderTreeRoot.InternalRenderSettings renderSettings) {
            var p1 = renderSettings.Transform.TransformPoint(_quad.V1.Location, true).XY;
            var p2 = renderSettings.Transform.TransformPoint(_quad.V2.Location, true).XY;
            var p3 = renderSettings.Transform.TransformPoint(_quad.V3.Location, true).XY;
            var p4 = renderSettings.Transform.TransformPoint(_quad.V4.Location, true).XY;
            return Rect.BoundPoints(p1, p2, p3, p4);
        }
        protected override IRenderBatch CreateRenderBatch(GraphicsManager gfx,
            RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds) {
            return new RenderBatch(gfx, this, renderSettings, preComputedBounds);
        }

        private void OnShaderConstantsChanged(object sender, ShaderConstantEventArgs e) {
            InvokeBatchingInvalidated();
        }

        #endregion BaseTreeLeafNode

        private partial class RenderBatch : IRenderBatch, IDisposable {
            /// <summary>
            /// Initializes an instance of this class.
            /// </summary>
            public RenderBatch(GraphicsManager gfx, QuadNode firstNode, RenderTreeRoot.InternalRenderSettings renderSettings,
                Rect? preComputedBounds) {
                _bounds = new List<Rect>();
                _quads = new GraphicsList<Quad>(gfx, PerformanceMode.Static);
                _mat = new Material(firstNode._mat);
                Quad quad = firstNode._quad;
                RenderBatchUtil.TransformQuad(ref quad, ref renderSettings);
                _quads.Add(quad);
                _bounds.Add(preComputedBounds.Value);
                _clipper = RenderBatchUtil.NeedsClip(preComputedBounds, renderSettings.Clipper) ? renderSettings.Clipper : null;
            }

            public void Dispose() {
                _quads.Dispose();
            }

            public void Draw(GraphicsManager gfx) {
                gfx.Transform = gfx.BaseTransform;
                gfx.Clipper = (IntRect?)_clipper;
                gfx.SetToMaterial(_mat);
                _quads.Draw(gfx);
            }

            public bool TryAddToBatch(IRenderTreeLeafNode leafNode,
                RenderTreeRoot.InternalRenderSettings renderSettings, Rect? preComputedBounds) {
                if (leafNode is QuadNode node) {
                    if (node._mat.Equals(_mat)
                        && RenderBatchUtil.AreClippersCompatible(_clipper, preComputedBounds, renderSettings.Clipper)) {
                        Quad quad = node._quad;
                        RenderBatchUtil.TransformQuad(ref quad, ref renderSettings);
                        _quads.Add(quad);
                        _bounds.Add(preComputedBounds.Value);
                        return true;
                    }
                }
                return false;
            }
            public bool CanRenderAfter(Rect rect) {
                int count = _bounds.Count;
                for (int i = 0; i < count; i++) {
                    if (_bounds[i].IntersectsWith(rect)) {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    public static class RenderBatchUtil {
        public static bool NeedsClip(Rect? leafBounds, Rect? clipper) {
            if (clipper != null) {
                if (leafBounds != null) {
                    return !clipper.Value.Contains(leafBounds.Value);
                } else {
                    return true;
                }
            }
            return false;
        }

        public static bool AreClippersCompatible(Rect? ourClipper, Rect? leafBounds, Rect? theirClipper) {
            // If we both need clipping, verify they're the same bounds and we're compatible.
            // If neither of us need clipping, we're compatible.
            // if one of us needs it and the other doesn't, we aren't compatible.
            bool weNeedClip = NeedsClip(leafBounds, ourClipper);
            bool theyNeedClip = NeedsClip(leafBounds, theirClipper);
            if (!weNeedClip && !theyNeedClip) {
                return true;
            } else if (weNeedClip != theyNeedClip) {
                return false;
            }
            return ourClipper.Value.Equals(theirClipper.Value);
        }

        public static void TransformQuad(ref Quad quad, ref RenderTreeRoot.InternalRenderSettings renderSettings) {
            quad.V1.Location = renderSettings.Transform.TransformPoint(quad.V1.Location, true);
            quad.V2.Location = renderSettings.Transform.TransformPoint(quad.V2.Location, true);
            quad.V3.Location = renderSettings.Transform.TransformPoint(quad.V3.Location, true);
            quad.V4.Location = renderSettings.Transform.TransformPoint(quad.V4.Location, true);
            quad.V1.Color *= renderSettings.ColorScale;
            quad.V2.Color *= renderSettings.ColorScale;
            quad.V3.Color *= renderSettings.ColorScale;
            quad.V4.Color *= renderSettings.ColorScale;
        }
    }
}
