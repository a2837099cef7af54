/*
 * Supplies a widget's tooltip text, using Text while the widget's input is active and
 * InputDisabledText while it is not, and publishes the chosen string through an internal text
 * provider that the tooltip display reads. Either string can be set directly or mirrored from an
 * ITextProvider through weak change handlers. Every text change, every attach and every input
 * activation or deactivation runs RefreshProvidedText. Mouse enter and leave register or clear
 * this component on the widget's tooltip display, but only while there is text to show.
 */
using Halfling.Events;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.Text;
using Halfling.Serialization;
using System;

namespace Halfling.Gui.Components.ToolTips
{
	[SerializeContent(Explicit = true)]
	public partial class WidgetToolTips : WidgetComponent, IToolTipSource
	{
		public event EventHandler<EventArgs> AboutToBeDisplayed;

		[Serialize(Optional = true)]
		public string Text
		{
			get
			{
				return p_text;
			}
			set
			{
				// Comparing first skips a refresh, and any display update, when the same string is
				// assigned again.
				if (value != p_text)
				{
					p_text = value;
					RefreshProvidedText();
				}
			}
		}
		[Serialize(Optional = true)]
		public ITextProvider TextProvider
		{
			get
			{
				return p_textProvider;
			}
			set
			{
				if (value != p_textProvider)
				{
					if (p_textProvider != null)
					{
						// The old provider is detached first so it can no longer overwrite Text
						// after being replaced.
						p_textProvider.TextChanged -= _onProvidedTextChanged; _onProvidedTextChanged = null;
					}
					p_textProvider = value;
					if (p_textProvider != null)
					{
						// A weak handler keeps the provider from holding this component alive, and
						// the second argument detaches the handler from the provider.
						_onProvidedTextChanged = WeakEventHandler<ValueChangedEventArgs<string>>.Create(OnProvidedTextChanged, (e) => { p_textProvider.TextChanged -= e; });
						p_textProvider.TextChanged += _onProvidedTextChanged;
						// Seeding Text right away keeps it in sync before the provider raises its
						// first change event.
						Text = p_textProvider.Text;
					}
				}
			}
		}

		[Serialize(Optional = true)]
		public string InputDisabledText
		{
			get
			{
				return p_inputDisabledText;
			}
			set
			{
				if (value != p_inputDisabledText)
				{
					p_inputDisabledText = value;
					RefreshProvidedText();
				}
			}
		}
		[Serialize(Optional = true)]
		public ITextProvider InputDisabledTextProvider
		{
			get
			{
				return p_inputDisabledTextProvider;
			}
			set
			{
				if (value != p_inputDisabledTextProvider)
				{
					if (p_inputDisabledTextProvider != null)
					{
						p_inputDisabledTextProvider.TextChanged -= _onProvidedInputDisabledTextChanged; _onProvidedInputDisabledTextChanged = null;
					}
					p_inputDisabledTextProvider = value;
					if (p_inputDisabledTextProvider != null)
					{
						_onProvidedInputDisabledTextChanged = WeakEventHandler<ValueChangedEventArgs<string>>.Create(OnProvidedInputDisabledTextChanged, (e) => { p_inputDisabledTextProvider.TextChanged -= e; });
						p_inputDisabledTextProvider.TextChanged += _onProvidedInputDisabledTextChanged;
						InputDisabledText = p_inputDisabledTextProvider.Text;
					}
				}
			}
		}

		/// <summary>
		/// The display reads the text chosen by RefreshProvidedText, not Text itself, so it follows
		/// the widget's input state.
		/// </summary>
		ITextProvider IToolTipSource.TextProvider
		{
			get
			{
				return _toolTipTextProvider;
			}
		}
		IRectProvider IToolTipSource.RectProvider
		{
			get
			{
				return Widget;
			}
		}
		IWidgetStatus IToolTipSource.Status
		{
			get
			{
				return Widget;
			}
		}

		public void CopySettingsFrom(WidgetToolTips other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			// Only the two strings are copied here; the text providers of other are not carried
			// over.
			base.CopySettingsFrom(other);
			Text = other.Text;
			InputDisabledText = other.InputDisabledText;
		}

		void IToolTipSource.OnAboutToBeDisplayed()
		{
			AboutToBeDisplayed?.Invoke(this, EventArgs.Empty);
		}
		protected override void OnComponentAttached(Widget widget)
		{
			// Refreshing on attach matters because the text stays null while no widget is
			// attached.
			widget.InputActivated += OnInputActivatedOrDeactivated;
			widget.InputDeactivated += OnInputActivatedOrDeactivated;
			RefreshProvidedText();
		}
		protected override void OnComponentDetached(Widget widget)
		{
			widget.InputActivated -= OnInputActivatedOrDeactivated;
			widget.InputDeactivated -= OnInputActivatedOrDeactivated;
		}
		private void OnInputActivatedOrDeactivated(object sender, EventArgs e)
		{
			RefreshProvidedText();
		}
		protected internal override bool OnMouseEntered()
		{
			// The component becomes the display's source only when there is text to show; it
			// returns false in every case.
			if (IsActive && _toolTipTextProvider.Text != null)
			{
				IToolTipDisplay toolTipDisplay = Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
				{
					toolTipDisplay.SetToolTipSource(this);
				}
			}
			return false;
		}
		protected internal override void OnMouseLeft()
		{
			if (IsActive && _toolTipTextProvider.Text != null)
			{
				IToolTipDisplay toolTipDisplay = Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
				{
					toolTipDisplay.ClearToolTipSource(this);
				}
			}
		}

		private void RefreshProvidedText()
		{
			string value;
			if (Widget != null)
			{
				if (Widget.IsInputActive)
				{
					value = Text;
				}
				else
				{
					value = InputDisabledText;
				}
			}
			else
			{
				value = null;
			}

			// If the pointer is already over the widget, the display changes at once rather than
			// on the next mouse enter. For example, when input is deactivated and
			// InputDisabledText is null, the tooltip is cleared.
			if (IsActive && Widget.IsMouseOver)
			{
				IToolTipDisplay toolTipDisplay = Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
				{
					if (value != null)
					{
						toolTipDisplay.SetToolTipSource(this);
					}
					else
					{
						toolTipDisplay.ClearToolTipSource(this);
					}
				}
			}
			// The chosen text is stored after the display is updated, so the internal provider
			// always ends up holding it.
			_toolTipTextProvider.Text = value;

		}
		private void OnProvidedTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			Text = e.NewValue;
		}
		private void OnProvidedInputDisabledTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			InputDisabledText = e.NewValue;
		}
		public WidgetToolTips()
		{
			// The provider starts with null text, so the mouse handlers register nothing until a
			// refresh supplies a value.
			_toolTipTextProvider = new SimpleTextProvider(null, null);
		}
	}

}
