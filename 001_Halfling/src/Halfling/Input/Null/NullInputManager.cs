/*
 * Provides an input manager with no device behind it: its mouse and keyboard do nothing, override
 * and update calls are ignored, and the buttons and axes it creates start from released or zero.
 * Each created control keeps its ID. On every read it hands that default by ref to the manager's
 * InputFilter when one is set, so a filter is the only way these controls ever report input.
 */
using System;

using Halfling.Geometry;

namespace Halfling.Input.Null
{
    public partial class NullInputManager : InputManager
    {
        public NullInputManager()
        {
            // The mouse's buttons and axes are looked up through this manager.
            Mouse = new NullMouse(this);
            Keyboard = new NullKeyboard(this);
        }


        /// <summary>
        /// Overrides are discarded, so any later read still comes from the null controls and the
        /// filter.
        /// </summary>
        public override void OverrideButton(InputButtonID id, IInputButton overrideWith)
        {
            // Void
        }

        public override void OverrideAxis(InputAxisID id, IInputAxis<float> overrideWith)
        {
            // Void
        }

        public override void OverrideIntAxis(InputIntAxisID id, IInputAxis<int> overrideWith)
        {
            // Void
        }

        /// <summary>
        /// GetType().Name gives the runtime class name, such as NullInputManager or a subclass's
        /// name.
        /// </summary>
        public override string GetDebugText()
        {
            return GetType().Name;
        }

        /// <summary>
        /// There is nothing to poll; values are produced on read instead.
        /// </summary>
        protected override void UpdateState()
        {
            // Void
        }

        /// <summary>
        /// Inside this class these names resolve to the nested private types below, which keep the
        /// ID for the filter, not to the public one-argument Null types.
        /// </summary>
        protected override InputButton CreateButton(InputButtonID btn)
        {
            return new NullInputButton(this, btn);
        }

        protected override InputAxis CreateFloatAxis(InputAxisID axis)
        {
            return new NullInputAxis(this, axis);
        }

        protected override InputIntAxis CreateIntAxis(InputIntAxisID axis)
        {
            return new NullInputIntAxis(this, axis);
        }


        private partial class NullInputButton : InputButton
        {
            public override bool IsDown
            {
                get
                {
                    // Starts released. With no InputFilter the ?. skips the call and false is
                    // returned; otherwise the filter may set ret through the ref.
                    bool ret = false;
                    _im.InputFilter?.FilterIsDown(_id, this, ref ret);
                    return ret;
                }
            }

            public override bool WasDown
            {
                get
                {
                    var ret = false;
                    _im.InputFilter?.FilterWasDown(_id, this, ref ret);
                    return ret;
                }
            }

            public NullInputButton(InputManager im, InputButtonID id)
            {
                if (im == null)
                    throw new ArgumentNullException("im");

                _im = im;
                _id = id;
            }

            protected override InputManager GetInputManager()
            {
                return _im;
            }
        }

        private partial class NullInputAxis : InputAxis
        {
            public override float Value
            {
                get
                {
                    // Same pattern as the buttons: the value is zero unless the filter writes one
                    // for this axis ID.
                    float ret = 0;
                    _im.InputFilter?.FilterValue(_id, this, ref ret);
                    return ret;
                }
            }

            public override float PrevValue
            {
                get
                {
                    float ret = 0;
                    _im.InputFilter?.FilterPrevValue(_id, this, ref ret);
                    return ret;
                }
            }

            public NullInputAxis(InputManager im, InputAxisID id)
            {
                _im = im ?? throw new ArgumentNullException("im");
                _id = id;
            }

            protected override InputManager GetInputManager()
            {
                return _im;
            }
        }

        private partial class NullInputIntAxis : InputIntAxis
        {
            public override int Value
            {
                get
                {
                    int ret = 0;
                    _im.InputFilter?.FilterValue(_id, this, ref ret);
                    return ret;
                }
            }

            public override int PrevValue
            {
                get
                {
                    int ret = 0;
                    _im.InputFilter?.FilterPrevValue(_id, this, ref ret);
                    return ret;
                }
            }

            public NullInputIntAxis(InputManager im, InputIntAxisID id)
            {
                _im = im ?? throw new ArgumentNullException("im");
                _id = id;
            }

            protected override InputManager GetInputManager()
            {
                return _im;
            }
        }

        /// <summary>
        /// Location, trapping and untrapping calls have no effect; the button and axis getters
        /// still go through the manager.
        /// </summary>
        private class NullMouse : Mouse
        {
            public NullMouse(InputManager im) : base(im)
            {}

            public override void SetLocation(IntVector2D loc) { /* Void */ }
            public override void Trap() { /* Void */ }
            public override void Trap(IntRect area) { /* Void */ }
            public override void Untrap() { /* Void */ }
        }

        private class NullKeyboard : Keyboard
        {
            /// <summary>
            /// Handlers are dropped on add, so CharTyped is never raised.
            /// </summary>
            public override event EventHandler<CharTypedEventArgs> CharTyped
            {
                add { }
                remove { }
            }

            /// <summary>
            /// Always zero, so callers that check the count before dequeuing never reach the throws
            /// below.
            /// </summary>
            public override int TypedCharacterCount
            {
                get { return 0; }
            }
            
            public NullKeyboard(InputManager im) : base(im) {}

            /// <summary>
            /// The queue is always empty, so dequeue and peek always throw.
            /// </summary>
            public override char DequeueTypedChar()
            {
                throw new InvalidOperationException("Type character queue is empty.");
            }
            
            public override char PeekTypedChar()
            {
                throw new InvalidOperationException("Type character queue is empty.");
            }

            public override ViKey GetPlatformCmdCtrlKey()
            {
                return ViKey.Control;
            }
        }
    }
}
