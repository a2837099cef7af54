/*
 * Holds a float value with its own lower and upper limits and lets the user change it through two
 * step buttons, two page areas and a paddle, all built as child widgets in the constructor. Each
 * click reaches a private handler that forwards to an overridable method. That method moves Value
 * by IncrementAmount or PageSize and caps it at the limit in that direction; the Value setter then
 * snaps to Interval and raises ValueChanged only on a real change. Two lazily built shared
 * instances hold the horizontal and vertical look, and the direction constructor copies settings
 * from one of them. Changing MinValue or MaxValue never moves Value; ClampValue does that on
 * request.
 */
using System;

using Halfling.Gui.Components.ScrollBars;
using Halfling.Gui.Components.Input;
using Halfling.Events;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.Children;
using Halfling.Serialization;

namespace Halfling.Gui
{
	/// <summary>
	/// Scroll bar widget made of increment and decrement buttons, a paddle and two page areas.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial class ScrollBar
		: StaticWidget
	{
		#region Constants and Fields

		/// <summary>
		/// Cache for DefaultHorizontal. It stays null until the getter first runs, and assigning
		/// null through the setter makes the next read build a fresh one.
		/// </summary>
		private static ScrollBar p_defaultHorizontal = null;
		/// <summary>
		/// Same lazy cache for DefaultVertical, with the same null behaviour.
		/// </summary>
		private static ScrollBar p_defaultVertical = null;
		/// <summary>
		/// Backing field for Value. The constructor starts it at 0, inside the range 0..1 set by
		/// the next two fields.
		/// </summary>
		private float p_value;
		private float p_minValue;
		private float p_maxValue;

		#endregion Constants and Fields

		#region Properties

		/// <summary>
		/// Gets or sets the default settings for horizontally manned <see cref="ScrollBar"/>s.
		/// </summary>
		public static ScrollBar DefaultHorizontal
		{
			// Built on first read through the parameterless constructor, so creating it never goes
			// through GetDefaultFor and cannot recurse. Decrement is docked left and increment
			// right, the paddle runs left to right, and the bar is 24 pixels high with a step and
			// page of 1.
			get
			{
				if (p_defaultHorizontal == null)
				{
					p_defaultHorizontal = new ScrollBar();
					p_defaultHorizontal.CopySettingsFrom(StaticWidget.Default);
					// The step buttons fire on press and repeat while held, for both mouse and
					// hotkey, so holding one keeps stepping the value.
					p_defaultHorizontal.IncrementButton.CopySettingsFrom(ImageButton.Default);
					p_defaultHorizontal.IncrementButton.Name = "IncrementButton";
					p_defaultHorizontal.IncrementButton.DockMode = Gui.DockMode.Right;
					p_defaultHorizontal.IncrementButton.Width = 24L;
					p_defaultHorizontal.IncrementButton.Text = "→";
					p_defaultHorizontal.IncrementButton.ClickController.Holdable = true;
					p_defaultHorizontal.IncrementButton.ClickController.ClickMode = ClickMode.OnPress;
					p_defaultHorizontal.IncrementButton.ClickController.HotkeyMode = ClickMode.OnPress;
					p_defaultHorizontal.DecrementButton.CopySettingsFrom(ImageButton.Default);
					p_defaultHorizontal.DecrementButton.Name = "DecrementButton";
					p_defaultHorizontal.DecrementButton.DockMode = Gui.DockMode.Left;
					p_defaultHorizontal.DecrementButton.Width = 24L;
					p_defaultHorizontal.DecrementButton.Text = "←";
					p_defaultHorizontal.DecrementButton.ClickController.Holdable = true;
					p_defaultHorizontal.DecrementButton.ClickController.ClickMode = ClickMode.OnPress;
					p_defaultHorizontal.DecrementButton.ClickController.HotkeyMode = ClickMode.OnPress;
					p_defaultHorizontal.Paddle.CopySettingsFrom(Button.Default);
					p_defaultHorizontal.Paddle.Name = "Paddle";
					// The paddle's rect controller drives its layout and also supplies the
					// rectangles the two pagers use; 24 is both the starting and the minimum
					// paddle length.
					p_defaultHorizontal.Paddle.RectController.PaddleDirection = PaddleDirection.LeftToRight;
					p_defaultHorizontal.Paddle.RectController.PaddlePixelSize = 24L;
					p_defaultHorizontal.Paddle.RectController.MinPaddlePixelSize = 24L;
					p_defaultHorizontal.Paddle.ShowValueText = false;
					p_defaultHorizontal.Paddle.StateNormalTextRenderer.OversizeMode = OversizeMode.None;
					p_defaultHorizontal.Paddle.StateHighlightedTextRenderer.OversizeMode = OversizeMode.None;
					p_defaultHorizontal.Paddle.StatePressedTextRenderer.OversizeMode = OversizeMode.None;
					p_defaultHorizontal.Paddle.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
					// Multiplier applied to the pagers' center sprite colors so the page areas
					// look dimmer than the paddle; only the center slice is drawn for them.
					Color mul = new Color(0.5f, 0.5f, 0.5f, 0.5f);
					p_defaultHorizontal.IncreasePager.CopySettingsFrom(Button.Default);
					p_defaultHorizontal.IncreasePager.Name = "IncreasePager";
					p_defaultHorizontal.IncreasePager.StateNormalNineSlice.Flags = NineSliceFlags.Center;
					p_defaultHorizontal.IncreasePager.StateNormalNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultHorizontal.IncreasePager.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
					// Instead of scaling its own color, the highlighted center sprite copies
					// settings from the normal one, which was already scaled two lines above.
					p_defaultHorizontal.IncreasePager.StateHighlightedNineSlice.CenterSprite.CopySettingsFrom(p_defaultHorizontal.IncreasePager.StateNormalNineSlice.CenterSprite);
					p_defaultHorizontal.IncreasePager.StatePressedNineSlice.Flags = NineSliceFlags.Center;
					p_defaultHorizontal.IncreasePager.StatePressedNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultHorizontal.IncreasePager.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
					p_defaultHorizontal.IncreasePager.StateDisabledNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultHorizontal.IncreasePager.ClickController.Holdable = true;
					p_defaultHorizontal.IncreasePager.ClickController.ClickMode = ClickMode.OnPress;
					p_defaultHorizontal.IncreasePager.ClickController.HotkeyMode = ClickMode.OnPress;
					p_defaultHorizontal.DecreasePager.CopySettingsFrom(Button.Default);
					p_defaultHorizontal.DecreasePager.Name = "DecreasePager";
					p_defaultHorizontal.DecreasePager.StateNormalNineSlice.Flags = NineSliceFlags.Center;
					p_defaultHorizontal.DecreasePager.StateNormalNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultHorizontal.DecreasePager.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
					p_defaultHorizontal.DecreasePager.StateHighlightedNineSlice.CenterSprite.CopySettingsFrom(p_defaultHorizontal.DecreasePager.StateNormalNineSlice.CenterSprite);
					p_defaultHorizontal.DecreasePager.StatePressedNineSlice.Flags = NineSliceFlags.Center;
					p_defaultHorizontal.DecreasePager.StatePressedNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultHorizontal.DecreasePager.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
					p_defaultHorizontal.DecreasePager.StateDisabledNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultHorizontal.DecreasePager.ClickController.Holdable = true;
					p_defaultHorizontal.DecreasePager.ClickController.ClickMode = ClickMode.OnPress;
					p_defaultHorizontal.DecreasePager.ClickController.HotkeyMode = ClickMode.OnPress;
					// The bar itself draws no nine-slice; its visible parts are the children.
					p_defaultHorizontal.NineSlice.Flags = NineSliceFlags.None;
					p_defaultHorizontal.Height = 24L;
					p_defaultHorizontal.IncrementAmount = 1;
					p_defaultHorizontal.PageSize = 1;
				}
				// Returns the cached instance itself, so changes made to it affect every bar later
				// built with the direction constructor.
				return p_defaultHorizontal;
			}
			set => p_defaultHorizontal = value;
		}

		/// <summary>
		/// Gets or sets the default settings for vertically manned <see cref="ScrollBar"/>s.
		/// </summary>
		public static ScrollBar DefaultVertical
		{
			// Mirror of DefaultHorizontal for vertical use: decrement docked top, increment
			// bottom, paddle top to bottom, and the bar is 24 pixels wide with a step and page of
			// 1.
			get
			{
				if (p_defaultVertical == null)
				{
					p_defaultVertical = new ScrollBar();
					p_defaultVertical.CopySettingsFrom(StaticWidget.Default);
					p_defaultVertical.IncrementButton.CopySettingsFrom(ImageButton.Default);
					p_defaultVertical.IncrementButton.Name = "IncrementButton";
					p_defaultVertical.IncrementButton.DockMode = Gui.DockMode.Bottom;
					p_defaultVertical.IncrementButton.Height = 24L;
					p_defaultVertical.IncrementButton.Text = "↓";
					p_defaultVertical.IncrementButton.ClickController.Holdable = true;
					p_defaultVertical.IncrementButton.ClickController.ClickMode = ClickMode.OnPress;
					p_defaultVertical.IncrementButton.ClickController.HotkeyMode = ClickMode.OnPress;
					p_defaultVertical.DecrementButton.CopySettingsFrom(ImageButton.Default);
					p_defaultVertical.DecrementButton.Name = "DecrementButton";
					p_defaultVertical.DecrementButton.DockMode = Gui.DockMode.Top;
					p_defaultVertical.DecrementButton.Height = 24L;
					p_defaultVertical.DecrementButton.Text = "↑";
					p_defaultVertical.DecrementButton.ClickController.Holdable = true;
					p_defaultVertical.DecrementButton.ClickController.ClickMode = ClickMode.OnPress;
					p_defaultVertical.DecrementButton.ClickController.HotkeyMode = ClickMode.OnPress;
					p_defaultVertical.Paddle.CopySettingsFrom(Button.Default);
					p_defaultVertical.Paddle.Name = "Paddle";
					p_defaultVertical.Paddle.RectController.PaddleDirection = PaddleDirection.TopToBottom;
					p_defaultVertical.Paddle.RectController.PaddlePixelSize = 24L;
					p_defaultVertical.Paddle.RectController.MinPaddlePixelSize = 24L;
					p_defaultVertical.Paddle.ShowValueText = false;
					p_defaultVertical.Paddle.StateNormalTextRenderer.OversizeMode = OversizeMode.None;
					p_defaultVertical.Paddle.StateHighlightedTextRenderer.OversizeMode = OversizeMode.None;
					p_defaultVertical.Paddle.StatePressedTextRenderer.OversizeMode = OversizeMode.None;
					p_defaultVertical.Paddle.StateDisabledTextRenderer.OversizeMode = OversizeMode.None;
					// Same dimming multiplier as in the horizontal default, applied the same way
					// to both pagers.
					Color mul = new Color(0.5f, 0.5f, 0.5f, 0.5f);
					p_defaultVertical.IncreasePager.CopySettingsFrom(Button.Default);
					p_defaultVertical.IncreasePager.Name = "IncreasePager";
					p_defaultVertical.IncreasePager.StateNormalNineSlice.Flags = NineSliceFlags.Center;
					p_defaultVertical.IncreasePager.StateNormalNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultVertical.IncreasePager.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
					p_defaultVertical.IncreasePager.StateHighlightedNineSlice.CenterSprite.CopySettingsFrom(p_defaultVertical.IncreasePager.StateNormalNineSlice.CenterSprite);
					p_defaultVertical.IncreasePager.StatePressedNineSlice.Flags = NineSliceFlags.Center;
					p_defaultVertical.IncreasePager.StatePressedNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultVertical.IncreasePager.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
					p_defaultVertical.IncreasePager.StateDisabledNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultVertical.IncreasePager.ClickController.Holdable = true;
					p_defaultVertical.IncreasePager.ClickController.ClickMode = ClickMode.OnPress;
					p_defaultVertical.IncreasePager.ClickController.HotkeyMode = ClickMode.OnPress;
					p_defaultVertical.DecreasePager.CopySettingsFrom(Button.Default);
					p_defaultVertical.DecreasePager.Name = "DecreasePager";
					p_defaultVertical.DecreasePager.StateNormalNineSlice.Flags = NineSliceFlags.Center;
					p_defaultVertical.DecreasePager.StateNormalNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultVertical.DecreasePager.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
					p_defaultVertical.DecreasePager.StateHighlightedNineSlice.CenterSprite.CopySettingsFrom(p_defaultVertical.DecreasePager.StateNormalNineSlice.CenterSprite);
					p_defaultVertical.DecreasePager.StatePressedNineSlice.Flags = NineSliceFlags.Center;
					p_defaultVertical.DecreasePager.StatePressedNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultVertical.DecreasePager.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
					p_defaultVertical.DecreasePager.StateDisabledNineSlice.CenterSprite.VertexColor *= mul;
					p_defaultVertical.DecreasePager.ClickController.Holdable = true;
					p_defaultVertical.DecreasePager.ClickController.ClickMode = ClickMode.OnPress;
					p_defaultVertical.DecreasePager.ClickController.HotkeyMode = ClickMode.OnPress;
					p_defaultVertical.NineSlice.Flags = NineSliceFlags.None;
					p_defaultVertical.Width = 24L;
					p_defaultVertical.IncrementAmount = 1;
					p_defaultVertical.PageSize = 1;
				}
				return p_defaultVertical;
			}
			set => p_defaultVertical = value;
		}

		#endregion Properties

		#region Events

		/// <summary>
		/// Occurs when the <see cref="ScrollBar.Value"/> property value has changed.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;

		/// <summary>
		/// Occurs when the <see cref="ScrollBar.MinValue"/> property value has changed.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<float>> MinValueChanged;

		/// <summary>
		/// Occurs when the <see cref="ScrollBar.MaxValue"/> property value has changed.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<float>> MaxValueChanged;

		#endregion Events

		#region Construction

		/// <summary>
		/// Creates a new <see cref="ScrollBar"/> object.
		/// </summary>
		/// <param name="copySettingsFrom">
		/// (optional; default = null) The <see cref="ScrollBar"/> instance to copy settings from.
		/// </param>
		public ScrollBar(ScrollBar copySettingsFrom = null)
			: base()
		{
			// Starting range 0..1 with value 0; copySettingsFrom, when given, overwrites these at
			// the end.
			p_value = 0;
			p_minValue = 0;
			p_maxValue = 1;
			// Docked children lay out inside the bar's nine-slice. The layout children in turn lay
			// out inside the space the docked ones leave, so the paddle and pagers share the room
			// between the two buttons.
			DockedChildren = new Components.Children.WidgetDockedChildren<Widget>(NineSlice);
			this.Components.Add(DockedChildren);
			this.Children = new Components.Children.WidgetLayoutChildren<Widget>(DockedChildren);
			this.Components.Add(this.Children);
			IncrementButton = new ImageButton();
			IncrementButton.Clicked += OnIncrementClicked;
			DockedChildren.Add(IncrementButton);
			DecrementButton = new ImageButton();
			DecrementButton.Clicked += OnDecrementClicked;
			DockedChildren.Add(DecrementButton);
			// The paddle must exist before the pagers, because each pager takes its rectangle
			// provider from the paddle's rect controller.
			Paddle = new ScrollBarPaddle(null, DockedChildren, this, this);
			this.Children.Add(Paddle);
			IncreasePager = new ScrollBarPager(null, Paddle.RectController.PageIncreaseRectProvider);
			IncreasePager.Clicked += OnIncreasePageClicked;
			// Inserting at 0 and then at 1 leaves the list ordered IncreasePager, DecreasePager,
			// Paddle.
			this.Children.Insert(0, IncreasePager);
			DecreasePager = new ScrollBarPager(null, Paddle.RectController.PageDecreaseRectProvider);
			DecreasePager.Clicked += OnDecreasePageClicked;
			this.Children.Insert(1, DecreasePager);
			// Settings are copied last so every child created above exists to receive them; with
			// null the bar keeps the state set above.
			if (copySettingsFrom != null) this.CopySettingsFrom(copySettingsFrom);
		}

		/// <summary>
		/// Creates a new <see cref="ScrollBar"/> object.
		/// </summary>
		/// <param name="direction">
		/// The <see cref="ScrollBar.Direction"/> in which to create the <see cref="ScrollBar"/>.
		/// </param>
		public ScrollBar(Direction direction)
			: this(GetDefaultFor(direction))
		{
		}
		#endregion Construction
		#region Methods

		/// <summary>
		/// Copies settings from the specified <see cref="ScrollBar"/> instance to this object.
		/// </summary>
		/// <param name="other">
		/// The <see cref="ScrollBar"/> instance from which to copy settings
		/// from.
		/// </param>
		public void CopySettingsFrom(ScrollBar other)
		{
			if (other == null) throw new ArgumentNullException("other");

			// The delegate copies the children first, then the numeric state. Value is assigned
			// while this bar's own Interval is still in effect, so it is snapped to that interval
			// rather than the one copied a few lines later. The new limits are not applied to it
			// either.
			this.DoCopySettingsFrom(base.CopySettingsFrom, other, delegate
			{
				DockedChildren.CopySettingsFrom(other.DockedChildren);
				this.Children.CopySettingsFrom(other.Children);
				IncrementButton.CopySettingsFrom(other.IncrementButton);
				DecrementButton.CopySettingsFrom(other.DecrementButton);
				Paddle.CopySettingsFrom(other.Paddle);
				IncreasePager.CopySettingsFrom(other.IncreasePager);
				DecreasePager.CopySettingsFrom(other.DecreasePager);
				this.Value = other.Value;
				this.MinValue = other.MinValue;
				this.MaxValue = other.MaxValue;
				this.Interval = other.Interval;
				this.IncrementAmount = other.IncrementAmount;
				this.PageSize = other.PageSize;
			});
		}

		/// <summary>
		/// Clamps the <see cref="ScrollBar.Value"/> property value
		/// between <see cref="ScrollBar.MinValue"/> and
		/// <see cref="ScrollBar.MaxValue"/>.
		/// </summary>
		public void ClampValue()
		{
			// Clamps first, then the setter may snap to Interval. With range 0..1, value 1.3 and
			// Interval 0 the result is 1. With Interval 0.3 the clamped 1 becomes 0.3 *
			// round(3.33), about 0.9.
			this.Value = Mathx.Clamp(Value, MinValue, MaxValue);
		}

		/// <summary>
		/// Adapts the Clicked event signature; the work is in the overridable overload below.
		/// </summary>
		private void OnIncrementClicked(object sender, EventArgs e)
		{
			OnIncrementClicked();
		}

		/// <summary>
		/// Called when <see cref="ScrollBar.IncrementButton"/> is clicked.
		/// </summary>
		protected virtual void OnIncrementClicked()
		{
			// Caps only at MaxValue, so a value below MinValue can stay below after a small step.
			// Example: value 0.5, IncrementAmount 1 and MaxValue 1 give 1. The setter then snaps,
			// so with Interval 0.25 and IncrementAmount 0.1 the sum 0.6 snaps back to 0.5, and
			// nothing changes or fires.
			this.Value = Mathx.Min(this.Value + IncrementAmount, MaxValue);
		}

		private void OnDecrementClicked(object sender, EventArgs e)
		{
			OnDecrementClicked();
		}

		/// <summary>
		/// Called when <see cref="ScrollBar.DecrementButton"/> is clicked.
		/// </summary>
		protected virtual void OnDecrementClicked()
		{
			// Mirror of the increment: subtracts IncrementAmount and floors at MinValue, so value
			// 0.3, amount 1 and MinValue 0 give 0.
			this.Value = Mathx.Max(this.Value - IncrementAmount, MinValue);
		}

		private void OnIncreasePageClicked(object sender, EventArgs e)
		{
			OnIncreasePageClicked();
		}

		/// <summary>
		/// Called when <see cref="ScrollBar.IncreasePager"/> is clicked.
		/// </summary>
		protected virtual void OnIncreasePageClicked()
		{
			// Moves a whole PageSize toward MaxValue. With the defaults' PageSize of 1 and range
			// 0..1, one page click from any value in range lands on 1.
			this.Value = Mathx.Min(this.Value + PageSize, MaxValue);
		}

		private void OnDecreasePageClicked(object sender, EventArgs e)
		{
			OnDecreasePageClicked();
		}

		/// <summary>
		/// Called when <see cref="ScrollBar.DecreasePager"/> is clicked.
		/// </summary>
		protected virtual void OnDecreasePageClicked()
		{
			// Moves a whole PageSize toward MinValue and floors there; the result still passes
			// through the setter's snapping.
			this.Value = Mathx.Max(this.Value - PageSize, this.MinValue);
		}

		/// <summary>
		/// Returns the shared default itself. The direction constructor only copies settings from
		/// it, and the new bar keeps its own children. Any value other than the two named ones
		/// throws NotSupportedException, for example an integer cast to Direction outside the enum.
		/// </summary>
		private static ScrollBar GetDefaultFor(Direction dir)
		{
			switch (dir)
			{
				case Direction.Horizontal:
					return DefaultHorizontal;

				case Direction.Vertical:
					return DefaultVertical;

				default:
					throw new NotSupportedException(string.Format("Unknown Direction '{0}'.", dir));
			}
		}

		#endregion Methods
		#region Properties

		/// <summary>
		/// Gets or sets the current <see cref="Value"/> of the <see cref="ScrollBar"/>.
		/// </summary>
		[Serialize(Optional = true)]
		public float Value
		{
			get
			{
				return p_value;
			}
			set
			{
				// Interval 0 turns snapping off. Otherwise the value snaps to the nearest multiple
				// of Interval: Interval 0.25 turns 0.6 into 0.25 * round(2.4) = 0.5. No clamping
				// happens here.
				if (!Interval.Equals(0))
					value = Mathx.Round(value / Interval) * Interval;
				// float.Equals treats NaN as equal to NaN, so repeated NaN writes raise only one
				// event. A value that snaps to the current one raises none.
				if (!value.Equals(p_value))
				{
					float v = p_value;
					// The field is updated before the event is raised, so handlers reading Value
					// see the new value; the old one arrives in the event args.
					p_value = value;
					if (this.ValueChanged != null)
					{
						this.ValueChanged(this, new ValueChangedEventArgs<float>(v, value));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum value the <see cref="ScrollBar"/> can be set to.
		/// </summary>
		[Serialize(Optional = true)]
		public float MinValue
		{
			get
			{
				return p_minValue;
			}
			set
			{
				// There is no check against MaxValue and no clamping of Value; call ClampValue
				// after narrowing the range.
				if (!value.Equals(p_minValue))
				{
					float v = p_minValue;
					p_minValue = value;
					if (this.MinValueChanged != null)
					{
						this.MinValueChanged(this, new ValueChangedEventArgs<float>(v, value));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum value the <see cref="ScrollBar"/> can be set to.
		/// </summary>
		[Serialize(Optional = true)]
		public float MaxValue
		{
			get
			{
				return p_maxValue;
			}
			set
			{
				// Follows the same rules as MinValue: raises MaxValueChanged only on a real change
				// and leaves Value alone.
				if (!value.Equals(p_maxValue))
				{
					float v = p_maxValue;
					p_maxValue = value;
					if (this.MaxValueChanged != null)
					{
						this.MaxValueChanged(this, new ValueChangedEventArgs<float>(v, value));
					}
				}
			}
		}

		#endregion Properties
	}
}
