using System;
using Halfling.Geometry;

namespace Halfling.Input.Null
{
    public partial class NullInputManager : InputManager
    {
        public NullInputManager()
        {
            Mouse = new NullMouse(this);
            Keyboard = new NullKeyboard(this);
        }

        public override void OverrideButton(InputButtonID id, IInputButton overrideWith)
        {
            // Does nothing
        }

        public override void OverrideAxis(InputAxisID id, IInputAxis<float> overrideWith)
        {
            // Does nothing
        }

        public override void OverrideIntAxis(InputIntAxisID id, IInputAxis<int> overrideWith)
        {
            // Does nothing
        }

        public override string GetDebugText()
        {
            return GetType().Name;
        }

        protected override void UpdateState() { }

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
                    Boolean resIsDown = false;
                    _im.InputFilter?.FilterIsDown(_id, this, ref resIsDown);
                    return resIsDown;
                }
            }

            public override bool WasDown
            {
                get
                {
                    Boolean resWasDown = false;
                    _im.InputFilter?.FilterWasDown(_id, this, ref resWasDown);
                    return resWasDown;
                }
            }

            public NullInputButton(InputManager im, InputButtonID id)
            {
                if (im == null) { throw new ArgumentNullException(nameof(im)); }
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
                    Single resValue = 0;
                    _im.InputFilter?.FilterValue(_id, this, ref resValue);
                    return resValue;
                }
            }

            public override float PrevValue
            {
                get
                {
                    Single resPrevValue = 0;
                    _im.InputFilter?.FilterPrevValue(_id, this, ref resPrevValue);
                    return resPrevValue;
                }
            }

            public NullInputAxis(InputManager im, InputAxisID id)
            {
                if (im == null) { throw new ArgumentNullException(nameof(im)); }
                _im = im;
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
                    Int32 resValue = 0;
                    _im.InputFilter?.FilterValue(_id, this, ref resValue);
                    return resValue;
                }
            }

            public override int PrevValue
            {
                get
                {
                    Int32 resPrevValue = 0;
                    _im.InputFilter?.FilterPrevValue(_id, this, ref resPrevValue);
                    return resPrevValue;
                }
            }

            public NullInputIntAxis(InputManager im, InputIntAxisID id)
            {
                if (im == null) { throw new ArgumentNullException(nameof(im)); }
                _im = im;
                _id = id;
            }

            protected override InputManager GetInputManager()
            {
                return _im;
            }
        }

        private class NullMouse : Mouse
        {
            public NullMouse(InputManager im)
                : base(im)
            { }

            public override void SetLocation(IntVector2D loc)
            { }

            public override void Trap()
            { }

            public override void Trap(IntRect area)
            { }

            public override void Untrap()
            { }
        }

        private class NullKeyboard : Keyboard
        {
            public override event EventHandler<CharTypedEventArgs> CharTyped
            {
                add { }
                remove { }
            }

            public override int TypedCharacterCount => 0;

            public NullKeyboard(InputManager im)
                : base(im)
            { }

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
