/*
 * Builds a tabbed container: a docked list box holds one ListItem per tab, and each tab's page is
 * added as a child of the box. Each tab button is tied to its page through a selection-state
 * toggle. Adding a tab to an empty list selects it, so the first tab starts out selected.
 */
using System;
using Halfling.Serialization;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Layout;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.NineSlicing;
using Halfling.Gui.Components.FrameComputers;
using Halfling.Gui.Components.Text;

namespace Halfling.Gui
{
    /// <summary>
    /// A simple widget that provides tabbed interfaces; each tab provides one TPage widget.<para/>
    /// Each tab is implemented as a button under the TabsListBox.
    /// </summary>
    [ReflectiveSerialization(Explicit=true)]
    public partial class TabBox<TPage> : LayoutBox<TPage, Widget> where TPage : Widget
    {
        
        public TabBox(TabBox<TPage> copySettingsFrom)
        :base(null)
        {
            // The tab list is created before any settings are copied, so CopySettingsFrom can
            // reach TabsListBox.
            TabsListBox = new ListBox();
            DockedChildren.Add(TabsListBox);

            if (copySettingsFrom != null) { CopySettingsFrom(copySettingsFrom); }
        }

        /// <summary>
        /// Special Case of TabBox where TPage is unknown, but must be the generic Halfling.Gui.Widget
        /// </summary>
        public TabBox(TabBox copySettingsFrom)
        :this((TabBox<TPage>)null)
        {
            // Chaining with a null generic argument builds the parts without copying anything. The
            // non-generic settings are then copied here, exactly once.
            if (copySettingsFrom != null) { CopySettingsFrom(copySettingsFrom); }
        }

        /// <summary>
        /// Uses the non-generic TabBox.Default as the style source.
        /// </summary>
        public TabBox()
        :this(TabBox.Default)
        { }


        public void CopySettingsFrom(TabBox other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            DoCopySettingsFrom(base.CopySettingsFrom,
                other,
                () => 
                {
                    TabsListBox.CopySettingsFrom(other.TabsListBox);
                }
            );
        }



        /// <summary>
        /// Convenience overload that throws away the created tab button.
        /// </summary>
        public void AddTab(string tabText, TPage pageBox, ListItem tabButtonSettings=null)
        {
            ListItem tabButton;
            AddTab(tabText, pageBox, out tabButton, tabButtonSettings);
        }
        public void AddTab(ITextProvider tabText, TPage pageBox, ListItem tabButtonSettings=null)
        {
            ListItem tabButton;
            AddTab(tabText, pageBox, out tabButton, tabButtonSettings);
        }
        public void AddTab(string tabText, TPage pageBox, out ListItem tabButton, ListItem tabButtonSettings=null)
        {
            // A null tabButtonSettings falls back to TabBox.DefaultTabButton.
            tabButton = new ListItem(tabButtonSettings ?? TabBox.DefaultTabButton);
            tabButton.Text = tabText;
            TabsListBox.AddChild(tabButton);
            // Only the first tab added to an empty list becomes selected. Later tabs keep the
            // existing selection.
            if (TabsListBox.SelectedWidget == null) { TabsListBox.SelectedWidget = tabButton; }
            
            AddChild(pageBox);

            // The page is the key in ComponentToggles, so setting the same page again on this
            // button replaces its earlier toggle.
            tabButton.ComponentToggles[pageBox] = new SelectionStateToggle(tabButton.SelectionController);
        }
        public void AddTab(ITextProvider tabText, TPage pageBox, out ListItem tabButton, ListItem tabButtonSettings=null)
        {
            tabButton = new ListItem(tabButtonSettings ?? TabBox.DefaultTabButton);
            // Same steps as the string overload, except that the label comes from a text provider.
            tabButton.TextProvider = tabText;
            TabsListBox.AddChild(tabButton);
            if (TabsListBox.SelectedWidget == null) { TabsListBox.SelectedWidget = tabButton; }
            
            AddChild(pageBox);

            tabButton.ComponentToggles[pageBox] = new SelectionStateToggle(tabButton.SelectionController);
        }
        
    }
}
