/*
 * Attaches tooltip text to a widget and acts as a tooltip source for the widget's tooltip display.
 * It keeps two texts: Text, used while the widget's input is active, and InputDisabledText, used
 * otherwise. Either text can be fed by a text provider whose TextChanged event is followed through
 * a weak subscription. RefreshProvidedText picks the text for the current input state and stores
 * it in a private SimpleTextProvider that the display reads. Mouse entry, leaving, activation and
 * deactivation set or clear this source on the display, and entry and leaving do so only when
 * there is text to show.
 */
using System;
using Halfling.Events;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;

namespace Halfling.Gui.Components.ToolTips
{
	[Serialization.ReflectiveSerialization(Explicit = true)]
	public partial class WidgetToolTips : WidgetComponent, IToolTipSource
	{

		/// <summary>
		/// Raised with empty arguments when the display calls IToolTipSource.OnAboutToBeDisplayed.
		/// </summary>
		public event EventHandler<EventArgs> AboutToBeDisplayed;



		[Serialization.Serialize(Optional = true)]
		public string Text
		{
			get { return p_text; }
			set
			{
				// Only a real change triggers a refresh, so repeated equal assignments from a
				// provider do nothing.
				if (value != p_text)
				{
					p_text = value;
					RefreshProvidedText();
				}
			}
		}

		[Serialization.Serialize(Optional = true)]
		public ITextProvider TextProvider
		{
			get { return p_textProvider; }
			set
			{
				// The old provider is unsubscribed first, so a replaced provider can no longer
				// overwrite Text; setting null keeps the current Text.
				if (!ReferenceEquals(value, p_textProvider))
				{
					if (p_textProvider != null)
					{
						WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, "TextChanged",
							OnProvidedTextChanged, false);
					}
					p_textProvider = value;
					if (p_textProvider != null)
					{
						WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, "TextChanged",
							OnProvidedTextChanged, false);
						// Copies the provider's current value at once, because the subscription
						// only reacts to later changes.
						Text = p_textProvider.Text;
					}
				}
			}
		}

		[Serialization.Serialize(Optional = true)]
		public string InputDisabledText
		{
			get { return p_inputDisabledText; }
			set
			{
				if (value != p_inputDisabledText)
				{
					p_inputDisabledText = value;
					RefreshProvidedText();
				}
			}
		}

		[Serialization.Serialize(Optional = true)]
		public ITextProvider InputDisabledTextProvider
		{
			get { return p_inputDisabledTextProvider; }
			set
			{
				if (!ReferenceEquals(value, p_inputDisabledTextProvider))
				{
					if (p_inputDisabledTextProvider != null)
					{
						WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>(p_inputDisabledTextProvider,
							"TextChanged", OnProvidedInputDisabledTextChanged, false);
					}
					p_inputDisabledTextProvider = value;
					if (p_inputDisabledTextProvider != null)
					{
						WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>(p_inputDisabledTextProvider,
							"TextChanged", OnProvidedInputDisabledTextChanged, false);
						InputDisabledText = p_inputDisabledTextProvider.Text;
					}
				}
			}
		}






		/// <summary>
		/// The display reads the selected text from this internal provider, never from Text or
		/// InputDisabledText directly.
		/// </summary>
		ITextProvider IToolTipSource.TextProvider => _toolTipTextProvider;

		IRectProvider IToolTipSource.RectProvider => Widget;
		





		public WidgetToolTips()
		{
			// Created once and reused; RefreshProvidedText overwrites its text whenever the
			// selection changes.
			_toolTipTextProvider = new SimpleTextProvider(null, null);
		}



		public void CopySettingsFrom(WidgetToolTips other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			base.CopySettingsFrom(other);

			// Only the strings are copied, not the providers, so the copy does not follow the
			// other component's providers.
			Text = other.Text;
			InputDisabledText = other.InputDisabledText;
		}

		void IToolTipSource.OnAboutToBeDisplayed()
		{
			AboutToBeDisplayed?.Invoke(this, EventArgs.Empty);
		}


		protected override void OnComponentAttached(Widget widget)
		{
			// A change in input state switches which of the two texts applies, so both events lead
			// to a refresh.
			widget.InputActivated += OnInputActivatedOrDeactivated;
			widget.InputDeactivated += OnInputActivatedOrDeactivated;
			RefreshProvidedText();
		}

		protected override void OnComponentDetached(Widget widget)
		{
			widget.InputActivated -= OnInputActivatedOrDeactivated;
			widget.InputDeactivated -= OnInputActivatedOrDeactivated;
		}

		protected override void OnComponentActivated()
		{
			// Shows the tooltip at once if the pointer is already over the widget when the
			// component becomes active.
			if (Widget.IsMouseOver)
				OnMouseEntered();
		}

		protected override void OnComponentDeactivated()
		{
			IToolTipDisplay toolTipDisplay = Widget.GetToolTipDisplay();
			if (toolTipDisplay != null)
				toolTipDisplay.ClearToolTipSource(this);
		}

		void OnInputActivatedOrDeactivated(object sender, EventArgs e)
		{
			RefreshProvidedText();
		}

		protected internal override bool OnMouseEntered()
		{
			if (IsActive && _toolTipTextProvider.Text != null)
			{
				IToolTipDisplay toolTipDisplay = Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
					toolTipDisplay.SetToolTipSource(this);
			}
			return false;
		}

		protected internal override void OnMouseLeft()
		{
			if (IsActive && _toolTipTextProvider.Text != null)
			{
				IToolTipDisplay toolTipDisplay = Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
					toolTipDisplay.ClearToolTipSource(this);
			}
		}

		void RefreshProvidedText()
		{
			// For example, if input is inactive and InputDisabledText is null, text is null, and
			// the source is cleared below; with no widget the text is also null.
			string text = Widget != null ? (Widget.IsInputActive ? Text : InputDisabledText) : null;

			// The display is updated immediately only for an active component under the mouse;
			// otherwise the new text is only stored for the next mouse entry.
			if (IsActive && Widget.IsMouseOver)
			{
				IToolTipDisplay toolTipDisplay = Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
				{
					if (text != null)
						toolTipDisplay.SetToolTipSource(this);
					else
						toolTipDisplay.ClearToolTipSource(this);
				}
			}

			_toolTipTextProvider.Text = text;
		}

		void OnProvidedTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			// Routed through the property setter so the same change check and refresh apply to
			// provider updates.
			Text = e.NewValue;
		}

		void OnProvidedInputDisabledTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			InputDisabledText = e.NewValue;
		}
	}
}
