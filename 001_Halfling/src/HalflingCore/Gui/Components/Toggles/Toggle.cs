using System;
using System.Linq;
using Halfling.Events;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// Interface that specifies components that can behave like a toggle. These toggles will notify observers when it turns on or off.
    /// </summary>
    public interface IToggle
    {
        /// <summary>
        /// Event raised when this toggle object's IsOn property changes.
        /// </summary>
        event EventHandler<EventArgs> IsOnChanged;

        /// <summary>
        /// Property that returns true if this toggle is on, false otherwise.
        /// </summary>
        bool IsOn { get; }
    }

    /// <summary>
    /// This class is a base toggle implementation. IsOn is a protected writable value for subclasses.
    /// </summary>
    public abstract partial class BaseToggle
    {
        /// <summary>
        /// Event raised when this toggle object's IsOn property changes.
        /// </summary>
        public event EventHandler<EventArgs> IsOnChanged;

        /// <summary>
        /// Property that returns true if this toggle is on, false otherwise. Subclasses should write to this value.
        /// </summary>
        public bool IsOn
        {
            get { return p_isOn; }
            protected set
            {
                if (value != p_isOn)
                {
                    p_isOn = value;
                    IsOnChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// This class is a toggle that turns on when any of its composite IToggles is on.
    /// </summary>
    public partial class OrToggle : BaseToggle
    {
        /// <summary>
        /// Initializes a new OrToggle object.
        /// </summary>
        /// <param name="toggles">The toggles that this OrToggle will depend on. It will turn on if any of these toggles is on, off otherwise.</param>
        public OrToggle(params IToggle[] toggles)
        {
            if (toggles == null)
            {
                throw new ArgumentNullException("toggles");
            }

            _toggles = new IToggle[toggles.Length];
            for (int i = 0; i < toggles.Length; ++i)
            {
                IToggle toggle = toggles[i];
                if (toggle == null)
                {
                    throw new ArgumentException(string.Format("The specified toggle at index {0} is null.", i));
                }

                _toggles[i] = toggle;
                toggle.IsOnChanged += WeakEventHandler<EventArgs>.Create(OnToggleIsOnChanged, eh => { toggle.IsOnChanged -= eh; });
            }

            OnToggleIsOnChanged(null, null);
        }

        private void OnToggleIsOnChanged(object sender, EventArgs e)
        {
            IsOn = _toggles.Any(t => t.IsOn);
        }
    }
}
