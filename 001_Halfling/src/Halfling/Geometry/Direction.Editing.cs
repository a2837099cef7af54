/*
 * Edits a Direction in one inline float field, in degrees or in radians as chosen from a context
 * menu attached to that field. The unit choice is a GUI bool keyed from curPath plus ".isRadians",
 * and the edited value is returned as the method's result.
 */
using System;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;

namespace Halfling.Geometry
{
	public partial struct Direction : IEditable
	{
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            return EditorFormFactor.Inline;
        }
        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            var isRadians = gui.GetVariable<bool>(curPath + ".isRadians");
            ContextMenuRef cmr;
            using (gui.ContextMenu(out cmr))
            {
                bool isRadiansValue = (bool)isRadians;
                // Each item writes the variable only when it is picked while the other unit is
                // active, so picking the current unit again changes nothing.
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Degrees", !isRadiansValue) && isRadiansValue)
                {
                    isRadians.Value = false;
                }
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Radians", isRadiansValue) && !isRadiansValue)
                {
                    isRadians.Value = true;
                }
            }
            if ((bool)isRadians)
            {
                return (Direction)gui.SingleEditField((float)this, cmr, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags));
            }
            else
            {
                // Degrees mode converts with ToDegrees for display and back with FromDegrees;
                // radians mode edits the raw float and casts it straight to Direction.
                return Direction.FromDegrees(gui.SingleEditField(this.ToDegrees(), cmr, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags)));
            }
        }
	}
}
