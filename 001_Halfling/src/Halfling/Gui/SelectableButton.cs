/*
 * Makes a button that can be selected. A selection controller is triggered by the button's click
 * controller, and an audio component follows that controller's state. The selection events and
 * IsSelected forward to the controller, and an explicit interface setter lets a selection manager
 * be attached. Default is a lazily built template copied from Button.Default.
 */
using System;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Audio;
using Halfling.Serialization;

namespace Halfling.Gui
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class SelectableButton : Button
    {
        public static SelectableButton Default {
            get {
                // Built on first read with a null source, so it never copies from itself while
                // under construction.
                if (p_default == null) {
                    p_default = new SelectableButton(null);
                    p_default.CopySettingsFrom(Button.Default);
                }
                return p_default;
            }
            set { p_default = value; }
        }

        /// <summary>
        /// Handlers are stored on the controller, not on the button. This event and the two below
        /// them only forward add and remove.
        /// </summary>
        public event EventHandler<EventArgs> Selected {
            add { SelectionController.Selected += value; }
            remove { SelectionController.Selected -= value; }
        }
        public event EventHandler<EventArgs> Deselected {
            add { SelectionController.Deselected += value; }
            remove { SelectionController.Deselected -= value; }
        }
        public event EventHandler<EventArgs> SelectionChanged {
            add { SelectionController.SelectionChanged += value; }
            remove { SelectionController.SelectionChanged -= value; }
        }

        [Serialize(Optional = true)]
        public bool IsSelected {
            get { return SelectionController.IsSelected; }
            // A refused select or deselect throws instead of leaving the state silently unchanged,
            // so setting this property, including during deserialization, can throw.
            set {
                if (value) {
                    if (!SelectionController.AttemptToSelect())
                        throw new InvalidOperationException("Failed to select the Widget.");
                } else {
                    if (!SelectionController.AttemptToDeselect())
                        throw new InvalidOperationException("Failed to deselect the Widget.");
                }
            }
        }

        public SelectableButton(SelectableButton copySettingsFrom) : base(null)
        {
            // Needs the ClickController created by the Button base, and the audio component below
            // needs this controller, so the order of creation matters.
            SelectionController = new WidgetTriggeredSelectionController(ClickController);
            Components.Add(SelectionController);

            SelectionStateAudio = new WidgetSelectionStateAudio(SelectionController);
            Components.Add(SelectionStateAudio);

            // Copying runs last, after both components exist.
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        public SelectableButton() : this(Default) { }

        public void CopySettingsFrom(SelectableButton other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            // base.CopySettingsFrom copies the Button part, and the lambda copies the two
            // selection components.
            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
                                                             {
                                                                 SelectionController.CopySettingsFrom(other.SelectionController);
                                                                 SelectionStateAudio.CopySettingsFrom(other.SelectionStateAudio);
                                                             });
        }

        /// <summary>
        /// Explicit and write-only, so it is reachable only through ISelectableWidget and simply
        /// passes the manager to the controller.
        /// </summary>
        ISelectionManager ISelectableWidget.SelectionManager
        {
            set
            {
                SelectionController.SelectionManager = value;
            }
        }
    }
}
