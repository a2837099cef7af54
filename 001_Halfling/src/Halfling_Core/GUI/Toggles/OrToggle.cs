/*
 * Combines several toggles into one whose IsOn is true while any child is on, recomputing it
 * whenever a child reports a change; each child is subscribed through WeakEventHandler.Create with
 * a callback that removes that handler from the child.
 */
using System;
using System.Linq;

using Halfling.Events;

namespace Halfling.Gui.Components.Toggles
{
    public partial class OrToggle : BaseToggle
    {
        public OrToggle(params IToggle[] toggles)
        {
            if (toggles == null)
            {
                throw new ArgumentNullException("toggles");
            }

            // Copying into a private array keeps later edits to the caller's array from changing
            // the set.
            _toggles = new IToggle[toggles.Length];

            for (int i = 0; i < toggles.Length; i++)
            {
                IToggle toggle = toggles[i];

                if (toggle == null)
                {
                    throw new ArgumentException(string.Format("The specified toggle at index {0} is null.", i));
                }

                _toggles[i] = toggle;

                toggle.IsOnChanged += WeakEventHandler.Create<EventArgs>(this.OnToggleIsOnChanged,
                    eh =>
                    {
                        toggle.IsOnChanged -= eh;
                    });
            }

            // Ensure the IsOn property is set.
            this.OnToggleIsOnChanged(null, null);
        }

        /// <summary>
        /// Ignores sender and e, so the constructor can call it with nulls.
        /// </summary>
        private void OnToggleIsOnChanged(object sender, EventArgs e)
        {
            // With no toggles Any returns false, so IsOn stays off.
            this.IsOn = _toggles.Any(t => t.IsOn);
        }
    }
}
