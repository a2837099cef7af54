/*
 * Turns a selectable button into a list-box row by adding a second background nine-slice and text
 * renderer that are shown only while the item's SelectionController reports it selected. The
 * constructor builds these parts first, then wraps the normal, highlighted and pressed visuals in
 * an AndToggle with "not selected", so only one visual set shows at a time. Default builds the
 * shared template lazily from Button.Default, and every parameterless ListItem copies its settings
 * from it. CopySettingsFrom copies the base button's settings and then the two selection-only
 * components.
 */
using System;
using Halfling.Events;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Toggles;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// Provides an item for use in a list box.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class ListItem : SelectableButton
    {
        /// <summary>
        /// Gets a default list item once created and cached.
        /// </summary>
        public static new ListItem Default
        {
            get
            {
                if (p_default == null)
                {
                    // The item is built from null because the parameterless constructor reads
                    // Default, which would recurse while p_default is still null.
                    p_default = new ListItem(null);
                    p_default.CopySettingsFrom(Button.Default);
                    p_default.Height = 28;

                    p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                    p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

                    p_default.StateNormalTextRenderer.HAlignment = HAlignment.Left;
                    p_default.StateNormalTextRenderer.OversizeMode = OversizeMode.None;
                    p_default.StateNormalTextRenderer.Padding = new Borders(3);

                    p_default.StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
                    p_default.StateHighlightedTextRenderer.OversizeMode = OversizeMode.None;
                    p_default.StateHighlightedTextRenderer.Padding = new Borders(3);

                    p_default.StatePressedTextRenderer.HAlignment = HAlignment.Left;
                    p_default.StatePressedTextRenderer.OversizeMode = OversizeMode.None;
                    p_default.StatePressedTextRenderer.Padding = new Borders(3);

                    p_default.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
                    p_default.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
                    p_default.StateDisabledTextRenderer.Padding = new Borders(3);

                    // The selected background starts as a copy of the normal background. Its
                    // border and center sprites are then replaced with the same color, using 1.0
                    // and 0.5 in the last channel.
                    p_default.SelectedNineSlice.CopySettingsFrom(p_default.StateNormalNineSlice);
                    p_default.SelectedNineSlice.CopyBordersFrom(new Sprite(null, new Color(1, 1, 0, 1.0f)));
                    p_default.SelectedNineSlice.CenterSprite.CopyFrom(new Sprite(null, new Color(1, 1, 0, 0.5f)));
                    p_default.SelectedNineSlice.Flags = NineSliceFlags.Center;

                    // Copying after the four state renderers are set makes the selected text keep
                    // the same left alignment, no oversize handling and 3-unit padding.
                    p_default.SelectedTextRenderer.CopySettingsFrom(p_default.StateNormalTextRenderer);

                    // Turns off EnableDeselect on the selection controller for every item that
                    // copies these defaults.
                    p_default.SelectionController.EnableDeselect = false;
                }
                return p_default;
            }
            set
            {
                // Assigning null makes the next get build a fresh default. Any other value becomes
                // the template for later parameterless constructions.
                p_default = value;
            }
        }

        // Handles updating the text of the selected text renderer
        // to match the normal renderer at all times.
        private void OnStateNormalTextRendererTextChanged(object a, ValueChangedEventArgs<string> b)
        {
            SelectedTextRenderer.Text = Text;
        }

        /// <summary>
        /// Constructs a copy of another list widget.
        /// </summary>
        /// <param name="copySettingsFrom">The list item from which to copy settings and defaults.</param>
        public ListItem(ListItem copySettingsFrom) : base(null)
        {
            // insert the selected background just before the normal text renderer
            SelectedNineSlice = new WidgetNineSlice(this);
            // StateNormalTextRenderer must already be in Components from the base constructor,
            // since its index sets where the new background goes.
            Components.Insert(Components.IndexOf(StateNormalTextRenderer), SelectedNineSlice);

            // The selected text renderer takes its rectangle from the selected nine-slice, so its
            // padding is measured inside that background.
            SelectedTextRenderer = new WidgetTextRenderer(SelectedNineSlice);
            Components.Add(SelectedTextRenderer);

            // add selection state toggles to the selected widget
            // + selection state toggles to show the appropriate versions
            // of the normal nine slices and text renderers
            ComponentToggles[SelectedNineSlice] =
                new SelectionStateToggle(SelectionController, true);

            // The toggle on the right is the one the base button already assigned. Wrapping it
            // keeps the old hover and press rule and adds "not selected". The disabled nine-slice
            // is not wrapped, so it follows only its base toggle.
            ComponentToggles[StateNormalNineSlice] =
                new AndToggle(
                    new SelectionStateToggle(SelectionController, false),
                    ComponentToggles[StateNormalNineSlice]);

            ComponentToggles[StateHighlightedNineSlice] =
                new AndToggle(
                    new SelectionStateToggle(SelectionController, false),
                    ComponentToggles[StateHighlightedNineSlice]);

            ComponentToggles[StatePressedNineSlice] =
                new AndToggle(
                    new SelectionStateToggle(SelectionController, false),
                    ComponentToggles[StatePressedNineSlice]);

            ComponentToggles[SelectedTextRenderer] =
                new SelectionStateToggle(SelectionController, true);

            // The same wrapping is used for the text renderers. The disabled text renderer again
            // stays unwrapped.
            ComponentToggles[StateNormalTextRenderer] =
                new AndToggle(
                    new SelectionStateToggle(SelectionController, false),
                    ComponentToggles[StateNormalTextRenderer]);

            ComponentToggles[StateHighlightedTextRenderer] =
                new AndToggle(
                    new SelectionStateToggle(SelectionController, false),
                    ComponentToggles[StateHighlightedTextRenderer]);

            ComponentToggles[StatePressedTextRenderer] =
                new AndToggle(
                    new SelectionStateToggle(SelectionController, false),
                    ComponentToggles[StatePressedTextRenderer]);

            // Desired size is the largest background plus the largest text renderer. For example,
            // background widths of 10 and 12 with a text width of 40 give 12 + 40 = 52.
            AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
                DesiredSizeMultiOperation.Add,
                new DesiredSizeMultiProvider(
                    DesiredSizeMultiOperation.Max,
                    StateNormalNineSlice,
                    StateHighlightedNineSlice,
                    StatePressedNineSlice,
                    StateDisabledNineSlice,
                    SelectedNineSlice),
                new DesiredSizeMultiProvider(
                    DesiredSizeMultiOperation.Max,
                    StateNormalTextRenderer,
                    StateHighlightedTextRenderer,
                    StatePressedTextRenderer,
                    StateDisabledTextRenderer,
                    SelectedTextRenderer));

            // update the selected text renderer to continually match the normal
            // text renderer text content
            TextChanged += (a, b) => { SelectedTextRenderer.Text = Text; };

            // Settings are copied last so that SelectedNineSlice and SelectedTextRenderer already
            // exist when CopySettingsFrom reaches them. A null source leaves the freshly built
            // components as they are.
            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Constructs a new list item.
        /// </summary>
        public ListItem() : this(Default)
        {

        }

        /// <summary>
        /// Copies settings and defaults from another list item.
        /// </summary>
        /// <param name="other">The list item from which to copy settings and defaults.</param>
        public void CopySettingsFrom(ListItem other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The base button's settings are passed in as the first copy step. The lambda then
            // copies only the parts that ListItem adds.
            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                SelectedNineSlice.CopySettingsFrom(other.SelectedNineSlice);
                SelectedTextRenderer.CopySettingsFrom(other.SelectedTextRenderer);
            });
        }
    }
}
