/*
 * Lays out one rect inside another. It takes the outer provider's rect, shrinks it by
 * BorderPadding, places an inner rect of InnerRectSize according to InnerRectMode, and splits off
 * the leftover strip as a remainder rect. RefreshRect recomputes both whenever the outer rect or a
 * layout setting changes, and writes them into two SimpleRectProvider instances whose events this
 * class passes on. Separately it reports a desired size that combines inner size plus padding with
 * the desired size of the content placed in the remainder. That size is cached behind dirty flags,
 * and a setting change clears the matching flag and raises a potentially-changed event.
 */
using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Rects {
   [SerializeContent(Explicit = true)]
   public partial class InnerRectProvider : IRectProvider, IDesiredSizeProvider {

      /// <summary>
      /// These three IRectProvider events forward straight to _rect, which is built with this
      /// object as its sender, so subscribers see this provider as the sender of inner rect
      /// changes.
      /// </summary>
      event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged {
         add { _rect.ScreenRectChanged += value; }
         remove { _rect.ScreenRectChanged -= value; }
      }
      event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged {
         add { _rect.ScreenRectLocationChanged += value; }
         remove { _rect.ScreenRectLocationChanged -= value; }
      }
      event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged {
         add { _rect.ScreenRectSizeChanged += value; }
         remove { _rect.ScreenRectSizeChanged -= value; }
      }

      public Rect ScreenRect { get { return _rect.ScreenRect; } }

      /// <summary>
      /// Null is rejected because RefreshRect reads its ScreenRect. On a change the old provider's
      /// handler is removed before the new one is hooked, and the rects are recomputed at once so
      /// they match the new outer rect without waiting for an event.
      /// </summary>
      public IRectProvider OuterRectProvider {
         get { return p_outerRectProvider; }
         set {
            if (value == null) { throw new ArgumentNullException("value"); }
            if (value != p_outerRectProvider) {
               if (p_outerRectProvider != null) {
                  p_outerRectProvider.ScreenRectChanged -= _onOuterRectChanged;
                  _onOuterRectChanged = null;
               }
               p_outerRectProvider = value;
               // The wrapped handler is kept in _onOuterRectChanged so that exact delegate can be
               // removed later; the lambda passed to Create detaches a given handler from the
               // outer provider's ScreenRectChanged.
               _onOuterRectChanged = Events.WeakEventHandler<RectEventArgs>.Create(OnOuterRectChanged, (e) => p_outerRectProvider.ScreenRectChanged -= e);
               p_outerRectProvider.ScreenRectChanged += _onOuterRectChanged;

               RefreshRect();
            }
         }
      }

      /// <summary>
      /// Null is allowed here and makes the desired size just inner size plus padding. On any
      /// change both the width and the height subscriptions move to the new provider, and both
      /// desired sizes are invalidated, even when the new value is null.
      /// </summary>
      public IDesiredSizeProvider RemainderContentsDesiredSizeProvider {
         get { return p_remaiderContentsDesiredSizeProvider; }
         set {
            if (value != p_remaiderContentsDesiredSizeProvider) {
               if (p_remaiderContentsDesiredSizeProvider != null) {
                  p_remaiderContentsDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= _onRemainderContentsDesiredWidthPotentiallyChanged;
                  _onRemainderContentsDesiredWidthPotentiallyChanged = null;
                  p_remaiderContentsDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= _onRemainderContentsDesiredHeightPotentiallyChanged;
                  _onRemainderContentsDesiredHeightPotentiallyChanged = null;
               }
               p_remaiderContentsDesiredSizeProvider = value;
               if (p_remaiderContentsDesiredSizeProvider != null) {
                  _onRemainderContentsDesiredWidthPotentiallyChanged = Events.WeakEventHandler<EventArgs>.Create(OnRemainderContentsDesiredWidthPotentiallyChanged, (e) => p_remaiderContentsDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged -= e);
                  p_remaiderContentsDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged += _onRemainderContentsDesiredWidthPotentiallyChanged;
                  _onRemainderContentsDesiredHeightPotentiallyChanged = Events.WeakEventHandler<EventArgs>.Create(OnRemainderContentsDesiredHeightPotentiallyChanged, (e) => p_remaiderContentsDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged -= e);
                  p_remaiderContentsDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged += _onRemainderContentsDesiredHeightPotentiallyChanged;
               }
               InvalidateDesiredSizes();
            }
         }
      }

      /// <summary>
      /// Recomputed only while _needsRefreshDesiredWidth is set. The base is inner width plus left
      /// and right padding. With remainder content, modes that put the inner rect beside the
      /// remainder add the two widths, Top, Bottom and Center take Mathx.Max of the two, and Fill,
      /// TopStretch and BottomStretch use the remainder width alone. Example: Left mode, width 32,
      /// padding 4 and 4, remainder 100 gives 40 + 100 = 140.
      /// </summary>
      float IDesiredSizeProvider.DesiredScreenWidth {
         get {
            if (_needsRefreshDesiredWidth) {
               p_desiredScreenWidth = (InnerRectWidth + BorderPadding.Left + BorderPadding.Right);

               if (RemainderContentsDesiredSizeProvider != null) {
                  float remainderWidth = RemainderContentsDesiredSizeProvider.DesiredScreenWidth;
                  switch (InnerRectMode) {
                     case InnerRectMode.Fill:
                        p_desiredScreenWidth = remainderWidth;
                        break;
                     case InnerRectMode.TopLeft:
                     case InnerRectMode.TopRight:
                     case InnerRectMode.BottomLeft:
                     case InnerRectMode.BottomRight:
                        p_desiredScreenWidth += remainderWidth;
                        break;
                     case InnerRectMode.Top:
                     case InnerRectMode.Bottom:
                        p_desiredScreenWidth = Mathx.Max((InnerRectWidth + BorderPadding.Left + BorderPadding.Right), remainderWidth);
                        break;
                     case InnerRectMode.Left:
                     case InnerRectMode.Right:
                        p_desiredScreenWidth += remainderWidth;
                        break;
                     case InnerRectMode.Center:
                        p_desiredScreenWidth = Mathx.Max((InnerRectWidth + BorderPadding.Left + BorderPadding.Right), remainderWidth);
                        break;
                     case InnerRectMode.LeftStretch:
                     case InnerRectMode.RightStretch:
                        p_desiredScreenWidth += remainderWidth;
                        break;
                     case InnerRectMode.TopStretch:
                     case InnerRectMode.BottomStretch:
                        p_desiredScreenWidth = remainderWidth;
                        break;
                     default: throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
                  }
               }
               // The flag is cleared only after a successful computation, so an unknown mode
               // throws again on the next read.
               _needsRefreshDesiredWidth = false;
            }
            return p_desiredScreenWidth;
         }
      }
      /// <summary>
      /// This mirrors the width rule on the other axis. The corners, Top, Bottom, TopStretch and
      /// BottomStretch add the remainder height; Left, Right and Center take Mathx.Max; Fill,
      /// LeftStretch and RightStretch use the remainder height alone. Example: Top mode, height 32,
      /// padding 2 and 2, remainder 50 gives 36 + 50 = 86.
      /// </summary>
      float IDesiredSizeProvider.DesiredScreenHeight {
         get {
            if (_needsRefreshDesiredHeight) {
               p_desiredScreenHeight = (InnerRectHeight + BorderPadding.Top + BorderPadding.Bottom);

               if (RemainderContentsDesiredSizeProvider != null) {
                  float remainderHeight = RemainderContentsDesiredSizeProvider.DesiredScreenHeight;
                  switch (InnerRectMode) {
                     case InnerRectMode.Fill:
                        p_desiredScreenHeight = remainderHeight;
                        break;
                     case InnerRectMode.TopLeft:
                     case InnerRectMode.TopRight:
                     case InnerRectMode.BottomLeft:
                     case InnerRectMode.BottomRight:
                        p_desiredScreenHeight += remainderHeight;
                        break;
                     case InnerRectMode.Top:
                     case InnerRectMode.Bottom:
                        p_desiredScreenHeight += remainderHeight;
                        break;
                     case InnerRectMode.Left:
                     case InnerRectMode.Right:
                        p_desiredScreenHeight = Mathx.Max((InnerRectHeight + BorderPadding.Top + BorderPadding.Bottom), remainderHeight);
                        break;
                     case InnerRectMode.Center:
                        p_desiredScreenHeight = Mathx.Max((InnerRectHeight + BorderPadding.Top + BorderPadding.Bottom), remainderHeight);
                        break;
                     case InnerRectMode.LeftStretch:
                     case InnerRectMode.RightStretch:
                        p_desiredScreenHeight = remainderHeight;
                        break;
                     case InnerRectMode.TopStretch:
                     case InnerRectMode.BottomStretch:
                        p_desiredScreenHeight += remainderHeight;
                        break;
                     default: throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
                  }
               }
               _needsRefreshDesiredHeight = false;
            }
            return p_desiredScreenHeight;
         }
      }
      /// <summary>
      /// These events only signal that the cached value is stale; the new value is computed on the
      /// next read of DesiredScreenWidth or DesiredScreenHeight.
      /// </summary>
      event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged {
          add { e_desiredScreenWidthPotentiallyChanged += value; }
          remove { e_desiredScreenWidthPotentiallyChanged -= value; }
      }
      event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged {
          add { e_desiredScreenHeightPotentiallyChanged += value; }
          remove { e_desiredScreenHeightPotentiallyChanged -= value; }
      }

      /// <summary>
      /// Defaults to 32 by 32. The rects are refreshed first, then each axis is invalidated only if
      /// its own component changed, so changing only the height leaves the cached desired width and
      /// its event alone.
      /// </summary>
      [Serialize(Optional = true)]
      public Vector2D InnerRectSize {
         get { return p_innerRectSize; }
         set {
            if (!value.Equals(p_innerRectSize)) {
               Vector2D oldValue = p_innerRectSize;
               p_innerRectSize = value;
               RefreshRect();

               if (!oldValue.X.Equals(value.X)) {
                  InvalidateDesiredWidth();
               }
               if (!oldValue.Y.Equals(value.Y)) {
                  InvalidateDesiredHeight();
               }
            }
         }
      }

      /// <summary>
      /// Each axis setter builds a new size from the other axis and goes through InnerRectSize, so
      /// refresh and invalidation happen there.
      /// </summary>
      [Serialize(Optional = true, Write = false)]
      public float InnerRectWidth {
         get { return InnerRectSize.X; }
         set { InnerRectSize = new Vector2D(value, InnerRectSize.Y); }
      }
      [Serialize(Optional = true, Write = false)]
      public float InnerRectHeight {
         get { return InnerRectSize.Y; }
         set { InnerRectSize = new Vector2D(InnerRectSize.X, value); }
      }

      /// <summary>
      /// Defaults to Left. A mode change can alter how both axes combine, so both desired sizes are
      /// invalidated before the rects are recomputed.
      /// </summary>
      [Serialize(Optional = true)]
      public InnerRectMode InnerRectMode {
         get { return p_innerRectMode; }
         set {
            if (value != p_innerRectMode) {
               p_innerRectMode = value;
               InvalidateDesiredSizes();
               RefreshRect();
            }
         }
      }

      /// <summary>
      /// Desired sizes depend only on the padding sums, so an axis is invalidated only when its sum
      /// changes. Going from left 4, right 4 to left 2, right 6 shifts the rects but keeps the
      /// width sum at 8 and raises no width event.
      /// </summary>
      [Serialize(Optional = true)]
      public Borders BorderPadding {
         get { return p_borderPadding; }
         set {
            if (!value.Equals(p_borderPadding)) {
               Borders oldValue = p_borderPadding;
               p_borderPadding = value;
               RefreshRect();

               if (!(oldValue.Left + oldValue.Right).Equals(value.Left + value.Right)) {
                  InvalidateDesiredWidth();
               }
               if (!(oldValue.Top + oldValue.Bottom).Equals(value.Top + value.Bottom)) {
                  InvalidateDesiredHeight();
               }
            }
         }
      }

      /// <summary>
      /// When set, an inner rect reaching past the padded outer rect is cut to their intersection,
      /// and if the two do not overlap the whole padded outer rect is used. It affects only the
      /// rects, not the desired sizes.
      /// </summary>
      [Serialize(Optional = true)]
      public bool ClipInnerRect {
         get { return p_clipInnerRect; }
         set {
            if (value != p_clipInnerRect) {
               p_clipInnerRect = value;
               RefreshRect();
            }
         }
      }

      public InnerRectProvider(IRectProvider outerRectProvider) {
         // Both dirty flags start set so the first read computes the desired size.
         _needsRefreshDesiredWidth = true;
         _needsRefreshDesiredHeight = true;
         p_innerRectSize = new Vector2D(32f, 32f);
         p_innerRectMode = InnerRectMode.Left;

         if (outerRectProvider == null) {
            throw new ArgumentNullException("outerRectProvider");
         }
         // _rect and _remainderRect must exist before OuterRectProvider is assigned, because that
         // setter calls RefreshRect, which writes both.
         _rect = new SimpleRectProvider(Rect.Zero, this);
         _remainderRect = new SimpleRectProvider(Rect.Zero, this);
         // The remainder is exposed as RemainderRectProvider, a ReadOnlyRectProvider wrapping
         // _remainderRect; within this class only RefreshRect assigns its rect.
         RemainderRectProvider = new ReadOnlyRectProvider(_remainderRect);

         OuterRectProvider = outerRectProvider;
      }

      /// <summary>
      /// Copies the four layout settings through their setters, so each differing one refreshes the
      /// rects and raises its invalidation events; the outer provider and the remainder content
      /// provider are not copied.
      /// </summary>
      public void CopySettingsFrom(InnerRectProvider other) {
         if (other == null) {
            throw new ArgumentNullException("other");
         }
         InnerRectSize = other.InnerRectSize;
         InnerRectMode = other.InnerRectMode;
         BorderPadding = other.BorderPadding;
         ClipInnerRect = other.ClipInnerRect;
      }

      private void OnOuterRectChanged(object sender, RectEventArgs e) {
         RefreshRect();
      }

      private void OnRemainderContentsDesiredWidthPotentiallyChanged(object sender, EventArgs e) {
         InvalidateDesiredWidth();
      }
      private void OnRemainderContentsDesiredHeightPotentiallyChanged(object sender, EventArgs e) {
         InvalidateDesiredHeight();
      }

      private void InvalidateDesiredSizes() {
         InvalidateDesiredWidth();
         InvalidateDesiredHeight();
      }
      /// <summary>
      /// The dirty flag is set before the event is raised, so a handler that reads
      /// DesiredScreenWidth straight away gets a recomputed value.
      /// </summary>
      private void InvalidateDesiredWidth() {
         _needsRefreshDesiredWidth = true;
         e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
      }
      private void InvalidateDesiredHeight() {
         _needsRefreshDesiredHeight = true;
         e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// Example: if the padded outer rect spans left 0 to right 200 and top 0 to bottom 100, Right
      /// mode with a 32 by 32 inner size places the inner rect at x 168 (200 - 32) and y 34 (center
      /// 50 - 16). The remainder then runs from edges 0,0 to 168,100.
      /// </summary>
      private void RefreshRect() {
         Rect outerRect = BorderPadding.ShrinkRect(OuterRectProvider.ScreenRect);
         Rect innerRect = GetInnerRect(outerRect);
         // Clipping happens before the remainder is computed, so the remainder is measured from
         // the clipped inner edges.
         if (ClipInnerRect) {
            innerRect = innerRect.FindIntersection(outerRect) ?? outerRect;
         }
         _rect.ScreenRect = innerRect;
         _remainderRect.ScreenRect = GetRemainderRect(innerRect, outerRect);
      }

      /// <summary>
      /// Each mode anchors the fixed-size inner rect to an edge, a corner or the center of the
      /// padded outer rect, with edge-centered modes offset by half the inner size from the outer
      /// center. The Stretch modes keep one fixed dimension and take the other from the outer rect,
      /// and Fill returns the outer rect itself.
      /// </summary>
      private Rect GetInnerRect(Rect outerRect) {
         switch (InnerRectMode) {
            case InnerRectMode.Fill: return outerRect;
            case InnerRectMode.TopLeft: return new Rect(outerRect.TopLeftCorner, InnerRectSize);
            case InnerRectMode.Top: return new Rect(outerRect.Center.X - InnerRectWidth / 2f, outerRect.Top, InnerRectWidth, InnerRectHeight);
            case InnerRectMode.TopRight: return new Rect(outerRect.Right - InnerRectWidth, outerRect.Top, InnerRectWidth, InnerRectHeight);
            case InnerRectMode.Left: return new Rect(outerRect.Left, outerRect.Center.Y - InnerRectHeight / 2f, InnerRectWidth, InnerRectHeight);
            case InnerRectMode.Center: return Rect.CenteredOn(outerRect.Center, InnerRectSize);
            case InnerRectMode.Right: return new Rect(outerRect.Right - InnerRectWidth, outerRect.Center.Y - InnerRectHeight / 2f, InnerRectWidth, InnerRectHeight);
            case InnerRectMode.BottomLeft: return new Rect(outerRect.Left, outerRect.Bottom - InnerRectHeight, InnerRectWidth, InnerRectHeight);
            case InnerRectMode.Bottom: return new Rect(outerRect.Center.X - InnerRectWidth / 2f, outerRect.Bottom - InnerRectHeight, InnerRectWidth, InnerRectHeight);
            case InnerRectMode.BottomRight: return new Rect(outerRect.Right - InnerRectWidth, outerRect.Bottom - InnerRectHeight, InnerRectWidth, InnerRectHeight);
            case InnerRectMode.LeftStretch: return new Rect(outerRect.Left, outerRect.Top, InnerRectWidth, outerRect.Height);
            case InnerRectMode.RightStretch: return new Rect(outerRect.Right - InnerRectWidth, outerRect.Top, InnerRectWidth, outerRect.Height);
            case InnerRectMode.TopStretch: return new Rect(outerRect.Left, outerRect.Top, outerRect.Width, InnerRectHeight);
            case InnerRectMode.BottomStretch: return new Rect(outerRect.Left, outerRect.Bottom - InnerRectHeight, outerRect.Width, InnerRectHeight);
            default: throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
         }
      }
      /// <summary>
      /// The remainder is the part of the padded outer rect on the side away from the inner rect's
      /// anchor. Corner modes leave only the diagonal region: TopLeft gives the area right of and
      /// below the inner rect, not an L shape. Fill and Center return the whole outer rect, so
      /// there the remainder overlaps the inner rect.
      /// </summary>
      private Rect GetRemainderRect(Rect innerRect, Rect outerRect) {
         switch (InnerRectMode) {
            case InnerRectMode.Fill: return outerRect;
            case InnerRectMode.TopLeft: return Rect.FromEdges(innerRect.Right, innerRect.Bottom, outerRect.Right, outerRect.Bottom);
            case InnerRectMode.Top: return Rect.FromEdges(outerRect.Left, innerRect.Bottom, outerRect.Right, outerRect.Bottom);
            case InnerRectMode.TopRight: return Rect.FromEdges(outerRect.Left, innerRect.Bottom, innerRect.Left, outerRect.Bottom);
            case InnerRectMode.Left: return Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right, outerRect.Bottom);
            case InnerRectMode.Center: return outerRect;
            case InnerRectMode.Right: return Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left, outerRect.Bottom);
            case InnerRectMode.BottomLeft: return Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right, innerRect.Top);
            case InnerRectMode.Bottom: return Rect.FromEdges(outerRect.Left, outerRect.Top, outerRect.Right, innerRect.Top);
            case InnerRectMode.BottomRight: return Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left, innerRect.Top);
            case InnerRectMode.LeftStretch: return Rect.FromEdges(innerRect.Right, outerRect.Top, outerRect.Right, outerRect.Bottom);
            case InnerRectMode.RightStretch: return Rect.FromEdges(outerRect.Left, outerRect.Top, innerRect.Left, outerRect.Bottom);
            case InnerRectMode.TopStretch: return Rect.FromEdges(outerRect.Left, innerRect.Bottom, outerRect.Right, outerRect.Bottom);
            case InnerRectMode.BottomStretch: return Rect.FromEdges(outerRect.Left, outerRect.Top, outerRect.Right, innerRect.Top);
            default: throw new NotSupportedException(string.Format("Unknown InnerRectMode '{0}'.", InnerRectMode));
         }
      }
   }
}
