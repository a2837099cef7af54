/*
 * Builds a horizontal menu strip whose children are laid out inside its nine-slice and whose
 * desired size adds the nine-slice's to the children's. Categories are added as children, and
 * quick categories also attach a manager to the category's menu box that runs the given callback.
 * The lazily built Default docks to the top at height 24 and stretches categories left to right,
 * culling and clipping them.
 */
namespace Halfling.Gui
{
	using Quick.Components;
	using Components.AutoSizing;
	using Components.Children;
	using Components.Text;
	using Geometry;

	public partial class MenuBar : StaticWidget
	{
		// PROPERTIES =========================================================
		#region Properties

		public static new MenuBar Default
		{
			get
			{
				if (p_default == null)
				{
					// Built from null so the constructor does not copy from Default while it is
					// still being created.
					p_default = new MenuBar(null);
					p_default.CopySettingsFrom(StaticWidget.Default);

					p_default.DockMode = DockMode.Top;
					p_default.Height = 24;

					p_default.NineSlice.Flags = NineSliceFlags.Center;

					p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight;
					p_default.Children.CullChildren = true;
					p_default.Children.ClipChildren = true;
				}

				return p_default;
			}
			set { p_default = value; }
		}

		#endregion

		// CONSTRUCTOR ========================================================
		#region Constructor

		public MenuBar(MenuBar copySettingsFrom)
			: base(null)
		{
			// Children must exist before the auto-size provider below and the settings copy, which
			// both use them.
			Children = new WidgetLayoutChildren<Widget>(this.NineSlice);
			this.Components.Add(Children);

			AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
				DesiredSizeMultiOperation.Add,
				NineSlice,
				Children);

			if (copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);
		}

		public MenuBar()
			: this(MenuBar.Default)
		{
		}

		#endregion

		// METHODS ============================================================
		#region Methods

		public void CopySettingsFrom(MenuBar other)
		{
			if (other == null)
				throw new System.ArgumentNullException("other");

			this.DoCopySettingsFrom(
				base.CopySettingsFrom,
				other,
				delegate
				{
					this.Children.CopySettingsFrom(other.Children);
				});
		}


		public MenuCategory AddCategory(string name)
		{
			MenuCategory category = new MenuCategory();
			category.Text = name;
			// The category is added before being returned, so callers only fill in its contents.
			Children.Add(category);

			return category;
		}

		public MenuCategory AddCategory(ITextProvider name)
		{
			MenuCategory category = new MenuCategory();
			category.TextProvider = name;
			Children.Add(category);

			return category;
		}

		/// <summary>
		/// Returns nothing, so the category's contents come from the callback given to the manager.
		/// </summary>
		public void AddQuickCategory(string name, QuickGuiCallback onQuickGui)
		{
			MenuCategory category = AddCategory(name);

			QuickWidgetManager manager = new QuickWidgetManager(onQuickGui, category.MenuBox);
			category.MenuBox.Components.Add(manager);
		}

		public void AddQuickCategory(ITextProvider name, QuickGuiCallback onQuickGui)
		{
			MenuCategory category = AddCategory(name);

			QuickWidgetManager manager = new QuickWidgetManager(onQuickGui, category.MenuBox);
			category.MenuBox.Components.Add(manager);
		}

		#endregion
	}
}
