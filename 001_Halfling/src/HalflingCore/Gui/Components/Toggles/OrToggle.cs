using Halfling.Events;
using System;
using System.Linq;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// Acts as a toggle that is on if at least one of its toggles are on; otherwise false.
    /// </summary>
    public partial class OrToggle : BaseToggle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrToggle"/> class.
        /// </summary>
        /// <param name="toggles">The toggles.</param>
        /// <exception cref="ArgumentException">
        /// <paramref name="toggles"/> must not be <c>null</c>.
        /// - or -
        /// One or more of the items in <paramref name="toggles"/> are <c>null</c>.
        /// </exception>
        public OrToggle(params IToggle[] toggles)
        {
            // Validate arguments.
            if (toggles == null)
            {
                throw new ArgumentNullException("toggles");
            }

            // Create the toggle array.
            _toggles = new IToggle[toggles.Length];

            // Add each of the toggles to the collection and apply the event.
            for (int i = 0; i < toggles.Length; i++)
            {
                IToggle toggle = toggles[i];

                // Validate the item isn't null.
                if (toggle == null)
                {
                    throw new ArgumentException(string.Format("The specified toggle at index {0} is null.", i));
                }

                _toggles[i] = toggle;
                toggle.IsOnChanged += WeakEventHandler.Create<EventArgs>(OnToggleIsOnChanged, 
                    eh => { toggle.IsOnChanged -= eh; });
            }

            // Manually call the event handler to set the initial state.
            OnToggleIsOnChanged(null, null);
        }

        private void OnToggleIsOnChanged(object sender, EventArgs e)
        {
            IsOn = _toggles.Any(t => t.IsOn);
        }
    }
}
