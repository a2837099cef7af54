/*
 * Keeps two independent flags for a standalone widget, plain activation and input activation. Each
 * flag raises its activated or deactivated event only when its value actually changes, and the
 * sender is the object given to the constructor or, if that is null, the status itself. Every
 * interface activation and rendering event is routed onto the public SelfActivated and
 * SelfDeactivated handler lists. IsRenderingActive and IsSelfRenderingActive both read SelfActive,
 * so the rendering state always mirrors plain activation.
 */
using System;

namespace Halfling.Gui.Components.Status
{
    public class SimpleWidgetStatus : IWidgetStatus
    {
        /// <summary>
        /// Passed as the sender of every event raised here; the constructor never leaves it null.
        /// </summary>
        private readonly object _sender;
        private bool p_selfActive;
        private bool p_selfInputActive;

        /// <summary>
        /// Forwards to the public event, so subscribing through the interface or through the class
        /// fills the same invocation list.
        /// </summary>
        event EventHandler<EventArgs> IWidgetStatus.Activated
        {
            add { SelfActivated += value; }
            remove { SelfActivated -= value; }
        }

        event EventHandler<EventArgs> IWidgetStatus.Deactivated
        {
            add { SelfDeactivated += value; }
            remove { SelfDeactivated -= value; }
        }

        public event EventHandler<EventArgs> SelfActivated;
        public event EventHandler<EventArgs> SelfDeactivated;

        event EventHandler<EventArgs> IWidgetStatus.InputActivated
        {
            add { SelfInputActivated += value; }
            remove { SelfInputActivated -= value; }
        }

        event EventHandler<EventArgs> IWidgetStatus.InputDeactivated
        {
            add { SelfInputDeactivated += value; }
            remove { SelfInputDeactivated -= value; }
        }

        public event EventHandler<EventArgs> SelfInputActivated;
        public event EventHandler<EventArgs> SelfInputDeactivated;

        /// <summary>
        /// The rendering events alias the activation events: a RenderingActivated handler fires
        /// exactly when SelfActive turns true.
        /// </summary>
        event EventHandler<EventArgs> IWidgetStatus.RenderingActivated
        {
            add { SelfActivated += value; }
            remove { SelfActivated -= value; }
        }

        event EventHandler<EventArgs> IWidgetStatus.RenderingDeactivated
        {
            add { SelfDeactivated += value; }
            remove { SelfDeactivated -= value; }
        }

        event EventHandler<EventArgs> IWidgetStatus.SelfRenderingActivated
        {
            add { SelfActivated += value; }
            remove { SelfActivated -= value; }
        }

        event EventHandler<EventArgs> IWidgetStatus.SelfRenderingDeactivated
        {
            add { SelfDeactivated += value; }
            remove { SelfDeactivated -= value; }
        }

        /// <summary>Same as <see cref="SelfActive"/>: a simple status has no parent.</summary>
        public bool IsActive
        {
            get { return SelfActive; }
            set { SelfActive = value; }
        }

        public bool SelfActive
        {
            get => p_selfActive;
            set
            {
                // Assigning the current value is a no-op, so repeated assignments never raise
                // duplicate events.
                if (value != p_selfActive)
                {
                    p_selfActive = value;
                    if (p_selfActive)
                    {
                        SelfActivated?.Invoke(_sender, EventArgs.Empty);
                    }
                    else
                    {
                        SelfDeactivated?.Invoke(_sender, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Read-only through the interface; changing it requires the class's own SelfInputActive
        /// setter.
        /// </summary>
        bool IWidgetStatus.IsInputActive
        {
            get => SelfInputActive;
        }

        public bool SelfInputActive
        {
            get => p_selfInputActive;
            set
            {
                if (value != p_selfInputActive)
                {
                    p_selfInputActive = value;
                    if (p_selfInputActive)
                    {
                        SelfInputActivated?.Invoke(_sender, EventArgs.Empty);
                    }
                    else
                    {
                        SelfInputDeactivated?.Invoke(_sender, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// With no parent there is nothing else to combine with, so both rendering flags report
        /// SelfActive.
        /// </summary>
        bool IWidgetStatus.IsRenderingActive
        {
            get { return SelfActive; }
        }

        bool IWidgetStatus.IsSelfRenderingActive
        {
            get { return SelfActive; }
        }

        public SimpleWidgetStatus(bool selfActive, bool selfInputActive, object sender)
        {
            // Assigned before the setters run, because they pass _sender to the events they raise.
            _sender = sender ?? this;

            // The fields start false, so passing true flips the flag through the setter; no
            // handler can be attached yet, so nothing observes that event.
            SelfActive = selfActive;
            SelfInputActive = selfInputActive;
        }
    }
}
