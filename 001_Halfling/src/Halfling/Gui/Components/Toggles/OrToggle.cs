using Halfling.Events;
using System;
using System.Linq;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// An <see cref="IToggle"/> helper which is on whenever any of its
    /// toggles is on.
    /// </summary>
    public partial class OrToggle : BaseToggle
    {
        /// <summary>
        /// Default constructor taking a variable number of toggles which will
        /// define whether or not this toggle is "on".
        /// </summary>
        /// <param name="toggles">
        /// A variable array of <see cref="IToggle"/> instances which will be
        /// checked to determine whether or not this toggle is "on" or "off".
        /// </param>
        public OrToggle(params IToggle[] toggles)
        {
            if (toggles == null) { throw new ArgumentNullException(nameof(toggles)); }

            _toggles = new IToggle[toggles.Length];
            for (var i = 0; i < toggles.Length; i++)
            {
                var toggle = toggles[i];
                _toggles[i] = toggle ?? throw new ArgumentException($"The specified toggle at index {i} is null.");

                WeakEventHandler.Subscribe(toggle, nameof(toggle.IsOnChanged), OnToggleIsOnChanged);
            }

            OnToggleIsOnChanged(null, null);
        }

        #region Private Methods

        private void OnToggleIsOnChanged(object sender, EventArgs e)
        {
            this.IsOn = _toggles.Any((t) => t.IsOn);
        }

        #endregion Private Methods
    }
}
