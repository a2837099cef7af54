/*
 * Keeps a widget's screen rect equal to a provider's rect. It copies the provider's rect into the
 * widget whenever the provider's rect changes and also whenever the widget's own rect changes, so
 * other assignments to the widget are overwritten. Copying happens only while the component is
 * active, and activation copies once so the widget catches up on changes made while it was
 * inactive.
 */
using System;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Rects {
   [SerializeContent(Explicit = true)]
   public partial class WidgetSimpleRectController : WidgetComponent {

      public IRectProvider RectProvider {
         get { return p_rectProvider; }
         // Null is rejected. Swapping providers unhooks the stored handler from the old provider
         // before hooking a fresh one, then copies the new rect at once.
         set {
            if (value == null) { throw new ArgumentNullException("value"); }
            if (value != p_rectProvider) {
               if (p_rectProvider != null) {
                  p_rectProvider.ScreenRectChanged -= _onProvidedRectChanged;
                  _onProvidedRectChanged = null;
               }
               p_rectProvider = value;
               _onProvidedRectChanged = WeakEventHandler<RectEventArgs>.Create(OnProvidedRectChanged, (e) => p_rectProvider.ScreenRectChanged -= e);
               p_rectProvider.ScreenRectChanged += _onProvidedRectChanged;
               RefreshWidgetScreenRect();
            }
         }
      }

      public WidgetSimpleRectController(IRectProvider rectProvider) {
         if (rectProvider == null) {
            throw new ArgumentNullException("rectProvider");
         }
         RectProvider = rectProvider;
      }

      protected override void OnComponentActivated() {
         Widget.ScreenRectChanged += OnWidgetScreenRectChanged;
         RefreshWidgetScreenRect();
      }
      /// <summary>
      /// Only the widget subscription is dropped; the provider subscription stays, and IsActive
      /// stops any copying.
      /// </summary>
      protected override void OnComponentDeactivated() {
         Widget.ScreenRectChanged -= OnWidgetScreenRectChanged;
      }

      private void OnWidgetScreenRectChanged(object sender, RectEventArgs e) {
         RefreshWidgetScreenRect();
      }
      private void OnProvidedRectChanged(object sender, RectEventArgs e) {
         RefreshWidgetScreenRect();
      }

      private void RefreshWidgetScreenRect() {
         if (IsActive) {
            Widget.ScreenRect = RectProvider.ScreenRect;
         }
      }
   }
}
