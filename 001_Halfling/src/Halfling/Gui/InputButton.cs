/*
 * A text input built on a button: a click focuses it, typed characters and backspace edit Text at
 * a caret, arrow keys move the caret, and a blinking caret is drawn over the clipped text. Each
 * frame, UpdateState runs the base button logic, then unfocusing, caret movement and typed input,
 * in that order, and all three share _caretPos and _blinkOffset. Property setters raise their
 * change events only when the value actually differs, and tag each event with the source of the
 * change.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Globalization;
using System.Linq;

namespace Halfling.Gui
{
    public class InputButton : Button
    {
        public event EventHandler<PropertyChangedEventArgs> CharFilterChanged;
        public event EventHandler<PropertyChangedEventArgs> MinLengthChanged;
        public event EventHandler<PropertyChangedEventArgs> MaxLengthChanged;
        public event EventHandler<PropertyChangedEventArgs> FocusedChanged;
        public event EventHandler<PropertyChangedEventArgs> AutoFocusChanged;

        /// <summary>
        /// Applied to each typed character other than backspace before insertion. A null filter
        /// leaves characters as typed.
        /// </summary>
        private CharFilter p_filter = new CharFilter(CharFilters.NonNewline);
        public CharFilter CharFilter { get { return p_filter; } set { SetCharFilter(value, PropertyChangedSource.API); } }

        /// <summary>
        /// Backspace stops removing characters once Text.Length reaches this value. It does not
        /// trim text that is set through the API.
        /// </summary>
        private int p_minLength = 0;
        [Serial(Optional = true)]
        public int MinLength
        {
            get { return p_minLength; }
            set { SetMinLength(value, PropertyChangedSource.API); }
        }
        
        /// <summary>
        /// Typed characters are dropped once Text.Length reaches this value, so Int32.MaxValue
        /// leaves typing unlimited.
        /// </summary>
        private int p_maxLength = Int32.MaxValue;
        [Serial(Optional = true)]
        public int MaxLength
        {
            get { return p_maxLength; }
            set { SetMaxLength(value, PropertyChangedSource.API); }
        }

        private bool p_focused = false;
        [Serial(Optional = true)]
        public bool Focused
        {
            get { return p_focused; }
            set { setFocused(value, PropertyChangedSource.API); }
        }

        private bool p_autoFocus = true;
        [Serial(Optional = true)]
        public bool AutoFocus
        {
            get { return p_autoFocus; }
            set { setAutoFocus(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Hides the base Settings. The base constructor receives only the wrapped ButtonSettings.
        /// </summary>
        [Serial]
        public new InputButtonSettings Settings { get; private set; }

        /// <summary>
        /// Clock time at which the current blink cycle began. Null means the cycle restarts at the
        /// next caret draw, so the caret shows at once after an edit, a caret move or a gain of
        /// focus.
        /// </summary>
        private Time? _blinkOffset;

        /// <summary>
        /// Insertion index into Text, kept between 0 and Text.Length. Characters are inserted
        /// before it, and backspace removes the one to its left.
        /// </summary>
        private int _caretPos;

        public InputButton()
            : this(InputButtonSettings.Default)
        {

        }

        public InputButton(InputButtonSettings settings)
            : base(settings.ButtonSettings)
        {
            Settings = settings;

            Clicked += OnClicked;
            TextChanged += OnTextChanged;
        }

        protected override void UpdateState(Vector2D scale, IntRect pos, IntRect innerPos, float volume, out InputState inputState, out bool reacted)
        {
            // The base call runs first so that InputState reflects this frame's mouse before
            // AutoUnfocus tests it.
            base.UpdateState(scale, pos, innerPos, volume, out inputState, out reacted);

            AutoUnfocus();
            MoveCaret();
            HandleTypedInput();
        }

        protected virtual void AutoUnfocus()
        {
            // With AutoFocus on, a left mouse press while this button is not in the Down state
            // removes focus, so pressing elsewhere ends editing.
            if (AutoFocus && App.Mouse.ButtonIsDown(MouseButton.Left) && InputState != InputState.Down)
                setFocused(false, PropertyChangedSource.User);
        }

        protected virtual void MoveCaret()
        {
            // Each arrow moves the caret one step within 0..Text.Length. If both arrows are
            // pressed in the same frame, left wins.
            if (App.Keyboard.KeyWasPressed(Key.LeftArrow) && _caretPos > 0)
            {
                _caretPos--;
                _blinkOffset = null;
            }
            else if (App.Keyboard.KeyWasPressed(Key.RightArrow) && _caretPos < Text.Length)
            {
                _caretPos++;
                _blinkOffset = null;
            }
        }

        protected virtual void HandleTypedInput()
        {
            if (InputState != InputState.Disabled && Focused)
            {
                // Drains the whole typed-character queue this frame. When the button is unfocused
                // or disabled, this method leaves the queue untouched.
                while (App.Keyboard.TypedCharacterCount > 0)
                {
                    var ch = App.Keyboard.DequeueTypedChar();
                    String newText;

                    switch (ch)
                    {
                        // Removes the character before the caret unless that would bring Text
                        // below MinLength. For example, MinLength 2 with the text "ab" ignores the
                        // backspace, though the blink still restarts.
                        case (char)8: // non-delete backspace
                            if (Text.Length > MinLength && _caretPos > 0)
                            {
                                newText = Text.Remove(_caretPos - 1, 1);
                                SetText(newText, PropertyChangedSource.User);
                                _caretPos--;
                            }
                            _blinkOffset = null;
                            break;
                        default:
                            // The filter may change the character. A result that is a control
                            // character other than '\n' is dropped without restarting the blink.
                            ch = CharFilter != null ? CharFilter(ch) : ch;
                            if (!Char.IsControl(ch) || ch == '\n')
                            {
                                // For example, MaxLength 5 with the text "hello" ignores further
                                // characters, yet the blink still restarts.
                                if (Text.Length < MaxLength)
                                {
                                    newText = Text.Insert(_caretPos, ch.ToString(CultureInfo.CurrentCulture));
                                    // SetText raises TextChanged with source User, so
                                    // OnTextChanged leaves the caret alone and the caret is
                                    // advanced here instead.
                                    SetText(newText, PropertyChangedSource.User);
                                    _caretPos++;
                                }
                                _blinkOffset = null;
                            }
                            break;
                    }
                }
            }
        }

        protected override void Draw(Vector2D scale, IntRect pos, IntRect innerPos)
        {
            base.Draw(scale, pos, innerPos);

            if (Focused)
                DrawCaret(scale);
        }

        protected override void DrawText(TextRenderer tr, GuiTextSettings textAppearance, Vector2D scale, IntRect textPos)
        {
            // Clips the text to the scaled inner area, so text shifted left by GetCurTextPos does
            // not draw outside the button. The previous clip is restored after drawing.
            var clipPos = Scaling.Scaled(AbsoluteInnerPosition, scale);
            var clipper = GuiRenderer.Clip(scale, clipPos, this);

            base.DrawText(tr, textAppearance, scale, textPos);

            GuiRenderer.Unclip(clipper, this);
        }

        protected virtual void DrawCaret(Vector2D scale)
        {
            if (_blinkOffset == null) _blinkOffset = App.Clock.Time;
            // With a 0.5 interval, the caret shows for the first 0.25 of each 0.5 period counted
            // from the offset and hides for the rest.
            if (Focused && (App.Clock.Time - _blinkOffset.Value) % Settings.CaretBlinkInterval < Settings.CaretBlinkInterval / 2)
            {
                Rect caretPos;
                // The caret sits at the right edge of the character before it. At index 0, the
                // first character's box is given zero width so that its right edge equals its left
                // edge.
                if (_caretPos > 0)
                {
                    caretPos = GetCharPos(_caretPos - 1);
                }
                else
                {
                    caretPos = GetCharPos(0);
                    caretPos.Width = 0;
                }
                caretPos.X = caretPos.Right;
                // The width is CaretWidth times the horizontal scale, and the height matches the
                // text height.
                caretPos.Width = Settings.CaretWidth * scale.X;
                caretPos.Height = (float)GetTextHeight();

                var caretSprite = GetCurCaretSprite();
                App.Renderer.SetToMaterial(caretSprite);
                var quad = new Quad(caretPos, caretSprite.VertexColor, caretSprite.UVRect);
                App.Renderer.Draw(ref quad);
            }
        }

        protected virtual ISprite GetCurCaretSprite()
        {
            // Picks the caret sprite for the current input state. Any state other than these four
            // throws.
            switch (InputState)
            {
                case InputState.Normal:
                    return Settings.StateNoneCaretSprite;
                case InputState.Over:
                    return Settings.StateOverCaretSprite;
                case InputState.Down:
                    return Settings.StateDownCaretSprite;
                case InputState.Disabled:
                    return Settings.StateDisabledCaretSprite;
            }
            throw new NotSupportedException("Unknown input state '" + InputState + "'.");
        }

        protected override IntRect GetCurTextPos(Vector2D scale, IntRect innerPos)
        {
            var pos = base.GetCurTextPos(scale, innerPos);

            int sizeX = (int)GetTextSize().X;

            // When the text is wider than the box, it shifts left by the excess so its end stays
            // visible. For example, box width 100 and text width 150 move Left by -50. Shorter
            // text is not moved.
            pos.Left += Math.Min(0, pos.Width - sizeX); // only if string is small

            return pos;
        }

        protected virtual void OnClicked(Object sender, EventArgs e)
        {
            if (AutoFocus)
            {
                setFocused(true, PropertyChangedSource.User);
                _blinkOffset = null;
            }
        }

        protected virtual void OnTextChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Typing already moves the caret itself. Other changes, such as setting Text through
            // the API, only clamp the caret so it stays within the new text.
            if (e.Source != PropertyChangedSource.User)
                _caretPos = Math.Min(_caretPos, Text.Length);

            // Resizes the button to the new text when auto width or auto height is on.
            if (AutoWidth || AutoHeight)
                DoAutoSize(AutoWidth, AutoHeight);
        }

        private void InvokeCharFilterChanged(PropertyChangedSource source)
        {
            if (CharFilterChanged != null)
                CharFilterChanged(this, new PropertyChangedEventArgs(source));
        }

        private void InvokeMinLengthChanged(PropertyChangedSource source)
        {
            if (MinLengthChanged != null)
                MinLengthChanged(this, new PropertyChangedEventArgs(source));
        }

        private void InvokeMaxLengthChanged(PropertyChangedSource source)
        {
            if (MaxLengthChanged != null)
                MaxLengthChanged(this, new PropertyChangedEventArgs(source));
        }

        private void InvokeFocusedChanged(PropertyChangedSource source)
        {
            if (FocusedChanged != null)
                FocusedChanged(this, new PropertyChangedEventArgs(source));
        }

        private void InvokeAutoFocusChanged(PropertyChangedSource source)
        {
            if (AutoFocusChanged != null)
                AutoFocusChanged(this, new PropertyChangedEventArgs(source));
        }

        protected void SetCharFilter(CharFilter value, PropertyChangedSource source)
        {
            var oldValue = p_filter;
            p_filter = value;
            // The event fires only when the new delegate is not equal to the old one.
            if (oldValue != p_filter)
                InvokeCharFilterChanged(source);
        }

        protected void SetMinLength(int value, PropertyChangedSource source)
        {
            var oldValue = p_minLength;
            p_minLength = value;
            if (oldValue != p_minLength)
                InvokeMinLengthChanged(source);
        }

        protected void SetMaxLength(int value, PropertyChangedSource source)
        {
            var oldValue = p_maxLength;
            p_maxLength = value;
            if (oldValue != p_maxLength)
                InvokeMaxLengthChanged(source);
        }

        protected void setFocused(bool value, PropertyChangedSource source)
        {
            // Gaining focus restarts the blink. Any real change of focus, in either direction,
            // moves the caret to the end of the text before FocusedChanged is raised.
            if (!p_focused && value == true)
            {
                _blinkOffset = null;
            }
            var oldValue = p_focused;
            p_focused = value;
            if (oldValue != p_focused)
            {
                _caretPos = Text.Length;
                InvokeFocusedChanged(source);
            }
        }

        protected void setAutoFocus(bool value, PropertyChangedSource source)
        {
            var oldValue = p_autoFocus;
            p_autoFocus = value;
            if (oldValue != p_autoFocus)
                InvokeAutoFocusChanged(source);
        }

        /// <summary>
        /// Appearance settings for the button and its caret. The copy constructor builds new
        /// ButtonSettings and Sprite instances from the source's, keeps null sprites null, and
        /// copies the width and interval.
        /// </summary>
        [ReflectiveSerializable(Explicit = true), DeserializeOnceAndSave]
        public class InputButtonSettings
        {
            [Serial]
            public Button.ButtonSettings ButtonSettings;

            [Serial]
            public ISprite StateNoneCaretSprite;
            [Serial]
            public ISprite StateOverCaretSprite;
            [Serial]
            public ISprite StateDownCaretSprite;
            [Serial]
            public ISprite StateDisabledCaretSprite;

            [Serial]
            public int CaretWidth;
            [Serial]
            public Time CaretBlinkInterval;

            public InputButtonSettings()
            {
                
            }

            public InputButtonSettings(InputButtonSettings copyFrom)
            {
                ButtonSettings = new ButtonSettings(copyFrom.ButtonSettings);
                StateNoneCaretSprite = copyFrom.StateNoneCaretSprite != null ? new Sprite(copyFrom.StateNoneCaretSprite) : null;
                StateOverCaretSprite = copyFrom.StateOverCaretSprite != null ? new Sprite(copyFrom.StateOverCaretSprite) : null;
                StateDownCaretSprite = copyFrom.StateDownCaretSprite != null ? new Sprite(copyFrom.StateDownCaretSprite) : null;
                StateDisabledCaretSprite = copyFrom.StateDisabledCaretSprite != null ? new Sprite(copyFrom.StateDisabledCaretSprite) : null;
                CaretWidth = copyFrom.CaretWidth;
                CaretBlinkInterval = copyFrom.CaretBlinkInterval;
            }

            private static InputButtonSettings _default;
            public static InputButtonSettings Default
            {
                get
                {
                    // Built lazily on first read: one black sprite with no texture serves all four
                    // caret states, with width 3 and a 0.5 blink interval. Assigning Default
                    // changes what the parameterless InputButton constructor uses from then on.
                    if (_default == null)
                    {
                        var caretSprite = new Sprite((Texture)null, Color.Black, Vector2D.Zero, Rect.Zero);
                        _default = new InputButtonSettings
                        {
                            ButtonSettings = ButtonSettings.DefaultInput,
                            StateNoneCaretSprite = caretSprite,
                            StateOverCaretSprite = caretSprite,
                            StateDownCaretSprite = caretSprite,
                            StateDisabledCaretSprite = caretSprite,
                            CaretWidth = 3,
                            CaretBlinkInterval = (Time)0.5f
                        };
                    }
                    return _default;
                }
                set
                {
                    _default = value;
                }
            }
        }
    }
}
