/*
 * Event data for a property change that also carries the input state involved, which is set once
 * when the event is created.
 */
using Halfling.Graphics;
using Halfling.Gui.Components.Input;

namespace Halfling.Gui
{
    public class StateSpriteChangedEventArgs : PropertyChangedEventArgs
    {
        public InputState InputState
        {
            get;
            private set;
        }


        public StateSpriteChangedEventArgs(PropertyChangedSource source, InputState inputState)
            :base(source)
        {
            InputState = inputState;
        }
    }
}
