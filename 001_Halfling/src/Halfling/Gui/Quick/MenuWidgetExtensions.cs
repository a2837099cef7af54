/*
 * Menu widgets for the quick GUI, each acting according to gui.Phase. In Declaration a widget is
 * declared and given its text or state; container menus also push their child lists as the current
 * layout so that following calls land inside them. In Output the same widget is retrieved, and a
 * click or toggle is reported back to the caller followed by InvalidateFutureRetrievals.
 * Containers return a LayoutPopper, which in Output is LayoutPopper.NoOp because nothing was
 * pushed.
 */
using System.Linq;
using Halfling.Gui.Components;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using JetBrains.Annotations;

namespace Halfling.Gui.Quick
{
    public static class MenuWidgetExtensions
    {
        public static LayoutPopper MenuBar([NotNull] this IQuickGui gui, 
            [NotNull] params IQuickWidgetModifier<MenuBar>[] modifiers)
        {
            // make sure we have a dock mode set
            if (!modifiers.Any(m => m is WidgetDockModeModifier))
            {
                // Without a dock modifier the bar docks to the top. The caller's array is copied
                // into one that is longer by one, with Dock(DockMode.Top) last, so [A] becomes [A,
                // Dock(Top)] and the original array is left as it was. This runs before the phase
                // switch, so declaration and retrieval see the same modifier list.
                var temp = new IQuickWidgetModifier<MenuBar>[modifiers.Length + 1];
                modifiers.CopyTo(temp, 0);
                temp[modifiers.Length] = QuickWidgetModifiers.Dock(DockMode.Top);
                modifiers = temp;
            }

            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var widget = gui.DeclareWidget(MenuBarType.Instance, modifiers);
                    // A menu bar pushes only its children; null is passed for docked children.
                    return gui.PushLayout(widget.Children, null);
                case QuickGuiPhase.Output:
                    // try to retrieve
                    gui.TryRetrieveWidget(MenuBarType.Instance, out MenuBar _, modifiers);
                    return LayoutPopper.NoOp;
                default:
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }

        public static LayoutPopper ContextMenu([NotNull] this IQuickGui gui, out ContextMenuRef contextMenuRef,
            [NotNull] params IQuickWidgetModifier<ContextMenu>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var widget = gui.DeclareWidget(ContextMenuType.Instance, modifiers);
                    // The reference wraps the declared widget here and the retrieved one in
                    // Output, so the out parameter is assigned in both phases.
                    contextMenuRef = new ContextMenuRef(widget);
                    return gui.PushLayout(widget.Children, widget.DockedChildren);
                case QuickGuiPhase.Output:
                    // try to retrieve
                    gui.TryRetrieveWidget(ContextMenuType.Instance, out ContextMenu contextMenuWidget, modifiers);
                    // The widget is wrapped whether or not retrieval succeeded.
                    contextMenuRef = new ContextMenuRef(contextMenuWidget);
                    return LayoutPopper.NoOp;
                default:
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }

        public static LayoutPopper MenuCategory([NotNull] this IQuickGui gui, [CanBeNull] string text,
            [NotNull] params IQuickWidgetModifier<MenuCategory>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var widget = gui.DeclareWidget(MenuCategoryType.Instance, modifiers);
                    // A null caption becomes an empty string.
                    widget.Text = text ?? "";
                    // Widgets declared after this call go into the category's MenuBox, both its
                    // children and its docked children, rather than into the category widget
                    // itself.
                    return gui.PushLayout(widget.MenuBox.Children, widget.MenuBox.DockedChildren);
                case QuickGuiPhase.Output:
                    // try to retrieve
                    gui.TryRetrieveWidget(MenuCategoryType.Instance, out MenuCategory _, modifiers);
                    return LayoutPopper.NoOp;
                default:
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }

        public static LayoutPopper MenuSubCategory([NotNull] this IQuickGui gui, [CanBeNull] string text,
            [NotNull] params IQuickWidgetModifier<MenuSubCategory>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var widget = gui.DeclareWidget(MenuSubCategoryType.Instance, modifiers);
                    widget.Text = text ?? "";
                    return gui.PushLayout(widget.MenuBox.Children, widget.MenuBox.DockedChildren);
                case QuickGuiPhase.Output:
                    // try to retrieve
                    gui.TryRetrieveWidget(MenuSubCategoryType.Instance, out MenuSubCategory _, modifiers);
                    return LayoutPopper.NoOp;
                default:
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }

        public static bool MenuItem([NotNull] this IQuickGui gui, [CanBeNull] string text,
            [NotNull] params IQuickWidgetModifier<MenuItem>[] modifiers)
        {
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    var widget = gui.DeclareWidget(MenuItemType.Instance, modifiers);
                    widget.Text = text ?? "";
                    return false;
                case QuickGuiPhase.Output:
                    if (gui.TryRetrieveWidget(MenuItemType.Instance, out MenuItem menuItem, modifiers))
                    {
                        // WasClicked is cleared after being read, so one click makes MenuItem
                        // return true on only one Output pass, and invalidation is signalled only
                        // for that click.
                        if (menuItem.WasClicked)
                        {
                            gui.InvalidateFutureRetrievals();
                            menuItem.WasClicked = false;
                            return true;
                        }
                        return false;
                    }
                    // this shouldn't happen, but if it does, default to returning false if we can't retrieve
                    return false;
                default:
                    throw new System.NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }

        public static void MenuToggleItem([NotNull] this IQuickGui gui, ToggleButton.Style style, 
            [CanBeNull] string text, ref bool selected,
            [NotNull] params IQuickWidgetModifier<MenuToggleItem>[] modifiers)
        {
            // Unlike most methods here, an unknown phase falls through without throwing.
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    // The widget type depends on style, so the same style must be passed in both
                    // phases for retrieval to match the declared widget.
                    var widget = gui.DeclareWidget(MenuToggleItemType.GetTypeInstanceForStyle(style), modifiers);
                    widget.Text = text ?? "";
                    // Declaration pushes the caller's state into the widget. Output reads the
                    // widget back and writes the ref only when the two differ.
                    widget.IsSelected = selected;
                    break;
                case QuickGuiPhase.Output:
                    if (gui.TryRetrieveWidget(MenuToggleItemType.GetTypeInstanceForStyle(style), out MenuToggleItem menuItem, modifiers))
                    {
                        if (menuItem.IsSelected != selected)
                        {
                            selected = menuItem.IsSelected;
                            gui.InvalidateFutureRetrievals();
                        }
                    }
                    break;
            }
        }

        public static bool MenuToggleItem([NotNull] this IQuickGui gui, ToggleButton.Style style,
            [CanBeNull] string text, bool selected,
            [NotNull] params IQuickWidgetModifier<MenuToggleItem>[] modifiers)
        {
            // Edits the parameter copy and returns it, so the caller must assign the result back.
            MenuToggleItem(gui, style, text, ref selected, modifiers);
            return selected;
        }

        public static void MenuSeparator([NotNull] this IQuickGui gui,
            [NotNull] params IQuickWidgetModifier<MenuSeparator>[] modifiers)
        {
            // A separator carries no text or state, so each phase only declares or retrieves it,
            // and an unknown phase does nothing.
            switch (gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                    gui.DeclareWidget(MenuSeparatorType.Instance, modifiers);
                    break;
                case QuickGuiPhase.Output:
                    gui.TryRetrieveWidget(MenuSeparatorType.Instance, out MenuSeparator _, modifiers);
                    break;
            }
        }
    }
}
