/*
 * Stands in for an input manager when there is no real device. Mouse operations and override
 * requests are ignored, and every button or axis it creates starts released or at zero. Input can
 * still appear in two ways. The optional InputFilter is consulted by each nested control on every
 * read. Characters passed to TypeChars wait in a live queue until UpdateState moves them into the
 * keyboard. The Create methods build the nested classes below, which take the control's id; inside
 * this type, those nested names hide the same-named classes of this namespace.
 */
using System;
using System.Collections.Generic;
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

        /// <summary>
        /// Holds characters between TypeChars and the next UpdateState. Only UpdateState empties
        /// it.
        /// </summary>
        private readonly Queue<char> _liveChars = new Queue<char>();

        /// <summary>Characters typed with no OS to type them: the keyboard hands them on from the next Poll.</summary>
        public void TypeChars(string chars)
        {
            foreach (char c in chars) _liveChars.Enqueue(c);
        }

        /// <summary>
        /// For example, after TypeChars("ab") this call leaves the keyboard holding a then b,
        /// raises CharTyped twice and empties the live queue. A second call with nothing typed in
        /// between leaves the keyboard empty.
        /// </summary>
        protected override void UpdateState()
        {
            ((NullKeyboard)Keyboard).TakeTypedChars(_liveChars);
        }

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
                    // The button starts as released, and a filter, if set, may change the result
                    // through the ref argument. With no filter the button always reads false.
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
                    // This follows the same pattern as the button: the value is 0 unless the
                    // filter writes another value for this axis id.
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

        /// <summary>
        /// Cursor moves and trapping are accepted and ignored, so location reads stay whatever the
        /// CursorLocation axis reports.
        /// </summary>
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
            /// <summary>
            /// Holds the characters handed on by the last TakeTypedChars. Consumers read them
            /// through DequeueTypedChar and PeekTypedChar.
            /// </summary>
            private readonly Queue<char> _typed = new Queue<char>();

            public override event EventHandler<CharTypedEventArgs> CharTyped;

            public override int TypedCharacterCount => _typed.Count;

            public NullKeyboard(InputManager im)
                : base(im)
            { }

            public override char DequeueTypedChar()
            {
                // Callers must check TypedCharacterCount first, because an empty queue throws
                // instead of returning a sentinel character.
                if (_typed.Count == 0) throw new InvalidOperationException("Type character queue is empty.");
                return _typed.Dequeue();
            }

            public override char PeekTypedChar()
            {
                if (_typed.Count == 0) throw new InvalidOperationException("Type character queue is empty.");
                return _typed.Peek();
            }

            /// <summary>Hands on the characters typed since the last poll (those of the poll before, unread, are gone).</summary>
            internal void TakeTypedChars(Queue<char> live)
            {
                _typed.Clear();
                while (live.Count > 0)
                {
                    char c = live.Dequeue();
                    _typed.Enqueue(c);
                    // The event is raised after the character is queued, so a handler already sees
                    // it counted in TypedCharacterCount.
                    CharTyped?.Invoke(this, new CharTypedEventArgs(c));
                }
            }

            public override ViKey GetPlatformCmdCtrlKey()
            {
                // Returns Control whatever the platform.
                return ViKey.Control;
            }
        }
    }
}
