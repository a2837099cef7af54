using System;
using System.Linq;
using Halfling.Events;

namespace Halfling.Gui.Components.Toggles
{
  /// <summary>
  /// A component which defines a toggle whose state becomes true if and only if a single one of the component toggles in a specified list is true.
  /// </summary>
  public partial class XorToggle : BaseToggle
  {
    // Initialization & Disposal ////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// Creates a new <see cref="XorToggle" /> instance. The constructor ensures that the provided toggles are
    /// not null, and then subscribes to the <see cref="IToggle.IsOnChanged" /> event of every provided toggle
    /// via weak-subscription. The constructor finally calls <see cref="OnToggleIsOnChanged" /> to initialize
    /// the component.
    /// </summary>
    /// <param name="toggles">The list of toggle objets whose XOR relation is to be monitored.</param>
    /// <exception cref="ArgumentNullException"><paramref name="toggles" /> is null.</exception>
    /// <exception cref="ArgumentException">
    /// An element in <paramref name="toggles" /> is null.
    /// </exception>
    public XorToggle(params IToggle[] toggles)
    {
      //Reference null check with exception
      if (toggles == null)
      {
        throw new ArgumentNullException("toggles");
      }

      //Copy and store toggles
      _toggles = new IToggle[toggles.Length];
      for (int index = 0; index < toggles.Length; index++)
      {
        //Get toggle at that index, ensure not null
        IToggle toggle = toggles[index];
        if (toggle == null)
        {
          throw new ArgumentException(
             string.Format("The specified toggle at index {0} is null.", index)
            );
        }

        //Copy toggle into xor array
        _toggles[index] = toggle;

        //Subscribe to weak toggle changed events
        toggle.IsOnChanged += WeakEventHandler.Create<EventArgs>(
           OnToggleIsOnChanged,
           eh => toggle.IsOnChanged -= eh
          );
      }

      //Call this event handler to initialize our status
      OnToggleIsOnChanged(null, null);
    }

    //------------------------------------------------------------------------------------------------------

    // Event Handling ///////////////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------------------------------

    /// <summary>
    /// An event handler invoked when an component toggles raises its <see cref="IToggle.IsOnChanged" />
    /// event. The callback updates this <see cref="XorToggle" /> toggle's <see cref="BaseToggle.IsOn" />
    /// property based on the respective component properties.
    /// </summary>
    /// <param name="sender">The event's sender component.</param>
    /// <param name="e">Additional event arguments.</param>
    private void OnToggleIsOnChanged(object sender, EventArgs e)
    {
      IsOn = _toggles.Count(t => t.IsOn) == 1;
    }
  }
}
