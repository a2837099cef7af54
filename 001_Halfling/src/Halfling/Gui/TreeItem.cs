/*
 * Builds a tree node from a header row and a list of nested nodes: ItemBox holds a show toggle and
 * a ListItem, and Children holds the subnodes. Selection and text are forwarded to the ListItem,
 * whose selection controller is moved onto the node, and Children is bound to the toggle's
 * selection state. Child add and remove handlers pass the selection manager down and enable the
 * toggle only while children exist. New plain TreeItems copy a lazily built Default.
 */
using System;
using System.Collections.Generic;

using Halfling.Geometry;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// Represents a node in a <see cref="TreeBox"/> or another <see cref="TreeItem"/> instance.
    /// </summary>
    public partial class TreeItem : TreeItem<TreeItem>
    {
        /// <summary>
        /// Gets the default <see cref="TreeItem"/> instance.
        /// </summary>
        public static TreeItem Default
        {
            // Built on the first read, then cached until the setter replaces it.
            get
            {
                if (p_default == null)
                {
                    // Built with a null source so nothing is copied, because the parameterless
                    // constructor copies Default and would call this getter again.
                    p_default = new TreeItem((TreeItem)null);
                    p_default.CopySettingsFrom(LayoutBox.Default);
                    p_default.NineSlice.Flags = NineSliceFlags.None;
                    p_default.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
                    p_default.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    p_default.Children.BorderPadding = new Borders(14, 0, 0, 0);
                    p_default.ItemBox.CopySettingsFrom(LayoutBox.Default);
                    p_default.ItemBox.Height = 28f;
                    p_default.ItemBox.DockMode = DockMode.Top;
                    p_default.ItemBox.NineSlice.Flags = NineSliceFlags.None;
                    p_default.ShowToggle.CopySettingsFrom(ToggleButton.DefaultCheck);
                    p_default.ShowToggle.DockMode = DockMode.Left;
                    p_default.ShowToggle.Width = 28f; // Width is the same as height of item box, for a perfect square
                    p_default.ShowToggle.SelfInputActive = false; // The toggle will activate only if there are children to show
                    // Selected shows a down arrow and deselected a right arrow; both disabled
                    // states get no centre sprite.
                    p_default.ShowToggle.SelectedNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowDown);
                    p_default.ShowToggle.SelectedDisabledNineSlice.CenterSprite.CopyFrom(null);
                    p_default.ShowToggle.DeselectedNineSlice.CenterSprite.CopyFrom(DefaultResources.ArrowRight);
                    p_default.ShowToggle.DeselectedDisabledNineSlice.CenterSprite.CopyFrom(null);
                    p_default.Item.CopySettingsFrom(ListItem.Default);
                    p_default.Item.PercentileRect = new Rect(0, 0, 100, 100);
                }
                return p_default;
            }
            // Assigning null makes the next read rebuild the built-in default.
            set
            {
                p_default = value;
            }
        }


        /// <summary>
        /// Constructs a new <see cref="TreeItem"/> instance, optionally copying another instance's settings.
        /// </summary>
        /// <param name="copySettingsFrom">The instance to copy from, for initialization. Can be null, in which case no settings are copied.</param>
        public TreeItem(TreeItem copySettingsFrom) : base(copySettingsFrom)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="TreeItem"/> instance, copying <see cref="TreeItem.Default"/>'s settings.
        /// </summary>
        public TreeItem() : base(Default)
        {
        }
    }

    public partial class TreeItem<TChild> : LayoutBox<TChild, Widget>,
        ISelectableWidget,
        ITextProvider
        where TChild : Widget
    {
        /// <inheritdoc />
        public event EventHandler<EventArgs> Selected
        {
            // Handlers go to the ListItem's selection controller, which the constructor moved onto
            // this node.
            add { Item.SelectionController.Selected += value; }
            remove { Item.SelectionController.Selected -= value; }
        }

        /// <inheritdoc />
        public event EventHandler<EventArgs> Deselected
        {
            add { Item.SelectionController.Deselected += value; }
            remove { Item.SelectionController.Deselected -= value; }
        }

        /// <summary>
        /// This explicit implementation is reachable only through ITextProvider and subscribes to
        /// the ListItem's TextChanged.
        /// </summary>
        event EventHandler<Events.ValueChangedEventArgs<string>> ITextProvider.TextChanged
        {
            add { Item.TextChanged += value; }
            remove { Item.TextChanged -= value; }
        }

        /// <inheritdoc />
        [Serialization.Serialize(Optional=true)]
        public bool IsSelected
        {
            get { return Item.IsSelected; }
            set { Item.IsSelected = value; }
        }

        /// <inheritdoc />
        [Serialization.Serialize(Optional = true)]
        public string Text
        {
            get { return Item.Text; }
            set { Item.Text = value; }
        }

        /// <inheritdoc />
        [Serialization.Serialize(Optional = true)]
        public ITextProvider TextProvider
        {
            get { return Item.TextProvider; }
            set { Item.TextProvider = value; }
        }


        /// <summary>
        /// Constructs a new <see cref="TreeItem{TChild}"/>, optionally copying another instance's settings.
        /// </summary>
        /// <param name="copySettingsFrom">The instance to copy settings from. Can be null, in which case no settings are copied.</param>
        public TreeItem(TreeItem copySettingsFrom) : base(null)
        {
            // The header is docked, not added to Children, so Children.Count covers only nested
            // nodes.
            ItemBox = new LayoutBox(null);
            DockedChildren.Add(ItemBox);

            ShowToggle = new ToggleButton(null);
            ItemBox.DockedChildren.Add(ShowToggle);

            Item = new ListItem(null);
            ItemBox.AddChild(Item);
            // The controller moves from the ListItem into this node's components; the forwarding
            // members still reach it as Item.SelectionController.
            Item.Components.Remove(Item.SelectionController);
            Components.Add(Item.SelectionController);


            Children.ChildAdded += OnChildAdded;
            Children.ChildRemoved += OnChildRemoved;
            // Binds the Children component to the show toggle's selection controller, so showing
            // the subnodes follows the toggle.
            ComponentToggles[Children] = new SelectionStateToggle(ShowToggle.SelectionController, true);


            // This must come last: the copy writes into ItemBox, ShowToggle and Item, which are
            // null until the lines above run.
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// Constructs a new <see cref="TreeItem{TChild}"/> instance, copying <see cref="TreeItem.Default"/>'s settings.
        /// </summary>
        public TreeItem() : this(TreeItem.Default) { }


        /// <summary>
        /// Throws on a null source. Otherwise it passes the base copy and a step copying ItemBox,
        /// ShowToggle, Item and ManualShowToggle to DoCopySettingsFrom; that step does not copy
        /// child nodes.
        /// </summary>
        public void CopySettingsFrom<T>(TreeItem<T> other) where T : Widget, ISelectableWidget
        {
            if (other == null)
                throw new ArgumentNullException("other");

            this.DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                ItemBox.CopySettingsFrom(other.ItemBox);
                ShowToggle.CopySettingsFrom(other.ShowToggle);
                Item.CopySettingsFrom(other.Item);
                ManualShowToggle = other.ManualShowToggle;
            });
        }

        /// <summary>
        /// Write-only: sets the manager on this node's controller and on each current selectable
        /// child, which cascades through nested TreeItems; setting null detaches the whole subtree.
        /// </summary>
        ISelectionManager ISelectableWidget.SelectionManager
        {
            set
            {
                Item.SelectionController.SelectionManager = value;
                foreach (var child in Children)
                {
                    var selectableChild = child as ISelectableWidget;
                    if (selectableChild != null)
                        selectableChild.SelectionManager = value;
                }
            }
        }

        /// <summary>
        /// A new child joins this node's selection manager. Unless ManualShowToggle is set, adding
        /// the first child makes Count 1 and enables toggle input.
        /// </summary>
        void OnChildAdded(object sender, ChildEventArgs<TChild> e)
        {
            var selectableChild = e.Child as ISelectableWidget;
            if (selectableChild != null)
                selectableChild.SelectionManager = Item.SelectionController.SelectionManager;

            if (!ManualShowToggle)
                ShowToggle.SelfInputActive = Children.Count > 0;
        }

        /// <summary>
        /// The child is deselected through the manager while it is still linked, then detached.
        /// Unless ManualShowToggle is set, removing the last child makes Count 0 and disables
        /// toggle input; the toggle's selected state is left as is.
        /// </summary>
        void OnChildRemoved(object sender, ChildEventArgs<TChild> e)
        {
            var selectableChild = e.Child as ISelectableWidget;
            if (selectableChild != null)
            {
                if (Item.SelectionController.SelectionManager != null)
                    Item.SelectionController.SelectionManager.DeselectWidget(e.Child);
                selectableChild.SelectionManager = null;
            }

            if (!ManualShowToggle)
                ShowToggle.SelfInputActive = Children.Count > 0;
        }
    }
}
