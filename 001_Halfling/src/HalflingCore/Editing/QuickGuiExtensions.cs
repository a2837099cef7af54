/*
 * Three QuickGui helpers place a label beside or above a content region and return that region's
 * LayoutPopper still open, so the caller adds the edited widget inside it and disposes the popper
 * to close it. The inline variants dock the label left in a nested region that their using block
 * closes before returning; the below variant draws the label first, then opens an indented region.
 */
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Developer.Editing
{
    public static class QuickGuiExtensions
    {
        public static LayoutPopper InlineLabelLayout(this QuickGui gui, string labelText,
            params IQuickWidgetModifier<Label>[] labelModifiers)
        {
            // The outer region is opened first and left undisposed, so widgets the caller adds
            // after the label land inside it.
            var layout = gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom);
            // A fixed 40 percent width with auto width disabled keeps label columns aligned across
            // rows.
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
                QuickWidgetModifiers.Dock(DockMode.Left),
                QuickWidgetModifiers.PercentileWidth(40f),
                QuickWidgetModifiers.DisableAutoWidth,
                QuickWidgetModifiers.BorderPadding(2.0f, 0.0f, 2.0f, 0.0f)))
            {
                gui.Label(labelText,
                    QuickWidgetModifiers.TextAlignLeft,
                    QuickWidgetModifiers.ClipText,
                    new QuickWidgetModifierArray<Label>(labelModifiers));
            }

            return layout;
        }

        public static LayoutPopper InlineSmallLabelLayout(this QuickGui gui, string labelText,
            params IQuickWidgetModifier<Label>[] labelModifiers)
        {
            var layout = gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom);
            // Unlike InlineLabelLayout, the label column sizes to its text, at least 24 units
            // wide.
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
                QuickWidgetModifiers.Dock(DockMode.Left),
                QuickWidgetModifiers.MinAutoWidth(24.0f),
                QuickWidgetModifiers.BorderPadding(2.0f, 0.0f, 2.0f, 0.0f)))
            {
                gui.Label(labelText,
                    QuickWidgetModifiers.TextAlignLeft,
                    QuickWidgetModifiers.ClipText,
                    QuickWidgetModifiers.AutoWidth,
                    new QuickWidgetModifierArray<Label>(labelModifiers));
            }

            return layout;
        }

        public static LayoutPopper BelowLabelLayout(this QuickGui gui, string labelText,
            params IQuickWidgetModifier<Label>[] labelModifiers)
        {
            gui.Label(labelText,
                QuickWidgetModifiers.TextAlignLeft,
                new QuickWidgetModifierArray<Label>(labelModifiers));
            // The 24-unit left padding indents the content beneath the label.
            return gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom,
                QuickWidgetModifiers.BorderPadding(24.0f, 0.0f, 0.0f, 0.0f));
        }
    }
}
