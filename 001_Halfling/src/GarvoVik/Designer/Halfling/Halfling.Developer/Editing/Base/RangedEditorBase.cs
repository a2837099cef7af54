/*
 * Keeps numeric fields and properties marked with RangedAttribute within the attribute's MinValue
 * and MaxValue by wrapping the parsing editor's GUI. The public overloads find the attribute on a
 * field or property, or pass none for a bare type, and all lead into the protected CreateGui. With
 * no attribute the base editor is used unchanged. With one, every edit from the base field is
 * clamped before it reaches the caller. When SliderIncrement is set, the field also gets a
 * horizontal scrollbar whose integer steps map onto the range, and a shared flag keeps the two in
 * step.
 */
using Halfling.Gui;
using System;
using System.Reflection;

namespace Halfling.Developer.Editing
{

    public abstract class RangedEditorBase : ParsingEditorBase
    {
        #region Methods (4) 

        // Public Methods (3) 

        public override IGui CreateGui(EditorCreator ec, Type type, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor)
        {
            // A bare type has no attribute, so passing null makes this overload behave exactly
            // like the base editor.
            return CreateGui(ec, type, null, curValue, flags, onValueChanged, out onUpdate, ref formFactor);
        }

        public override IGui CreateGui(EditorCreator ec, FieldInfo field, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor)
        {
            // GetCustomAttribute returns null when the field lacks a RangedAttribute, and the
            // protected overload treats null as unranged.
            RangedAttribute ra = (RangedAttribute)System.Attribute.GetCustomAttribute(field, typeof(RangedAttribute));
            return CreateGui(ec, field.FieldType, ra, curValue, flags, onValueChanged, out onUpdate, ref formFactor);
        }

        public override IGui CreateGui(EditorCreator ec, PropertyInfo property, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor)
        {
            RangedAttribute ra = (RangedAttribute)System.Attribute.GetCustomAttribute(property, typeof(RangedAttribute));
            return CreateGui(ec, property.PropertyType, ra, curValue, flags, onValueChanged, out onUpdate, ref formFactor);
        }

        // Protected Methods (1) 

        protected virtual IGui CreateGui(EditorCreator ec, Type type, RangedAttribute ra, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor)
        {
            if (ra == null)
            {
                return base.CreateGui(ec, type, curValue, flags, onValueChanged, out onUpdate, ref formFactor);
            }

            // Each edit from the base field is converted to double and run through Mathx.Clamp
            // with the attribute's bounds. It is then converted back to the edited type, so 3.7 on
            // an int field becomes 4 through ChangeType's rounding.
            ValueChangedCallback newFunc = (newValue) =>
                {
                    double val = Mathx.Clamp(Convert.ToDouble(newValue), ra.MinValue, ra.MaxValue);
                    newValue = Convert.ChangeType(val, type);
                    onValueChanged(newValue);
                };

            GuiUpdater onBaseUpdate;//we only need this if we replace onUpdate
            IGui field = base.CreateGui(ec, type, curValue, flags, newFunc, out onBaseUpdate, ref formFactor);

            if (ra.SliderIncrement != null)
            {
                // The slider layout overrides whatever form factor the base editor chose.
                formFactor = GuiFormFactor.Inline;

                Box rootBox = new Box()
                {
                    DrawFlags = DrawFlags.None,
                    DockMode = DockMode.Fill,
                    ClipChildren = false,
                };

                // The field takes the left 30 percent of the row and the scrollbar takes the
                // remaining 70 percent.
                Box fieldBox = new Box()
                {
                    DrawFlags = DrawFlags.None,
                    PercentilePosition = new Halfling.Geometry.Rect(0, 0, 30, 100),
                    ClipChildren = false,
                    LayoutMode = LayoutMode.Docking,
                };
                fieldBox.Add(field);
                rootBox.Add(fieldBox);

                // Scrollbar positions count whole increments from MinValue. With MinValue 0,
                // MaxValue 10 and SliderIncrement 0.5 the range is 0..20, and a current value of
                // 3.2 gives 6.4, truncated to step 6.
                HorizontalScrollbar hs = new HorizontalScrollbar()
                {
                    DrawFlags = DrawFlags.Center,
                    PercentilePosition = new Halfling.Geometry.Rect(30, 0, 70, 100),
                    PaddleShape = ScrollbarPaddleShape.Square,
                    MinValue = 0,
                    MaxValue = (int)((ra.MaxValue - ra.MinValue) / ra.SliderIncrement.Value),
                    Value = (int)((Convert.ToDouble(curValue) - ra.MinValue) / ra.SliderIncrement)
                };
                rootBox.Add(hs);

                // Set while an outside update moves the scrollbar, so that its ValueChanged
                // handler does not report the move back as a user edit.
                bool updating = false;

                onUpdate = (newValue) =>
                    {
                        // The base field is refreshed first, then the scrollbar moves to the
                        // matching step.
                        onBaseUpdate(newValue);
                        updating = true;

                        double dVal = Convert.ToDouble(newValue);
                        hs.Value = (int)((dVal - ra.MinValue) / ra.SliderIncrement.Value);

                        updating = false;
                    };
                hs.ValueChanged += (sender, e) =>
                    {
                        if (!updating)
                        {
                            // Maps a step back to a value. Step 6 in the example above becomes 6 *
                            // 0.5 + 0 = 3.0, so slider edits land on multiples of the increment
                            // counted from MinValue.
                            double val = hs.Value * ra.SliderIncrement.Value + ra.MinValue;
                            onValueChanged(Convert.ChangeType(val, type));
                        }
                    };

                return rootBox;
            }

            //use the default
            onUpdate = onBaseUpdate;
            // Without a slider, the clamping base field is returned together with its own updater.
            return field;
        }

        #endregion Methods 
    }
}
