using Halfling.Geometry;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Layout;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;
using System;

namespace Halfling.Gui
{
    /// <summary>
    /// A box that stores tabs that can be clicked to preview other widgets.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class TabBox : TabBox<ScrollBox>
    {
        /// <summary>
        /// The default settings.
        /// </summary>
        public new static TabBox Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new TabBox(null);
                    p_default.CopySettingsFrom<Widget, Widget>(LayoutBox.Default);
                    p_default.Children.BorderPadding = new Borders(2.0f);
                    p_default.TabsListBox.DockMode = DockMode.Top;
                    p_default.TabsListBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.TabsListBox.NineSlice.Flags = NineSliceFlags.None;
                    p_default.TabsListBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
                    p_default.TabsListBox.Children.WidgetPadding = new Vector2D(2.0f, 2.0f);
                    p_default.TabsListBox.Children.BorderPadding = new Borders(2.0f);
                    p_default.TabsListBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
                    p_default.TabsListBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
                    p_default.TabsListBox.HorizontalScrollBar.SelfActive = false;
                    p_default.TabsListBox.VerticalScrollBar.SelfActive = false;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }
        /// <summary>
        /// Gets the default tab button.
        /// </summary>
        public static ListItem DefaultTabButton
        {
            get
            {
                if (p_defaultTabButton == null)
                {
                    p_defaultTabButton = new ListItem();
                    p_defaultTabButton.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
                    p_defaultTabButton.AutoSize.WidthPadding = 10.0f;
                    p_defaultTabButton.StateNormalNineSlice.Flags = ~NineSliceFlags.Bottom;
                    p_defaultTabButton.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
                    p_defaultTabButton.StatePressedNineSlice.Flags = NineSliceFlags.All;
                    p_defaultTabButton.StateDisabledNineSlice.Flags = NineSliceFlags.All;
                    p_defaultTabButton.SelectedNineSlice.CopySettingsFrom(p_defaultTabButton.StatePressedNineSlice);
                    p_defaultTabButton.SelectedNineSlice.Flags = NineSliceFlags.Left | NineSliceFlags.Top | NineSliceFlags.Right;
                    p_defaultTabButton.StateNormalTextRenderer.HAlignment = Graphics.Text.HAlignment.Center;
                    p_defaultTabButton.StateHighlightedTextRenderer.HAlignment = Graphics.Text.HAlignment.Center;
                    p_defaultTabButton.StatePressedTextRenderer.HAlignment = Graphics.Text.HAlignment.Center;
                    p_defaultTabButton.StateDisabledTextRenderer.HAlignment = Graphics.Text.HAlignment.Center;
                }
                return p_defaultTabButton;
            }
            set
            {
                p_defaultTabButton = value;
            }
        }
        /// <summary>
        /// Gets the default page box.
        /// </summary>
        public static ScrollBox DefaultPageBox
        {
            get
            {
                if (p_defaultPageBox == null)
                {
                    p_defaultPageBox = new ScrollBox();
                    p_defaultPageBox.PercentileRect = new Rect(0.0f, 0.0f, 100.0f, 100.0f);
                    p_defaultPageBox.NineSlice.Flags = NineSliceFlags.None;
                    p_defaultPageBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
                    p_defaultPageBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
                    p_defaultPageBox.HorizontalScrollBar.SelfActive = false;
                    p_defaultPageBox.VerticalScrollBar.SelfActive = false;
                }
                return p_defaultPageBox;
            }
            set
            {
                p_defaultPageBox = value;
            }
        }

        /// <summary>
        /// Constructor that copies another tab box's settings.
        /// </summary>
        /// <param name="copySettingsFrom">The other tab box.</param>
        public TabBox(TabBox copySettingsFrom) : base(copySettingsFrom)
        {
            
        }

        /// <summary>
        /// Constructor that by default copies the default's settings.
        /// </summary>
        public TabBox() : base(Default)
        {
        }

        /// <summary>
        /// Adds a new tab to the tab box.
        /// </summary>
        /// <param name="tabText">The text for the button.</param>
        /// <param name="tabButtonSettings">Settings for the button.</param>
        /// <param name="pageBoxSettings">Settings for the page.</param>
        /// <returns>The page box.</returns>
        public ScrollBox AddTab(string tabText, ListItem tabButtonSettings = null, ScrollBox pageBoxSettings = null)
        {
            ListItem tabButton;
            return AddTab(tabText, out tabButton, tabButtonSettings, pageBoxSettings);
        }

        /// <summary>
        /// Adds a new tab to the tab box.
        /// </summary>
        /// <param name="tabText">The text provider for the button.</param>
        /// <param name="tabButtonSettings">Settings for the button.</param>
        /// <param name="pageBoxSettings">Settings for the page.</param>
        /// <returns>The page box.</returns>
        public ScrollBox AddTab(ITextProvider tabText, ListItem tabButtonSettings = null, ScrollBox pageBoxSettings = null)
        {
            ListItem tabButton;
            return AddTab(tabText, out tabButton, tabButtonSettings, pageBoxSettings);
        }

        /// <summary>
        /// Adds a new tab to the tab box.
        /// </summary>
        /// <param name="tabText">The text for the button.</param>
        /// <param name="tabButton">The resulting tab button.</param>
        /// <param name="tabButtonSettings">Settings for the button.</param>
        /// <param name="pageBoxSettings">Settings for the page.</param>
        /// <returns>The page box.</returns>
        public ScrollBox AddTab(string tabText, out ListItem tabButton, ListItem tabButtonSettings = null, ScrollBox pageBoxSettings = null)
        {
            var pageBox = new ScrollBox(pageBoxSettings ?? DefaultPageBox);
            AddTab(tabText, pageBox, out tabButton, tabButtonSettings);
            return pageBox;
        }

        /// <summary>
        /// Adds a new tab to the tab box.
        /// </summary>
        /// <param name="tabText">The text provider for the button.</param>
        /// <param name="tabButton">The resulting tab button.</param>
        /// <param name="tabButtonSettings">Settings for the button.</param>
        /// <param name="pageBoxSettings">Settings for the page.</param>
        /// <returns>The page box.</returns>
        public ScrollBox AddTab(ITextProvider tabText, out ListItem tabButton, ListItem tabButtonSettings = null, ScrollBox pageBoxSettings = null)
        {
            var pageBox = new ScrollBox(pageBoxSettings ?? DefaultPageBox);
            AddTab(tabText, pageBox, out tabButton, tabButtonSettings);
            return pageBox;
        }
    }
}
