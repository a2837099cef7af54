/*
 * Lays out and draws a widget's text, and answers geometry queries about it for caret placement
 * and auto-sizing. Setting a property or moving the screen rect feeds the shared TextBuilder and
 * marks the text stale. OnRefresh runs once before the next GUI draw, rebuilds the render node
 * from the builder's glyph geometry and records per-character rects and overall bounds. Desired
 * size and contents bounds are measured separately and lazily: the builder's rect is swapped
 * temporarily, geometry is built, and the rect is restored. The query methods call OnRefresh
 * first, so they never read stale character rects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Values;
using Color = Halfling.Graphics.Color;

namespace Halfling.Gui.Components.Graphics
{
    /// <summary>
    /// A component that, when active, builds render nodes that represent the text of the widget.
    /// </summary>
    public class WidgetTextRenderer : WidgetComponent, IDesiredSizeProvider, IModifiableTextProvider, IContentsBoundsProvider
    {
        #region Fields
        /// <summary>
        /// Holds text, font, colors and layout settings, and is the source of every glyph
        /// measurement. Its Rect is the pixel-space layout area, set in
        /// OnScreenRectOrOffsetOrUIScaleChanged and swapped briefly by the measuring helpers.
        /// </summary>
        private readonly TextBuilder _textBuilder = new TextBuilder("", IntRect.Zero);
        /// <summary>
        /// One UI-space rect per glyph, in the order BuildTextGeometry yields them, so a caret
        /// index equals a glyph index. Stays empty when XmlFormatting is true.
        /// </summary>
        private readonly List<Rect> _charRects = new List<Rect>();

        /// <summary>
        /// True while a pre-draw OnRefresh callback is pending; SetNeedsRefresh sets it and
        /// OnRefresh clears it, so at most one callback is queued.
        /// </summary>
        private bool _needsRefresh = false;
        /// <summary>
        /// Union of all glyph rects from the last refresh, in UI space; Rect.Zero means no glyphs
        /// were measured.
        /// </summary>
        private Rect _bounds;

        /// <summary>
        /// Starts true so the first DesiredScreenWidth/Height read measures; set back to true by
        /// every invalidation.
        /// </summary>
        private bool _needsRefreshDesiredSize = true;
        private Vector2D _desiredSize;

        /// <summary>
        /// Same lazy pattern as the desired-size flag, for ContentsBounds.
        /// </summary>
        private bool _needsRefreshContentsBounds = true;
        private Rect _contentsBounds;

        /// <summary>
        /// Backing fields for the configuration properties; their setters decide when layout is
        /// recomputed.
        /// </summary>
        private IRectProvider p_rectProvider;
        private IValueProvider<Vector2D> p_offsetProvider;
        private Borders p_padding;
        private bool p_clip;
        #endregion


        #region Events
        /// <summary>
        /// Raised from the Text setter with the old and new strings, after a refresh is scheduled
        /// and sizes are invalidated.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>> TextChanged;
        /// <summary>
        /// Raised at the end of every OnRefresh, even if the bounds did not change.
        /// </summary>
        public event EventHandler<EventArgs> TextGeometryChanged;
        /// <summary>
        /// Raised by OnRefresh only when the recomputed bounds differ from the previous ones.
        /// </summary>
        public event EventHandler<RectEventArgs> BoundsChanged;

        // From IDesiredSizeProvider implementation
        private EventHandler<EventArgs> e_desiredScreenWidthPotentiallyChanged;
        /// <summary>
        /// Explicit interface events backed by private delegates, all raised together by
        /// InvalidateDesiredSizesAndContentsBounds.
        /// </summary>
        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
        {
            add { e_desiredScreenWidthPotentiallyChanged += value; }
            remove { e_desiredScreenWidthPotentiallyChanged -= value; }
        }
        private EventHandler<EventArgs> e_desiredScreenHeightPotentiallyChanged;
        event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
        {
            add { e_desiredScreenHeightPotentiallyChanged += value; }
            remove { e_desiredScreenHeightPotentiallyChanged -= value; }
        }

        // From IContentsBoundsProvider implementation
        private EventHandler<EventArgs> e_contentsBoundsPotentiallyChanged;
        event EventHandler<EventArgs> IContentsBoundsProvider.ContentsBoundsPotentiallyChanged
        {
            add { e_contentsBoundsPotentiallyChanged += value; }
            remove { e_contentsBoundsPotentiallyChanged -= value; }
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Constructs a new instance of a WidgetTextRenderer object.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown when the value provided for rectProvider is null.</exception>
        public WidgetTextRenderer(IRectProvider rectProvider)
        {
            // Checked here as well as in the setter, so the reported parameter name is the
            // constructor's.
            if (rectProvider == null) { throw new ArgumentNullException("rectProvider"); }
            // Assigned through the RectProvider setter so its subscription logic runs.
            RectProvider = rectProvider;
        }

        /// <summary>
        /// Copies the settings from another WidgetTextRenderer to this one.<para/>
        /// Does not copy over the RectProvider.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown when the value passed for 'other' is null.</exception>
        public void CopySettingsFrom(WidgetTextRenderer other)
        {
            // Copies through the public setters, so every value that differs schedules a refresh
            // and invalidates sizes as if set by hand. Neither RectProvider nor OffsetProvider is
            // copied.
            if (other == null) { throw new ArgumentNullException("other"); }

            base.CopySettingsFrom(other);

            Text = other.Text;
            XmlFormatting = other.XmlFormatting;
            Font = other.Font;
            Color = other.Color;
            BackgroundColor = other.BackgroundColor;
            FontSize = other.FontSize;
            FontStyle = other.FontStyle;
            HAlignment = other.HAlignment;
            VAlignment = other.VAlignment;
            AutoWrap = other.AutoWrap;
            CharacterMask = other.CharacterMask;
            Padding = other.Padding;
            Clip = other.Clip;
        }

        /// <summary>
        /// Returns the UI-space rect of the glyph at index; an index outside _charRects makes the
        /// list indexer throw. Requires plain text, because _charRects is only filled without XML,
        /// and an active component.
        /// </summary>
        public Rect GetCharRect(int index)
        {
            if (XmlFormatting) { throw new InvalidOperationException("Cannot get a character rect when XmlFormatting is true."); }
            if (!IsActive) { throw new InvalidOperationException("Cannot retrieve a character rect when the WidgetTextRenderer that is not active."); }

            OnRefresh(); // Just in case this rect changed since the last refresh.
            return _charRects[index];
        }

        /// <summary>
        /// Picks the caret position nearest to cursorLoc over every glyph edge. Vertical distance
        /// to the glyph's row comes first, horizontal distance to the edge breaks ties. Returns
        /// null when there are no glyphs.
        /// </summary>
        public CaretLocation? GetBestCaretLocation(Vector2D cursorLoc)
        {
            if (XmlFormatting) { throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true."); }
            if (!IsActive) { throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active."); }

            OnRefresh(); // Just in case the text changed since the last refresh.
            float bestDy = float.MaxValue;
            float bestDx = float.MaxValue;
            CaretLocation? bestLoc = null;
            // Each glyph offers two candidates, its left and right edges. Strict comparisons mean
            // the earliest candidate wins an exact tie. Example: cursor (12, 5), glyph left 10,
            // right 20, top 0, bottom 10 gives dy 0, leftDx 2 and rightDx 8, so the left side is
            // kept.
            for (int i = 0; i < _charRects.Count; i++)
            {
                Rect charRect = _charRects[i];
                float dy = GetYDist(charRect, cursorLoc);
                float leftDx = Math.Abs(charRect.Left - cursorLoc.X);
                if (dy < bestDy || (dy == bestDy && leftDx < bestDx))
                {
                    bestDy = dy;
                    bestDx = leftDx;
                    bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
                }
                float rightDx = Math.Abs(charRect.Right - cursorLoc.X);
                if (dy < bestDy || (dy == bestDy && rightDx < bestDx))
                {
                    bestDy = dy;
                    bestDx = rightDx;
                    bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
                }
            }

            return bestLoc;
        }

        /// <summary>
        /// Finds the nearest caret position on glyphs lying above the given caret. Used for moving
        /// the caret up a line. Returns null when nothing lies above.
        /// </summary>
        public CaretLocation? GetBestCaretLocationAbove(CaretLocation caretLoc)
        {
            if (XmlFormatting) { throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true."); }
            if (!IsActive) { throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active."); }

            OnRefresh(); // Just in case the text changed since the last refresh.
            // Zero-width rect at the caret; its X is the horizontal anchor for the search.
            Rect caretRect = GetCaretRect(caretLoc);
            float bestDy = float.MaxValue;
            float bestDx = float.MaxValue;
            CaretLocation? bestLoc = null;
            for (int i = 0; i < _charRects.Count; i++)
            {
                Rect charRect = _charRects[i];
                // Gap between the glyph's bottom and the caret's top. Glyphs on the caret's own
                // line overlap it vertically, so their gap is negative and they are skipped by the
                // check below.
                float dy = caretRect.Top - charRect.Bottom;
                if (dy >= 0)
                {
                    float leftDx = Math.Abs(charRect.Left - caretRect.X);
                    // Smallest gap first, so the closest line above wins; within that line the
                    // edge nearest the caret's X wins.
                    if (dy < bestDy || (dy == bestDy && leftDx < bestDx))
                    {
                        bestDy = dy;
                        bestDx = leftDx;
                        bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
                    }
                    float rightDx = Math.Abs(charRect.Right - caretRect.X);
                    if (dy < bestDy || (dy == bestDy && rightDx < bestDx))
                    {
                        bestDy = dy;
                        bestDx = rightDx;
                        bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
                    }
                }
            }

            return bestLoc;
        }

        /// <summary>
        /// Mirror of GetBestCaretLocationAbove for glyphs whose top is at or below the caret's
        /// bottom. Used for moving the caret down a line.
        /// </summary>
        public CaretLocation? GetBestCaretLocationBelow(CaretLocation caretLoc)
        {
            if (XmlFormatting) { throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true."); }
            if (!IsActive) { throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active."); }

            OnRefresh(); // Just in case the text changed since the last refresh.
            Rect caretRect = GetCaretRect(caretLoc);
            float bestDy = float.MaxValue;
            float bestDx = float.MaxValue;
            CaretLocation? bestLoc = null;
            for (int i = 0; i < _charRects.Count; i++)
            {
                Rect charRect = _charRects[i];
                // Gap from the caret's bottom down to the glyph's top; a negative gap means the
                // glyph is not wholly below and is skipped.
                float dy = charRect.Top - caretRect.Bottom;
                if (dy >= 0)
                {
                    float leftDx = Math.Abs(charRect.Left - caretRect.X);
                    if (dy < bestDy || (dy == bestDy && leftDx < bestDx))
                    {
                        bestDy = dy;
                        bestDx = leftDx;
                        bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
                    }
                    float rightDx = Math.Abs(charRect.Right - caretRect.X);
                    if (dy < bestDy || (dy == bestDy && rightDx < bestDx))
                    {
                        bestDy = dy;
                        bestDx = rightDx;
                        bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
                    }
                }
            }

            return bestLoc;
        }

        /// <summary>
        /// Builds a zero-width caret rect from the glyph rect at caretLoc.Index, on the left or
        /// right edge of that glyph. GetCharRect refreshes pending layout and throws on a bad
        /// index.
        /// </summary>
        public Rect GetCaretRect(CaretLocation caretLoc)
        {
            if (XmlFormatting) { throw new InvalidOperationException("Cannot get a caret rect when XmlFormatting is true."); }
            if (!IsActive) { throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active."); }

            Rect charRect = GetCharRect(caretLoc.Index);
            switch (caretLoc.Side)
            {
                case CaretLocation.CharSide.Left:
                    // Left side: keeps the glyph's left edge and collapses the width.
                    charRect.Width = 0;
                    break;
                case CaretLocation.CharSide.Right:
                    // Right side: moves the rect's left edge onto the glyph's right edge.
                    charRect.Left = charRect.Right;
                    break;
                default: throw new NotSupportedException(String.Format("Unknown CharSide '{0}'.", caretLoc.Side));
            }
            return charRect;
        }
        #endregion


        #region Internal Stuff
        /// <summary>
        /// Vertical distance from a point to a rect's row span, zero when the point lies within it.
        /// Example: top 10, bottom 30 gives 5 for y = 5, 10 for y = 40 and 0 for y = 20.
        /// </summary>
        private static float GetYDist(Rect rect, Vector2D loc)
        {
            if (loc.Y < rect.Top)
            {
                return rect.Top - loc.Y;
            }
            else if (loc.Y > rect.Bottom)
            {
                return loc.Y - rect.Bottom;
            }
            return 0;
        }
        #endregion


        #region RectProvider and OffsetProvider
        /// <summary>
        /// Supplies the screen rect the text is laid out in; null is rejected. The
        /// ScreenRectChanged subscription exists only while active, matching OnComponentActivated
        /// and OnComponentDeactivated.
        /// </summary>
        public IRectProvider RectProvider
        {
            get { return p_rectProvider; }
            set
            {
                if (value == null) { throw new ArgumentNullException("value"); }
                if (value != p_rectProvider)
                {
                    Rect? oldScreenRect = null;
                    // Unsubscribes only when active, because only then was the handler attached.
                    // Records the old rect so a swap to an equal rect does not relayout.
                    if (p_rectProvider != null && IsActive)
                    {
                        p_rectProvider.ScreenRectChanged -= OnScreenRectOrOffsetOrUIScaleChanged;
                        oldScreenRect = p_rectProvider.ScreenRect;
                    }
                    p_rectProvider = value;
                    if (IsActive)
                    {
                        p_rectProvider.ScreenRectChanged += OnScreenRectOrOffsetOrUIScaleChanged;
                        // With no previous active provider, oldScreenRect is null, so the
                        // comparison is unequal and layout is recomputed.
                        if (oldScreenRect != p_rectProvider.ScreenRect)
                        {
                            OnScreenRectOrOffsetOrUIScaleChanged(null, null);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Optional extra shift added to the padded layout rect; null means no offset. Subscription
        /// follows the same active-only rule as RectProvider.
        /// </summary>
        public IValueProvider<Vector2D> OffsetProvider
        {
            get { return p_offsetProvider; }
            set
            {
                if (value != p_offsetProvider)
                {
                    Vector2D? oldOffset = null;
                    if (p_offsetProvider != null && IsActive)
                    {
                        p_offsetProvider.ValueChanged -= OnScreenRectOrOffsetOrUIScaleChanged;
                        oldOffset = p_offsetProvider.Value;
                    }
                    p_offsetProvider = value;
                    if (p_offsetProvider != null && IsActive)
                    {
                        p_offsetProvider.ValueChanged += OnScreenRectOrOffsetOrUIScaleChanged;
                        var newOffset = p_offsetProvider.Value;
                        // Relayout only happens when the effective offset value actually differs.
                        if (oldOffset != newOffset)
                        {
                            OnScreenRectOrOffsetOrUIScaleChanged(null, null);
                        }
                    }
                }
            }
        }
        #endregion


        #region Text Content Configuration Properties
        /// <summary>
        /// Gets or sets the text to render. If XmlFormatting is true, this should be XML.
        /// </summary>
        public string Text
        {
            get { return _textBuilder.Text; }
            set
            {
                // Changing the text invalidates both the render geometry and every size
                // measurement, since glyph count and layout can change.
                if (value != _textBuilder.Text)
                {
                    var oldText = _textBuilder.Text;
                    _textBuilder.Text = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                    TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldText, Text));
                }
            }
        }
        /// <summary>
        /// Gets or sets whether or not the Text is in XML format. Can affect how the text is rendered.
        /// </summary>
        public bool XmlFormatting
        {
            get { return _textBuilder.XmlFormatting; }
            set
            {
                if (value != _textBuilder.XmlFormatting)
                {
                    _textBuilder.XmlFormatting = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                }
            }
        }

        /// <summary>
        /// Gets or sets the font used for rendering text. Also defines baseline font size, though that can be overriden by XML formatting.
        /// </summary>
        public DynamicFont Font
        {
            get { return _textBuilder.Font; }
            set
            {
                if (value != _textBuilder.Font)
                {
                    _textBuilder.Font = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                }
            }
        }

        /// <summary>
        /// Gets or sets the color used by the Text Renderer. Can be overriden by XML formatting.
        /// </summary>
        public Color Color
        {
            get { return _textBuilder.Color; }
            set
            {
                // Color only changes appearance, so it schedules a rebuild but leaves desired size
                // and contents bounds valid.
                if (value != _textBuilder.Color)
                {
                    _textBuilder.Color = value;
                    SetNeedsRefresh();
                }
            }
        }
        /// <summary>
        /// Gets or sets the color of the background box of the text. Can be overridden by XML formatting.
        /// </summary>
        public Color BackgroundColor
        {
            get { return _textBuilder.BackgroundColor; }
            set
            {
                // Like Color, a background color change needs a rebuild but no size invalidation.
                if (value != _textBuilder.BackgroundColor)
                {
                    _textBuilder.BackgroundColor = value;
                    SetNeedsRefresh();
                }
            }
        }

        /// <summary>
        /// Gets or sets the default font size to use for rendering the text. Will be overridden by XML formatting, if used.
        /// </summary>
        public int FontSize
        {
            // Reads the local field, not the builder, so it reports 16 until set, whatever the
            // builder started with.
            get { return p_fontSize; }
            set
            {
                if (value != p_fontSize)
                {
                    p_fontSize = value;
                    _textBuilder.FontSize = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                }
            }
        }
        /// <summary>
        /// Default reported by FontSize; it is pushed to the builder only when the setter runs with
        /// a different value.
        /// </summary>
        private int p_fontSize = 16;
        /// <summary>
        /// Gets or sets the default font style of the text. Will be overridded by XML formatting, if used.
        /// </summary>
        public FontStyle FontStyle
        {
            get { return _textBuilder.FontStyle; }
            set
            {
                if (value != _textBuilder.FontStyle)
                {
                    _textBuilder.FontStyle = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                }
            }
        }
        /// <summary>
        /// Gets or sets the desired horizontal alignment of the text.
        /// </summary>
        public HAlignment HAlignment
        {
            get { return _textBuilder.HAlignment; }
            set
            {
                if (value != _textBuilder.HAlignment)
                {
                    _textBuilder.HAlignment = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                }
            }
        }
        /// <summary>
        /// Gets or sets the desired vertical alignment of the text.
        /// </summary>
        public VAlignment VAlignment
        {
            get { return _textBuilder.VAlignment; }
            set
            {
                if (value != _textBuilder.VAlignment)
                {
                    _textBuilder.VAlignment = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether or not word wrapping is used when rendering text.
        /// </summary>
        public bool AutoWrap
        {
            get { return _textBuilder.AutoWrap; }
            set
            {
                if (value != _textBuilder.AutoWrap)
                {
                    _textBuilder.AutoWrap = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                }
            }
        }
        /// <summary>
        /// Gets or sets the character mask delegate to be used to determine which characters should be rendered. If null, the text is rendered unmasked.
        /// </summary>
        public CharacterMask CharacterMask
        {
            get { return _textBuilder.CharacterMask; }
            set
            {
                // The mask changes which glyphs are produced, so sizes and contents bounds are
                // invalidated too.
                if (value != _textBuilder.CharacterMask)
                {
                    _textBuilder.CharacterMask = value;
                    SetNeedsRefresh();
                    InvalidateDesiredSizesAndContentsBounds();
                }
            }
        }

        #endregion


        #region Other Configuration Properties
        /// <summary>
        /// Gets or sets how much space to leave between the edges of the parent rect and the edges of the text.
        /// Use this instead of transforming the rect provider to avoid causing the text to refresh too often.
        /// </summary>
        public Borders Padding
        {
            get { return p_padding; }
            set
            {
                // Relayout runs at once only when active; otherwise activation applies the padding
                // through the same handler.
                if (value != p_padding)
                {
                    p_padding = value;
                    if (IsActive)
                    {
                        OnScreenRectOrOffsetOrUIScaleChanged(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the rendered text should get clipped if it extends past the bounds provided by the rect provider.
        /// </summary>
        public bool Clip
        {
            get { return p_clip; }
            set
            {
                // Only the clipper changes here; the text is not rebuilt. When clipping is on, the
                // layout handler also refreshes the clipper from the screen rect on each relayout.
                if (value != p_clip)
                {
                    p_clip = value;
                    if (p_clip)
                    {
                        _renderNode.Clipper = RectProvider.ScreenRect;
                    }
                    else
                    {
                        _renderNode.Clipper = null;
                    }
                }
            }
        }
        #endregion


        #region Get-only Properties
        /// <summary>
        /// Gets the bounds that the text actually covers when it was last refreshed. If the text hasn't been refreshed yet, this will be Rect.Zero.
        /// </summary>
        public Rect Bounds
        {
            // Forces any pending refresh first, so the value matches the current settings rather
            // than the last draw. Throws when inactive.
            get
            {
                if (!IsActive) { throw new InvalidOperationException("Cannot retrieve the bounds of a WidgetTextRenderer that is not active."); }
                OnRefresh(); // Just in case the text changed since the last refresh.
                return _bounds;
            }
        }

        // From IDesiredSizeProvider implementation
        float IDesiredSizeProvider.DesiredScreenWidth
        {
            // Measured lazily by RefreshDesiredSizes and cached until the next invalidation.
            get
            {
                RefreshDesiredSizes();
                return _desiredSize.X;
            }
        }
        float IDesiredSizeProvider.DesiredScreenHeight
        {
            get
            {
                RefreshDesiredSizes();
                return _desiredSize.Y;
            }
        }

        // From IContentsBoundsProvider implementation
        Rect IContentsBoundsProvider.ContentsBounds
        {
            // Measured lazily by RefreshContentsBounds and cached until the next invalidation.
            get
            {
                RefreshContentsBounds();
                return _contentsBounds;
            }
        }
        #endregion


        #region Component Method Implementations
        /// <summary>
        /// Attaches to the providers and then lays out once right away, so the builder's rect and
        /// font scale match the current screen rect.
        /// </summary>
        protected override void OnComponentActivated()
        {
            RectProvider.ScreenRectChanged += OnScreenRectOrOffsetOrUIScaleChanged;
            if (OffsetProvider != null)
            { OffsetProvider.ValueChanged += OnScreenRectOrOffsetOrUIScaleChanged; }
            OnScreenRectOrOffsetOrUIScaleChanged(null, null);
        }
        /// <summary>
        /// Detaches in reverse order of OnComponentActivated; the render node and cached geometry
        /// are left as they are.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            if (OffsetProvider != null)
            { OffsetProvider.ValueChanged -= OnScreenRectOrOffsetOrUIScaleChanged; }
            RectProvider.ScreenRectChanged -= OnScreenRectOrOffsetOrUIScaleChanged;
        }

        /// <summary>
        /// The pixel rect and font scale both depend on Root.UIScale, so a scale change needs a
        /// full relayout.
        /// </summary>
        protected internal override void OnUIScaleChanged(float newScale)
        {
            if (IsActive)
            {
                OnScreenRectOrOffsetOrUIScaleChanged(null, null);
            }
        }
        #endregion


        #region Internal Event Handlers
        /// <summary>
        /// Shared handler for screen rect, offset, padding and UI scale changes. The clipper uses
        /// the raw screen rect, rounded through IntRect. Text is laid out inside that rect shrunk
        /// by padding and shifted by the offset, then converted to pixels and truncated to an
        /// IntRect for the builder.
        /// </summary>
        private void OnScreenRectOrOffsetOrUIScaleChanged(object sender, EventArgs e)
        {
            Rect screenRect = RectProvider.ScreenRect;
            if (Clip)
            {
                _renderNode.Clipper = (Rect)(IntRect)screenRect;
            }
            screenRect = Padding.ShrinkRect(screenRect);
            if (OffsetProvider != null)
            {
                screenRect.Location += OffsetProvider.Value;
            }
            _textBuilder.Rect = (IntRect)Root.TransformToPixels(screenRect);
            // Glyphs are built in pixel space, so the font is scaled by the UI scale to match the
            // pixel-space rect.
            _textBuilder.FontScale = Root.UIScale;

            SetNeedsRefresh();
            InvalidateDesiredSizesAndContentsBounds();
        }
        #endregion


        #region Helper Methods
        /// <summary>
        /// Queues at most one OnRefresh before the next GUI draw. Later calls return early until
        /// OnRefresh clears the flag.
        /// </summary>
        private void SetNeedsRefresh()
        {
            if (_needsRefresh) { return; }

            _needsRefresh = true;
            AddOneTimePreGuiDrawCallback(OnRefresh, true, 600);
        }

        /// <summary>
        /// Marks both measurements stale and always raises all three notifications, even when they
        /// were already stale, so listeners query again and get fresh values.
        /// </summary>
        private void InvalidateDesiredSizesAndContentsBounds()
        {
            _needsRefreshDesiredSize = true;
            _needsRefreshContentsBounds = true;
            e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
            e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
            e_contentsBoundsPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Measures the text at its widest allowed layout. The builder rect is widened to the
        /// auto-size max width minus horizontal padding, unless the widget only fills its parent.
        /// Geometry is built, unioned in UI space, and the builder rect is restored before
        /// returning.
        /// </summary>
        private void RefreshDesiredSizes()
        {
            if (!_needsRefreshDesiredSize) { return; }

            // While inactive it reports zero and leaves the flag set, so measurement happens again
            // once active.
            if (!IsActive)
            {
                _desiredSize = Vector2D.Zero;
                return;
            }

            IntRect oldTextRect = _textBuilder.Rect;
            if (Widget.AutoSize.AutoWidthMode != AutoSizeMode.OnlyFillParent)
            {
                var newTextRect = oldTextRect;
                newTextRect.Width = (int)Root.TransformToPixels(Widget.AutoSize.MaxWidth - Padding.Left - Padding.Right);
                _textBuilder.Rect = newTextRect;
            }
            
            // Rect.Zero marks "no glyph yet"; with no glyphs the bounds stay zero and the desired
            // size equals the padding alone.
            Rect bounds = Rect.Zero;
            foreach (var textGeo in _textBuilder.BuildTextGeometry())
            {
                Rect charRect = Root.TransformToUI(textGeo.Position);
                if (bounds == Rect.Zero)
                {
                    bounds = charRect;
                }
                else
                {
                    bounds = bounds.Union(charRect);
                }
            }
            _textBuilder.Rect = oldTextRect;

            // Adds padding back on each axis. Example: bounds 80 by 20 with padding 5 on every
            // side gives 90 by 30.
            _desiredSize.X = bounds.Width + Padding.Left + Padding.Right;
            _desiredSize.Y = bounds.Height + Padding.Top + Padding.Bottom;

            _needsRefreshDesiredSize = false;
        }

        /// <summary>
        /// Measures where the text sits relative to the widget's own origin rather than the screen.
        /// The builder rect is moved so its top-left is the padding offset, keeping its size, then
        /// restored after the glyphs are unioned.
        /// </summary>
        private void RefreshContentsBounds()
        {
            if (!_needsRefreshContentsBounds) { return; }

            if (!IsActive)
            {
                _contentsBounds = Rect.Zero;
                return;
            }

            IntRect oldTextRect = _textBuilder.Rect;
            IntRect newTextRect = oldTextRect;
            newTextRect.X = (int)Root.TransformToPixels(Padding.Left);
            newTextRect.Y = (int)Root.TransformToPixels(Padding.Top);
            _textBuilder.Rect = newTextRect;

            Rect bounds = Rect.Zero;
            foreach (var textGeo in _textBuilder.BuildTextGeometry())
            {
                Rect charRect = Root.TransformToUI(textGeo.Position);
                if (bounds == Rect.Zero)
                {
                    bounds = charRect;
                }
                else
                {
                    bounds = bounds.Union(charRect);
                }
            }
            _textBuilder.Rect = oldTextRect;

            // Empty text keeps Rect.Zero instead of a padding-only rect.
            if (bounds != Rect.Zero)
            {
                bounds = Padding.ExtendRect(bounds);
            }

            _contentsBounds = bounds;

            _needsRefreshContentsBounds = false;
        }

        /// <summary>
        /// Rebuilds the render node and character rects from the builder. Runs as the scheduled
        /// pre-draw callback and on demand from the queries; does nothing when no change is
        /// pending.
        /// </summary>
        private void OnRefresh()
        {
            if (!_needsRefresh) { return; } // Ignore refresh request if there's no reason to refresh.

            // Clear out old geometry.
            _renderNode.Clear();
            _charRects.Clear();
            Rect oldBounds = _bounds;
            _bounds = Rect.Zero;

            // Add all the new geometry.
            var materialListNodes = new Dictionary<IMaterial, QuadListNode>(); // Plural, because it groups quads with the same material together under the same node, optimizing the render process.
            var textGeos = _textBuilder.BuildTextGeometry();
            // Background is added before foreground for each glyph, so a background material's
            // list node is created before that glyph's foreground node.
            foreach (var textGeo in textGeos)
            {
                // Add the background quad.
                if (textGeo.BackgroundQuad != null)
                {
                    var tempQuad = Root.TransformToUI(textGeo.BackgroundQuad.Value);
                    AddQuadWithMaterial(tempQuad, textGeo.BackgroundMaterial, materialListNodes, _renderNode);
                }

                // Add the foreground quad.
                if (textGeo.ForegroundQuad != null)
                {
                    var tempQuad = Root.TransformToUI(textGeo.ForegroundQuad.Value);
                    AddQuadWithMaterial(tempQuad, textGeo.ForegroundMaterial, materialListNodes, _renderNode);
                }

                // Update the rect and bounds.
                var charRect = Root.TransformToUI(textGeo.Position);
                if (!XmlFormatting) // XML formatting does not consistently include enough unmasked characters for this to make sense.
                {
                    // Only filled without XML formatting, keeping each index aligned with a caret
                    // index for GetCharRect.
                    _charRects.Add(charRect);
                }
                if (_bounds == Rect.Zero)
                {
                    _bounds = charRect;
                }
                else
                {
                    _bounds = _bounds.Union(charRect);
                }
            }

            // Reset refresh flag.
            _needsRefresh = false;

            // Fire events.
            TextGeometryChanged?.Invoke(this, EventArgs.Empty);
            if (oldBounds != _bounds)
            {
                BoundsChanged?.Invoke(this, new RectEventArgs(_bounds, oldBounds));
            }
        }

        /// <summary>
        /// Used only as a dictionary key for quads whose material is null, because Dictionary keys
        /// cannot be null.
        /// </summary>
        private static readonly IMaterial NULL_MATERIAL = new Sprite();
        /// <summary>
        /// Appends a quad to the list node for its material, creating that node and adding it under
        /// renderNode on first use. The node itself keeps the real material, null included.
        /// </summary>
        private static void AddQuadWithMaterial(Quad quad, IMaterial material, Dictionary<IMaterial, QuadListNode> quadListNodes, InternalNode renderNode)
        {
            QuadListNode quadListNode;
            if (!quadListNodes.TryGetValue(material ?? NULL_MATERIAL, out quadListNode)) // Material is allowed to be null, but we need to use a non-null key.
            {
                quadListNode = new QuadListNode(material);
                renderNode.Add(quadListNode);
                quadListNodes.Add(material ?? NULL_MATERIAL, quadListNode);
            }
            quadListNode.Add(quad);
        }
        #endregion
    }
}
