/*
 * Keeps a widget's screen rect equal to the rect of an IRectProvider while the component is
 * active. Provider changes arrive through a weak subscription and are copied onto the widget. With
 * ForceOverride on, any change to the widget's own rect is also answered by copying the provider's
 * rect back. Activation attaches the widget handler when needed and syncs once, and deactivation
 * detaches it.
 */
using System;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Rects
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetSimpleRectController : WidgetComponent
    {
        public IRectProvider RectProvider
        {
            get => p_rectProvider;
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Assigning the same provider again does nothing, which avoids subscribing twice.
                if (value != p_rectProvider)
                {
                    // The old provider is null on the first assignment, so there is nothing to
                    // unsubscribe.
                    if (p_rectProvider != null)
                        WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider,
                            "ScreenRectChanged", OnProvidedRectChanged);

                    p_rectProvider = value;

                    // A weak subscription is used, so the handler does not rely on this controller
                    // being detached before the provider goes away.
                    WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, "ScreenRectChanged",
                        OnProvidedRectChanged);
                    RefreshWidgetScreenRect();
                }
            }
        }

        [Serialize(Optional = true)]
        public bool ForceOverride
        {
            get => p_forceOverride;
            set
            {
                if (value != p_forceOverride)
                {
                    p_forceOverride = value;

                    // While inactive only the flag changes; OnComponentActivated reads it later to
                    // decide whether to subscribe.
                    if (IsActive)
                    {
                        if (p_forceOverride)
                        {
                            Widget.ScreenRectChanged += OnWidgetScreenRectChanged;
                            RefreshWidgetScreenRect();
                        }
                        else
                        {
                            Widget.ScreenRectChanged -= OnWidgetScreenRectChanged;
                        }
                    }
                }
            }
        }

        public WidgetSimpleRectController(IRectProvider rectProvider)
        {
            // Set through the field, not the property, so no widget handler is attached here;
            // activation does that.
            p_forceOverride = true;
            if (rectProvider == null)
                throw new ArgumentNullException("rectProvider");

            RectProvider = rectProvider;
        }

        /// <summary>
        /// Copies the member fields over from another WidgetSimpleRectController.
        /// </summary>
        /// <param name="other">The WidgetSimpleRectController to copy the member values from.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="other" /> is <c>null</c>.</exception>
        public void CopySettingsFrom(WidgetSimpleRectController other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            base.CopySettingsFrom(other);
            // Goes through the property so an active controller updates its widget subscription at
            // once; the provider itself is not copied.
            ForceOverride = other.ForceOverride;
        }

        protected override void OnComponentActivated()
        {
            if (ForceOverride)
                Widget.ScreenRectChanged += OnWidgetScreenRectChanged;
            RefreshWidgetScreenRect();
        }

        protected override void OnComponentDeactivated()
        {
            // The flag matches the state at activation, because the setter keeps the subscription
            // in step while active.
            if (ForceOverride)
                Widget.ScreenRectChanged -= OnWidgetScreenRectChanged;
        }

        #region Event Handlers

        /// <summary>
        /// Reverts any outside change to the widget's rect back to the provider's rect.
        /// </summary>
        private void OnWidgetScreenRectChanged(object sender, RectEventArgs e)
        {
            RefreshWidgetScreenRect();
        }

        private void OnProvidedRectChanged(object sender, RectEventArgs e)
        {
            RefreshWidgetScreenRect();
        }

        #endregion

        private void RefreshWidgetScreenRect()
        {
            // Inactive controllers leave the widget alone; the rect is copied again on the next
            // activation.
            if (IsActive)
                Widget.ScreenRect = RectProvider.ScreenRect;
        }
    }
}
