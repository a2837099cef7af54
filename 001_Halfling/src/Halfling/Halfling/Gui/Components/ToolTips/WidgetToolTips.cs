using System;
using Halfling.Events;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;
using Halfling.Serialization;

namespace Halfling.Gui.Components.ToolTips
{
    /// <summary>A WidgetComponent that adds tooltip-like behaviors to Widgets.</summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetToolTips : WidgetComponent, IToolTipSource
    {
        #region Events

        /// <summary>Invoked when the tooltip is about to be displayed.</summary>
        /// <remarks>
        ///   Subscribers may use this to reset the displayed text in response to some condition.
        ///   In particular, this can be used to dynamically display the current Widget state or value
        ///   in the tooltip.
        /// </remarks>
        public event EventHandler<EventArgs> AboutToBeDisplayed;

        #endregion

        #region Public properties

        /// <summary>Gets or sets the tooltip text displayed when the component is active.</summary>
        [Serialize(Optional = true)]
        public string Text
        {
            get { return p_text; }
            set
            {
                if (value != p_text)
                {
                    p_text = value;
                    RefreshProvidedText();
                }
            }
        }

        /// <summary>Gets or sets a source the tooltip text displayed when the component is active.</summary>
        /// <remarks>
        ///   When TextProvider is set, its TextChanged event will be subscribed to, and its current value assigned to the Text.
        /// </remarks>
        [Serialize(Optional = true)]
        public ITextProvider TextProvider
        {
            get { return p_textProvider; }
            set
            {
                if (value != p_textProvider)
                {
                    if (p_textProvider != null)
                        WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>(
                            p_textProvider, "TextChanged", OnProvidedTextChanged, false);
                    p_textProvider = value;
                    if (p_textProvider != null)
                    {
                        WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>(
                            p_textProvider, "TextChanged", OnProvidedTextChanged, false);
                        Text = p_textProvider.Text;
                    }
                }
            }
        }

        /// <summary>
        ///   Gets or sets the tooltip text displayed when the component is active but its Widget
        ///   isn't input active.
        /// </summary>
        [Serialize(Optional = true)]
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

        /// <summary>Gets or sets a source for tooltip text displayed when the component is active but its Widget isn't input active.</summary>
        /// <remarks>
        ///   When InputDisabledTextProvider is set, its TextChanged event will be subscribed to, and its current value assigned to the InputDisabledText.
        /// </remarks>
        [Serialize(Optional = true)]
        public ITextProvider InputDisabledTextProvider
        {
            get { return p_inputDisabledTextProvider; }
            set
            {
                if (value != p_inputDisabledTextProvider)
                {
                    if (p_inputDisabledTextProvider != null)
                        WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>(
                            p_inputDisabledTextProvider, "TextChanged", OnProvidedInputDisabledTextChanged, false);
                    p_inputDisabledTextProvider = value;
                    if (p_inputDisabledTextProvider != null)
                    {
                        WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>(
                            p_inputDisabledTextProvider, "TextChanged", OnProvidedInputDisabledTextChanged, false);
                        InputDisabledText = p_inputDisabledTextProvider.Text;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        ///   Initializes a new instance of the <see cref="WidgetToolTips"/> class.
        /// </summary>
        public WidgetToolTips()
        {
            _toolTipTextProvider = new SimpleTextProvider(null, null);
        }

        /// <summary>Copies settings from another WidgetToolTips.</summary>
        /// <param name="other">The other WidgetToolTips.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="other"/> is <see langword="null"/>.</exception>
        public void CopySettingsFrom(WidgetToolTips other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            base.CopySettingsFrom(other);

            Text = other.Text;
            InputDisabledText = other.InputDisabledText;
        }

        ITextProvider IToolTipSource.TextProvider { get { return _toolTipTextProvider; } }
        IRectProvider IToolTipSource.RectProvider { get { return Widget; } }
        void IToolTipSource.OnAboutToBeDisplayed()
        {
            if (AboutToBeDisplayed != null)
                AboutToBeDisplayed(this, EventArgs.Empty);
        }

        /// <summary>Called when the Component is attached to a Widget.</summary>
        /// <param name="widget">The Widget.</param>
        protected override void OnComponentAttached(Widget widget)
        {
            widget.InputActivated += OnInputActivatedOrDeactivated;
            widget.InputDeactivated += OnInputActivatedOrDeactivated;
            RefreshProvidedText();
        }

        /// <summary>Called when the Component is detached from a Widget.</summary>
        /// <param name="widget">The previously attached Widget.</param>
        protected override void OnComponentDetached(Widget widget)
        {
            widget.InputActivated -= OnInputActivatedOrDeactivated;
            widget.InputDeactivated -= OnInputActivatedOrDeactivated;
        }

        /// <summary>Called when the component is activated.</summary>
        protected override void OnComponentActivated()
        {
            if (Widget.IsMouseOver)
                OnMouseEntered();
        }

        /// <summary>Called when the component is deactivated.</summary>
        protected override void OnComponentDeactivated()
        {
            var display = Widget.GetToolTipDisplay();
            if (display == null)
                return;
            display.ClearToolTipSource(this);
        }

        private void OnInputActivatedOrDeactivated(object sender, EventArgs e)
        {
            RefreshProvidedText();
        }

        /// <summary>Called when the mouse is moved into the Widget.</summary>
        /// <returns>True if the message should not be passed to child Widgets.</returns>
        protected internal override bool OnMouseEntered()
        {
            if (IsActive && _toolTipTextProvider.Text != null)
            {
                var display = Widget.GetToolTipDisplay();
                if (display == null)
                    return false;
                display.SetToolTipSource(this);
            }
            return false;
        }

        /// <summary>Called when the mouse is moved off the Widget.</summary>
        protected internal override void OnMouseLeft()
        {
            if (IsActive && _toolTipTextProvider.Text != null)
            {
                var display = Widget.GetToolTipDisplay();
                if (display == null)
                    return;
                display.ClearToolTipSource(this);
            }
        }

        private void RefreshProvidedText()
        {
            string text = Widget != null
                ? (Widget.IsInputActive
                ? Text
                : InputDisabledText)
                : null;

            if (IsActive && Widget.IsMouseOver)
            {
                var display = Widget.GetToolTipDisplay();
                if (display != null)
                {
                    if (text != null)
                        display.SetToolTipSource(this);
                    else
                        display.ClearToolTipSource(this);
                }
            }

            _toolTipTextProvider.Text = text;
        }

        private void OnProvidedTextChanged(object sender, ValueChangedEventArgs<string> e)
        {
            Text = e.NewValue;
        }

        private void OnProvidedInputDisabledTextChanged(object sender, ValueChangedEventArgs<string> e)
        {
            InputDisabledText = e.NewValue;
        }
    }
}
