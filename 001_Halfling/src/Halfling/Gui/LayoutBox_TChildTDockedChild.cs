/*
 * A generic layout container that places docked children within the nine-slice area and lays out
 * regular children within the docked-children component. Auto-sizing combines the desired sizes of
 * all three using the Add operation. A shared Default instance is built on first read and serves
 * as the settings template for the parameterless constructor.
 */
namespace Halfling.Gui
{
	using Components.AutoSizing;
	using Components.Children;
	using Halfling.Geometry;
	using System;

	public partial class LayoutBox<TChild, TDockedChild> : StaticWidget
		where TChild : Widget
		where TDockedChild : Widget
	{
		// PROPERTIES =========================================================
		#region Properties

		// DEFAULT ------------------------------------------------------------

		public static LayoutBox<TChild, TDockedChild> Default
		{
			get
			{
				if (p_default == null)
				{
					// Passing null skips settings copying, because the parameterless constructor
					// would read Default again here and recurse.
					p_default = new LayoutBox<TChild, TDockedChild>(null);
					p_default.CopySettingsFrom(StaticWidget.Default);

					p_default.DockedChildren.CullChildren = true;
					p_default.DockedChildren.ClipChildren = true;

					p_default.Children.CullChildren = true;
					p_default.Children.ClipChildren = true;
				}

				return p_default;
			}

			// Assigning null makes the next read rebuild the default.
			set { p_default = value; }
		}

		#endregion

		// CONSTRUCTOR ========================================================
		#region Constructor

		public LayoutBox(LayoutBox<TChild, TDockedChild> copySettingsFrom)
			: base(null)
		{
			DockedChildren = new WidgetDockedChildren<TDockedChild>(this.NineSlice);
			this.Components.Add(DockedChildren);

			// The layout children are built from DockedChildren, so DockedChildren must be created
			// first.
			Children = new WidgetLayoutChildren<TChild>(DockedChildren);
			this.Components.Add(Children);

			AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
				DesiredSizeMultiOperation.Add,
				NineSlice,
				DockedChildren,
				Children);

			if (copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);
		}

		public LayoutBox()
			: this(LayoutBox<TChild, TDockedChild>.Default)
		{
		}

		#endregion

		// METHODS ============================================================
		#region Methods

		public void CopySettingsFrom(LayoutBox<TChild, TDockedChild> other)
		{
			// A null source is rejected rather than leaving the box half copied.
			if (other == null)
				throw new ArgumentNullException("other");

			this.DoCopySettingsFrom(
				base.CopySettingsFrom,
				other,
				delegate
				{
					// Both child collections take their settings from other, alongside the base
					// widget settings.
					this.DockedChildren.CopySettingsFrom(other.DockedChildren);
					this.Children.CopySettingsFrom(other.Children);
				});
		}

		// CHILDREN -----------------------------------------------------------

		public void AddChild(TChild child)
		{
			Children.Add(child);
		}

		#endregion
	}
}
