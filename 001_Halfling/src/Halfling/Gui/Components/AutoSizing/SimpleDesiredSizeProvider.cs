/*
 * Holds a width and height that can be set directly, raising the matching change event only when a
 * new value differs from the stored one.
 */
using System;

namespace Halfling.Gui.Components.AutoSizing
{
    public class SimpleDesiredSizeProvider : IDesiredSizeProvider
    {
        private float _desiredScreenWidth;
        private float _desiredScreenHeight;
        /// <summary>
        /// Passed as sender when raising events; the constructor falls back to this instance when
        /// given null.
        /// </summary>
        private readonly object _sender;

        public event EventHandler<EventArgs> DesiredScreenWidthPotentiallyChanged;
        public event EventHandler<EventArgs> DesiredScreenHeightPotentiallyChanged;

        public float DesiredScreenWidth
        {
            get { return _desiredScreenWidth; }
            set
            {
                // float.Equals treats NaN as equal to NaN, so setting NaN twice raises the event
                // once, and setting an equal value raises nothing.
                if (!value.Equals(_desiredScreenWidth))
                {
                    _desiredScreenWidth = value;
                    DesiredScreenWidthPotentiallyChanged?.Invoke(_sender, EventArgs.Empty);
                }
            }
        }

        public float DesiredScreenHeight
        {
            get { return _desiredScreenHeight; }
            set
            {
                if (!value.Equals(_desiredScreenHeight))
                {
                    _desiredScreenHeight = value;
                    DesiredScreenHeightPotentiallyChanged?.Invoke(_sender, EventArgs.Empty);
                }
            }
        }

        /// <summary>A provider that desires no size until its sizes are set; it raises its events as itself.</summary>
        public SimpleDesiredSizeProvider()
            : this(0f, 0f, null)
        {
        }

        /// <summary>
        /// Sets the initial sizes without raising either event.
        /// </summary>
        public SimpleDesiredSizeProvider(float desiredScreenWidth, float desiredScreenHeight, object sender)
        {
            _sender = sender ?? this;
            _desiredScreenWidth = desiredScreenWidth;
            _desiredScreenHeight = desiredScreenHeight;
        }
    }
}
