/*
 * Combines several toggles into one that is on while any of them is on. The constructor copies the
 * toggles, weakly subscribes to each one's change event, then evaluates once; every later change
 * re-scans all toggles.
 */
using System.Linq;
using Halfling.Events;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// A toggle that's on (on-value is <c>true</c>) when at least one of its sub-toggles is on.
    /// </summary>
    public class OrToggle : BaseToggle
    {
        private readonly IToggle[] _toggles;

        /// <inheritdoc />
        public OrToggle(params IToggle[] toggles)
        {
            if (toggles == null) throw new System.ArgumentNullException(nameof(toggles));
            // Copying means later edits to the caller's array don't change which toggles are read.
            _toggles = new IToggle[toggles.Length];
            for (int i = 0; i < toggles.Length; i++)
            {
                IToggle toggle = toggles[i];
                if (toggle == null) throw new System.ArgumentException($"The specified toggle at index {i} is null.");
                _toggles[i] = toggle;
                WeakEventHandler.Subscribe<IToggle, System.EventArgs>(toggle, nameof(toggle.IsOnChanged), OnToggleIsOnChanged);
            }

            // Sets the initial state; the handler ignores its null arguments. With no toggles, Any
            // yields false, so it stays off.
            OnToggleIsOnChanged(null, null);
        }

        private void OnToggleIsOnChanged(object sender, System.EventArgs e)
        {
            IsOn = _toggles.Any(t => t.IsOn);
        }
    }
}
