using System;
using System.Collections.Generic;

namespace Halfling.Developer.Editing.CustomEditors
{
    using Gui;

    public class EnumerableEditor : EditorBase
    {
        public static readonly EnumerableEditor Instance = new EnumerableEditor();
        private EnumerableEditor() { }

        public override bool CanEdit(EditorCreator ec, Type type)
        {
            // Is enumerable, and enumerable editing is not suppressed for the type
            return typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && !Attribute.IsDefined(type, typeof(SuppressEnumerableAttribute), true);
        }

        public override IGui CreateGui(EditorCreator ec, Type type, object curValue, 
            bool isReadOnly, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate,
            ref GuiFormFactor formFactor)
        {
            // Value types: Contents are expanded below, while class types are expanded below indented
            formFactor = type.IsValueType ? GuiFormFactor.ExpandableBelowOrPopout : GuiFormFactor.ExpandableBelowIndentedOrPopout;

            // Create our GUI creator function - makes a wrapper box with the base GUI at top,
            // followed by the GUIs of the inner values
            GuiCreator createGui = (object obj, out GuiUpdater onUpdate1) =>
            {
                GuiUpdater onBaseUpdate;
                // Create basic gui for the IEnumerable part
                Box box = new Box() 
                {
                    DrawFlags = DrawFlags.None,
                    LayoutMode = LayoutMode.Stretched,
                    LayoutStretchedMode = LayoutStretchedMode.TopToBottom,
                    AutoSize = true,
                    ClipChildren = false, 
                    ControlPadding = new ControlPadding(1, 1),
                    DockMode = DockMode.Top
                };

                // Create base gui
                IGui baseGui = ec.CreateGui(type, curValue, isReadOnly, onValueChanged, out onBaseUpdate, true);
                box.Add(baseGui);

                // Allocate space for collection GUIs
                List<GuiUpdater> updaters = new List<GuiUpdater>();
                List<Type> types = new List<Type>();

                // Update (populate) the GUIs
                System.Collections.IEnumerable enumerable = (System.Collections.IEnumerable)obj;
                UpdateBoxGuis(ec, box, enumerable, updaters, types);

                onUpdate1 = (object newValue) =>
                    {
                        onBaseUpdate(newValue);
                        UpdateBoxGuis(ec, box, (System.Collections.IEnumerable)newValue, updaters, types);
                    };
                return box;
            };

            // If nullable, we want to use a null marker when the value is null, and when we begin to enter a value, we want to show what the value is (not a NULL value!)
            GuiCreator createGui2 = (object obj, out GuiUpdater onUpdate1) => EditorHelpers.CreateNullableGui(ec, curValue, createGui, out onUpdate1);

            return EditorHelpers.CreateOnVisible(ec, curValue, createGui2, out onUpdate);
        }

        // Updates the GUIs to match the layout of the IEnumerable collection, re-creating GUIs as needed (changes types)
        private static void UpdateBoxGuis(EditorCreator ec, Box box, System.Collections.IEnumerable enumerable, List<GuiUpdater> updaters, List<Type> types)
        {
            // Iterate over the enumerable
            int i = 0;
            foreach (object enumerableObj in enumerable)
            {
                if (i >= box.Count - 1) // Off the end of the current GUI list
                {
                    GuiUpdater onUpdate3;
                    GuiFormFactor guiFormFactor;
                    IGui gui = ec.CreateGui(enumerableObj, true, OnEnumerableValueChanged, out onUpdate3, out guiFormFactor);
                    // Wrap in another GUI if it is expandable to use a seperate panel
                    if (guiFormFactor == GuiFormFactor.ExpandableBelow || guiFormFactor == GuiFormFactor.ExpandableBelowIndented || guiFormFactor == GuiFormFactor.ExpandableBelowIndentedOrPopout || guiFormFactor == GuiFormFactor.ExpandableBelowOrPopout)
                    { gui = EditorHelpers.WrapGui(ec, enumerableObj, guiFormFactor, gui, i + ": " + enumerableObj.GetType().Name); }
                    box.Add(gui);
                    updaters.Add(onUpdate3);
                    types.Add(enumerableObj == null ? null : enumerableObj.GetType());
                }
                else if ((enumerableObj == null ? null : enumerableObj.GetType()) != types[i]) // New type, overwrite GUI
                {
                    GuiUpdater onUpdate3; 
                    GuiFormFactor guiFormFactor;
                    IGui gui = ec.CreateGui(enumerableObj, true, OnEnumerableValueChanged, out onUpdate3, out guiFormFactor);
                    // Wrap in another GUI if it is expandable to use a seperate panel
                    if (guiFormFactor == GuiFormFactor.ExpandableBelow || guiFormFactor == GuiFormFactor.ExpandableBelowIndented || guiFormFactor == GuiFormFactor.ExpandableBelowIndentedOrPopout || guiFormFactor == GuiFormFactor.ExpandableBelowOrPopout)
                    { gui = EditorHelpers.WrapGui(ec, enumerableObj, guiFormFactor, gui, i + ": " + enumerableObj.GetType().Name); }
                    box[i + 1] = gui;
                    updaters[i] = onUpdate3;
                    types[i] = enumerableObj == null ? null : enumerableObj.GetType();
                }
                else
                { updaters[i].Invoke(enumerableObj); } // Same type, do a value update
                i++;
            }

            // Remove unused items
            for (int j = box.Count - 2; j >= i; j--)
            {
                box.RemoveAt(j + 1);
                updaters.RemoveAt(j);
                types.RemoveAt(j);
            }
        }

        private static void OnEnumerableValueChanged(object newValue)
        {
        }
    }
}
