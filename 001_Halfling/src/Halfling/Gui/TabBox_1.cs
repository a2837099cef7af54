using Halfling.Geometry;
using Halfling.Gui.Components.Layout;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;
using System;
using System.Linq;

namespace Halfling.Gui
{
    /// <summary>
    /// A box that stores tabs that can be clicked to preview other widgets.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class TabBox<TPage> : LayoutBox<TPage, Widget> where TPage : Widget
    {
        /// <summary>
        /// Constructor that copies another tab box's settings.
        /// </summary>
        /// <param name="copySettingsFrom">The other tab box.</param>
        public TabBox(TabBox<TPage> copySettingsFrom)
        {
            TabsListBox = new ListBox(null);
            DockedChildren.Add(TabsListBox);

            if (copySettingsFrom != null)
                CopySettingsFrom<TPage, Widget>(copySettingsFrom);
        }

        /// <summary>
        /// Constructor that copies another tab box's settings.
        /// </summary>
        /// <param name="copySettingsFrom">The other tab box.</param>
        public TabBox(TabBox copySettingsFrom) : this((TabBox<TPage>)null)
        {
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// Constructor that by default copies the default's settings.
        /// </summary>
        public TabBox() : this(TabBox.Default)
        {
        }

        /// <summary>
        /// Copies settings from another widget into this widget. This is a dangerous operation for when the widget
        /// has not been created yet, and should be event subscriptions, widget components,
        /// and children widgets.
        /// </summary>
        /// <param name="other">The widget to copy the settings from.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if other is null.
        /// </exception>
        public void CopySettingsFrom(TabBox other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            DoCopySettingsFrom<TabBox>(CopySettingsFrom<ScrollBox, Widget>, other, () =>
            {
                TabsListBox.CopySettingsFrom<SelectableButton>(other.TabsListBox);
            });
        }

        /// <summary>
        /// Adds a tab to the box.
        /// </summary>
        /// <param name="tabText">The text to display above the tab button.</param>
        /// <param name="pageBox">The page box for this tab.</param>
        /// <param name="tabButtonSettings">Settings for the tab button.</param>
        public void AddTab(string tabText, TPage pageBox, ListItem tabButtonSettings = null)
        {
            ListItem tabButton;
            AddTab(tabText, pageBox, out tabButton, tabButtonSettings);
        }

        /// <summary>
        /// Adds a tab to the box.
        /// </summary>
        /// <param name="tabText">The text provider with the text to display above the tab button.</param>
        /// <param name="pageBox">The page box for this tab.</param>
        /// <param name="tabButtonSettings">Settings for the tab button.</param>
        public void AddTab(ITextProvider tabText, TPage pageBox, ListItem tabButtonSettings = null)
        {
            ListItem tabButton;
            AddTab(tabText, pageBox, out tabButton, tabButtonSettings);
        }

        /// <summary>
        /// Adds a tab to the box.
        /// </summary>
        /// <param name="tabText">The text to display above the tab button.</param>
        /// <param name="pageBox">The page box for this tab.</param>
        /// <param name="tabButton">Gets the resulting tab button.</param>
        /// <param name="tabButtonSettings">Settings for the tab button.</param>
        public void AddTab(string tabText, TPage pageBox, out ListItem tabButton, ListItem tabButtonSettings = null)
        {
            tabButton = new ListItem(tabButtonSettings ?? TabBox.DefaultTabButton);
            tabButton.Text = tabText;
            TabsListBox.AddChild(tabButton);
            if (TabsListBox.SelectedWidget == null)
                TabsListBox.SelectedWidget = tabButton;
            AddChild(pageBox);
            tabButton.ComponentToggles[pageBox] = new SelectionStateToggle(tabButton.SelectionController, true);
        }

        /// <summary>
        /// Adds a tab to the box.
        /// </summary>
        /// <param name="tabText">The text provider with the text to display above the tab button.</param>
        /// <param name="pageBox">The page box for this tab.</param>
        /// <param name="tabButton">Gets the resulting tab button.</param>
        /// <param name="tabButtonSettings">Settings for the tab button.</param>
        public void AddTab(ITextProvider tabText, TPage pageBox, out ListItem tabButton, ListItem tabButtonSettings = null)
        {
            tabButton = new ListItem(tabButtonSettings ?? TabBox.DefaultTabButton);
            tabButton.TextProvider = tabText;
            TabsListBox.AddChild(tabButton);
            if (TabsListBox.SelectedWidget == null)
                TabsListBox.SelectedWidget = tabButton;
            AddChild(pageBox);
            tabButton.ComponentToggles[pageBox] = new SelectionStateToggle(tabButton.SelectionController, true);
        }
    }
}
