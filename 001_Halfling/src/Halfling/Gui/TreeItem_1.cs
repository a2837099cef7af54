using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Layouting;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;
using System;
using System.Collections.Generic;
using Halfling.Gui.Components.Text;

namespace Halfling.Gui
{
    public partial class TreeItem<TChild> : LayoutBox<TChild, Widget>
        where TChild : Widget
    {
        /// <summary>
        /// Event raised when this widget has been selected.
        /// </summary>
        public event EventHandler<EventArgs> Selected
        {
            add
            {
                this.Item.SelectionController.Selected += value;
            }
            remove
            {
                this.Item.SelectionController.Selected -= value;
            }
        }

        /// <summary>
        /// Event raised when this widget has been deselected.
        /// </summary>
        public event EventHandler<EventArgs> Deselected
        {
            add
            {
                this.Item.SelectionController.Deselected += value;
            }
            remove
            {
                this.Item.SelectionController.Deselected -= value;
            }
        }
        /// <summary>
        /// Indicates whether this object is currently selected. When the value is set, changes are reflected by neighboring selectable objects.
        /// </summary>
        [Serialize(Optional = true)]
        public Boolean IsSelected
        {
            get { return Item.IsSelected; }
            set { Item.IsSelected = value; }
        }

        /// <summary>
        /// Gets or sets the text to display
        /// </summary>
        [Serialize(Optional = true)]
        public String Text
        {
            get { return Item.Text; }
            set { Item.Text = value; }
        }

        /// <summary>
        /// Gets or sets the text provider to query when displaying text
        /// </summary>
        [Serialize(Optional = true)]
        public ITextProvider TextProvider
        {
            get { return Item.TextProvider; }
            set { Item.TextProvider = value; }
        }

        /// <summary>
        /// INTERNAL USE ONLY
        /// </summary>
        event EventHandler<ValueChangedEventArgs<String>> ITextProvider.TextChanged
        {
            add { Item.TextChanged += value; }
            remove { Item.TextChanged -= value; }
        }

        public TreeItem(TreeItem copySettingsFrom)
            : base(null)
        {
            // Set up the item box and the item itself.
            ItemBox = new LayoutBox(null);
            DockedChildren.Add(ItemBox);

            ShowToggle = new ToggleButton(null);
            ItemBox.DockedChildren.Add(ShowToggle);

            Item = new ListItem(null);
            ItemBox.AddChild(Item);

            // remove the item's copy of the SelectionContoller
            Item.Components.Remove(Item.SelectionController);

            // Copy the SelectionController to this object with some trickery
            Components.Add(Item.SelectionController);

            // Wire up the child lists
            Children.ChildAdded += OnChildAdded;
            Children.ChildRemoved += OnChildRemoved;

            // Have the children render only when this item is expanded
            ComponentToggles[Children] = new SelectionStateToggle(ShowToggle.SelectionController, true);

            // Deal with the copySettings param
            if (copySettingsFrom != null) { CopySettingsFrom(copySettingsFrom); }
        }

        public TreeItem()
            : this(TreeItem.Default)
        { }

        public void CopySettingsFrom<T>(TreeItem<T> other)
            where T : Widget, ISelectableWidget
        {
            if (other == null) { throw new ArgumentNullException(nameof(other)); }

            DoCopySettingsFrom<TreeItem<T>>(CopySettingsFrom<T, Widget>, other, () =>
            {
                ItemBox.CopySettingsFrom(other.ItemBox);
                ShowToggle.CopySettingsFrom(other.ShowToggle);
                Item.CopySettingsFrom(other.Item);
                ManualShowToggle = other.ManualShowToggle;
            });
        }

        ISelectionManager ISelectableWidget.SelectionManager
        {
            set
            {
                Item.SelectionController.SelectionManager = value;

                foreach (TChild child in Children)
                {
                    ISelectableWidget widget = child as ISelectableWidget;
                    if (widget != null) { widget.SelectionManager = value; }
                }
            }
        }

        private void OnChildAdded(Object sender, ChildEventArgs<TChild> e)
        {
            ISelectableWidget widget = e.Child as ISelectableWidget;
            if (widget != null) { widget.SelectionManager = Item.SelectionController.SelectionManager; }

            if (!ManualShowToggle) { ShowToggle.SelfInputActive = Children.Count > 0; }
        }
        private void OnChildRemoved(Object sender, ChildEventArgs<TChild> e)
        {
            ISelectableWidget widget = e.Child as ISelectableWidget;
            if (widget != null)
            {
                if (Item.SelectionController.SelectionManager != null) { Item.SelectionController.SelectionManager.DeselectWidget(e.Child); }
                widget.SelectionManager = null;
            }

            if (!ManualShowToggle) { ShowToggle.SelfInputActive = Children.Count > 0; }
        }
    }
}
