/*
 * Exposes the mouse's buttons, cursor location, motion and wheel as views onto the owning
 * InputManager, looking each one up by its ID on every access rather than holding it. Subclasses
 * pass the manager to the protected constructor and implement cursor positioning and trapping.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Input
{
    public abstract partial class Mouse
    {
        public InputButton LeftButton => _im[Input.InputButtonID.MouseLeft];
        public InputButton RightButton => _im[Input.InputButtonID.MouseRight];
        public InputButton MiddleButton => _im[Input.InputButtonID.MouseMiddle];
        public InputButton this[MouseButton mb] => _im[mb.ToInputButtonID()];

        public IEnumerable<KeyValuePair<MouseButton, InputButton>> AllMouseButtons
        {
            get
            {
                // The lazy walk over every MouseButton value means each enumeration re-reads the
                // buttons from the manager.
                foreach (MouseButton mb in Enum.GetValues(typeof(MouseButton)))
                {
                    yield return new KeyValuePair<MouseButton, InputButton>(mb, this[mb]);
                }
            }
        }
        
        public InputInt2Axis Location => _im[Input.InputInt2AxisID.CursorLocation];

        public Input2Axis Velocity => _im[Input2AxisID.MouseVelocity];

        public InputAxis WheelVelocity => _im[InputAxisID.MouseWheelVelocity];

        protected Mouse(InputManager im)
        {
            _im = im;
        }
    }
}
