using Halfling.Events;
using Halfling.Gui.Components.DragAndDrop;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// This class is a toggle controlling visual appearance based on the drag-n-drop state of an element.
    /// </summary>
    public partial class DragAndDropStateToggle : BaseToggle
    {
        /// <summary>
        /// Initializes a new DragAndDropStateToggle object.
        /// </summary>
        /// <param name="dragAndDropStateProvider">The IDragAndDropStateProvider object to get drag-n-drop state from.</param>
        /// <param name="onWhenInStates">The DragAndDropState that should turn on this toggle.</param>
        public DragAndDropStateToggle(IDragAndDropStateProvider dragAndDropStateProvider, DragAndDropState onWhenInStates)
        {
            if (dragAndDropStateProvider == null)
            {
                throw new System.ArgumentNullException("dragAndDropStateProvider");
            }
            
            _dndsp = dragAndDropStateProvider;
            _onWhenInStates = onWhenInStates;

            _dndsp.DragAndDropStateChanged += WeakEventHandler<ValueChangedEventArgs<DragAndDropState>>.Create(OnStateChanged, eh => { _dndsp.DragAndDropStateChanged -= eh; });
            OnStateChanged(null, null);
        }

        private void OnStateChanged(object sender, ValueChangedEventArgs<DragAndDropState> e)
        {
            IsOn = (_dndsp.DragAndDropState & _onWhenInStates) != 0;
        }
    }
}
