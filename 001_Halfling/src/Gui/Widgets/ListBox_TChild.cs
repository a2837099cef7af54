/*
 * Provides a scrolling list whose children share one selection manager owned by the list. Child
 * add and remove events attach or detach that manager, and SelectedWidget reads or replaces the
 * selection through it. New lists copy their settings from a lazily built static Default, which
 * itself starts from the scroll box default.
 */
namespace Halfling.Gui
{
	using Components.Children;
	using Components.Selection;
	using Halfling.Geometry;
	using System;
	using System.Linq;

	public partial class ListBox<TChild> : ScrollBox<TChild> where TChild : Widget, ISelectableWidget
	{
		// PROPERTIES =========================================================
		#region Properties

		public static ListBox<TChild> Default
		{
			get
			{
				// The default is built with a null source, since the parameterless constructor
				// reads Default and would otherwise recurse back into this getter.
				if (p_default == null)
				{
					p_default = new ListBox<TChild>(null);
					p_default.CopySettingsFrom(ScrollBox<TChild>.Default);

					p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;

					p_default.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
					p_default.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;

					p_default.SelectionManager.MaxSelectedMode = MaxSelectedMode.DeselectPrevious;
				}
				
				return p_default;
			}

			set { p_default = value; }
		}

		public TChild SelectedWidget
		{
			get
			{
				if (SelectionManager.SelectedCount == 0)
					return null;

				if (SelectionManager.SelectedCount == 1)
					return (TChild)SelectionManager.First();

				throw new InvalidOperationException("Multiple widgets are selected.");
			}
			set
			{
				if (value != null)
				{
					SelectionManager.SetSelectedWidget(value);
				}
				else
				{
					SelectionManager.ClearSelected();
				}
			}
		}

		#endregion

		// CONSTRUCTOR ========================================================
		#region Constructor

		public ListBox(ListBox<TChild> copySettingsFrom)
			: base(null)
		{
			// Created before copying settings because the copy step writes into this manager.
			SelectionManager = new SelectionManager();

			if (copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);

			Children.ChildAdded += OnChildAdded;
			Children.ChildRemoved += OnChildRemoved;
		}

		public ListBox()
			: this(ListBox<TChild>.Default)
		{
		}

		#endregion

		// METHODS ============================================================
		#region Methods

		public void CopySettingsFrom(ListBox<TChild> other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// The delegate copies the selection settings alongside the base scroll box copy done
			// by the helper.
			this.DoCopySettingsFrom(
				base.CopySettingsFrom,
				other,
				delegate
				{
					SelectionManager.CopySettingsFrom(other.SelectionManager);
				});
		}

		// INTERFACE IMPLEMENTATIONS: IHasListBox -----------------------------

		ListBox<TChild> IHasListBox.GetListBox()
		{
			return this;
		}

		#endregion

		// EVENT HANDLERS =====================================================
		#region Event Handlers

		private void OnChildAdded(object sender, ChildEventArgs<TChild> e)
		{
			// Each added child reports its selection into the list's shared manager.
			e.Child.SelectionManager = SelectionManager;
		}

		private void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
		{
			// Deselecting before clearing the child's manager keeps a removed child from staying
			// in the list's selection.
			SelectionManager.DeselectWidget(e.Child);
			e.Child.SelectionManager = null;
		}

		#endregion
	}
}
