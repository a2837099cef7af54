/*
 * Draws a bar whose filled part follows Value within the range from EmptyValue to FullValue. The
 * widget is its own IRangedValueProvider<float>: it passes itself to a FilledRectProvider over its
 * nine-slice, and the progress nine-slice draws into the rect that provider produces. Each of the
 * three numbers raises its change event only when the new value differs from the old one. On the
 * interface, MinValue and MaxValue are EmptyValue and FullValue.
 */
using System;
using Halfling.Gui.Components.Rects;

namespace Halfling.Gui
{
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public partial class ProgressBar : StaticWidget, Components.Values.IRangedValueProvider<float>
    {
        /// <summary>
        /// Template built from StaticWidget.Default on first read or after being set to null. It
        /// uses a plain white centre sprite that fills from left to right and always covers the
        /// full height.
        /// </summary>
        public static ProgressBar Default
        {
            get
            {
                if(p_default == null)
                {
                    p_default = new ProgressBar(null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                    p_default.ProgressNineSlice.Flags = NineSliceFlags.Center;
                    p_default.ProgressNineSlice.CenterSprite.CopyFrom(new Graphics.Sprite(null, Graphics.Color.White, Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                    p_default.ProgressSpriteUVs.Enabled = false;
                    p_default.Fill.HorizontalFillMode = HorizontalFillMode.LeftToRight;
                    p_default.Fill.VerticalFillMode = VerticalFillMode.AlwaysFull;
                }

                return p_default;
            }
            set => p_default = value;
        }

        #region Value

        /// <summary>
        /// Raised by the Value setter with the old and new values.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;

        event EventHandler<ValueChangedEventArgs<float>> Components.Values.IRangedValueProvider<float>.MinValueChanged
        {
            add => this.p_minValueChanged += value;
            remove => this.p_minValueChanged -= value;
        }

        event EventHandler<ValueChangedEventArgs<float>> Components.Values.IRangedValueProvider<float>.MaxValueChanged
        {
            add => this.p_maxValueChanged += value;
            remove => this.p_maxValueChanged -= value;
        }

        [Serialization.Serialize(Optional = true)]
        public float Value
        {
            get => this.p_value;
            // Value is not clamped to the range. The change check uses float.Equals, so assigning
            // NaN when the value is already NaN raises nothing, unlike a check with ==.
            set
            {
                if(!value.Equals(this.p_value))
                {
                    float oldValue = this.p_value;
                    this.p_value = value;

                    this.ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(oldValue, value));
                }
            }
        }

        [Serialization.Serialize(Optional = true)]
        public float EmptyValue
        {
            get => this.p_emptyValue;
            set
            {
                // Raises the interface's MinValueChanged event. Nothing here keeps it below
                // FullValue.
                if(!value.Equals(this.p_emptyValue))
                {
                    float oldMinValue = this.p_emptyValue;
                    this.p_emptyValue = value;

                    this.p_minValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(oldMinValue, value));
                }
            }
        }

        float Components.Values.IRangedValueProvider<float>.MinValue => this.EmptyValue;

        [Serialization.Serialize(Optional = true)]
        public float FullValue
        {
            get => this.p_fullValue;
            set
            {
                // Raises the interface's MaxValueChanged event.
                if(!value.Equals(this.p_fullValue))
                {
                    float oldMaxValue = this.p_fullValue;
                    this.p_fullValue = value;

                    this.p_maxValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(oldMaxValue, value));
                }
            }
        }

        float Components.Values.IRangedValueProvider<float>.MaxValue => this.FullValue;

        #endregion

        public ProgressBar(ProgressBar copySettingsFrom)
            : base(null)
        {
            // The fields are set directly, so construction raises no change events. The default
            // range is 0 to 1, with the bar empty.
            this.p_value = 0;
            this.p_emptyValue = 0;
            this.p_fullValue = 1f;

            // Passing this makes the bar's own Value, EmptyValue and FullValue the source for the
            // fill rect.
            this.Fill = new Components.Rects.FilledRectProvider(this.NineSlice, this);
            this.ProgressNineSlice = new Components.Graphics.WidgetNineSlice(this.Fill);
            this.Components.Add(this.ProgressNineSlice);

            // This UV manager links the progress nine-slice's rect and the fill provider's rect to
            // the centre sprite. The template switches it off.
            this.ProgressSpriteUVs = new Components.Graphics.WidgetSpriteUVManager(
                this.ProgressNineSlice.RectProvider,
                this.Fill.RectProvider,
                this.ProgressNineSlice.CenterSprite,
                false
            );

            if(copySettingsFrom != null)
                this.CopySettingsFrom(copySettingsFrom);
        }

        public ProgressBar() : this(ProgressBar.Default)
        {
            // Do nothing
        }

        /// <summary>
        /// Throws on null. It copies the nine-slice, UV and fill settings, then the three numbers
        /// through their setters, so this bar raises a change event for each number that differs.
        /// ValueChanged fires while the old range is still in place.
        /// </summary>
        public void CopySettingsFrom(ProgressBar other)
        {
            if(other == null)
                throw new ArgumentNullException(nameof(other));

            this.DoCopySettingsFrom(
                base.CopySettingsFrom,
                other,
                () =>
                {
                    this.ProgressNineSlice.CopySettingsFrom(other.ProgressNineSlice);
                    this.ProgressSpriteUVs.CopySettingsFrom(other.ProgressSpriteUVs);
                    this.Fill.CopySettingsFrom(other.Fill);

                    this.Value = other.Value;
                    this.EmptyValue = other.EmptyValue;
                    this.FullValue = other.FullValue;
                }
            );
        }
    }
}
