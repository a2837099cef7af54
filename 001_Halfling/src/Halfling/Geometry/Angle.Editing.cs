/*
 * Lets an Angle draw its own inline editor. A context menu switches between degrees and radians,
 * the choice is held in a gui variable keyed by the value's path, and a single edit field shows
 * the angle in the chosen unit.
 */
using System;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Geometry
{
	public partial struct Angle : IEditable
	{
    #region IEditable

    EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags) => EditorFormFactor.Inline;

    object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags) {
        // Keying by curPath gives each edited angle its own unit setting.
        var isRadians = gui.GetVariable<bool>($"{curPath}.isRadians");

        ContextMenuRef ctx;
        using (gui.ContextMenu(out ctx)) {

            // Both menu items test this copy, so they see the mode from before the menu; each
            // writes only on an actual change.
            bool iR = isRadians;
            if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Degrees", !iR) && iR)
                isRadians.Value = false;
            if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Radians", iR) && !iR)
                isRadians.Value = true;
        }//using

        if (isRadians) {
            // In radians the Angle itself is edited and cast back; in degrees it is converted out
            // with ToDegrees and back with FromDegrees.
            return (Angle)gui.SingleEditField(this, ctx, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags));
        } else {
            var degs = gui.SingleEditField(ToDegrees(), ctx, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags));
            return FromDegrees(degs);
        }//if
    }//IEditable.OnEditorGui

    #endregion
	}
}
