using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Text
{
  /// <summary>
  /// Defines a simple text provider backed by a stored string.
  /// </summary>
  public partial class SimpleTextProvider
  {
    /// <summary>
    /// An event raised when the text of this provider has changed.
    /// </summary>
    public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

    /// <summary>
    /// The text value of this provider.
    /// </summary>
    public string Text
    {
      get
      {
        //Return internally stored text
        return _text;
      }
      set
      {
        //If new value of text is different than our own, update and raise event
        if (value != _text)
        {
          string oldText = _text;
          _text = value;

          TextChanged?.Invoke(
             _sender,
             new ValueChangedEventArgs<string>(oldText, _text)
            );
        }
      }
    }

    /// <summary>
    /// Creates a new <see cref="SimpleTextProvider" /> instance. If the sender argument is null, the sender
    /// for the <see cref="TextChanged" /> event is this provider itself.
    /// </summary>
    /// <param name="text">The text value of this provider.</param>
    /// <param name="sender">The sending object for the <see cref="TextChanged" /> event.</param>
    public SimpleTextProvider(string text, object sender)
    {
      //If we provide sender for text changed events
      _sender = sender ?? this;

      //Initialize text
      _text = text;
    }
  }
}
