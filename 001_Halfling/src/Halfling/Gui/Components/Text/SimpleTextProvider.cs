/*
 * Holds a string and raises TextChanged with the old and new values whenever Text is set to a
 * different value. The event's sender is the object given at construction, or the provider itself
 * when that is null.
 */
using Halfling.Events;
using Halfling.Serialization;
using System;

namespace Halfling.Gui.Components.Text
{
    public partial class SimpleTextProvider 
    {

        public event EventHandler<ValueChangedEventArgs<string>> TextChanged;
        public string Text
        {
            get { return _text; }
            set
            {
                // Setting an equal value raises nothing.
                if(value != _text)
                {
                    string _old = _text;
                    _text = value;
                    TextChanged?.Invoke(_sender, new ValueChangedEventArgs<string>(_old,_text));

                }
            }
        }

        public SimpleTextProvider(string text,object sender)
        {
            _sender = sender ?? this;
            _text = text;
        }

    }
}
