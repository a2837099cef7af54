/*
 * Menu-building calls for the quick GUI, each branching on the GUI's phase. In Declaration, a call
 * creates its widget through DeclareWidget with the given modifiers, and containers push their
 * child lists as the current layout, returning a popper the caller uses to close them. In Output,
 * a call only retrieves its widget with TryRetrieveWidget, containers return a no-op popper, and
 * items report a click or a changed toggle state, after which future retrievals are invalidated.
 */
using System;
using System.Linq;

using Halfling.Gui.Components.Children;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;

namespace Halfling.Gui.Quick
{
    public static class MenuWidgetExtensions
    {
        /// <summary>
        /// Unless the caller already passed a dock-mode modifier, a top-dock modifier is appended,
        /// so a menu bar docks to the top by default; for example, two modifiers without a dock
        /// mode become a three-element array ending in Dock(DockMode.Top).
        /// </summary>
        public static LayoutPopper MenuBar(this IQuickGui gui, params IQuickWidgetModifier<MenuBar>[] modifiers)
        {
            if(!modifiers.Any(m => m is WidgetDockModeModifier))
            {
                // Add "dock top" modifier.
                var newModifiers = new IQuickWidgetModifier<MenuBar>[modifiers.Length + 1];
                // Arrays cannot grow, so the modifiers are copied into an array one longer and the
                // dock modifier fills the last slot.
                modifiers.CopyTo(newModifiers, 0);
                newModifiers[modifiers.Length] = QuickWidgetModifiers.Dock(DockMode.Top);
                modifiers = newModifiers;
            }
            
            switch(gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                {
                    var menuBar = gui.DeclareWidget(MenuBarType.Instance, modifiers);
                    // Only the layout children are pushed; a menu bar gets no docked-children
                    // list.
                    return gui.PushLayout(menuBar.Children, null);
                }
                
                case QuickGuiPhase.Output:
                {
                    // ReSharper disable once UnusedVariable
                    gui.TryRetrieveWidget(MenuBarType.Instance, out var menuBar, modifiers);
                    // The retrieved menu bar is unused, and NoOp is returned because Output pushed
                    // no layout, so the caller's pop must do nothing.
                    return LayoutPopper.NoOp;
                }
                
                default:
                    throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }

        /// <summary>
        /// The out ContextMenuRef wraps the declared or retrieved menu so the caller can pass it as
        /// a modifier to another widget, which then opens this menu on right-click.
        /// </summary>
        public static LayoutPopper ContextMenu(this IQuickGui gui, out ContextMenuRef contextMenuRef, params IQuickWidgetModifier<ContextMenu>[] modifiers)
        {
            switch(gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                {
                    var menu = gui.DeclareWidget(ContextMenuType.Instance, modifiers);
                    contextMenuRef = new ContextMenuRef(menu);
                    // Unlike the menu bar, a context menu pushes both its layout children and its
                    // docked children.
                    return gui.PushLayout(menu.Children, menu.DockedChildren);
                }
                
                case QuickGuiPhase.Output:
                {
                    gui.TryRetrieveWidget(ContextMenuType.Instance, out var menu, modifiers);
                    contextMenuRef = new ContextMenuRef(menu);
                    return LayoutPopper.NoOp;
                }
                
                default:
                    throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }
        
        public static LayoutPopper MenuCategory(this IQuickGui gui, string text, params IQuickWidgetModifier<MenuCategory>[] modifiers)
        {
            switch(gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                {
                    var category = gui.DeclareWidget(MenuCategoryType.Instance, modifiers);
                    // A null text is stored as an empty string, as in the other text-taking calls
                    // here.
                    category.Text = text ?? "";
                    // Children go into the category's MenuBox, so items declared before the pop
                    // land inside that box.
                    return gui.PushLayout(category.MenuBox.Children, category.MenuBox.DockedChildren);
                }
                
                case QuickGuiPhase.Output:
                {
                    gui.TryRetrieveWidget(MenuCategoryType.Instance, out var category, modifiers);
                    return LayoutPopper.NoOp;
                }
                
                default:
                    throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }
        
        public static LayoutPopper MenuSubCategory(this IQuickGui gui, string text, params IQuickWidgetModifier<MenuSubCategory>[] modifiers)
        {
            switch(gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                {
                    var subCategory = gui.DeclareWidget(MenuSubCategoryType.Instance, modifiers);
                    subCategory.Text = text ?? "";
                    // Same nesting as MenuCategory, so a sub-category can sit inside another box
                    // and hold items of its own.
                    return gui.PushLayout(subCategory.MenuBox.Children, subCategory.MenuBox.DockedChildren);
                }
                
                case QuickGuiPhase.Output:
                {
                    gui.TryRetrieveWidget(MenuSubCategoryType.Instance, out var subCategory, modifiers);
                    return LayoutPopper.NoOp;
                }
                
                default:
                    throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }
        
        /// <summary>
        /// Returns true only in the Output phase; Declaration always returns false.
        /// </summary>
        public static bool MenuItem(this IQuickGui gui, string text, params IQuickWidgetModifier<MenuItem>[] modifiers)
        {
            switch(gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                {
                    var menuItem = gui.DeclareWidget(MenuItemType.Instance, modifiers);
                    menuItem.Text = text ?? "";
                    return false;
                }
                
                case QuickGuiPhase.Output:
                {
                    if(gui.TryRetrieveWidget(MenuItemType.Instance, out var menuItem, modifiers))
                    {
                        if(menuItem.WasClicked)
                        {
                            // Clearing WasClicked means one click is reported once, by this call
                            // only.
                            gui.InvalidateFutureRetrievals();
                            menuItem.WasClicked = false;
                            return true;
                        }
                    }
                    
                    return false;
                }
                
                default:
                    throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
            }
        }
        
        /// <summary>
        /// Keeps a caller's bool in step with a toggle item: Declaration writes the value into the
        /// widget, and Output copies the widget's state back when it differs. The style chooses the
        /// widget type instance, so both phases need the same style. Other phases do nothing here
        /// rather than throw.
        /// </summary>
        public static void MenuToggleItem(this IQuickGui gui, ToggleButton.Style style, string text, ref bool selected, params IQuickWidgetModifier<MenuToggleItem>[] modifiers)
        {
            switch(gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                {
                    var toggleItem = gui.DeclareWidget(MenuToggleItemType.GetTypeInstanceForStyle(style), modifiers);
                    toggleItem.Text = text ?? "";
                    toggleItem.IsSelected = selected;
                    break;
                }
                
                case QuickGuiPhase.Output:
                {
                    if(gui.TryRetrieveWidget(MenuToggleItemType.GetTypeInstanceForStyle(style), out var toggleItem, modifiers))
                    {    
                        // For example, selected false with the item now selected sets selected to
                        // true and invalidates later retrievals; an unchanged state touches
                        // neither.
                        if(toggleItem.IsSelected != selected)
                        {
                            selected = toggleItem.IsSelected;
                            gui.InvalidateFutureRetrievals();
                        }
                    }
                    break;
                }
            }
        }
        
        public static bool MenuToggleItem(this IQuickGui gui, ToggleButton.Style style, string text, bool selected, params IQuickWidgetModifier<MenuToggleItem>[] modifiers)
        {
            // The parameter is a local copy, so a change is seen only through the returned value.
            MenuToggleItem(gui, style, text, ref selected, modifiers);
            return selected;
        }
        
        public static void MenuSeparator(this IQuickGui gui, params IQuickWidgetModifier<MenuSeparator>[] modifiers)
        {
            switch(gui.Phase)
            {
                case QuickGuiPhase.Declaration:
                {
                    gui.DeclareWidget(MenuSeparatorType.Instance, modifiers);
                    break;
                }
                
                case QuickGuiPhase.Output:
                {
                    gui.TryRetrieveWidget(MenuSeparatorType.Instance, out var separator, modifiers);
                    break;
                }
            }
        }
    }
}
