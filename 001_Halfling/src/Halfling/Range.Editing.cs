/*
 * Edits a Range inline as one row with two half-width columns, a "Min:" and a "Max:" label each
 * followed by the editor for T. Each end goes through the factory's general editor, so any T the
 * factory can edit works.
 */
using System;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;

namespace Halfling
{
	public partial struct Range<T> : IEditable
	{
        #region IEditable members

        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member,
            string curPath, EditorFlags flags)
        {
            // Inline keeps both ends on the owner's row rather than in a separate panel.
            return EditorFormFactor.Inline;
        }

        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member,
            string curPath, EditorFlags flags)
        {
            // The read-only state from flags is applied to the whole row, so it covers both ends.
            using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0), EditorHelpers.ReadOnly(flags)))
            {
                using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                    QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                {
                    gui.Label("Min:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(36));
                    // A null member makes the factory choose the editor by the value's own type.
                    // The object it returns is cast back to T.
                    Min = (T)ef.OnEditorGui(gui, null, Min, curPath, EditorFlags.None);
                }
                using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                    QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                {
                    gui.Label("Max:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(36));
                    Max = (T)ef.OnEditorGui(gui, null, Max, curPath, EditorFlags.None);
                }
            }
            // Range is a struct, so the edits live in this copy; the caller must store the
            // returned value.
            return this;
        }

        #endregion
	}
}
