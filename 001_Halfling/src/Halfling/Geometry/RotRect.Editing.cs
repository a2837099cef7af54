/*
 * Lets the developer editor show a rotated rectangle inline as a small form. A context menu
 * switches between X, Y, width and height fields and left, top, right and bottom fields, and the
 * choice is stored per editor path. In both modes a last row edits the rotation through the editor
 * factory. Each call edits the struct's fields in place and returns the struct.
 */
using System;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using static Halfling.Gui.LayoutAlgorithms;
using static Halfling.Gui.Quick.QuickWidgetModifiers;

namespace Halfling.Geometry
{
	public partial struct RotRect : IEditable
	{
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            return EditorFormFactor.Inline;
        }

        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            // The mode flag is keyed by the current path plus a suffix, so rects edited at
            // different paths keep separate choices. False selects the X/Y/W/H layout.
            QuickVar<bool> useLTRB = gui.GetVariable<bool>(curPath + ".useLtrb");
            ContextMenuRef menu;
            using (gui.ContextMenu(out menu))
            {
                // Reads the flag once so both menu items compare against the mode from before this
                // frame's click. A click on the item that is already selected writes nothing.
                bool useL = useLTRB;
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "XYWHR", useL == false) && useL)
                    useLTRB.Value = false;
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "LTRBR", useL) && useL == false)
                    useLTRB.Value = true;
            }
            // The whole form sits in one vertical region that carries the read-only state from the
            // flags and the context menu, so the mode menu covers every field.
            using (gui.LayoutRegion(StretchTopToBottom, EditorHelpers.ReadOnly(flags), menu, EditorHelpers.ContextMenuTooltip))
            {
                // Edge mode writes through the Left, Top, Right and Bottom setters, not the raw
                // fields. Left and Top change Width or Height so the far edge stays put, and when
                // rotated they also move Location along the rotated axis. Left is set before Right
                // is read, so the Right field shows the value after the Left edit.
                if (useLTRB)
                {
                    using (gui.LayoutRegion(StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                        {
                            gui.Label("L:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            Left = gui.SingleEditField(Left);
                        }
                        using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                        {
                            gui.Label("T:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            Top = gui.SingleEditField(Top);
                        }
                    }
                    using (gui.LayoutRegion(StretchLeftToRight, WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                        {
                            gui.Label("R:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            Right = gui.SingleEditField(Right);
                        }
                        using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                        {
                            gui.Label("B:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            Bottom = gui.SingleEditField(Bottom);
                        }
                    }
                }
                else
                {
                    // This mode edits the raw fields by reference, so no other field is
                    // recomputed.
                    using (gui.LayoutRegion(StretchLeftToRight, WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                        {
                            gui.Label("X:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.SingleEditField(ref X);
                        }
                        using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                        {
                            gui.Label("Y:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.SingleEditField(ref Y);
                        }
                    }
                    using (gui.LayoutRegion(StretchLeftToRight, WidgetPadding(0, 0)))
                    {
                        using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                        {
                            gui.Label("W:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.SingleEditField(ref Width);
                        }
                        using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                        {
                            gui.Label("H:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                            gui.SingleEditField(ref Height);
                        }
                    }
                }
                using (gui.LayoutRegion(StretchTopToBottom, DisableAutoWidth, PercentileWidth(50), WidgetPadding(0, 0)))
                {
                    gui.Label("R:", Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                    // Rotation goes through the factory's generic Direction editor with no flags,
                    // and the result is cast back from object.
                    Rotation = (Direction)ef.OnEditorGui(gui, typeof(Direction), null, Rotation, curPath, EditorFlags.None, false, false);
                }
            }
            // Returning the struct as object boxes a copy that holds all the edits made above.
            return this;
        }
	}
}
