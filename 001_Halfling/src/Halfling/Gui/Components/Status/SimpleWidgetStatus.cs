using System;

namespace Halfling.Gui.Components.Status
{
    /// <summary>
    /// Simple class that implements <see cref="IWidgetStatus"/> with public access to its properties and events.
    /// </summary>
    public class SimpleWidgetStatus : IWidgetStatus
    {
        private readonly object _sender;
        private bool _isActive;
        private bool _isInputEnabled;

        /// <summary>Occurs when the widget is activated.</summary>
        public event EventHandler<EventArgs> Activated;
        /// <summary>Occurs when the widget is deactivated.</summary>
        public event EventHandler<EventArgs> Deactivated;
        /// <summary>Occurs when the widget gets its input enabled.</summary>
        public event EventHandler<EventArgs> InputEnabled;
        /// <summary>Occurs when the widget gets its input disabled.</summary>
        public event EventHandler<EventArgs> InputDisabled;

        /// <summary>
        /// Gets or sets whether the widget should be activated (updated).
        /// </summary>
        public bool IsActive {
            get { return _isActive; }
            set {
                if (value != _isActive) {
                    _isActive = value;
                    if (_isActive) {
                        Activated?.Invoke(_sender, EventArgs.Empty);
                    } else {
                        Deactivated?.Invoke(_sender, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the widget should receive mouse and keyboard input.
        /// </summary>
        public bool IsInputEnabled {
            get { return _isInputEnabled; }
            set {
                if (value != _isInputEnabled) {
                    _isInputEnabled = value;
                    if (_isInputEnabled) {
                        InputEnabled?.Invoke(_sender, EventArgs.Empty);
                    } else {
                        InputDisabled?.Invoke(_sender, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleWidgetStatus"/> class.
        /// </summary>
        /// <param name="isActive">True if the widget is active; otherwise, false.</param>
        /// <param name="isInputEnabled">True if the widget should receive input; otherwise, false.</param>
        /// <param name="sender">The sender to pass when an event is invoked, or null to pass this status instance.</param>
        public SimpleWidgetStatus(bool isActive, bool isInputEnabled, object sender)
        {
            _sender = sender ?? this;
            _isActive = isActive;
            _isInputEnabled = isInputEnabled;
        }
    }
}
