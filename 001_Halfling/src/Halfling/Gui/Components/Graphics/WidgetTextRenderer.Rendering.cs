/*
 * Draws a string of text into the widget's render node through a TextBuilder that holds the text
 * and most formatting settings. The layout rect comes from the rect provider: it is cut by
 * padding, moved by an optional offset and turned into pixels, and it is rebuilt on activation, on
 * rect, offset, padding or UI scale changes, and on a new provider. Setters mark the geometry
 * dirty, and SetNeedsRefresh queues one pre-draw OnRefresh that rebuilds the quads, the
 * per-character rects and the bounds. Setters that affect layout also invalidate the lazily
 * computed desired size and contents bounds and raise their potentially-changed events. Caret
 * queries and Bounds force a pending refresh first, and they require the component to be active;
 * caret and character queries also require XmlFormatting to be off.
 */
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Values;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using System;
using System.Collections.Generic;
using Halfling.Graphics.Text;

namespace Halfling.Gui.Components.Graphics
{
    [SerializeContent(Explicit = true)]
    public partial class WidgetTextRenderer : WidgetComponent,
        IBaseSerializable<ObjectTextSerializer, Halfling.ObjectText.IOTNode>,
        IBaseContentDeserializable<ObjectTextSerializer, Halfling.ObjectText.IOTNode>,
        AutoSizing.IDesiredSizeProvider,
        IContentsBoundsProvider
    {
        /// <summary>
        /// Raised by the Text setter after the builder already holds the new text, with the old and
        /// new strings.
        /// </summary>
        public event System.EventHandler<ValueChangedEventArgs<string>> TextChanged;
        /// <summary>
        /// Raised at the end of each OnRefresh rebuild, whether or not anything visible changed.
        /// </summary>
        public event System.EventHandler<EventArgs> TextGeometryChanged;
        /// <summary>
        /// Raised by OnRefresh only when the union of the character rects differs from the previous
        /// one.
        /// </summary>
        public event System.EventHandler<RectEventArgs> BoundsChanged;

        /// <summary>
        /// Owns the text and most formatting state; many properties below just forward to it and
        /// mark the geometry dirty.
        /// </summary>
        private readonly TextBuilder _textBuilder;
        /// <summary>
        /// One UI-unit rect per pass-0 geometry entry, in build order, filled only while
        /// XmlFormatting is off; CaretLocation.Index indexes into this list.
        /// </summary>
        private readonly List<Rect> _charRects;
        /// <summary>
        /// True while an OnRefresh callback is queued or pending, so repeated setter calls queue
        /// only one callback.
        /// </summary>
        private bool _needsRefresh;
        /// <summary>
        /// The desired-size and contents-bounds flags start true and are cleared only by a
        /// successful recompute, so they are computed on first use.
        /// </summary>
        private bool _needsRefreshDesiredSize;
        private bool _needsRefreshContentsBounds;
        /// <summary>
        /// Union of the pass-0 character rects in UI units, or Rect.Zero when no character was
        /// built.
        /// </summary>
        private Rect _bounds;
        private Vector2D _desiredSize;
        private Rect _contentsBounds;

        /// <summary>
        /// Backing delegates for the explicitly implemented auto-sizing and contents-bounds events;
        /// InvalidateDesiredSizesAndContentsBounds raises all three.
        /// </summary>
        private EventHandler<EventArgs> e_desiredScreenWidthPotentiallyChanged;
        private EventHandler<EventArgs> e_desiredScreenHeightPotentiallyChanged;
        private EventHandler<EventArgs> e_contentsBoundsPotentiallyChanged;

        /// <summary>
        /// The wrapped handler is kept so the exact same delegate can be removed from the old
        /// provider when TextProvider changes.
        /// </summary>
        private System.EventHandler<ValueChangedEventArgs<string>> _onProvidedTextChanged;

        private IRectProvider p_rectProvider;
        /// <summary>
        /// Gets or sets the IRectProvider that is providing the rectangle that the text is rendered in.
        /// </summary>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> was null.
        /// </exception>
        public IRectProvider RectProvider
        {
            get => p_rectProvider;
            // The handler is registered only while the component is active, so it is removed from
            // the old provider only in that case. Unregistering must happen before the field is
            // replaced, because UnregisterOnScreenRectChanged reads RectProvider.
            set
            {
                if (value == null) throw new System.ArgumentNullException(nameof(value));
                if (value == p_rectProvider) return;

                // Stays null when there was no previous provider or the component is inactive, so
                // the comparison below treats the new rect as changed.
                Rect? oldRect = null;
                if (p_rectProvider != null && IsActive)
                {
                    UnregisterOnScreenRectChanged();
                    oldRect = p_rectProvider.ScreenRect;
                }
                p_rectProvider = value;
                if (IsActive)
                {
                    RegisterOnScreenRectChanged();

                    var newRect = p_rectProvider.ScreenRect;
                    // A new provider that reports the same rect as the old one causes no layout;
                    // any other rect lays the text out again.
                    if (!oldRect.Equals(newRect)) OnScreenRectOrOffsetOrUIScaleChanged();
                }
            }
        }
        private System.EventHandler<Halfling.Gui.Components.Rects.RectEventArgs> _onScreenRectChanged;

        private IValueProvider<Vector2D> p_offsetProvider;
        /// <summary>
        /// Gets or sets an optional value provider for the offset to draw the text with.
        /// Useful for animations.
        /// </summary>
        public IValueProvider<Vector2D> OffsetProvider
        {
            get => p_offsetProvider;
            set
            {
                // Null is allowed and means no offset; like the rect provider, the offset handler
                // is only registered while active.
                if (value == p_offsetProvider) return;

                Vector2D? oldOffset = null;
                if (p_offsetProvider != null && IsActive)
                {
                    UnregisterOnOffsetChanged();
                    oldOffset = p_offsetProvider.Value;
                }
                p_offsetProvider = value;
                if (p_offsetProvider != null && IsActive)
                {
                    RegisterOnOffsetChanged();

                    var newOffset = p_offsetProvider.Value;
                    if (!oldOffset.Equals(newOffset)) OnScreenRectOrOffsetOrUIScaleChanged();
                }
                else if (IsActive && oldOffset != null) OnScreenRectOrOffsetOrUIScaleChanged();
            }
        }
        private System.EventHandler<ValueChangedEventArgs<Vector2D>>
            _onOffsetChanged;

        /// <summary>
        /// Gets or sets the string of text to render.
        /// </summary>
        [Serialize(Optional = true)]
        public string Text
        {
            get => _textBuilder.Text;
            set
            {
                // Equal text is ignored, so no refresh is queued and no event fires; a later
                // TextChanged from TextProvider overwrites whatever was set here.
                if (value == _textBuilder.Text) return;

                var oldText = _textBuilder.Text;
                _textBuilder.Text = value;
                // Text affects both the quads and the measured size, so both the geometry and the
                // cached size and bounds are invalidated.
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();

                TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldText, Text));
            }
        }

        private ITextProvider p_textProvider;
        /// <summary>
        /// Gets or sets an optional text provider for the text to render.
        /// </summary>
        [Serialize(Optional = true)]
        public ITextProvider TextProvider
        {
            get => p_textProvider;
            set
            {
                // The old handler is removed before the field changes; setting null only detaches
                // and leaves the current Text unchanged.
                if (value == p_textProvider) return;

                if (p_textProvider != null)
                {
                    p_textProvider.TextChanged -= _onProvidedTextChanged;
                    _onProvidedTextChanged = null;
                }

                p_textProvider = value;
                if (p_textProvider != null)
                {
                    // The removal lambda reads p_textProvider when it runs, so it targets
                    // whichever provider is current at that moment.
                    _onProvidedTextChanged
                        = Events.WeakEventHandler<ValueChangedEventArgs<string>>
                        .Create(OnProvidedTextChanged, e => p_textProvider.TextChanged -= e);
                    p_textProvider.TextChanged += _onProvidedTextChanged;

                    // Copies the provider's current text at once, so the renderer does not wait
                    // for the provider's next change event.
                    Text = p_textProvider.Text;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to treat the text as XML to apply custom formatting.
        /// </summary>
        [Serialize(Optional = true)]
        public bool XmlFormatting
        {
            get => _textBuilder.XmlFormatting;
            set
            {
                if (value == _textBuilder.XmlFormatting) return;

                _textBuilder.XmlFormatting = value;
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();
            }
        }

        /// <summary>
        /// Gets or sets the font to render the text with on the GUI.
        /// </summary>
        [Serialize(Optional = true)]
        public DynamicFont Font
        {
            get => _textBuilder.Font;
            set
            {
                if (value == _textBuilder.Font) return;

                _textBuilder.Font = value;
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();
            }
        }

        /// <summary>
        /// Gets or sets the text color.
        /// </summary>
        [Serialize(Optional = true)]
        public Halfling.Graphics.Color Color
        {
            get => _textBuilder.Color;
            set
            {
                // Color and BackgroundColor changes only queue a geometry rebuild; desired size
                // and contents bounds are not invalidated.
                if (value.Equals(_textBuilder.Color)) return;

                _textBuilder.Color = value;
                SetNeedsRefresh();
            }
        }

        /// <summary>
        /// Gets or sets the background color.
        /// </summary>
        [Serialize(Optional = true)]
        public Halfling.Graphics.Color BackgroundColor
        {
            get => _textBuilder.BackgroundColor;
            set
            {
                if (value.Equals(_textBuilder.BackgroundColor)) return;

                _textBuilder.BackgroundColor = value;
                SetNeedsRefresh();
            }
        }

        private Halfling.Graphics.Shader p_shader;
        /// <summary>
        /// Gets or sets the shader to render the text with.
        /// </summary>
        [Serialize(Optional = true)]
        public Halfling.Graphics.Shader Shader
        {
            get => p_shader;
            set
            {
                // Each QuadListNode receives the shader when it is created in AddQuadWithMaterial,
                // so a new shader takes effect only through a rebuild.
                if (value == p_shader) return;

                p_shader = value;
                SetNeedsRefresh();
            }
        }
        private ShaderConstantCollection p_shaderConstants;
        /// <summary>
        /// Gets or sets the values of some or all of the constants for the shader given by <see cref="Shader"/>.
        /// </summary>
        public ShaderConstantCollection ShaderConstants
        {
            get => p_shaderConstants;
            set
            {
                // Not marked for reflective serialization; WriteTo and ReadContentFrom handle
                // these values by constant name. Replacing the collection queues a rebuild so that
                // new nodes pick it up.
                if (value == p_shaderConstants) return;

                p_shaderConstants = value;
                SetNeedsRefresh();
            }
        }

        /// <summary>
        /// Mirrored into the builder on set. GetCaretRect also uses this value as the caret height
        /// when the text is empty.
        /// </summary>
        private int p_fontSize;
        /// <summary>
        /// Gets or sets the desired font size to render the text with.
        /// In GUI units.
        /// </summary>
        [Serialize(Optional = true)]
        public int FontSize
        {
            get => p_fontSize;
            set
            {
                if (value == p_fontSize) return;

                p_fontSize = value;
                _textBuilder.FontSize = value;
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();
            }
        }

        /// <summary>
        /// Gets or sets the font style to use when rendering the text.
        /// </summary>
        [Serialize(Optional = true)]
        public System.Drawing.FontStyle FontStyle
        {
            get => _textBuilder.FontStyle;
            set
            {
                if (value == _textBuilder.FontStyle) return;

                _textBuilder.FontStyle = value;
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();
            }
        }

        /// <summary>
        /// Gets or sets the horizontal align to use when rendering the lines of text.
        /// </summary>
        [Serialize(Optional = true)]
        public HAlignment HAlignment
        {
            get => _textBuilder.HAlignment;
            set
            {
                if (value == _textBuilder.HAlignment) return;

                _textBuilder.HAlignment = value;
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();
            }
        }

        /// <summary>
        /// Gets or sets the vertical align to use when rendering the lines of text.
        /// </summary>
        [Serialize(Optional = true)]
        public VAlignment VAlignment
        {
            get => _textBuilder.VAlignment;
            set
            {
                if (value == _textBuilder.VAlignment) return;

                _textBuilder.VAlignment = value;
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();
            }
        }

        /// <summary>
        /// Gets or sets which method to use when the text is too long to fit in the rectangle.
        /// </summary>
        [Serialize(Optional = true)]
        public OversizeMode OversizeMode
        {
            get => _textBuilder.OversizeMode;
            set
            {
                if (value == _textBuilder.OversizeMode) return;

                _textBuilder.OversizeMode = value;
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="CharacterMask"/> to obfuscate the text that will be displayed.
        /// This is useful for passwords or other secure strings.
        /// </summary>
        [Serialize(Optional = true)]
        public CharacterMask CharacterMask
        {
            get => _textBuilder.CharacterMask;
            set
            {
                if (value == _textBuilder.CharacterMask) return;

                _textBuilder.CharacterMask = value;
                SetNeedsRefresh();
                InvalidateDesiredSizesAndContentsBounds();
            }
        }

        /// <summary>
        /// In UI units, Padding is applied to the screen rect before layout, subtracted from
        /// MaxWidth when measuring desired width, and added around the measured size and contents
        /// bounds.
        /// </summary>
        private Borders p_padding;
        /// <summary>
        /// Gets or sets the border of padding around the text.
        /// </summary>
        [Serialize(Optional = true)]
        public Borders Padding
        {
            get => p_padding;
            set
            {
                if (value.Equals(p_padding)) return;

                // While inactive, only the value is stored; activation lays the text out with it.
                p_padding = value;
                if (IsActive) OnScreenRectOrOffsetOrUIScaleChanged();
            }
        }

        /// <summary>
        /// When Clip is on, the clipper follows the unpadded screen rect and is re-set on every
        /// layout change.
        /// </summary>
        private bool p_clip;
        /// <summary>
        /// Gets or sets whether or not to set <see cref="InternalNode.Clipper"/> of the <see cref="RenderNode"/>
        /// when the drawn rectangle is changed. Intended for textboxes.
        /// </summary>
        [Serialize(Optional = true)]
        public bool Clip
        {
            get => p_clip;
            set
            {
                // Turning clipping on sets the clipper right away from the current screen rect
                // instead of waiting for the next rect change; turning it off removes the clipper.
                if (value == p_clip) return;
                p_clip = value;
                if (p_clip)
                    _renderNode.Clipper = RectProvider.ScreenRect;
                else
                    _renderNode.Clipper = null;
            }
        }

        /// <summary>
        /// Runs any pending rebuild first, so the value matches the latest settings even before the
        /// queued pre-draw callback has run.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                if (!IsActive)
                    throw new InvalidOperationException("Cannot retrieve the bounds of a WidgetTextRenderer that is not active.");
                OnRefresh();
                return _bounds;
            }
        }

        /// <summary>
        /// Fields are set up before the provider is assigned. Assigning through the property reuses
        /// its null handling, and while inactive the setter only stores the provider.
        /// </summary>
        public WidgetTextRenderer(IRectProvider rectProvider)
        {
            _textBuilder = new TextBuilder("", IntRect.Zero);
            _charRects = new List<Rect>();
            _needsRefreshDesiredSize = true;
            _needsRefreshContentsBounds = true;
            p_fontSize = 16;

            if (rectProvider == null)
                throw new ArgumentNullException(nameof(rectProvider));

            RectProvider = rectProvider;
        }

        /// <summary>
        /// Copies settings one property at a time through the setters, so each change queues
        /// refreshes and raises events as usual.
        /// </summary>
        public void CopySettingsFrom(WidgetTextRenderer other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            base.CopySettingsFrom(other);
            Text = other.Text;
            // Runs after Text, so when the other renderer has a provider, its current text
            // replaces the copied Text.
            TextProvider = other.TextProvider;
            XmlFormatting = other.XmlFormatting;
            Font = other.Font;
            Color = other.Color;
            BackgroundColor = other.BackgroundColor;
            Shader = other.Shader;
            FontSize = other.FontSize;
            FontStyle = other.FontStyle;
            HAlignment = other.HAlignment;
            VAlignment = other.VAlignment;
            OversizeMode = other.OversizeMode;
            CharacterMask = other.CharacterMask;
            Padding = other.Padding;
            // RectProvider, OffsetProvider and ShaderConstants are left as they are on this
            // renderer.
            Clip = other.Clip;
        }

        public Rect GetCharRect(int index)
        {
            // _charRects is filled only when XmlFormatting is off, so the query is refused in that
            // mode.
            if (XmlFormatting)
                throw new InvalidOperationException("Cannot get a character rect when XmlFormatting is true.");
            if (!IsActive)
                throw new InvalidOperationException("Cannot retrieve a character rect when the WidgetTextRenderer that is not active.");
            OnRefresh();
            // An index outside the built characters throws from the list.
            return _charRects[index];
        }

        /// <summary>
        /// Gets the caret location closest to the given cursor location.
        /// </summary>
        /// 
        /// <param name="cursorLoc">The cursor location.</param>
        /// 
        /// <returns>
        /// The caret location wrapped in a nullable object, or null if this
        /// <see cref="WidgetTextRenderer"/> has empty text.
        /// </returns>
        public CaretLocation? GetBestCaretLocation(Vector2D cursorLoc)
        {
            if (XmlFormatting)
                throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true.");
            if (!IsActive)
                throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active.");
            OnRefresh();

            // Picks the character edge nearest the cursor: the vertical distance to a character's
            // row is compared first, and the horizontal distance from that edge breaks ties. Ties
            // in both keep the earlier candidate, because the comparisons are strict.
            var bestDist = float.MaxValue; //YDist = distance between char rect and cursorLoc
            var deciderDist = float.MaxValue; //XDist = distance between side of char rect and cursorLoc
            CaretLocation? bestLoc = null;
            // Example: characters [0,10] and [10,20] on the row from 0 to 16, cursor (12, 8).
            // Character 0 has Y distance 0; its left edge is 12 away and its right edge 2 away,
            // giving (0, Right). Character 1's left edge is also 2 away but not closer, so (0,
            // Right) is kept. With no characters the loop never runs and null is returned.
            for (int i = 0; i < _charRects.Count; i++)
            {
                Rect charRect = _charRects[i];
                float dist = GetYDist(charRect, cursorLoc);
                float deciderDistTemp = Mathx.Abs(charRect.Left - cursorLoc.X);
                if (dist < bestDist || (dist.Equals(bestDist) && deciderDistTemp < deciderDist))
                {
                    bestDist = dist;
                    deciderDist = deciderDistTemp;
                    bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
                }
                deciderDistTemp = Mathx.Abs(charRect.Right - cursorLoc.X);
                if (dist < bestDist || (dist.Equals(bestDist) && deciderDistTemp < deciderDist))
                {
                    bestDist = dist;
                    deciderDist = deciderDistTemp;
                    bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
                }
            }
            return bestLoc;
        }

        /// <summary>
        /// Returns 0 when the cursor's Y lies within the rect's vertical span, otherwise the gap to
        /// the nearer edge, so every character on the cursor's row ties at 0.
        /// </summary>
        private static float GetYDist(Rect rect, Vector2D loc)
        {
            if (loc.Y < rect.Top)
                return rect.Top - loc.Y;
            else if (loc.Y > rect.Bottom)
                return loc.Y - rect.Bottom;
            else
                return 0;
        }



        /// <summary>
        /// Moves the caret up a line: the nearest characters lying wholly above the caret's top are
        /// found, and among them the edge closest to the caret's X is chosen. Returns null when
        /// nothing lies above, for example on the first line.
        /// </summary>
        public CaretLocation? GetBestCaretLocationAbove(CaretLocation caretLoc)
        {
            if (XmlFormatting)
                throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true.");
            if (!IsActive)
                throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active.");
            OnRefresh();

            // Throws from GetCharRect if the caret's index is out of range.
            var caretRect = GetCaretRect(caretLoc);
            var bestDist = float.MaxValue; //YDist = distance between char rect and caret rect
            var deciderDist = float.MaxValue; //XDist = distance between side of char rect and caret rect
            CaretLocation? bestLoc = null;
            for (int i = 0; i < _charRects.Count; i++)
            {
                Rect charRect = _charRects[i];
                // Characters whose bottom is below the caret's top are skipped, which drops the
                // caret's own line; a gap of 0 (touching rows) is still accepted.
                float dist = caretRect.Top - charRect.Bottom;
                if (dist < 0)
                    continue;
                float deciderDistTemp = Mathx.Abs(charRect.Left - caretRect.X);
                if (dist < bestDist || (dist.Equals(bestDist) && deciderDistTemp < deciderDist))
                {
                    bestDist = dist;
                    deciderDist = deciderDistTemp;
                    bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
                }
                deciderDistTemp = Mathx.Abs(charRect.Right - caretRect.X);
                if (dist < bestDist || (dist.Equals(bestDist) && deciderDistTemp < deciderDist))
                {
                    bestDist = dist;
                    deciderDist = deciderDistTemp;
                    bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
                }
            }
            return bestLoc;
        }

        /// <summary>
        /// Mirrors GetBestCaretLocationAbove downwards, and returns null when no character starts
        /// at or below the caret's bottom.
        /// </summary>
        public CaretLocation? GetBestCaretLocationBelow(CaretLocation caretLoc)
        {
            if (XmlFormatting)
                throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true.");
            if (!IsActive)
                throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active.");
            OnRefresh();

            var caretRect = GetCaretRect(caretLoc);
            var bestDist = float.MaxValue; //YDist = distance between char rect and caret rect
            var deciderDist = float.MaxValue; //XDist = distance between side of char rect and caret rect
            CaretLocation? bestLoc = null;
            for (int i = 0; i < _charRects.Count; i++)
            {
                Rect charRect = _charRects[i];
                // Negative when the character starts above the caret's bottom, so characters on
                // the caret's line and above are skipped.
                float dist = charRect.Top - caretRect.Bottom;
                if (dist < 0)
                    continue;
                float deciderDistTemp = Mathx.Abs(charRect.Left - caretRect.X);
                if (dist < bestDist || (dist.Equals(bestDist) && deciderDistTemp < deciderDist))
                {
                    bestDist = dist;
                    deciderDist = deciderDistTemp;
                    bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
                }
                deciderDistTemp = Mathx.Abs(charRect.Right - caretRect.X);
                if (dist < bestDist || (dist.Equals(bestDist) && deciderDistTemp < deciderDist))
                {
                    bestDist = dist;
                    deciderDist = deciderDistTemp;
                    bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
                }
            }
            return bestLoc;
        }

        /// <summary>
        /// Turns a caret location into a zero-width UI-unit rect at a character edge, which the up
        /// and down searches use as their reference.
        /// </summary>
        public Rect GetCaretRect(CaretLocation caretLoc)
        {
            if (XmlFormatting)
                throw new InvalidOperationException("Cannot get a caret rect when XmlFormatting is true.");
            if (!IsActive)
                throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active.");
            if (Text.Length == 0)
            {
                // empty text has no characters: the caret stands at the top left of the padded rect, one font size high
                Rect rect = Padding.ShrinkRect(RectProvider.ScreenRect);
                return new Rect(rect.Left, rect.Top, 0, FontSize);
            }

            // A Left caret keeps the character's left edge and cuts its width to 0; a Right caret
            // moves Left to the character's right edge.
            var output = GetCharRect(caretLoc.Index);
            switch (caretLoc.Side)
            {
                case CaretLocation.CharSide.Left:
                    output.Width = 0;
                    break;
                case CaretLocation.CharSide.Right:
                    output.Left = output.Right;
                    break;
                default: throw new NotSupportedException("Unknown CharSide '" + caretLoc.Side + "'.");
            }

            return output;
        }

        /// <summary>
        /// After the reflective write of the [Serialize] properties, each stored shader constant
        /// that the current shader defines is written under its constant name; constants the shader
        /// does not define are not written.
        /// </summary>
        void IBaseSerializable<ObjectTextSerializer, Halfling.ObjectText.IOTNode>.WriteTo(ObjectTextSerializer s, Halfling.ObjectText.IOTNode dest, ProgressTracker progressTracker)
        {
            s.ReflectiveWrite(dest, this, progressTracker);
            if (Shader != null && ShaderConstants != null)
                foreach (var ((id, type), value) in ShaderConstants)
                    if (Shader.DefinesConstant(id, type))
                        s.WriteToPath(dest, id.GetConstantName(type), value);
        }
        /// <summary>
        /// Constants are read after the reflective read, so the Shader loaded from the same node
        /// decides which names are looked up. Each constant present in the source is read with its
        /// system type and added to the collection.
        /// </summary>
        void IBaseContentDeserializable<Halfling.Serialization.ObjectText.ObjectTextSerializer, Halfling.ObjectText.IOTNode>.ReadContentFrom(ObjectTextSerializer s, Halfling.ObjectText.IOTNode source, ProgressTracker progressTracker)
        {
            s.ReflectiveRead(source, this, false, progressTracker);
            if (Shader != null)
                foreach (var c in Shader.Constants)
                    if (source.ExistsAtPath(c.Name))
                    {
                        var val = s.ReadFromPath(source, c.Name, c.SystemType);
                        // The collection is created only when at least one constant is found, so
                        // ShaderConstants stays null for a node without constants.
                        if (ShaderConstants == null)
                            ShaderConstants = new ShaderConstantCollection();
                        ShaderConstants.Add(c.ID, c.Type, val);
                    }
        }

        /// <summary>
        /// Explicit event accessors store handlers in the private delegates, which
        /// InvalidateDesiredSizesAndContentsBounds raises.
        /// </summary>
        event EventHandler<EventArgs> AutoSizing.IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
        {
            add { e_desiredScreenWidthPotentiallyChanged += value; }
            remove { e_desiredScreenWidthPotentiallyChanged -= value; }
        }

        event EventHandler<EventArgs> AutoSizing.IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
        {
            add { e_desiredScreenHeightPotentiallyChanged += value; }
            remove { e_desiredScreenHeightPotentiallyChanged -= value; }
        }

        /// <summary>
        /// Recomputed lazily only when invalidated; width and height share one computation, so
        /// reading both costs a single measurement.
        /// </summary>
        float AutoSizing.IDesiredSizeProvider.DesiredScreenWidth
        {
            get
            {
                RefreshDesiredSizes();
                return _desiredSize.X;
            }
        }

        float AutoSizing.IDesiredSizeProvider.DesiredScreenHeight
        {
            get
            {
                RefreshDesiredSizes();
                return _desiredSize.Y;
            }
        }

        event EventHandler<EventArgs> IContentsBoundsProvider.ContentsBoundsPotentiallyChanged
        {
            add { e_contentsBoundsPotentiallyChanged += value; }
            remove { e_contentsBoundsPotentiallyChanged -= value; }
        }

        /// <summary>
        /// Lazily recomputed like the desired size; Rect.Zero means that no character was built or
        /// that the component is inactive.
        /// </summary>
        Rect IContentsBoundsProvider.ContentsBounds
        {
            get
            {
                RefreshContentsBounds();
                return _contentsBounds;
            }
        }

        /// <summary>
        /// Subscriptions start only on activation, then the text is laid out at once so the
        /// builder's pixel rect matches the current provider, offset and scale.
        /// </summary>
        protected override void OnComponentActivated()
        {
            RegisterOnScreenRectChanged();
            if (OffsetProvider != null) RegisterOnOffsetChanged();
            OnScreenRectOrOffsetOrUIScaleChanged();
        }

        /// <summary>
        /// Unsubscribes from the same providers that activation subscribed to; the builder's state
        /// and render node are left as they are.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            if (OffsetProvider != null) UnregisterOnOffsetChanged();
            UnregisterOnScreenRectChanged();
        }

        /// <summary>
        /// The pixel rect and FontScale both depend on Root.UIScale, so a scale change while active
        /// redoes the layout.
        /// </summary>
        protected internal override void OnUIScaleChanged(float newScale)
        {
            if (IsActive) OnScreenRectOrOffsetOrUIScaleChanged();
        }

        /// <summary>
        /// The optional parameters let this method act as the handler for both rect and offset
        /// events and also be called directly.
        /// </summary>
        private void OnScreenRectOrOffsetOrUIScaleChanged(object sender = null, EventArgs e = null)
        {
            //Get rect in pixels:
            var currRect = RectProvider.ScreenRect;
            // The clipper uses the rect before padding and offset, so padding does not shrink the
            // clip area.
            if (Clip)
                _renderNode.Clipper = (IntRect)currRect;
            // Padding is applied before the offset, so the offset moves the padded text area as a
            // whole.
            currRect = Padding.ShrinkRect(currRect);
            if (OffsetProvider != null) currRect.Location += OffsetProvider.Value;
            _textBuilder.Rect = (IntRect)Root.TransformToPixels(currRect);
            // Scales glyph sizes with the UI scale, just as the rect is scaled to pixels above.
            _textBuilder.FontScale = Root.UIScale;
            SetNeedsRefresh();
            InvalidateDesiredSizesAndContentsBounds();
        }

        /// <summary>
        /// The wrapped handler is stored so UnregisterOnScreenRectChanged can remove exactly this
        /// delegate; the lambda given to Create removes it from whichever RectProvider is current
        /// when it runs.
        /// </summary>
        private void RegisterOnScreenRectChanged()
        {
            _onScreenRectChanged = Events.WeakEventHandler<RectEventArgs>.Create(
                OnScreenRectOrOffsetOrUIScaleChanged, e => RectProvider.ScreenRectChanged -= e);
            RectProvider.ScreenRectChanged += _onScreenRectChanged;
        }
        /// <summary>
        /// Reads RectProvider, so callers must run it before replacing the provider field.
        /// </summary>
        private void UnregisterOnScreenRectChanged()
        {
            RectProvider.ScreenRectChanged -= _onScreenRectChanged;
            _onScreenRectChanged = null;
        }

        /// <summary>
        /// Same pattern as the rect handler; OffsetProvider must be non-null here, and callers
        /// check that first.
        /// </summary>
        private void RegisterOnOffsetChanged()
        {
            _onOffsetChanged = Events.WeakEventHandler<ValueChangedEventArgs<Vector2D>>.Create(
                OnScreenRectOrOffsetOrUIScaleChanged, e => OffsetProvider.ValueChanged -= e);
            OffsetProvider.ValueChanged += _onOffsetChanged;
        }
        private void UnregisterOnOffsetChanged()
        {
            OffsetProvider.ValueChanged -= _onOffsetChanged;
            _onOffsetChanged = null;
        }

        /// <summary>
        /// A refresh that runs early through Bounds or a caret query clears the flag, so the
        /// callback still queued later finds nothing to do and returns.
        /// </summary>
        private void SetNeedsRefresh()
        {
            if (!_needsRefresh)
            {
                _needsRefresh = true;
                AddOneTimePreGuiDrawCallback(OnRefresh, true, PreDrawPriority.UpdateWidgetRenderTree);
            }
        }

        /// <summary>
        /// Fires the three events on every call, even when the caches were already invalid, so
        /// listeners can query the new values again lazily.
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
        /// Measures the text size in UI units, including padding, for auto-sizing.
        /// </summary>
        private void RefreshDesiredSizes()
        {
            if (!_needsRefreshDesiredSize) return;
            // When inactive, the size is reported as zero, but the flag stays set, so the real
            // size is computed once the component is active.
            if (!IsActive)
            {
                _desiredSize = Vector2D.Zero;
                return;
            }

            var oldRect = _textBuilder.Rect;
            // With auto width on, the builder's width is temporarily set to MaxWidth minus
            // horizontal padding, so wrapping is measured against the widest allowed rect. For
            // example, MaxWidth 200 with padding 10 and 10 measures against a width of 180 UI
            // units, turned into pixels.
            if (Widget.AutoSize.AutoWidthMode != AutoSizeMode.Disable)
            {
                var newRect = oldRect;
                newRect.Width = (int)Root.TransformToPixels(Widget.AutoSize.MaxWidth - Padding.Left - Padding.Right);
                _textBuilder.Rect = newRect;
            }

            // Rect.Zero marks "no rect yet": the first geometry rect starts the union and later
            // ones are merged into it. Here entries from every pass count, not just pass 0.
            Rect measuredRect = Rect.Zero;
            foreach (var tg in _textBuilder.BuildTextGeometry())
            {
                Rect charRectOnGui = Root.TransformToUI(tg.Position);
                if (measuredRect == Rect.Zero)
                    measuredRect = charRectOnGui;
                else
                    measuredRect = Rect.BoundRects(measuredRect, charRectOnGui);
            }
            // Restores the real layout rect, so measuring leaves the drawn text unchanged.
            _textBuilder.Rect = oldRect;

            // Example: text measured 150 wide with padding 10 and 10 gives a desired width of 170.
            // Empty text measures Rect.Zero, so only the padding remains.
            _desiredSize.X = measuredRect.Width + Padding.Left + Padding.Right;
            _desiredSize.Y = measuredRect.Height + Padding.Top + Padding.Bottom;
            _needsRefreshDesiredSize = false;
        }

        /// <summary>
        /// Works like RefreshDesiredSizes, but it keeps the builder's width and height and moves
        /// the layout rect to the padding offset instead of its screen position. The result is
        /// therefore placed relative to the rect's corner rather than the screen.
        /// </summary>
        private void RefreshContentsBounds()
        {
            if (!_needsRefreshContentsBounds) return;
            if (!IsActive)
            {
                _contentsBounds = Rect.Zero;
                return;
            }

            var oldRect = _textBuilder.Rect;
            var newRect = oldRect;
            newRect.X = (int)Root.TransformToPixels(Padding.Left);
            newRect.Y = (int)Root.TransformToPixels(Padding.Top);
            _textBuilder.Rect = newRect;

            Rect contBounds = Rect.Zero;
            foreach (var tg in _textBuilder.BuildTextGeometry())
            {
                Rect charRectOnGui = Root.TransformToUI(tg.Position);
                if (contBounds == Rect.Zero)
                    contBounds = charRectOnGui;
                else
                    contBounds = Rect.BoundRects(contBounds, charRectOnGui);
            }
            _textBuilder.Rect = oldRect;

            // Padding is added back around the union only when some character was built, so empty
            // text reports Rect.Zero, not a padding-sized rect.
            if (contBounds != Rect.Zero)
            {
                contBounds = Padding.ExtendRect(contBounds);
            }
            _contentsBounds = contBounds;
            _needsRefreshContentsBounds = false;
        }

        /// <summary>
        /// Rebuilds everything the renderer draws from the builder's current state and is a no-op
        /// when nothing is dirty.
        /// </summary>
        private void OnRefresh()
        {
            if (!_needsRefresh) return;
            // The render node and the character list are rebuilt from scratch, never patched.
            _renderNode.Clear();
            _charRects.Clear();

            Rect oldBounds = _bounds;
            _bounds = Rect.Zero;
            using (var drawCalls = Pooling.TempList<DrawCall>.Alloc())
            {
                foreach (var textGeometry in _textBuilder.BuildTextGeometry())
                {
                    // An entry may have a quad to draw, a pass-0 position, or both; a pass-0 entry
                    // without a quad still gets a character rect.
                    if (textGeometry.Quad != null)
                    {
                        var quadOnGui = Root.TransformToUI(textGeometry.Quad.Value);
                        AddQuadWithMaterial(quadOnGui, textGeometry.Material, drawCalls, _renderNode);
                    }

                    // Only pass 0 counts toward character rects and bounds, so entries from other
                    // passes do not add extra caret positions.
                    if (textGeometry.Pass == 0)
                    {
                        Rect charRectOnGui = Root.TransformToUI(textGeometry.Position);
                        if (!XmlFormatting)
                            _charRects.Add(charRectOnGui);
                        if (_bounds == Rect.Zero)
                            _bounds = charRectOnGui;
                        else
                            _bounds = Rect.BoundRects(_bounds, charRectOnGui);
                    }
                }
            }

            // The flag is cleared before the events fire, so a handler that reads Bounds or a
            // character rect does not trigger another rebuild.
            _needsRefresh = false;
            TextGeometryChanged?.Invoke(this, EventArgs.Empty);
            if (!oldBounds.Equals(_bounds)) BoundsChanged?.Invoke(this, new RectEventArgs(_bounds, oldBounds));
        }

        
        /// <summary>
        /// Pairs a material with the QuadListNode that collects its quads, so a later quad with the
        /// same material can join that node.
        /// </summary>
        private struct DrawCall
        {
            public readonly IMaterial Material;
            public readonly QuadListNode Node;

            public DrawCall(IMaterial mat, QuadListNode node)
            { Material = mat; Node = node; }
        }
        /// <summary>
        /// Batches consecutive quads that share a material into one QuadListNode under the render
        /// node.
        /// </summary>
        private void AddQuadWithMaterial(Quad quad, IMaterial material, List<DrawCall> drawCalls, InternalNode renderNode)
        {
            DrawCall drawCall;
            // Only the last draw call is compared, so batching merges runs. Example: materials A,
            // A, B, A give three nodes: A with two quads, B with one and A with one.
            if (drawCalls.Count == 0 || drawCalls[drawCalls.Count - 1].Material != material)
            {
                var node = new QuadListNode(material);
                node.Shader = Shader;
                node.ShaderConstants = ShaderConstants;
                renderNode.Add(node);
                drawCall = new DrawCall(material, node);
                drawCalls.Add(drawCall);
            }
            else { drawCall = drawCalls[drawCalls.Count - 1]; }
            drawCall.Node.Add(quad);
        }

        /// <summary>
        /// Goes through the Text setter, so equal text is ignored and TextChanged fires with the
        /// old and new strings.
        /// </summary>
        private void OnProvidedTextChanged(object sender, ValueChangedEventArgs<string> e)
        {
            Text = e.NewValue;
        }
    }
}
