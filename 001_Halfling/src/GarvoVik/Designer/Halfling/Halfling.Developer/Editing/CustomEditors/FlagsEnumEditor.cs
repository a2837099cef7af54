/*
 * Edits enum values marked with [Flags] through a drop button whose drop-down lists one check
 * button per enum value. All the check buttons share one Wrapper<long> that holds the combined
 * bits. Toggling any button changes that value and reports it as the enum type through
 * onValueChanged. A shared Wrapper<bool> is raised while onUpdate pushes an outside value into the
 * buttons, which stops their SelectedChanged handlers from sending those changes back. Wrappers
 * let closures created in different methods share the same mutable state.
 */
using Halfling.Geometry;
using Halfling.Gui;
using System;
using System.Collections.Generic;


namespace Halfling.Developer.Editing.CustomEditors
{
    [DefaultEditor]
    public class FlagsEnumEditor : EditorBase
    {
        #region Methods (4) 

        // Public Methods (2) 

        public override bool CanEdit(EditorCreator ec, Type type)
        {
            // Accepts only enum types that carry FlagsAttribute.
            return type.IsSubclassOf(typeof(Enum)) && System.Attribute.IsDefined(type, typeof(FlagsAttribute));
        }

        public override IGui CreateGui(EditorCreator ec, Type type, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor)
        {
            Wrapper<long> curLongValue = new Wrapper<long>(Convert.ToInt64(curValue));
            Wrapper<bool> updating = new Wrapper<bool>(false);

            formFactor = GuiFormFactor.Inline;
            DropButton db = new DropButton()
            {
                Text = curValue.ToString(),
                DockMode = DockMode.Fill,
                DrawFlags = DrawFlags.Center,
                Enabled = (!flags.HasFlag(EditorFlags.ReadOnly)),
                MinTargetSize = new Halfling.Geometry.IntVector2D(0, 100)
            };

            Box box = new Box()
            {
                AutoHeight = true,
                LayoutMode = LayoutMode.Stretched,
                LayoutStretchedMode = LayoutStretchedMode.TopToBottom,
                AutoScrollbars = true,
                UseMouseWheel = true
            };
            db.Target = box;

            List<GuiUpdater> updaters = new List<GuiUpdater>();

            GuiUpdater cbUpdate;
            // Enum.GetValues yields every declared value, including zero and combined members, and
            // each one gets its own check button and updater.
            foreach (object eVal in Enum.GetValues(type))
            {
                CheckButton cb = CreateCheckButton(type, curLongValue, eVal, onValueChanged, out cbUpdate, updating);
                box.Add(cb);
                updaters.Add(cbUpdate);
            }

            // The drop-down box is registered as a drop target with the GuiMaster while it is
            // visible and removed when it is hidden.
            box.VisibleChanged += (sender, e) =>
                {
                    if (box.Visible)
                    {
                        db.Parent.GuiMaster.AddDropTarget(box);
                    }
                    else
                    {
                        box.Parent.GuiMaster.RemoveDropTarget(box);
                    }
                };

            onUpdate = (newValue) =>
            {
                // Raised before the buttons are refreshed, because setting cb.Selected fires
                // SelectedChanged, which would otherwise send each change back through
                // onValueChanged.
                updating.Value = true;

                curLongValue.Value = Convert.ToInt64(newValue);
                foreach (GuiUpdater u in updaters)
                {
                    u(curLongValue);
                }

                updating.Value = false;

                db.Text = newValue.ToString();
            };

            return db;
        }

        // Private Methods (2) 

        private static CheckButton CreateCheckButton(Type type, Wrapper<long> curLongValue, object eVal, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, Wrapper<bool> updating)
        {
            long longVal = Convert.ToInt64(eVal);

            CheckButton cb = new CheckButton()
            {
                Text = eVal.ToString(),
                Size = new Halfling.Geometry.IntVector2D(0, 20),
                DrawFlags = DrawFlags.Center,
                Selected = IsSelected(curLongValue.Value, longVal)
            };

            cb.SelectedChanged += (sender, e) =>
            {
                if (!updating.Value)
                {
                    if (cb.Selected)
                    {
                        // Checking a zero-valued member clears every bit. With None=0, A=1, B=2
                        // and a value of 3, checking None gives 0.
                        if (longVal == 0)
                        {
                            curLongValue.Value = 0;
                        }
                        else
                        {
                            // Checking a member ORs in its bits, so a value of 1 becomes 3 when
                            // B=2 is checked.
                            curLongValue.Value |= longVal;
                        }
                    }
                    else
                    {
                        // Unchecking removes all of the member's bits. Unchecking a combined AB=3
                        // while the value is 3 gives 0, which also clears A's and B's bits.
                        curLongValue.Value &= ~longVal;
                    }

                    onValueChanged(Enum.ToObject(type, curLongValue.Value));
                }
            };

            onUpdate = (newValue) =>
            {
                cb.Selected = IsSelected(curLongValue.Value, longVal);
            };
            return cb;
        }

        /// <summary>
        /// A zero member counts as selected only when no bits are set. Any other member counts only
        /// when all of its bits are set, so with a value of 1 a combined AB=3 shows unchecked
        /// because 1 &amp; 3 = 1.
        /// </summary>
        private static bool IsSelected(long curLongValue, long longVal)
        {
            if (longVal == 0)
            {
                return (curLongValue == 0);
            }
            return ((curLongValue & longVal) == longVal);
        }

        #endregion Methods 
    }
}
