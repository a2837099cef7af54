using System;
using System.Text;
using System.Globalization;

namespace Halfling.Gui.Components.Text
{
  /// <summary>
  /// Defines a widget component which controls the editing behavior of a text string by responding to user
  /// input events.
  /// </summary>
  public partial class WidgetTextEditController : WidgetComponent
  {
    // State ////////////////////////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Gets or sets the <see cref="TextSelectionProvider" /> object which provides this filter with
    /// access to the text and selection state to edit.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// The value being set to this property is null.
    /// </exception>
    public TextSelectionProvider SelectionProvider
    {
      get
      {
        //Return internally stored selection provider
        return p_selectionProvider;
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }

        p_selectionProvider = value;
      }
    }

    //------------------------------------------------------------------------------------------------------

    // Initialization & Disposal ////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Creates a new <see cref="WidgetTextEditController" /> instance. The constructor stores the
    /// specified text selection provider, after checking that its value is not null.
    /// </summary>
    /// <param name="selectionProvider">
    /// The initial value for this filter's <see cref="SelectionProvider" /> property.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="selectionProvider" /> is null.
    /// </exception>
    public WidgetTextEditController(TextSelectionProvider selectionProvider)
    {
      //Reference null checks with exception
      if (selectionProvider == null)
      {
        throw new ArgumentNullException("selectionProvider");
      }

      //Store properties
      SelectionProvider = selectionProvider;
    }

    //------------------------------------------------------------------------------------------------------

    // Operations ///////////////////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Copies any per-instance event filter settings specified in the provided other character event filter
    /// object to this object.
    /// </summary>
    /// <param name="other">
    /// The other event filter component with settings to be copied to this one.
    /// </param>
    /// <exception cref="ArgumentNullException"><paramref name="other" /> is null.</exception>
    public void CopySettingsFrom(WidgetTextEditController other)
    {
      //Reference null checks with exception
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      //Copy settings
      CharFilter = other.CharFilter;
    }

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Performs insertion into the text, according to this components text provider, selection and
    /// character filtering parameters, by inserting the specified string at the current selection.
    /// </summary>
    /// <param name="text">The text to be inserted into the edited text.</param>
    public void InsertText(string text)
    {
      //First, filter the text according to our character filter
      if (CharFilter != null)
      {
        //Create a filtered string builder with the length of the source text
        StringBuilder filteredText = new StringBuilder(text.Length);
        
        //For each character, apply our char filter on it, and if it's not null, append it
        //to our string builder which is practically already pre-allocated to the full text
        //length, without re-sizing (except in the case where the resulting text reduces
        //the length of the string)
        for (int c = 0; c < text.Length; c++)
        {
          //if the returned character is null, we must ignore it
          char nextChar = CharFilter(text[c]);
          if (nextChar != default(char))
          {
            filteredText.Append(nextChar);
          }
        }

        //Convert the completed string builder to a final string in the filtered text varaible
        text = filteredText.ToString();
      }

      //Request our selection provider to replace it's selection with the text provided
      SelectionProvider.ReplaceSelectedText(text);
    }

    //------------------------------------------------------------------------------------------------------

    // Component Overrides //////////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Subscribes to the <see cref="Widget.AfterFrameInput" /> event of our owner widget.
    /// </summary>
    protected override void OnComponentActivated()
    {
      //Subscribe to events
      Widget.AfterFrameInput += HandleTypedInput;
    }

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Ubsubscribes this component from the <see cref="Widget.AfterFrameInput" /> event of its owner widget.
    /// </summary>
    protected override void OnComponentDeactivated()
    {
      //Unsubscribe from events
      Widget.AfterFrameInput -= HandleTypedInput;
    }

    //------------------------------------------------------------------------------------------------------

    // Event Handling ///////////////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// An event handler which is responsible for handling characters typed by the user, including those
    /// which are representative of backspace and delete, and update the selection provider state.
    /// </summary>
    /// <param name="sender">The event sender.</param> 
    /// <param name="eventArgs">Additional event arguments, which are always ignored.</param>
    private void HandleTypedInput(object sender, EventArgs eventArgs)
    {
      //Get all typed characters in order
      while (App.Keyboard.TypedCharacterCount > 0)
      {
        //Get character and handle special character codes
        char inputChar = App.Keyboard.DequeueTypedChar();
        switch (inputChar)
        {
          //Backspace
          case '\b':
            SelectionProvider.DeleteTextAtSelection(false);
            break;
            
          //Delete
          case '\u0010':
            SelectionProvider.DeleteTextAtSelection(true);
            break;

          //Default handling for all other characters
          default:
            //Apply character filter if specified, to get final character to be typed,
            //if current character filter is null, current character held is the actual
            //final character
            inputChar = CharFilter?.Invoke(inputChar) ?? inputChar;

            //Only react to control characters if they are new line character, otherwise, filter them out
            if (!Char.IsControl(inputChar) || inputChar == '\n')
            {
              SelectionProvider.ReplaceSelectedText(inputChar.ToString(CultureInfo.CurrentCulture));
            }

            break;
        }
      }
    }
  }
}
