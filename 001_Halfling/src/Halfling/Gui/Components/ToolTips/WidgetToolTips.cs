using System;
using Halfling.Events;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;
using Halfling.Serialization;

namespace Halfling.Gui.Components.ToolTips
{
	/// <summary>
	/// Holds tool tip text related to a widget and manages the display and hiding of tool tips for
	/// its widget.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetToolTips : WidgetComponent, IToolTipSource
	{
		//
		// Declarations
		//

		/// <summary>
		/// Raised when the widget's tool tips are about to be displayed.
		/// </summary>
		public event EventHandler<EventArgs> AboutToBeDisplayed;

		//
		// Properties
		//

		/// <summary>
		/// The text of the tool tips from a string.
		/// </summary>
		[Serialize(Optional = true)]
		public string Text
		{
			get
			{
				return p_text;
			}
			set
			{
				if (value != p_text)
				{
					p_text = value;
					RefreshProvidedText();
				}
			}
		}

		/// <summary>
		/// The text of the tool tips from a text provider.
		/// </summary>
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
						WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<String>>(p_textProvider, "TextChanged", OnProvidedTextChanged);

					p_textProvider = value;

					if (p_textProvider != null)
					{
						WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<String>>(p_textProvider, "TextChanged", OnProvidedTextChanged);

						this.Text = p_textProvider.Text;
					}
				}
			}
		}

		/// <summary>
		/// The text to use when the widget does not receive input and so the tool tip is only
		/// useful as a visual indication rather than as sematic help for the user (in which case
		/// the regular tool tip text will be used).  For example, the text might indicate the
		/// action activated by clicking the button.
		/// </summary>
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

		/// <summary>
		/// Like <see cref="InputDisabledText" /> except from a text provider.
		/// </summary>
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
						WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<String>>(p_inputDisabledTextProvider, "TextChanged", OnProvidedInputDisabledTextChanged);

					p_inputDisabledTextProvider = value;

					if (p_inputDisabledTextProvider != null)
					{
						WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<String>>(p_inputDisabledTextProvider, "TextChanged", OnProvidedInputDisabledTextChanged);

						InputDisabledText = p_inputDisabledTextProvider.Text;
					}
				}
			}
		}

		//
		// IToolTipSource implementation
		//

		ITextProvider IToolTipSource.TextProvider { get { return _toolTipTextProvider; } }
		IRectProvider IToolTipSource.RectProvider { get { return this.Widget; } }
		Status.IWidgetStatus IToolTipSource.Status { get { return this.Widget; } }

		//
		// Constructor
		//

		/// <summary>
		/// Inits an instance of the type.
		/// </summary>
		public WidgetToolTips()
		{
			_toolTipTextProvider = new SimpleTextProvider(null, null);
		}

		//
		// Methods
		//

		/// <summary>
		/// Copies the settings from another set of tool tips into this one.
		/// </summary>
		/// <param name="other">The set of tool tips whose settings to copy, must not be null.</param>
		public void CopySettingsFrom(WidgetToolTips other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			base.CopySettingsFrom(other);

			this.Text = other.Text;
			this.InputDisabledText = other.InputDisabledText;
		}

		//
		// IToolTipSource implementation
		//

		void IToolTipSource.OnAboutToBeDisplayed()
		{
			var aboutToBeDisplayed = AboutToBeDisplayed;
			if (aboutToBeDisplayed != null)
				aboutToBeDisplayed(this, EventArgs.Empty);
		}

		//
		// WidgetComponent type specific methods
		//

		/// <inheritdoc/>
		protected override void OnComponentAttached(Widget widget)
		{
			widget.InputActivated += OnInputActivatedOrDeactivated;
			widget.InputDeactivated += OnInputActivatedOrDeactivated;
			RefreshProvidedText();
		}

		/// <inheritdoc/>
		protected override void OnComponentDetached(Widget widget)
		{
			widget.InputActivated -= OnInputActivatedOrDeactivated;
			widget.InputDeactivated -= OnInputActivatedOrDeactivated;
		}

		private void OnInputActivatedOrDeactivated(object sender, EventArgs e)
		{
			RefreshProvidedText();
		}

		//
		// Widget event handling
		//

		protected internal override bool OnMouseEntered()
		{
			if (IsActive && _toolTipTextProvider.Text != null)
			{
				var toolTipDisplay = this.Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
					toolTipDisplay.SetToolTipSource(this);
			}

			return false;
		}

		protected internal override void OnMouseLeft()
		{
			if (IsActive && _toolTipTextProvider.Text != null)
			{
				var toolTipDisplay = this.Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
					toolTipDisplay.ClearToolTipSource(this);
			}
		}

		//
		// Private methods
		//

		/// <summary>
		/// Copies the provided text from the appropriate source into the main provider to be
		/// supplied by the tool tip display system.
		/// </summary>
		private void RefreshProvidedText()
		{
			String newText;

			if (this.Widget != null)
			{
				if (this.Widget.IsInputActive)
					newText = this.Text;
				else
					newText = this.InputDisabledText;
			}
			else
			{
				newText = null;
			}

			if (IsActive && this.Widget.IsMouseOver)
			{
				var toolTipDisplay = this.Widget.GetToolTipDisplay();
				if (toolTipDisplay != null)
				{
					if (newText != null)
						toolTipDisplay.SetToolTipSource(this);
					else
						toolTipDisplay.ClearToolTipSource(this);
				}
			}

			_toolTipTextProvider.Text = newText;
		}

		private void OnProvidedTextChanged(object sender, ValueChangedEventArgs<String> e)
		{
			this.Text = e.NewValue;
		}

		private void OnProvidedInputDisabledTextChanged(object sender, ValueChangedEventArgs<String> e)
		{
			this.InputDisabledText = e.NewValue;
		}
	}
}
