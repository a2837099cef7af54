/*
 * Stores a desired screen width and height that callers can reassign, and raises the matching
 * change event only when a setter receives a value different from the stored one.
 */
using System;

namespace Halfling.Gui.Components.AutoSizing
{
    public partial class SimpleDesiredSizeProvider
    {
        public event EventHandler<EventArgs> DesiredScreenWidthPotentiallyChanged;
        public event EventHandler<EventArgs> DesiredScreenHeightPotentiallyChanged;

        public float DesiredScreenWidth
        {
            get { return _desiredScreenWidth; }
            set {
                // Equals rather than == makes a repeated NaN count as unchanged, so setting NaN
                // twice raises no event.
                if (value.Equals(_desiredScreenWidth)) return;
                _desiredScreenWidth = value;
                // Copying the delegate before the null check keeps a concurrent unsubscribe from
                // nulling it between the check and the call.
                var handler = DesiredScreenWidthPotentiallyChanged;
                if (handler != null)
                    handler(_sender, EventArgs.Empty);
            }
        }
        public float DesiredScreenHeight
        {
            get { return _desiredScreenHeight; }
            set {
                if (value.Equals(_desiredScreenHeight)) return;
                _desiredScreenHeight = value;
                var handler = DesiredScreenHeightPotentiallyChanged;
                if (handler != null)
                    handler(_sender, EventArgs.Empty);
            }
        }

        public SimpleDesiredSizeProvider(
            float desiredScreenWidth, float desiredScreenHeight, object sender)
        {
            // A null sender makes events report this provider as their sender; the constructor
            // itself raises no events.
            _sender = sender ?? this;
            _desiredScreenWidth = desiredScreenWidth;
            _desiredScreenHeight = desiredScreenHeight;
        }
    }
}
