using Halfling.Events;
using Halfling.Gui.Components.DragAndDrop;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// An <see cref="IToggle"/> which maintains an on state while a drag and drop operation
    /// is ocurring.
    /// </summary>
    public partial class DragAndDropStateToggle : BaseToggle
    {
        public DragAndDropStateToggle(IDragAndDropStateProvider dragAndDropStateProvider, DragAndDropState onWhenInStates)
        {
            if (dragAndDropStateProvider == null) { throw new System.ArgumentNullException(nameof(dragAndDropStateProvider)); }

            _dndsp = dragAndDropStateProvider;
            _onWhenInStates = onWhenInStates;

            WeakEventHandler.Subscribe<IDragAndDropStateProvider, ValueChangedEventArgs<DragAndDropState>>
                (_dndsp, nameof(_dndsp.DragAndDropStateChanged), OnStateChanged);

            //Simulate the state change to get things going on the right track
            OnStateChanged(null, null);
        }

        #region Private Methods

        private void OnStateChanged(object sender, ValueChangedEventArgs<DragAndDropState> e)
        {
            this.IsOn = (_dndsp.DragAndDropState & _onWhenInStates) != 0;
        }

        #endregion Private Methods
    }
}
