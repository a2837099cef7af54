/*
 * Draws an inline editor for an IntRect as two rows of two labeled integer fields. A context menu
 * switches the fields between X/Y/W/H and L/T/R/B entry. The mode is a GUI bool keyed from curPath
 * plus ".useLtrb", and the menu is attached to the whole panel. The method edits this struct's own
 * members and returns the struct.
 */
using System;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;

namespace Halfling.Geometry
{
	public partial struct IntRect : IEditable
	{
        /// <summary>
        /// Reports inline form whatever the member, path or flags; none of the arguments are read.
        /// </summary>
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            return EditorFormFactor.Inline;
        }

        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            var useLTRB = gui.GetVariable<bool>(curPath + ".useLtrb");
            ContextMenuRef panelMenu;
            using (gui.ContextMenu(out panelMenu))
            {
                // The variable is copied to a plain bool once, so both menu items test the mode as
                // it was before either of them could change it.
                bool use = useLTRB;
                // Writes only on a real switch: picking XYWH while already in XYWH leaves the
                // variable alone.
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "XYWH", !use) && use)
                    useLTRB.Value = false;
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "LTRB", use) && !use)
                    useLTRB.Value = true;
            }
            // The read-only setting, the panel menu and its tooltip are given to the outer region
            // that holds both rows.
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, EditorHelpers.ReadOnly(flags), panelMenu, EditorHelpers.ContextMenuTooltip))
            {
                // Reads useLTRB again rather than the local copy taken before the menu, so this
                // test sees any Value the menu items just wrote.
                if (useLTRB)
                {
                    using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        // Each row splits into two columns at 50% width with auto width off and
                        // zero padding, so the two fields of a row share its width equally.
                        using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                            QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            // The label is docked left at 24 wide, leaving the rest of the column
                            // to the edit field.
                            gui.Label("L:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            // Edges are assigned in the order Left, Top, Right, Bottom, and each
                            // later getter reads the rectangle as the earlier setters left it.
                            Left = gui.Int32EditField(Left);
                        }
                        using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                            QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("T:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            Top = gui.Int32EditField(Top);
                        }
                    }
                    using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                            QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("R:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            Right = gui.Int32EditField(Right);
                        }
                        using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                            QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("B:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            Bottom = gui.Int32EditField(Bottom);
                        }
                    }
                }
                else
                {
                    using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                            QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            // X, Y, Width and Height are fields, so they are passed by ref and
                            // updated in place rather than through a returned value.
                            gui.Int32EditField(ref X);
                        }
                        using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                            QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.Int32EditField(ref Y);
                        }
                    }
                    using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                            QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("W:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.Int32EditField(ref Width);
                        }
                        using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                            QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                        {
                            gui.Label("H:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.Int32EditField(ref Height);
                        }
                    }
                }
            }
            // The edits were written into this struct itself, so returning this hands the edited
            // rectangle back, boxed, as the result.
            return this;
        }
	}
}
