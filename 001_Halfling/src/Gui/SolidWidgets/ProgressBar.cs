/*
 * Draws a bar whose filled part follows a float value between an empty bound and a full bound. The
 * bar serves as the ranged value source for a fill rect provider, and a second nine-slice draws
 * inside the rect that provider computes. Value, EmptyValue and FullValue raise ValueChanged,
 * MinValueChanged and MaxValueChanged only when they actually change. Constructors build the parts
 * with no settings and then copy from a prototype, which by default is the lazily built Default.
 */
namespace Halfling.Gui {
    using Events;
    using Graphics;
    using Halfling.Geometry;
    using Halfling.Gui.Components;
    using Halfling.Gui.Components.Graphics;
    using Halfling.Gui.Components.Rects;
    using Halfling.Gui.Components.Settings;
    using Halfling.Gui.Components.Values;
    using Halfling.Serialization;
    using System;
    [ReflectiveSerialization(Explicit = true)]
    public partial class ProgressBar : StaticWidget, IChildClassCopySettingsFrom<ProgressBar>, IRangedValueProvider<float> {
        /// <summary>
        /// Cached after the first read. The prototype draws a plain white center sprite, fills
        /// horizontally from the left and always fills the full height.
        /// </summary>
        public static ProgressBar Default {
            get {
                if (p_default == null) {
                    p_default = new ProgressBar(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.ProgressNineSlice.Flags = NineSliceFlags.Center;
                    p_default.ProgressNineSlice.CenterSprite.CopyFrom(new Sprite(null, Halfling.Graphics.Color.White, Vector2D.Zero, Rect.Zero));
                    p_default.ProgressSpriteUVs.Enabled = false;
                    p_default.Fill.HorizontalFillMode = HorizontalFillMode.LeftToRight;
                    p_default.Fill.VerticalFillMode = VerticalFillMode.AlwaysFull;
                }
                return p_default;
            }
            set { p_default = value; }
        }
        public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;
        /// <summary>
        /// The min and max change events are reachable only through the interface. They are backed
        /// by private handlers that EmptyValue and FullValue raise.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<float>> IRangedValueProvider<float>.MinValueChanged {
            add { p_minValueChanged += value; }
            remove { p_minValueChanged -= value; }
        }
        event EventHandler<ValueChangedEventArgs<float>> IRangedValueProvider<float>.MaxValueChanged {
            add { p_maxValueChanged += value; }
            remove { p_maxValueChanged -= value; }
        }
        [Serialize(Optional = true)]
        public float Value {
            get { return p_value; }
            set {
                // Compared with float.Equals, so assigning NaN over NaN raises nothing, while
                // going from 0.5 to 0.75 raises one event carrying (0.5, 0.75). The value is
                // stored as given, with no clamping to the bounds.
                if(!(value).Equals(p_value)) {
                    float oldValue = p_value;
                    p_value = value;
                    this.ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(oldValue, value));
                }
            }
        }
        [Serialize(Optional = true)]
        public float EmptyValue {
            get { return p_emptyValue; }
            set {
                if(!(value).Equals(p_emptyValue)) {
                    float oldValue = p_emptyValue;
                    p_emptyValue = value;
                    p_minValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(oldValue, value));
                }
            }
        }
        /// <summary>
        /// The interface minimum is EmptyValue, and the interface maximum below is FullValue.
        /// </summary>
        float IRangedValueProvider<float>.MinValue {
            get { return this.EmptyValue; }
        }
        [Serialize(Optional = true)]
        public float FullValue {
            get { return p_fullValue; }
            set {
                if(!(value).Equals(p_fullValue)) {
                    float oldValue = p_fullValue;
                    p_fullValue = value;
                    p_maxValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(oldValue, value));
                }
            }
        }
        float IRangedValueProvider<float>.MaxValue {
            get { return this.FullValue; }
        }
        public ProgressBar(ProgressBar copySettingsFrom) : base(null) {
            // Written to the field directly, so no MaxValueChanged fires while the bar is still
            // being built.
            this.p_fullValue = 1;
            // The fill gets the widget's own nine-slice and this bar, passed as its ranged value
            // source.
            this.Fill = new FilledRectProvider(this.NineSlice, this);
            this.ProgressNineSlice = new WidgetNineSlice(this.Fill);
            this.Components.Add(this.ProgressNineSlice);
            this.ProgressSpriteUVs = new WidgetSpriteUVManager(ProgressNineSlice.RectProvider, this.Fill.RectProvider, ProgressNineSlice.CenterSprite, false);
            if(copySettingsFrom != null) {
                this.CopySettingsFrom(copySettingsFrom);
            }
        }
        public ProgressBar() : this(ProgressBar.Default) {
        }
        public void CopySettingsFrom(ProgressBar other) {
            if(other == null) {
                throw new ArgumentNullException(nameof(other));
            }
            this.DoCopySettingsFrom(base.CopySettingsFrom, other, () => {
                this.ProgressNineSlice.CopySettingsFrom(other.ProgressNineSlice);
                this.ProgressSpriteUVs.CopySettingsFrom(other.ProgressSpriteUVs);
                this.Fill.CopySettingsFrom(other.Fill);
                // These are set through their setters, so copying fires the change events for any
                // value that differs.
                this.Value = other.Value;
                this.EmptyValue = other.EmptyValue;
                this.FullValue = other.FullValue;
            });
        }
    }
}
