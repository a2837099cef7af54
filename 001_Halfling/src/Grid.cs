/*
 * A scrollable grid control that places child controls in cells sized by per-column widths and
 * per-row heights, and draws and feeds input only to the children that overlap its inner area.
 * Adding, removing or resizing cells, columns, rows or paddings only sets a dirty flag. Arrange
 * runs at the start of every Input and Draw and does the real work: it positions the children,
 * sizes the two owned scrollbars and splits the children into visible and out-of-view lists.
 * Scrolling rebuilds those lists through the scrollbars' ValueChanged events, and children are
 * shifted through the IParent offset methods rather than being moved. Auto-size fits the content
 * bounds, then clamps to MinSize, MaxSize and Bounds.
 */
using System;
using System.Collections.Generic;
using Halfling.Graphics;
using Halfling.Geometry;
using System.Collections.ObjectModel;
using Halfling.Serialization;

namespace Halfling.Gui
{
	/// <summary>
	/// Storage is column-major: a cell is addressed as [col, row], and every column list holds
	/// exactly RowCount entries, with null for an empty cell.
	/// </summary>
	public class Grid<TChild> : Control, IParent, IAutoSizeable
		where TChild : class, IGui, IArrangeable
	{
		#region Events
		/// <summary>
		/// Each event is raised by its Invoke helper below, with this grid as the sender.
		/// </summary>
		public event EventHandler<GridChildEventArgs<TChild>> ChildAdded;

		public event EventHandler<GridChildEventArgs<TChild>> ChildRemoved;

		public event EventHandler<GridColumnEventArgs> ColumnAdded;

		public event EventHandler<GridColumnEventArgs> ColumnRemoved;

		public event EventHandler<GridColumnEventArgs> ColumnResized;

		public event EventHandler<GridRowEventArgs> RowAdded;

		public event EventHandler<GridRowEventArgs> RowRemoved;

		public event EventHandler<GridRowEventArgs> RowResized;

		/// <summary>
		/// These events carry the PropertyChangedSource given to the matching Set method, so
		/// listeners can tell API changes from Auto changes made through IAutoSizeable.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> BorderPaddingChanged;

		public event EventHandler<PropertyChangedEventArgs> ControlPaddingChanged;

		public event EventHandler<PropertyChangedEventArgs> AutoScrollbarsChanged;

		public event EventHandler<PropertyChangedEventArgs> UseStencilChanged;

		public event EventHandler<PropertyChangedEventArgs> UseMouseWheelChanged;

		public event EventHandler<PropertyChangedEventArgs> ScrollLocChanged;

		public event EventHandler<PropertyChangedEventArgs> AutoWidthChanged;

		public event EventHandler<PropertyChangedEventArgs> AutoHeightChanged;

		public event EventHandler<PropertyChangedEventArgs> MinSizeChanged;

		public event EventHandler<PropertyChangedEventArgs> MaxSizeChanged;

		public event EventHandler<PropertyChangedEventArgs> BoundsChanged;

		public event EventHandler<PropertyChangedEventArgs> ClipChildrenChanged;
		#endregion // Events

		#region Fields
		/// <summary>
		/// Jagged list indexed [col][row]; InsertColumn, InsertRow and RemoveRowAt keep every inner
		/// list at RowCount entries.
		/// </summary>
		private readonly List<List<TChild>> _children = new List<List<TChild>> { };

		/// <summary>
		/// Rebuilt by FindVisibleChildren; VisibleChildren wraps this same list read-only, so
		/// holders of that wrapper see each rebuild.
		/// </summary>
		private readonly List<TChild> _visibleChildren = new List<TChild> { };

		/// <summary>
		/// Visible children whose rect does not touch the inner area; DrawChildren calls OutOfView
		/// on them instead of Draw.
		/// </summary>
		private readonly List<TChild> _outOfViewChildren = new List<TChild> { };

		/// <summary>
		/// Its count defines ColumnCount, so it must change in step with _children.
		/// </summary>
		private readonly List<int> _colWidths = new List<int> { };

		private readonly List<int> _rowHeights = new List<int> { };

		/// <summary>
		/// Set by any change that affects layout and cleared only at the end of a relayout in
		/// Arrange.
		/// </summary>
		private bool _needArrange;

		/// <summary>
		/// True when some visible child sticks out of the inner area, so DrawChildren sets a clip
		/// only when one is needed, unless UseStencil forces it.
		/// </summary>
		private bool _needsClip;

		private readonly HorizontalScrollbar _sbh;

		private readonly VerticalScrollbar _sbv;

		/// <summary>
		/// A change in inner size forces a relayout even when _needArrange is false, because the
		/// scrollbar ranges depend on it.
		/// </summary>
		private IntVector2D _prevInnerSize = IntVector2D.Zero;
		#endregion // Fields

		#region Properties
		public int ColumnCount { get { return _colWidths.Count; } }

		public int RowCount { get { return _rowHeights.Count; } }

		public ReadOnlyCollection<TChild> VisibleChildren { get; private set; }

		/// <summary>
		/// Out-of-range col or row throws from the List indexer before anything changes.
		/// </summary>
		public TChild this[int col, int row]
		{
			get
			{
				return _children[col][row];
			}
			set
			{
				var curChild = _children[col][row];
				// The old child is fully detached (parent cleared, handlers removed, ChildRemoved
				// raised) before the new one is attached. ChildRemoved fires while the cell still
				// holds the old child, and ChildAdded fires before the new child is stored.
				if (curChild != null)
				{
					curChild.SettableParent = null;
					// Both a move and a visibility change can alter which children are visible, so
					// both events only mark the layout dirty.
					curChild.PositionChanged -= OnArrangeForced;
					curChild.VisibleChanged -= OnArrangeForced;
					InvokeChildRemoved(curChild, col, row);
					_needArrange = true;
					_children[col][row] = null;
				}
				if (value != null)
				{
					value.SettableParent = this;
					value.PositionChanged += OnArrangeForced;
					value.VisibleChanged += OnArrangeForced;
					InvokeChildAdded(value, col, row);
					_needArrange = true;
					_children[col][row] = value;
				}
			}
		}

		private BorderPadding p_borderPadding = new BorderPadding(0, 0, 0, 0);
		[Serial(Optional = true)]
		public BorderPadding BorderPadding
		{
			get
			{
				return p_borderPadding;
			}
			set
			{
				SetBorderPadding(value, PropertyChangedSource.API);
			}
		}

		private ControlPadding p_controlPadding = new ControlPadding(0, 0);
		[Serial(Optional = true)]
		public ControlPadding ControlPadding
		{
			get
			{
				return p_controlPadding;
			}
			set
			{
				SetControlPadding(value, PropertyChangedSource.API);
			}
		}

		private bool p_autoScrollbars;
		[Serial(Optional = true)]
		public bool AutoScrollbars
		{
			get
			{
				return p_autoScrollbars;
			}
			set
			{
				SetAutoScrollbars(value, PropertyChangedSource.API);
			}
		}

		private bool p_useStencil;
		[Serial(Optional = true)]
		public bool UseStencil
		{
			get
			{
				return p_useStencil;
			}
			set
			{
				SetUseStencil(value, PropertyChangedSource.API);
			}
		}

		private bool p_useMouseWheel = true;
		[Serial(Optional = true)]
		public bool UseMouseWheel
		{
			get
			{
				return p_useMouseWheel;
			}
			set
			{
				SetUseMouseWheel(value, PropertyChangedSource.API);
			}
		}

		/// <summary>
		/// No backing field: the value is read from and written to the two scrollbars.
		/// </summary>
		[Serial(Optional = true)]
		public IntVector2D ScrollLoc
		{
			get
			{
				return new IntVector2D(_sbh.Value, _sbv.Value);
			}
			set
			{
				SetScrollLoc(value, PropertyChangedSource.API);
			}
		}

		/// <summary>
		/// Both ranges are 0..0 when a scrollbar is hidden, since ArrangeScrollbars zeroes MinValue
		/// and MaxValue whenever it hides one.
		/// </summary>
		public IntRect ScrollRange { get { return IntRect.FromEdges(_sbh.MinValue, _sbv.MinValue, _sbh.MaxValue, _sbv.MaxValue); } }

		private bool p_autoWidth;
		[Serial(Optional = true)]
		public bool AutoWidth
		{
			get
			{
				return p_autoWidth;
			}
			set
			{
				SetAutoWidth(value, PropertyChangedSource.API);
			}
		}

		private bool p_autoHeight;
		[Serial(Optional = true)]
		public bool AutoHeight
		{
			get
			{
				return p_autoHeight;
			}
			set
			{
				SetAutoHeight(value, PropertyChangedSource.API);
			}
		}

		private IntVector2D p_minSize = IntVector2D.Zero;
		[Serial(Optional = true)]
		public IntVector2D MinSize
		{
			get
			{
				return p_minSize;
			}
			set
			{
				SetMinSize(value, PropertyChangedSource.API);
			}
		}

		/// <summary>
		/// int.MaxValue on both axes means DoAutoSize never clamps down unless this is set.
		/// </summary>
		private IntVector2D p_maxSize = new IntVector2D(int.MaxValue, int.MaxValue);
		[Serial(Optional = true)]
		public IntVector2D MaxSize
		{
			get
			{
				return p_maxSize;
			}
			set
			{
				SetMaxSize(value, PropertyChangedSource.API);
			}
		}

		/// <summary>
		/// IntRect.Zero means DoAutoSize applies no Bounds limit.
		/// </summary>
		private IntRect p_bounds = IntRect.Zero;
		[Serial(Optional = true)]
		public IntRect Bounds
		{
			get
			{
				return p_bounds;
			}
			set
			{
				SetBounds(value, PropertyChangedSource.API);
			}
		}

		private bool p_clipChildren = true;
		[Serial(Optional = true, DefaultValue = true)]
		public bool ClipChildren
		{
			get
			{
				return p_clipChildren;
			}
			set
			{
				SetClipChildren(value, PropertyChangedSource.API);
			}
		}

		/// <summary>
		/// Supplies the scrollbar thickness values that ArrangeScrollbars and DoAutoSize use in
		/// their size arithmetic.
		/// </summary>
		[Serial(Read = false)]
		public Grid.GridSettings Settings { get; private set; }

		/// <summary>
		/// Forwarded from the parent; null while the grid is not attached to one.
		/// </summary>
		GuiMaster IParent.GuiMaster
		{
			get
			{
				if (Parent != null)
				{
					return Parent.GuiMaster;
				}
				return null;
			}
		}
		#endregion // Properties

		#region Constructors
		public Grid()
			: this(Grid.GridSettings.Default)
		{
		}

		/// <summary>
		/// ThrowIfNull runs inside the base-constructor argument, so a null settings object fails
		/// before any base setup happens.
		/// </summary>
		public Grid(Grid.GridSettings settings)
			: base(ThrowIfNull(settings, "settings").ControlSettings)
		{
			VisibleChildren = _visibleChildren.AsReadOnly();

			Settings = settings;

			Static = true;

			// Both scrollbars start hidden; ArrangeScrollbars decides their visibility and ranges
			// on the first Arrange.
			_sbh = new HorizontalScrollbar(settings.HorizontalScrollbarSettings)
			{
				DrawFlags = settings.HorizontalScrollbarDrawFlags,
				Holdable = settings.HorizontalScrollbarHoldable,
				IncrementCount = settings.HorizontalScrollbarIncrementCount,
				Visible = false,
				PaddleShape = ScrollbarPaddleShape.Custom,
			};
			// Any change to a scrollbar value goes to OnScrolled, which recomputes the visible and
			// out-of-view lists.
			_sbh.ValueChanged += OnScrolled;
			((IGui)_sbh).SettableParent = this;
			_sbv = new VerticalScrollbar(settings.VerticalScrollbarSettings)
			{
				DrawFlags = settings.VerticalScrollbarDrawFlags,
				Holdable = settings.VerticalScrollbarHoldable,
				IncrementCount = settings.VerticalScrollbarIncrementCount,
				Visible = false,
				PaddleShape = ScrollbarPaddleShape.Custom,
			};
			_sbv.ValueChanged += OnScrolled;
			((IGui)_sbv).SettableParent = this;

			// Starting dirty makes the first Input or Draw lay the grid out; a later size change
			// marks it dirty again.
			_needArrange = true;
			SizeChanged += OnArrangeForced;

			// The scrollbars are not given a renderer here; they pick up the grid's renderer
			// whenever it changes.
			GuiRendererChanged += OnGuiRendererChanged;
		}
		#endregion // Constructors

		#region Methods
		/// <summary>
		/// Arranging first keeps child positions and the visible list current before base routes
		/// input into UpdateState.
		/// </summary>
		public override void Input(Vector2D scale, float volume)
		{
			Arrange();
			base.Input(scale, volume);
		}

		public override void Draw(Vector2D scale)
		{
			// Same reason as Input: the draw pass reads _visibleChildren and the scrollbar state,
			// so layout must be current.
			Arrange();
			base.Draw(scale);
		}

		public void AddColumn(int width)
		{
			InsertColumn(ColumnCount, width);
		}

		/// <summary>
		/// A null sequence throws before any column is added; the columns are appended in
		/// enumeration order, each raising ColumnAdded.
		/// </summary>
		public void AddColumnRange(IEnumerable<int> widths)
		{
			if (widths == null)
				throw new ArgumentNullException("widths");

			foreach (var width in widths)
			{
				AddColumn(width);
			}
		}

		/// <summary>
		/// index may equal ColumnCount to append. Any larger index makes _colWidths.Insert throw
		/// before anything changes. The new column is filled with RowCount nulls to keep the
		/// storage rectangular.
		/// </summary>
		public virtual void InsertColumn(int index, int width)
		{
			_colWidths.Insert(index, width);
			_children.Insert(index, new List<TChild>(RowCount));
			for (int i = 0; i < RowCount; i++)
			{
				_children[index].Add(null);
			}
			InvokeColumnAdded(index);
			_needArrange = true;
		}

		/// <summary>
		/// Cells are cleared through the indexer so each child is detached and raises ChildRemoved
		/// before ColumnRemoved fires.
		/// </summary>
		public virtual void RemoveColumnAt(int index)
		{
			for (int i = 0; i < RowCount; i++)
			{
				this[index, i] = null;
			}
			_colWidths.RemoveAt(index);
			_children.RemoveAt(index);
			InvokeColumnRemoved(index);
			_needArrange = true;
		}

		public int GetColumnWidth(int col)
		{
			return _colWidths[col];
		}

		/// <summary>
		/// The width is stored without validation and applied on the next Arrange.
		/// </summary>
		public void SetColumnWidth(int col, int width)
		{
			_colWidths[col] = width;
			_needArrange = true;
			InvokeColumnResized(col);
		}

		public void AddRow(int height)
		{
			InsertRow(RowCount, height);
		}

		public void AddRowRange(IEnumerable<int> heights)
		{
			if (heights == null)
				throw new ArgumentNullException("heights");

			foreach (var height in heights)
			{
				AddRow(height);
			}
		}

		/// <summary>
		/// A null is inserted into every column at index so all column lists stay RowCount long.
		/// </summary>
		public virtual void InsertRow(int index, int height)
		{
			_rowHeights.Insert(index, height);
			for (int i = 0; i < ColumnCount; i++)
			{
				_children[i].Insert(index, null);
			}
			InvokeRowAdded(index);
			_needArrange = true;
		}

		/// <summary>
		/// Children are detached first, while the row still exists in every column, and only then
		/// is the row removed from the heights and from each column.
		/// </summary>
		public virtual void RemoveRowAt(int index)
		{
			for (int i = 0; i < ColumnCount; i++)
			{
				this[i, index] = null;
			}
			_rowHeights.RemoveAt(index);
			for (int i = 0; i < ColumnCount; i++)
			{
				_children[i].RemoveAt(index);
			}
			InvokeRowRemoved(index);
			_needArrange = true;
		}

		public int GetRowHeight(int row)
		{
			return _rowHeights[row];
		}

		public void SetRowHeight(int row, int height)
		{
			_rowHeights[row] = height;
			_needArrange = true;
			InvokeRowResized(row);
		}

		/// <summary>
		/// Columns are removed first, which detaches every child. Each row removal then only drops
		/// a height and raises RowRemoved, because no columns remain. Removal runs from the last
		/// index down.
		/// </summary>
		public virtual void Clear()
		{
			while (ColumnCount > 0)
			{
				RemoveColumnAt(ColumnCount - 1);
			}
			while (RowCount > 0)
			{
				RemoveRowAt(RowCount - 1);
			}
		}

		/// <summary>
		/// Unscrolled content coordinates: the origin is the left/top border padding, plus one gap
		/// per preceding column or row, plus the preceding sizes. For example, with
		/// BorderPadding.Left 4, ControlPadding.X 2 and widths [10,20,30], col 2 gives x = 4 + 2*2
		/// + 10 + 20 = 38 and width 30.
		/// </summary>
		public IntRect GetCellPosition(int col, int row)
		{
			int x = BorderPadding.Left + col * ControlPadding.X;
			int y = BorderPadding.Top + row * ControlPadding.Y;
			int width = _colWidths[col];
			int height = _rowHeights[row];
			for (int i = 0; i < col; i++)
			{
				x += _colWidths[i];
			}
			for (int j = 0; j < row; j++)
			{
				y += _rowHeights[j];
			}
			return new IntRect(x, y, width, height);
		}

		/// <summary>
		/// The scroll value is set so the cell's center lands at half of the grid's Position size.
		/// Only the axes whose scrollbar is visible move.
		/// </summary>
		public void CenterOn(int col, int row)
		{
			if (_needArrange)
				Arrange();

			var cellPos = GetCellPosition(col, row);
			var cellCenter = cellPos.Center;
			if (_sbv.Visible)
			{
				_sbv.Value = cellCenter.Y - Position.Height / 2;
			}
			if (_sbh.Visible)
			{
				_sbh.Value = cellCenter.X - Position.Width / 2;
			}
		}

		/// <summary>
		/// The cell's top-left becomes the scroll origin on each axis whose scrollbar is visible.
		/// </summary>
		public void ScrollTo(int col, int row)
		{
			if (_needArrange)
				Arrange();

			var cellPos = GetCellPosition(col, row);
			var cellTopLeft = cellPos.TopLeft;
			if (_sbv.Visible)
			{
				_sbv.Value = cellTopLeft.Y;
			}
			if (_sbh.Visible)
			{
				_sbh.Value = cellTopLeft.X;
			}
		}

		/// <summary>
		/// Works on a copy of Position and applies it with an API source, so PositionChanged-style
		/// listeners see a normal external change.
		/// </summary>
		public void DoAutoSize(bool doWidth, bool doHeight)
		{
			var pos = Position;
			DoAutoSize(ref pos, doWidth, doHeight);
			SetPosition((Rect)pos, PropertyChangedSource.API);
		}

		/// <summary>
		/// Cells receive the client state, which is Normal unless the mouse is inside the client
		/// rect. The scrollbars receive the grid's own state.
		/// </summary>
		InputState IParent.GetClientInputState(IGui child)
		{
			if (child != _sbv && child != _sbh)
				return _clientInputState;
			return InputState;
		}

		/// <summary>
		/// Only cells are shifted, and only on axes with a visible scrollbar; the scrollbars stay
		/// fixed. For example, a vertical value of 50 yields an offset Y of -50.
		/// </summary>
		IntVector2D IParent.GetRelativeChildOffset(IGui child)
		{
			var childOffset = IntVector2D.Zero;
			if (child != _sbv && child != _sbh)
			{
				if (_sbh.Visible)
					childOffset.X -= _sbh.Value;
				if (_sbv.Visible)
					childOffset.Y -= _sbv.Value;
			}
			return childOffset;
		}

		/// <summary>
		/// The grid's absolute inner location plus the scroll offset from GetRelativeChildOffset.
		/// </summary>
		IntVector2D IParent.GetAbsoluteChildOffset(IGui child)
		{
			var thisPos = AbsoluteInnerLocation;
			var relChildOffset = ((IParent)this).GetRelativeChildOffset(child);
			return new IntVector2D(thisPos.X + relChildOffset.X, thisPos.Y + relChildOffset.Y);
		}

		IEnumerable<IGui> IParent.GetChildren()
		{
			return EnumerateChildrenAndScrollbars();
		}

		/// <summary>
		/// Walks in the same order as GetChildren and stops at stop without checking it, so only
		/// children that come before it can return true.
		/// </summary>
		bool IParent.CheckChildReacted(IGui stop)
		{
			foreach (var child in EnumerateChildrenAndScrollbars())
			{
				if (child == stop)
				{
					break;
				}
				if (child.Reacted)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Cells are yielded column-major, skipping empty ones, and the two scrollbars are always
		/// yielded last.
		/// </summary>
		private IEnumerable<IGui> EnumerateChildrenAndScrollbars()
		{
			for (int col = 0; col < this.ColumnCount; col++)
			{
				for (int row = 0; row < this.RowCount; row++)
				{
					if (this[col, row] != null)
						yield return this[col, row];
				}
			}
			yield return _sbh;
			yield return _sbv;
		}
		
		/// <summary>
		/// The absolute inner rect with a visible horizontal bar's strip removed from the bottom
		/// and a visible vertical bar's strip removed from the right, scaled afterwards.
		/// </summary>
		protected IntRect GetClientRect(Vector2D scale)
		{
			var rect = AbsoluteInnerPosition;
			if (_sbh.Visible)
			{
				var sbPos = _sbh.AbsolutePosition;
				rect.Bottom = sbPos.Top;
			}
			if (_sbv.Visible)
			{
				rect.Right = _sbv.AbsolutePosition.Left;
			}
			return Scaling.Scaled(rect, scale);
		}

		protected override Halfling.Geometry.IntRect GetAutoHideZone()
		{
			return GetClientRect(Halfling.Geometry.Vector2D.One);
		}

		InputState _clientInputState;

		/// <summary>
		/// Order matters: base computes the grid's own state, the client state is derived from it,
		/// and only then are the children updated with that client state.
		/// </summary>
		protected override void UpdateState(Vector2D scale, IntRect pos, IntRect innerPos, float volume, out InputState inputState, out bool reacted)
		{
			base.UpdateState(scale, pos, innerPos, volume, out inputState, out reacted);
			UpdateClientState(scale, pos, innerPos, inputState, out _clientInputState);
			UpdateChildren(scale, pos, innerPos, volume, ref reacted);
		}

		/// <summary>
		/// Over and Down pass through only while the mouse is inside the client rect, so hovering a
		/// scrollbar leaves the cells Normal.
		/// </summary>
		protected virtual void UpdateClientState(Vector2D scale, IntRect pos, IntRect innerPos, InputState inputState, out InputState clientInputState)
		{
			if (inputState == InputState.Disabled)
			{
				clientInputState = InputState.Disabled;
			}
			else if (inputState == InputState.Over || inputState == InputState.Down)
			{
				if (GetClientRect(scale).Contains(App.Mouse.Location))
				{
					clientInputState = inputState;
				}
				else
				{
					clientInputState = InputState.Normal;
				}
			}
			else
			{
				clientInputState = InputState.Normal;
			}
		}

		/// <summary>
		/// Visible children receive input from the end of the list backwards, then the two
		/// scrollbars. Each reacted flag is ORed into reacted.
		/// </summary>
		protected virtual void UpdateChildren(Vector2D scale, IntRect pos, IntRect innerPos, float volume, ref bool reacted)
		{
			for (int i = _visibleChildren.Count - 1; i >= 0; i--)
			{
				var child = _visibleChildren[i];
				child.Input(scale, volume);
				reacted = reacted || _visibleChildren[i].Reacted;
			}
			_sbh.Input(scale, volume);
			_sbv.Input(scale, volume);

			// A positive wheel velocity scrolls up or left by IncrementCount, and a negative one
			// scrolls down or right. The vertical bar takes priority; the horizontal bar scrolls
			// only when the vertical bar is hidden.
			if (UseMouseWheel &&
				(InputState == InputState.Over ||
				InputState == InputState.Down))
			{
				if (_sbv.Visible)
				{
					if (App.Mouse.WheelVelocity > 0)
					{
						_sbv.Value -= _sbv.IncrementCount;
						return;
					}
					else if (App.Mouse.WheelVelocity < 0)
					{
						_sbv.Value += _sbv.IncrementCount;
						return;
					}
				}
				else if (_sbh.Visible)
				{
					if (App.Mouse.WheelVelocity > 0)
					{
						_sbh.Value -= _sbh.IncrementCount;
						return;
					}
					else if (App.Mouse.WheelVelocity < 0)
					{
						_sbh.Value += _sbh.IncrementCount;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Base draws the grid's frame, but its center and sprite calls land in the empty overrides
		/// below. DrawChildren draws both itself, inside the client rect.
		/// </summary>
		protected override void Draw(Vector2D scale, IntRect pos, IntRect innerPos)
		{
			base.Draw(scale, pos, innerPos);
			DrawChildren(scale, pos, innerPos);
		}

		protected override void DrawCenter(ISprite sprite, Vector2D scale, IntRect pos)
		{
			// Children will draw this AFTER they draw
		}

		protected override void DrawSprite(ISprite sprite, Vector2D scale, IntRect pos)
		{
			// Children will draw this AFTER they draw
		}

		/// <summary>
		/// Clipping applies only when ClipChildren is on and either a child overhangs or the
		/// stencil is used. The scrollbars are drawn after the unclip, so they are never clipped.
		/// </summary>
		protected virtual void DrawChildren(Vector2D scale, IntRect pos, IntRect innerPos)
		{
			var clientRect = GetClientRect(scale);
			IntRect? oldClip = null;
			if (ClipChildren)
			{
				if (_needsClip || UseStencil)
				{
					oldClip = GuiRenderer.Clip(scale, clientRect, this);
				}
			}

			// Captured before any change so the caller's stencil reference and testing flag can be
			// restored at the end.
			var curStencilRef = App.Renderer.StencilReference;
			var stencilWriting = App.Renderer.StencilWritingEnabled;
			var stencilTesting = App.Renderer.StencilTestingEnabled;

			// With the stencil on, the buffer is cleared to 0 and writing is enabled with
			// reference 1 while the children draw. The grid's background is then drawn after them
			// with testing on. Without the stencil, the background is simply drawn first.
			if (UseStencil)
			{
				App.Renderer.ClearStencilBuffer(0);
				App.Renderer.StencilReference = 1;
				App.Renderer.StencilWritingEnabled = true;
			}
			if (!UseStencil)
			{
				if ((DrawFlags & DrawFlags.Center) != 0)
				{
					base.DrawCenter(GetCurAppearance().Center, scale, clientRect);
				}
				if (GetCurSprite() != null)
				{
					base.DrawSprite(GetCurSprite(), scale, clientRect);
				}
			}

			// Visible kids
			for (int i = 0; i < _visibleChildren.Count; i++)
			{
				var child = _visibleChildren[i];
				child.Draw(scale);
			}

			// Kids out of view
			foreach (var child in _outOfViewChildren)
			{
				child.OutOfView(scale);
			}

			if (UseStencil)
			{
				App.Renderer.StencilWritingEnabled = stencilWriting;
				App.Renderer.StencilTestingEnabled = true;
				if ((DrawFlags & DrawFlags.Center) != 0)
				{
					base.DrawCenter(GetCurAppearance().Center, scale, clientRect);
				}
				if (GetCurSprite() != null)
				{
					base.DrawSprite(GetCurSprite(), scale, clientRect);
				}

				App.Renderer.StencilReference = curStencilRef;
				App.Renderer.StencilTestingEnabled = stencilTesting;
			}

			if (ClipChildren)
			{
				if (_needsClip || UseStencil)
				{
					GuiRenderer.Unclip(oldClip, this);
				}
			}
			_sbh.Draw(scale);
			_sbv.Draw(scale);
		}

		/// <summary>
		/// Every non-null child is notified, including hidden ones, not just those in the
		/// out-of-view list.
		/// </summary>
		protected override void HandleOutOfView(Vector2D scale)
		{
			base.HandleOutOfView(scale);

			foreach (var col in _children)
			{
				foreach (var child in col)
				{
					if (child != null)
						child.OutOfView(scale);
				}
			}
		}

		/// <summary>
		/// Relayout happens only when the grid is dirty or its inner size changed. Scrollbars
		/// depend on the content bounds, and visibility depends on child positions and scroll
		/// offsets, so the call order is fixed. Any PositionChanged raised while children are
		/// positioned sets _needArrange, which the reset below then clears.
		/// </summary>
		protected virtual void Arrange()
		{
			var innerSize = InnerSize;
			if (_needArrange || innerSize != _prevInnerSize)
			{
				ArrangeChildren();
				ArrangeScrollbars();
				FindVisibleChildren(_visibleChildren, _outOfViewChildren, out _needsClip);
				_needArrange = false;

				if (AutoWidth || AutoHeight)
				{
					SetNeedAutoPosition();
				}

				_prevInnerSize = innerSize;
			}
		}

		/// <summary>
		/// Each child's Position is set to its cell rect from GetCellPosition.
		/// </summary>
		protected virtual void ArrangeChildren()
		{
			for (int col = 0; col < ColumnCount; col++)
			{
				for (int row = 0; row < RowCount; row++)
				{
					if (this[col, row] != null)
					{
						var cellPos = GetCellPosition(col, row);
						var child = this[col, row];
						child.Position = cellPos;
					}
				}
			}
		}

		/// <summary>
		/// Total content size. For example, BorderPadding 4 and 4, ControlPadding.X 2 and widths
		/// [10,20,30] give 4 + 4 + 2*2 + 60 = 72.
		/// </summary>
		IntRect GetChildRelativeBounds()
		{
			int width = BorderPadding.Left + BorderPadding.Right + (ColumnCount - 1) * ControlPadding.X;
			for (int col = 0; col < ColumnCount; col++)
			{
				width += _colWidths[col];
			}
			int height = BorderPadding.Top + BorderPadding.Bottom + (RowCount - 1) * ControlPadding.Y;
			for (int row = 0; row < RowCount; row++)
			{
				height += _rowHeights[row];
			}
			return new IntRect(0, 0, width, height);
		}

		/// <summary>
		/// A non-positive inner width or height hides and zeroes both scrollbars.
		/// </summary>
		protected virtual void ArrangeScrollbars()
		{
			if (AutoScrollbars)
			{
				var innerPos = InnerPosition;
				if (innerPos.Width <= 0 || innerPos.Height <= 0)
				{
					_sbh.Visible = false;
					_sbh.MinValue = 0;
					_sbh.MaxValue = 0;
					_sbv.Visible = false;
					_sbv.MinValue = 0;
					_sbv.MaxValue = 0;
					return;
				}

				var relBounds = GetChildRelativeBounds();

				// Each max value is how far the content extends past the inner size; it is
				// negative when the content fits.
				int minHValue = relBounds.Left;
				int maxHValue = relBounds.Right - innerPos.Width;
				int minVValue = relBounds.Top;
				int maxVValue = relBounds.Bottom - innerPos.Height;

				// A horizontal bar also appears when the content fits only by less than the
				// vertical bar's width while vertical overflow exists. For example, with inner
				// 100x100, content 90x150 and bar width 12, maxH = -10 > -12 and maxV = 50, so it
				// is shown. The vertical test mirrors this with the horizontal bar's height.
				if (minHValue < 0 ||
					maxHValue > 0 ||
					(maxVValue > minVValue && maxHValue > -Settings.VerticalScrollbarWidth))
				{
					_sbh.Visible = true;
					_sbh.MinValue = minHValue;
					_sbh.MaxValue = maxHValue;
					_sbh.Position = new IntRect(0, innerPos.Height - Settings.HorizontalScrollbarHeight, innerPos.Width, Settings.HorizontalScrollbarHeight);
				}
				else
				{
					_sbh.Visible = false;
					_sbh.MinValue = 0;
					_sbh.MaxValue = 0;
				}
				if (minVValue < 0 ||
					maxVValue > 0 ||
					(maxHValue > minHValue && maxVValue > -Settings.HorizontalScrollbarHeight))
				{
					_sbv.Visible = true;
					_sbv.MinValue = minVValue;
					_sbv.MaxValue = maxVValue;
					_sbv.Position = new IntRect(innerPos.Width - Settings.VerticalScrollbarWidth, 0, Settings.VerticalScrollbarWidth, innerPos.Height);
				}
				else
				{
					_sbv.Visible = false;
					_sbv.MinValue = 0;
					_sbv.MaxValue = 0;
				}

				// With both bars shown, each range grows by the other bar's thickness and the
				// usable inner size shrinks by it. Each bar's length is also trimmed so the two do
				// not overlap in the corner.
				if (_sbh.Visible && _sbv.Visible)
				{
					_sbh.MaxValue += Settings.VerticalScrollbarWidth;
					_sbv.MaxValue += Settings.HorizontalScrollbarHeight;
					innerPos.Width -= Settings.VerticalScrollbarWidth;
					innerPos.Height -= Settings.HorizontalScrollbarHeight;

					// Remove space of vert sb for horiz sb
					_sbh.Position = new IntRect(_sbh.Position.X, _sbh.Position.Y, _sbh.Position.Width - Settings.VerticalScrollbarWidth, _sbh.Position.Height);
					// Remove space of horiz sb for vert sb
					_sbv.Position = new IntRect(_sbv.Position.X, _sbv.Position.Y, _sbv.Position.Width, _sbv.Position.Height - Settings.HorizontalScrollbarHeight);
				}

				// The paddle length is the visible fraction of the content times the paddle area.
				// For example, inner 88 over content 90 yields about 98% of the area.
				if (_sbh.Visible)
				{
					_sbh.PaddleSize = (int)(innerPos.Width / (float)relBounds.Width * _sbh.PaddleArea.Width);
				}
				if (_sbv.Visible)
				{
					_sbv.PaddleSize = (int)(innerPos.Height / (float)relBounds.Height * _sbv.PaddleArea.Height);
				}
			}
			else
			{
				_sbh.Visible = false;
				_sbv.Visible = false;
				_sbh.MinValue = 0;
				_sbh.MaxValue = 0;
				_sbv.MinValue = 0;
				_sbv.MaxValue = 0;
			}
		}

		/// <summary>
		/// Auto-sizing runs only while the grid has a parent; otherwise pos is left unchanged.
		/// </summary>
		protected override void AutoPosition(ref IntRect pos)
		{
			if (AutoWidth || AutoHeight)
			{
				if (Parent != null)
				{
					DoAutoSize(ref pos, AutoWidth, AutoHeight);
				}
			}
		}

		/// <summary>
		/// Arranging first makes scrollbar visibility current, because a visible bar adds its
		/// thickness. MinSize is applied before MaxSize, so MaxSize wins when they conflict. A
		/// non-zero Bounds then caps the right or bottom edge. For example, content 72 plus borders
		/// 2 and 2 plus a 12-wide vertical bar gives 88, and a MinSize.X of 100 raises it to 100.
		/// </summary>
		protected virtual void DoAutoSize(ref IntRect pos, bool doWidth, bool doHeight)
		{
			Arrange();
			var boundingRect = GetChildRelativeBounds();

			if (doWidth)
			{
				pos.Width = boundingRect.Width + GetBorderSizeLeft(1.0f) + GetBorderSizeRight(1.0f);
				if (_sbv.Visible)
					pos.Width += Settings.VerticalScrollbarWidth;

				if (pos.Width < MinSize.X)
					pos.Width = MinSize.X;
				if (pos.Width > MaxSize.X)
					pos.Width = MaxSize.X;

				if (Bounds != IntRect.Zero)
				{
					if (pos.Right > Bounds.Right)
					{
						pos.Right = Bounds.Right;
					}
				}
			}

			if (doHeight)
			{
				pos.Height = boundingRect.Height + GetBorderSizeTop(1.0f) + GetBorderSizeBottom(1.0f);
				if (_sbh.Visible)
					pos.Height += Settings.HorizontalScrollbarHeight;

				if (pos.Height < MinSize.Y)
					pos.Height = MinSize.Y;
				if (pos.Height > MaxSize.Y)
					pos.Height = MaxSize.Y;

				if (Bounds != IntRect.Zero)
				{
					if (pos.Bottom > Bounds.Bottom)
					{
						pos.Bottom = Bounds.Bottom;
					}
				}
			}
		}

		/// <summary>
		/// Uses absolute positions, so the result depends on the current scroll offsets. Hidden
		/// children end up in neither list. needsClip becomes true once any visible child is not
		/// fully inside the inner rect.
		/// </summary>
		protected virtual void FindVisibleChildren(IList<TChild> visibleChildren, IList<TChild> outOfViewChildren, out bool needsClip)
		{
			var rect = AbsoluteInnerPosition;
			visibleChildren.Clear();
			outOfViewChildren.Clear();
			needsClip = false;

			for (int col = 0; col < ColumnCount; col++)
			{
				for (int row = 0; row < RowCount; row++)
				{
					var child = this[col, row];
					if (child != null && child.Visible)
					{
						var childPos = child.AbsolutePosition;

						if (childPos.IntersectsWith(rect))
						{
							visibleChildren.Add(child);

							if (!needsClip && !rect.Contains(childPos))
								needsClip = true;
						}
						else
						{
							outOfViewChildren.Add(child);
						}
					}
				}
			}
		}

		void OnArrangeForced(object sender, EventArgs e)
		{
			OnArrangeForced();
		}

		/// <summary>
		/// Only marks the grid dirty; the layout itself waits for the next Arrange.
		/// </summary>
		protected void OnArrangeForced()
		{
			_needArrange = true;
		}

		/// <summary>
		/// The scrollbars always follow the grid's renderer.
		/// </summary>
		private void OnGuiRendererChanged(object sender, PropertyChangedEventArgs e)
		{
			_sbh.GuiRenderer = GuiRenderer;
			_sbv.GuiRenderer = GuiRenderer;
		}

		private void OnScrolled(object sender, PropertyChangedEventArgs e)
		{
			OnScrolled(e.Source);
		}

		/// <summary>
		/// Scrolling only shifts offsets, so the visible lists are rebuilt without a full Arrange.
		/// A None source suppresses ScrollLocChanged.
		/// </summary>
		protected virtual void OnScrolled(PropertyChangedSource source)
		{
			FindVisibleChildren(_visibleChildren, _outOfViewChildren, out _needsClip);
			if (source != PropertyChangedSource.None)
				InvokeScrollLocChanged(source);
		}

		/// <summary>
		/// Each invoker checks the event for subscribers and raises it with freshly built args.
		/// </summary>
		private void InvokeChildAdded(TChild child, int col, int row)
		{
			if (ChildAdded != null)
				ChildAdded(this, new GridChildEventArgs<TChild>(child, col, row));
		}

		private void InvokeChildRemoved(TChild child, int col, int row)
		{
			if (ChildRemoved != null)
				ChildRemoved(this, new GridChildEventArgs<TChild>(child, col, row));
		}

		private void InvokeColumnAdded(int col)
		{
			if (ColumnAdded != null)
				ColumnAdded(this, new GridColumnEventArgs(col));
		}

		private void InvokeColumnRemoved(int col)
		{
			if (ColumnRemoved != null)
				ColumnRemoved(this, new GridColumnEventArgs(col));
		}

		private void InvokeColumnResized(int col)
		{
			if (ColumnResized != null)
				ColumnResized(this, new GridColumnEventArgs(col));
		}

		private void InvokeRowAdded(int row)
		{
			if (RowAdded != null)
				RowAdded(this, new GridRowEventArgs(row));
		}

		private void InvokeRowRemoved(int row)
		{
			if (RowRemoved != null)
				RowRemoved(this, new GridRowEventArgs(row));
		}

		private void InvokeRowResized(int row)
		{
			if (RowResized != null)
				RowResized(this, new GridRowEventArgs(row));
		}

		private void InvokeBorderPaddingChanged(PropertyChangedSource source)
		{
			if (BorderPaddingChanged != null)
				BorderPaddingChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeControlPaddingChange(PropertyChangedSource source)
		{
			if (ControlPaddingChanged != null)
				ControlPaddingChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeAutoScrollbarsChanged(PropertyChangedSource source)
		{
			if (AutoScrollbarsChanged != null)
				AutoScrollbarsChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeUseStencilChanged(PropertyChangedSource source)
		{
			if (UseStencilChanged != null)
				UseStencilChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeUseMouseWheelChanged(PropertyChangedSource source)
		{
			if (UseMouseWheelChanged != null)
				UseMouseWheelChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeScrollLocChanged(PropertyChangedSource source)
		{
			if (ScrollLocChanged != null)
				ScrollLocChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeAutoWidthChanged(PropertyChangedSource source)
		{
			if (AutoWidthChanged != null)
				AutoWidthChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeAutoHeightChanged(PropertyChangedSource source)
		{
			if (AutoHeightChanged != null)
				AutoHeightChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeMinSizeChanged(PropertyChangedSource source)
		{
			if (MinSizeChanged != null)
				MinSizeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeMaxSizeChanged(PropertyChangedSource source)
		{
			if (MaxSizeChanged != null)
				MaxSizeChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeBoundsChanged(PropertyChangedSource source)
		{
			if (BoundsChanged != null)
				BoundsChanged(this, new PropertyChangedEventArgs(source));
		}

		private void InvokeClipChildrenChanged(PropertyChangedSource source)
		{
			if (ClipChildrenChanged != null)
				ClipChildrenChanged(this, new PropertyChangedEventArgs(source));
		}

		/// <summary>
		/// This setter and the ones below store the value first and act only when it actually
		/// changed. The padding and AutoScrollbars setters mark the grid dirty because they change
		/// layout.
		/// </summary>
		protected void SetBorderPadding(BorderPadding value, PropertyChangedSource source)
		{
			var oldBorderPadding = p_borderPadding;
			p_borderPadding = value;
			if (oldBorderPadding != p_borderPadding)
			{
				InvokeBorderPaddingChanged(source);
				_needArrange = true;
			}
		}

		protected void SetControlPadding(ControlPadding value, PropertyChangedSource source)
		{
			var oldControlPadding = p_controlPadding;
			p_controlPadding = value;
			if (oldControlPadding != p_controlPadding)
			{
				InvokeControlPaddingChange(source);
				_needArrange = true;
			}
		}

		protected void SetAutoScrollbars(bool value, PropertyChangedSource source)
		{
			var oldAutoScrollbars = p_autoScrollbars;
			p_autoScrollbars = value;
			if (oldAutoScrollbars != p_autoScrollbars)
			{
				InvokeAutoScrollbarsChanged(source);
				_needArrange = true;
			}
		}

		/// <summary>
		/// Neither this setter nor SetUseMouseWheel marks the grid dirty; both values are read
		/// fresh during draw and input.
		/// </summary>
		protected void SetUseStencil(bool value, PropertyChangedSource source)
		{
			var oldUseStencil = p_useStencil;
			p_useStencil = value;
			if (oldUseStencil != p_useStencil)
			{
				InvokeUseStencilChanged(source);
			}
		}

		protected void SetUseMouseWheel(bool value, PropertyChangedSource source)
		{
			var oldUseMouseWheel = p_useMouseWheel;
			p_useMouseWheel = value;
			if (oldUseMouseWheel != p_useMouseWheel)
			{
				InvokeUseMouseWheelChanged(source);
			}
		}

		/// <summary>
		/// Each scrollbar assignment can trigger OnScrolled. The old and new locations are compared
		/// only after both axes are set.
		/// </summary>
		protected void SetScrollLoc(IntVector2D value, PropertyChangedSource source)
		{
			var oldScrollLoc = ScrollLoc;
			_sbh.Value = value.X;
			_sbv.Value = value.Y;
			if (oldScrollLoc != ScrollLoc)
			{
				InvokeScrollLocChanged(source);
			}
		}

		/// <summary>
		/// Only turning auto-width on requests an auto position; turning it off leaves the current
		/// width as it is.
		/// </summary>
		protected void SetAutoWidth(bool value, PropertyChangedSource source)
		{
			var oldAutoWidth = p_autoWidth;
			p_autoWidth = value;
			if (oldAutoWidth != p_autoWidth)
			{
				InvokeAutoWidthChanged(source);
				if (p_autoWidth)
				{
					SetNeedAutoPosition();
				}
			}
		}

		protected void SetAutoHeight(bool value, PropertyChangedSource source)
		{
			var oldAutoHeight = p_autoHeight;
			p_autoHeight = value;
			if (oldAutoHeight != p_autoHeight)
			{
				InvokeAutoHeightChanged(source);
				if (p_autoHeight)
				{
					SetNeedAutoPosition();
				}
			}
		}

		/// <summary>
		/// The IAutoSizeable members route through the same setters with an Auto source, so
		/// listeners can tell layout-driven changes from API ones.
		/// </summary>
		IntVector2D IAutoSizeable.MinSize
		{
			get
			{
				return p_minSize;
			}
			set
			{
				SetMinSize(value, PropertyChangedSource.Auto);
			}
		}

		/// <summary>
		/// MinSize, MaxSize and Bounds changes request auto positioning only while AutoWidth or
		/// AutoHeight is on, since only DoAutoSize reads them.
		/// </summary>
		protected void SetMinSize(IntVector2D value, PropertyChangedSource source)
		{
			var oldMinSize = p_minSize;
			p_minSize = value;
			if (oldMinSize != p_minSize)
			{
				InvokeMinSizeChanged(source);
				if (AutoWidth || AutoHeight)
				{
					SetNeedAutoPosition();
				}
			}
		}

		IntVector2D IAutoSizeable.MaxSize
		{
			get
			{
				return p_maxSize;
			}
			set
			{
				SetMaxSize(value, PropertyChangedSource.Auto);
			}
		}

		protected void SetMaxSize(IntVector2D value, PropertyChangedSource source)
		{
			var oldMaxSize = p_maxSize;
			p_maxSize = value;
			if (oldMaxSize != p_maxSize)
			{
				InvokeMaxSizeChanged(source);
				if (AutoWidth || AutoHeight)
				{
					SetNeedAutoPosition();
				}
			}
		}

		IntRect IAutoSizeable.Bounds
		{
			get
			{
				return p_bounds;
			}
			set
			{
				SetBounds(value, PropertyChangedSource.Auto);
			}
		}

		protected void SetBounds(IntRect value, PropertyChangedSource source)
		{
			var oldBounds = p_bounds;
			p_bounds = value;
			if (oldBounds != p_bounds)
			{
				InvokeBoundsChanged(source);
				if (AutoWidth || AutoHeight)
				{
					SetNeedAutoPosition();
				}
			}
		}

		/// <summary>
		/// ClipChildren is read on every DrawChildren call, so no relayout is needed when it
		/// changes.
		/// </summary>
		protected void SetClipChildren(bool value, PropertyChangedSource source)
		{
			var oldClip = p_clipChildren;
			p_clipChildren = value;
			if (oldClip != p_clipChildren)
			{
				InvokeClipChildrenChanged(source);
			}
		}
		#endregion // Methods
	}
}
