using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Text
{
    /// <summary>An ITextProvider with a settable value.</summary>
    public partial class SimpleTextProvider
    {
        #region Events

        /// <summary>Invoked when the Text changes.</summary>
        public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

        #endregion

        #region Public properties

        /// <summary>The current value of the Text.</summary>
        public string Text
        {
            get { return _text; }
            set
            {
                if (value != _text)
                {
                    var oldText = _text;
                    _text = value;
                    if (TextChanged != null)
                        TextChanged(_sender, new ValueChangedEventArgs<string>(oldText, _text));
                }
            }
        }

        #endregion

        /// <summary>
        ///   Initializes a new instance of the <see cref="SimpleTextProvider"/> class.
        /// </summary>
        /// <param name="text">Initial Text value.</param>
        /// <param name="sender">The sender to use with Text</param>
        public SimpleTextProvider(string text, object sender)
        {
            _sender = sender ?? this;
            _text = text;
        }
    }
}
