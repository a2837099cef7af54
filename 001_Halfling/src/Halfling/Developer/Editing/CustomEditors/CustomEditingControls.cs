/*
 * Supplies the [DefaultEditor]-marked editors for enums, strings, integer and float types, and the
 * two-part PointF, Size and SizeF structs in the QuickGui editing GUI. Each OnEditorGui or
 * OnUnrangedEditorGui override takes the current value and returns the value shown or edited in
 * its widgets, and read-only state comes from EditorHelpers.ReadOnly(flags). The numeric editors
 * derive from RangedEditorBase and supply only the unranged field. The two-part editors build a
 * horizontal region with two half-width columns, each holding a labelled field. StringEditor reads
 * EditableAttribute twice, once for its form factor and once for its widget, and EnumEditor
 * implements IEditor directly over Type and object.
 */
using Halfling.Gui.Quick;
using System;
using Halfling.Gui;
using System.Drawing;
using System.Reflection;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing.CustomEditors
{
    [DefaultEditor]
    public class PointFEditor : EditorBase<PointF>
    {
        /// <summary>
        /// PointF is a struct, so curValue is this method's own copy; assigning X and Y below
        /// changes only that copy, and the edit takes effect only through the return value.
        /// </summary>
        protected override PointF OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            PointF curValue, string curPath, EditorFlags flags)
        {
            // The outer left-to-right region gets zero padding and the read-only modifier, and it
            // holds the two columns.
            using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0),
                EditorHelpers.ReadOnly(flags)))
            {
                // Each column asks for 50 percent of the row with auto width off, so X and Y split
                // the row in equal halves.
                using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                    QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                {
                    // The label is docked left at a width of 24, and the edit field fills the rest
                    // of the column.
                    gui.Label("X:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                    // The value from the float field goes straight back into the copy, and Y is
                    // read the same way in the second column.
                    curValue.X = gui.SingleEditField(curValue.X);
                }

                using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                    QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                {
                    gui.Label("Y:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                    curValue.Y = gui.SingleEditField(curValue.Y);
                }
            }

            return curValue;
        }
    }
    
    [DefaultEditor]
    public class SByteEditor : RangedEditorBase<sbyte>
    {
        protected override sbyte OnUnrangedEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            sbyte curValue, string curPath, EditorFlags flags)
        {
            // The read-only modifier is passed to the field itself; the other integer editors
            // below repeat this pattern with the field method that matches their type.
            return gui.SByteEditField(curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class SingleEditor : RangedEditorBase<float>
    {
        protected override float OnUnrangedEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            float curValue, string curPath, EditorFlags flags)
        {
            return gui.SingleEditField(curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class StringEditor : EditorBase<String>
    {
        /// <summary>
        /// Decides where the editor sits: a MultiLine attribute places it Below the member, and
        /// anything else keeps it Inline.
        /// </summary>
        protected override EditorFormFactor GetEditorFormFactor(EditorFactory ef, MemberInfo member,
            string curValue, string curPath, EditorFlags flags)
        {
            // Members without an EditableAttribute fall back to EditableAttribute.Default, so a
            // missing attribute never yields null here.
            var att = EditorHelpers.GetAttribute<EditableAttribute>(member) ?? EditableAttribute.Default;

            if(att.MultiLine)
                return EditorFormFactor.Below;

            return EditorFormFactor.Inline;
        }

        /// <summary>
        /// This method must make the same MultiLine choice as GetEditorFormFactor, or a multi-line
        /// box would be placed inline.
        /// </summary>
        protected override string OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            string curValue, string curPath, EditorFlags flags)
        {
            var att = EditorHelpers.GetAttribute<EditableAttribute>(member) ?? EditableAttribute.Default;

            if(att.MultiLine)
            {
                // The multi-line box grows in height with its content, shows a horizontal scroll
                // bar only when needed and never shows a vertical one.
                return gui.TextEditField(TextEditField.Style.MultiLine, curValue, EditorHelpers.ReadOnly(flags),
                    QuickWidgetModifiers.AutoHeight, QuickWidgetModifiers.HorizontalScrollBar(ScrollBarShowMode.WhenNeeded),
                    QuickWidgetModifiers.VerticalScrollBar(ScrollBarShowMode.Never));
            }

            // The single-line field is used whenever MultiLine is false, and that includes the
            // default attribute.
            return gui.TextEditField(TextEditField.Style.SingleLine, curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class UInt64Editor : RangedEditorBase<UInt64>
    {
        protected override ulong OnUnrangedEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            ulong curValue, string curPath, EditorFlags flags)
        {
            return gui.UInt64EditField(curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class Int16Editor : RangedEditorBase<Int16>
    {
        protected override Int16 OnUnrangedEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, 
            Int16 curValue, string curPath, EditorFlags flags)
        {
            return gui.Int16EditField(curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class Int32Editor : RangedEditorBase<Int32>
    {
        protected override Int32 OnUnrangedEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            Int32 curValue, string curPath, EditorFlags flags)
        {
            return gui.Int32EditField(curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class Int64Editor : RangedEditorBase<Int64>
    {
        protected override Int64 OnUnrangedEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            Int64 curValue, string curPath, EditorFlags flags)
        {
            return gui.Int64EditField(curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class UInt16Editor : RangedEditorBase<UInt16>
    {
        protected override ushort OnUnrangedEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            ushort curValue, string curPath, EditorFlags flags)
        {
            return gui.UInt16EditField(curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class UInt32Editor : RangedEditorBase<uint>
    {
        protected override uint OnUnrangedEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            uint curValue, string curPath, EditorFlags flags)
        {
            return gui.UInt32EditField(curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class EnumEditor : IEditor
    {
        /// <summary>
        /// IsSubclassOf is true for any enum type but false for System.Enum itself and for a
        /// nullable enum, so neither of those gets this editor.
        /// </summary>
        public bool CanEdit(EditorFactory ef, Type type, MemberInfo member)
        {
            return type.IsSubclassOf(typeof(Enum));
        }

        public EditorFormFactor GetEditorFormFactor(EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath,
            EditorFlags flags)
        {
            // Enum values are always edited inline in a single drop list.
            return EditorFormFactor.Inline;
        }

        public object OnEditorGui(QuickGui gui, EditorFactory ef, Type type, MemberInfo member, object curValue, string curPath, EditorFlags flags)
        {
            // The drop list is built from the runtime enum type, and the boxed value it returns
            // goes back to the caller as object.
            return gui.EnumDropList(type, curValue, EditorHelpers.ReadOnly(flags));
        }
    }

    [DefaultEditor]
    public class SizeEditor : EditorBase<Size>
    {
        /// <summary>
        /// Size is a struct edited by copy, as in PointFEditor, but both parts use Int32 fields.
        /// </summary>
        protected override Size OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            Size curValue, string curPath, EditorFlags flags)
        {
            using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0),
                EditorHelpers.ReadOnly(flags)))
            {
                using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                    QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                {
                    gui.Label("W:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                    // Width and Height are ints, so Int32EditField is used where the float editors
                    // use SingleEditField.
                    curValue.Width = gui.Int32EditField(curValue.Width);
                }

                using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                    QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                {
                    gui.Label("H:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                    curValue.Height = gui.Int32EditField(curValue.Height);
                }
            }

            return curValue;
        }
    }

    [DefaultEditor]
    public class SizeFEditor : EditorBase<SizeF>
    {
        /// <summary>
        /// SizeF uses the same two-column layout as SizeEditor, with float fields for Width and
        /// Height.
        /// </summary>
        protected override SizeF OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member,
            SizeF curValue, string curPath, EditorFlags flags)
        {
            using(gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.WidgetPadding(0, 0),
                EditorHelpers.ReadOnly(flags)))
            {
                using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                    QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                {
                    gui.Label("W:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                    curValue.Width = gui.SingleEditField(curValue.Width);
                }

                using(gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, QuickWidgetModifiers.DisableAutoWidth,
                    QuickWidgetModifiers.PercentileWidth(50), QuickWidgetModifiers.WidgetPadding(0, 0)))
                {
                    gui.Label("H:", QuickWidgetModifiers.Dock(DockMode.Left), QuickWidgetModifiers.Width(24));
                    curValue.Height = gui.SingleEditField(curValue.Height);
                }
            }

            // The copy with both edited parts is returned, and this return value is the only way
            // the edit reaches the caller.
            return curValue;
        }
    }
}
