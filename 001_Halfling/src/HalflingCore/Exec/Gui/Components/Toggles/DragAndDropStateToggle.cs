using Halfling.Events;
using Halfling.Gui.Components.DragAndDrop;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// A toggle that toggles when a drag and drop provider is in any of a given set of drag and drop states.
    /// </summary>
    public class DragAndDropStateToggle : BaseToggle
    {
        private readonly IDragAndDropStateProvider _dndsp;
        private readonly DragAndDropState _onWhenInStates;

        /// <summary>
        /// Initializes a new instance of the <see cref="DragAndDropStateToggle"/> class.
        /// </summary>
        /// <param name="dragAndDropStateProvider">The drag and drop state provider.</param>
        /// <param name="onWhenInStates">The DND states for which to toggle.</param>
        public DragAndDropStateToggle(IDragAndDropStateProvider dragAndDropStateProvider, DragAndDropState onWhenInStates)
        {
            if (dragAndDropStateProvider == null) throw new System.ArgumentNullException(nameof(dragAndDropStateProvider));
            _dndsp = dragAndDropStateProvider;
            _onWhenInStates = onWhenInStates;
            WeakEventHandler.Subscribe<IDragAndDropStateProvider, ValueChangedEventArgs<DragAndDropState>>(
                _dndsp, nameof(_dndsp.DragAndDropStateChanged), OnStateChanged);
            OnStateChanged(null, null);
        }

        private void OnStateChanged(object sender, ValueChangedEventArgs<DragAndDropState> e)
        {
            IsOn = (_dndsp.DragAndDropState & _onWhenInStates) != 0;
        }
    }
}
