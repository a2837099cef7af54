/*
 * Shows a drop list of the player's ship part names and returns the chosen PartRules object from
 * ShipRules.Player.Parts, falling back to the default part when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using ZennoVik.Ships.Parts;
using Halfling.Input;
using Halfling.Gui;

namespace ZennoVik.Ships.Generators.Editor
{
    [DefaultEditor]
    internal class PartChoiceEditor : EditorBase<PartRules>
    {
        protected override PartRules OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, PartRules curValue, string curPath, EditorFlags flags)
        {
            var partsList = new List<string>(ShipRules.Player.Parts.Select((p) => p.Name));

            // A current value missing from the array, null included, gives -1, so no entry is
            // preselected.
            int partsIndex = Array.IndexOf(ShipRules.Player.Parts, curValue);
            
            gui.DropList(partsList, ref partsIndex,
                EditorHelpers.ReadOnly(flags));

            // Still -1 after the drop list means no valid choice, so the default part is returned
            // instead of indexing out of range.
            if (partsIndex < 0)
                return ShipRules.Player.DefaultPart;

            return ShipRules.Player.Parts[partsIndex];
        }
    }
}
