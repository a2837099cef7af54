using Halfling.Pooling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Halfling.Input
{
    /// <summary>
    /// Allows use of any keyboard, including keys not currently supported.
    /// </summary>
    /// <remarks>
    /// This can be set up to be used entirely on its own, or to be extended with more specific keyboard layouts.
    /// This class takes a similar approach to that of <see cref="InputManager"/>; specialized <see cref="Keyboard"/> implementations
    /// can create structured access for common keyboard layouts making it easier for developers to work with.
    /// </remarks>
    public abstract partial class Keyboard
    {
        #region Fields

        readonly ThreadLocal<Key[]> _tempKeys1 = new ThreadLocal<Key[]>(() => new Key[1]);
        readonly ThreadLocal<Key[]> _tempKeys2 = new ThreadLocal<Key[]>(() => new Key[2]);
        readonly ThreadLocal<Key[]> _tempKeys3 = new ThreadLocal<Key[]>(() => new Key[3]);

        /// <summary>
        /// The modifier keys that must match exactly when a hotkey is checked with exclusive modifiers.
        /// </summary>
        protected readonly List<Key> HotkeyExclusiveModifiers = new List<Key>() { Key.ViShift, Key.ViControl, Key.ViAlt, Key.ViCommand };

        readonly InputManager _im;

        #endregion Fields

        #region Properties

        // Hardware keys
        /// <summary>
        /// Gets the input button referencing the hardware D0 key, known to Windows as VK_0.
        /// </summary>
        public InputButton HwD0 => _im[InputButtonID.HwKeyD0];

        /// <summary>
        /// Gets the input button referencing the hardware D1 key, known to Windows as VK_1.
        /// </summary>
        public InputButton HwD1 => _im[InputButtonID.HwKeyD1];

        /// <summary>
        /// Gets the input button referencing the hardware D2 key, known to Windows as VK_2.
        /// </summary>
        public InputButton HwD2 => _im[InputButtonID.HwKeyD2];

        /// <summary>
        /// Gets the input button referencing the hardware D3 key, known to Windows as VK_3.
        /// </summary>
        public InputButton HwD3 => _im[InputButtonID.HwKeyD3];

        /// <summary>
        /// Gets the input button referencing the hardware D4 key, known to Windows as VK_4.
        /// </summary>
        public InputButton HwD4 => _im[InputButtonID.HwKeyD4];

        /// <summary>
        /// Gets the input button referencing the hardware D5 key, known to Windows as VK_5.
        /// </summary>
        public InputButton HwD5 => _im[InputButtonID.HwKeyD5];

        /// <summary>
        /// Gets the input button referencing the hardware D6 key, known to Windows as VK_6.
        /// </summary>
        public InputButton HwD6 => _im[InputButtonID.HwKeyD6];

        /// <summary>
        /// Gets the input button referencing the hardware D7 key, known to Windows as VK_7.
        /// </summary>
        public InputButton HwD7 => _im[InputButtonID.HwKeyD7];

        /// <summary>
        /// Gets the input button referencing the hardware D8 key, known to Windows as VK_8.
        /// </summary>
        public InputButton HwD8 => _im[InputButtonID.HwKeyD8];

        /// <summary>
        /// Gets the input button referencing the hardware D9 key, known to Windows as VK_9.
        /// </summary>
        public InputButton HwD9 => _im[InputButtonID.HwKeyD9];

        /// <summary>
        /// Gets the input button referencing the hardware A key, known to Windows as VK_A.
        /// </summary>
        public InputButton HwA => _im[InputButtonID.HwKeyA];

        /// <summary>
        /// Gets the input button referencing the hardware B key, known to Windows as VK_B.
        /// </summary>
        public InputButton HwB => _im[InputButtonID.HwKeyB];

        /// <summary>
        /// Gets the input button referencing the hardware C key, known to Windows as VK_C.
        /// </summary>
        public InputButton HwC => _im[InputButtonID.HwKeyC];

        /// <summary>
        /// Gets the input button referencing the hardware D key, known to Windows as VK_D.
        /// </summary>
        public InputButton HwD => _im[InputButtonID.HwKeyD];

        /// <summary>
        /// Gets the input button referencing the hardware E key, known to Windows as VK_E.
        /// </summary>
        public InputButton HwE => _im[InputButtonID.HwKeyE];

        /// <summary>
        /// Gets the input button referencing the hardware F key, known to Windows as VK_F.
        /// </summary>
        public InputButton HwF => _im[InputButtonID.HwKeyF];

        /// <summary>
        /// Gets the input button referencing the hardware G key, known to Windows as VK_G.
        /// </summary>
        public InputButton HwG => _im[InputButtonID.HwKeyG];

        /// <summary>
        /// Gets the input button referencing the hardware H key, known to Windows as VK_H.
        /// </summary>
        public InputButton HwH => _im[InputButtonID.HwKeyH];

        /// <summary>
        /// Gets the input button referencing the hardware I key, known to Windows as VK_I.
        /// </summary>
        public InputButton HwI => _im[InputButtonID.HwKeyI];

        /// <summary>
        /// Gets the input button referencing the hardware J key, known to Windows as VK_J.
        /// </summary>
        public InputButton HwJ => _im[InputButtonID.HwKeyJ];

        /// <summary>
        /// Gets the input button referencing the hardware K key, known to Windows as VK_K.
        /// </summary>
        public InputButton HwK => _im[InputButtonID.HwKeyK];

        /// <summary>
        /// Gets the input button referencing the hardware L key, known to Windows as VK_L.
        /// </summary>
        public InputButton HwL => _im[InputButtonID.HwKeyL];

        /// <summary>
        /// Gets the input button referencing the hardware M key, known to Windows as VK_M.
        /// </summary>
        public InputButton HwM => _im[InputButtonID.HwKeyM];

        /// <summary>
        /// Gets the input button referencing the hardware N key, known to Windows as VK_N.
        /// </summary>
        public InputButton HwN => _im[InputButtonID.HwKeyN];

        /// <summary>
        /// Gets the input button referencing the hardware O key, known to Windows as VK_O.
        /// </summary>
        public InputButton HwO => _im[InputButtonID.HwKeyO];

        /// <summary>
        /// Gets the input button referencing the hardware P key, known to Windows as VK_P.
        /// </summary>
        public InputButton HwP => _im[InputButtonID.HwKeyP];

        /// <summary>
        /// Gets the input button referencing the hardware Q key, known to Windows as VK_Q.
        /// </summary>
        public InputButton HwQ => _im[InputButtonID.HwKeyQ];

        /// <summary>
        /// Gets the input button referencing the hardware R key, known to Windows as VK_R.
        /// </summary>
        public InputButton HwR => _im[InputButtonID.HwKeyR];

        /// <summary>
        /// Gets the input button referencing the hardware S key, known to Windows as VK_S.
        /// </summary>
        public InputButton HwS => _im[InputButtonID.HwKeyS];

        /// <summary>
        /// Gets the input button referencing the hardware T key, known to Windows as VK_T.
        /// </summary>
        public InputButton HwT => _im[InputButtonID.HwKeyT];

        /// <summary>
        /// Gets the input button referencing the hardware U key, known to Windows as VK_U.
        /// </summary>
        public InputButton HwU => _im[InputButtonID.HwKeyU];

        /// <summary>
        /// Gets the input button referencing the hardware V key, known to Windows as VK_V.
        /// </summary>
        public InputButton HwV => _im[InputButtonID.HwKeyV];

        /// <summary>
        /// Gets the input button referencing the hardware W key, known to Windows as VK_W.
        /// </summary>
        public InputButton HwW => _im[InputButtonID.HwKeyW];

        /// <summary>
        /// Gets the input button referencing the hardware X key, known to Windows as VK_X.
        /// </summary>
        public InputButton HwX => _im[InputButtonID.HwKeyX];

        /// <summary>
        /// Gets the input button referencing the hardware Y key, known to Windows as VK_Y.
        /// </summary>
        public InputButton HwY => _im[InputButtonID.HwKeyY];

        /// <summary>
        /// Gets the input button referencing the hardware Z key, known to Windows as VK_Z.
        /// </summary>
        public InputButton HwZ => _im[InputButtonID.HwKeyZ];

        /// <summary>
        /// Gets the input button referencing the hardware Quote key, known to Windows as VK_OEM_7.
        /// </summary>
        public InputButton HwQuote => _im[InputButtonID.HwKeyQuote];

        /// <summary>
        /// Gets the input button referencing the hardware Backspace key, known to Windows as VK_BACK.
        /// </summary>
        public InputButton HwBackspace => _im[InputButtonID.HwKeyBackspace];

        /// <summary>
        /// Gets the input button referencing the hardware Backslash/Pipe key, known to Windows as VK_OEM_5.
        /// </summary>
        public InputButton HwBackslashPipe => _im[InputButtonID.HwKeyBackslashPipe];

        /// <summary>
        /// Gets the input button referencing the hardware Caps Lock key, known to Windows as VK_CAPITAL.
        /// </summary>
        public InputButton HwCapsLock => _im[InputButtonID.HwKeyCapsLock];

        /// <summary>
        /// Gets the input button referencing the hardware Colon/Semicolon key, known to Windows as VK_OEM_1.
        /// </summary>
        public InputButton HwColon => _im[InputButtonID.HwKeyColon];

        /// <summary>
        /// Gets the input button referencing the hardware Comma/Lesser key, known to Windows as VK_OEM_COMMA.
        /// </summary>
        public InputButton HwCommaLesser => _im[InputButtonID.HwKeyCommaLesser];

        /// <summary>
        /// Gets the input button referencing the hardware Delete key, known to Windows as VK_DELETE.
        /// </summary>
        public InputButton HwDelete => _im[InputButtonID.HwKeyDelete];

        /// <summary>
        /// Gets the input button referencing the hardware Down Arrow key, known to Windows as VK_DOWN.
        /// </summary>
        public InputButton HwDownArrow => _im[InputButtonID.HwKeyDownArrow];

        /// <summary>
        /// Gets the input button referencing the hardware End key, known to Windows as VK_END.
        /// </summary>
        public InputButton HwEnd => _im[InputButtonID.HwKeyEnd];

        /// <summary>
        /// Gets the input button referencing the hardware Plus/Equals key, known to Windows as VK_OEM_PLUS.
        /// </summary>
        public InputButton HwPlusEquals => _im[InputButtonID.HwKeyPlusEquals];

        /// <summary>
        /// Gets the input button referencing the hardware Escape key, known to Windows as VK_ESCAPE.
        /// </summary>
        public InputButton HwEscape => _im[InputButtonID.HwKeyEscape];

        /// <summary>
        /// Gets the input button referencing the hardware F1 key, known to Windows as VK_F1.
        /// </summary>
        public InputButton HwF1 => _im[InputButtonID.HwKeyF1];

        /// <summary>
        /// Gets the input button referencing the hardware F2 key, known to Windows as VK_F2.
        /// </summary>
        public InputButton HwF2 => _im[InputButtonID.HwKeyF2];

        /// <summary>
        /// Gets the input button referencing the hardware F3 key, known to Windows as VK_F3.
        /// </summary>
        public InputButton HwF3 => _im[InputButtonID.HwKeyF3];

        /// <summary>
        /// Gets the input button referencing the hardware F4 key, known to Windows as VK_F4.
        /// </summary>
        public InputButton HwF4 => _im[InputButtonID.HwKeyF4];

        /// <summary>
        /// Gets the input button referencing the hardware F5 key, known to Windows as VK_F5.
        /// </summary>
        public InputButton HwF5 => _im[InputButtonID.HwKeyF5];

        /// <summary>
        /// Gets the input button referencing the hardware F6 key, known to Windows as VK_F6.
        /// </summary>
        public InputButton HwF6 => _im[InputButtonID.HwKeyF6];

        /// <summary>
        /// Gets the input button referencing the hardware F7 key, known to Windows as VK_F7.
        /// </summary>
        public InputButton HwF7 => _im[InputButtonID.HwKeyF7];

        /// <summary>
        /// Gets the input button referencing the hardware F8 key, known to Windows as VK_F8.
        /// </summary>
        public InputButton HwF8 => _im[InputButtonID.HwKeyF8];

        /// <summary>
        /// Gets the input button referencing the hardware F9 key, known to Windows as VK_F9.
        /// </summary>
        public InputButton HwF9 => _im[InputButtonID.HwKeyF9];

        /// <summary>
        /// Gets the input button referencing the hardware F10 key, known to Windows as VK_F10.
        /// </summary>
        public InputButton HwF10 => _im[InputButtonID.HwKeyF10];

        /// <summary>
        /// Gets the input button referencing the hardware F11 key, known to Windows as VK_F11.
        /// </summary>
        public InputButton HwF11 => _im[InputButtonID.HwKeyF11];

        /// <summary>
        /// Gets the input button referencing the hardware F12 key, known to Windows as VK_F12.
        /// </summary>
        public InputButton HwF12 => _im[InputButtonID.HwKeyF12];

        /// <summary>
        /// Gets the input button referencing the hardware F13 key, known to Windows as VK_F13.
        /// </summary>
        public InputButton HwF13 => _im[InputButtonID.HwKeyF13];

        /// <summary>
        /// Gets the input button referencing the hardware F14 key, known to Windows as VK_F14.
        /// </summary>
        public InputButton HwF14 => _im[InputButtonID.HwKeyF14];

        /// <summary>
        /// Gets the input button referencing the hardware F15 key, known to Windows as VK_F15.
        /// </summary>
        public InputButton HwF15 => _im[InputButtonID.HwKeyF15];

        /// <summary>
        /// Gets the input button referencing the hardware Tilde/Backtick key, known to Windows as VK_OEM_3.
        /// </summary>
        public InputButton HwTildeBacktick => _im[InputButtonID.HwKeyTildeBacktick];

        /// <summary>
        /// Gets the input button referencing the hardware Home key, known to Windows as VK_HOME.
        /// </summary>
        public InputButton HwHome => _im[InputButtonID.HwKeyHome];

        /// <summary>
        /// Gets the input button referencing the hardware Insert key, known to Windows as VK_INSERT.
        /// </summary>
        public InputButton HwInsert => _im[InputButtonID.HwKeyInsert];

        /// <summary>
        /// Gets the input button referencing the hardware Left Bracket key, known to Windows as VK_OEM_4.
        /// </summary>
        public InputButton HwLeftBracket => _im[InputButtonID.HwKeyLeftBracket];

        /// <summary>
        /// Gets the input button referencing the hardware Left Control key, known to Windows as VK_LCONTROL.
        /// </summary>
        public InputButton HwLeftControl => _im[InputButtonID.HwKeyLeftControl];

        /// <summary>
        /// Gets the input button referencing the hardware Left Arrow key, known to Windows as VK_LEFT.
        /// </summary>
        public InputButton HwLeftArrow => _im[InputButtonID.HwKeyLeftArrow];

        /// <summary>
        /// Gets the input button referencing the hardware Left Alt key, known to Windows as VK_LMENU.
        /// </summary>
        public InputButton HwLeftAlt => _im[InputButtonID.HwKeyLeftAlt];

        /// <summary>
        /// Gets the input button referencing the hardware Left Shift key, known to Windows as VK_LSHIFT.
        /// </summary>
        public InputButton HwLeftShift => _im[InputButtonID.HwKeyLeftShift];

        /// <summary>
        /// Gets the input button referencing the hardware Minus/Underscore key, known to Windows as VK_OEM_MINUS.
        /// </summary>
        public InputButton HwMinusUnderscore => _im[InputButtonID.HwKeyMinusUnderscore];

        /// <summary>
        /// Gets the input button referencing the hardware NumLock key, known to Windows as VK_NUMLOCK.
        /// </summary>
        public InputButton HwNumLock => _im[InputButtonID.HwKeyNumLock];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 0 key, known to Windows as VK_NUMPAD0.
        /// </summary>
        public InputButton HwNumPad0 => _im[InputButtonID.HwKeyNumPad0];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 1 key, known to Windows as VK_NUMPAD1.
        /// </summary>
        public InputButton HwNumPad1 => _im[InputButtonID.HwKeyNumPad1];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 2 key, known to Windows as VK_NUMPAD2.
        /// </summary>
        public InputButton HwNumPad2 => _im[InputButtonID.HwKeyNumPad2];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 3 key, known to Windows as VK_NUMPAD3.
        /// </summary>
        public InputButton HwNumPad3 => _im[InputButtonID.HwKeyNumPad3];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 4 key, known to Windows as VK_NUMPAD4.
        /// </summary>
        public InputButton HwNumPad4 => _im[InputButtonID.HwKeyNumPad4];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 5 key, known to Windows as VK_NUMPAD5.
        /// </summary>
        public InputButton HwNumPad5 => _im[InputButtonID.HwKeyNumPad5];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 6 key, known to Windows as VK_NUMPAD6.
        /// </summary>
        public InputButton HwNumPad6 => _im[InputButtonID.HwKeyNumPad6];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 7 key, known to Windows as VK_NUMPAD7.
        /// </summary>
        public InputButton HwNumPad7 => _im[InputButtonID.HwKeyNumPad7];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 8 key, known to Windows as VK_NUMPAD8.
        /// </summary>
        public InputButton HwNumPad8 => _im[InputButtonID.HwKeyNumPad8];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad 9 key, known to Windows as VK_NUMPAD9.
        /// </summary>
        public InputButton HwNumPad9 => _im[InputButtonID.HwKeyNumPad9];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad Enter key.
        /// </summary>
        public InputButton HwNumPadEnter => _im[InputButtonID.HwKeyNumPadEnter];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad Minus key, known to Windows as VK_SUBTRACT.
        /// </summary>
        public InputButton HwNumPadMinus => _im[InputButtonID.HwKeyNumPadMinus];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad Period/Delete key, known to Windows as VK_DECIMAL.
        /// </summary>
        public InputButton HwNumPadPeriod => _im[InputButtonID.HwKeyNumPadPeriod];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad Plus key, known to Windows as VK_ADD.
        /// </summary>
        public InputButton HwNumPadPlus => _im[InputButtonID.HwKeyNumPadPlus];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad Slash key, known to Windows as VK_DIVIDE.
        /// </summary>
        public InputButton HwNumPadSlash => _im[InputButtonID.HwKeyNumPadSlash];

        /// <summary>
        /// Gets the input button referencing the hardware NumPad Star key, known to Windows as VK_MULTIPLY.
        /// </summary>
        public InputButton HwNumPadStar => _im[InputButtonID.HwKeyNumPadStar];

        /// <summary>
        /// Gets the input button referencing the hardware Page Down key, known to Windows as VK_NEXT.
        /// </summary>
        public InputButton HwPageDown => _im[InputButtonID.HwKeyPageDown];

        /// <summary>
        /// Gets the input button referencing the hardware Page Up key, known to Windows as VK_PRIOR.
        /// </summary>
        public InputButton HwPageUp => _im[InputButtonID.HwKeyPageUp];

        /// <summary>
        /// Gets the input button referencing the hardware Pause key, known to Windows as VK_PAUSE.
        /// </summary>
        public InputButton HwPause => _im[InputButtonID.HwKeyPause];

        /// <summary>
        /// Gets the input button referencing the hardware Period/Greater key, known to Windows as VK_OEM_PERIOD.
        /// </summary>
        public InputButton HwPeriodGreater => _im[InputButtonID.HwKeyPeriodGreater];

        /// <summary>
        /// Gets the input button referencing the hardware Right Bracket key, known to Windows as VK_OEM_6.
        /// </summary>
        public InputButton HwRightBracket => _im[InputButtonID.HwKeyRightBracket];

        /// <summary>
        /// Gets the input button referencing the hardware Right Control key, known to Windows as VK_RCONTROL.
        /// </summary>
        public InputButton HwRightControl => _im[InputButtonID.HwKeyRightControl];

        /// <summary>
        /// Gets the input button referencing the hardware Enter key, known to Windows as VK_RETURN.
        /// </summary>
        public InputButton HwEnter => _im[InputButtonID.HwKeyEnter];

        /// <summary>
        /// Gets the input button referencing the hardware Right Arrow key, known to Windows as VK_RIGHT.
        /// </summary>
        public InputButton HwRightArrow => _im[InputButtonID.HwKeyRightArrow];

        /// <summary>
        /// Gets the input button referencing the hardware Right Alt key, known to Windows as VK_RMENU.
        /// </summary>
        public InputButton HwRightAlt => _im[InputButtonID.HwKeyRightAlt];

        /// <summary>
        /// Gets the input button referencing the hardware Right Shift key, known to Windows as VK_RSHIFT.
        /// </summary>
        public InputButton HwRightShift => _im[InputButtonID.HwKeyRightShift];

        /// <summary>
        /// Gets the input button referencing the hardware Scroll Lock key, known to Windows as VK_SCROLL.
        /// </summary>
        public InputButton HwScrollLock => _im[InputButtonID.HwKeyScrollLock];

        /// <summary>
        /// Gets the input button referencing the hardware Slash/Question key, known to Windows as VK_OEM_2.
        /// </summary>
        public InputButton HwSlashQuestion => _im[InputButtonID.HwKeySlashQuestion];

        /// <summary>
        /// Gets the input button referencing the hardware Space key, known to Windows as VK_SPACE.
        /// </summary>
        public InputButton HwSpace => _im[InputButtonID.HwKeySpace];

        /// <summary>
        /// Gets the input button referencing the hardware Print Screen key, known to Windows as VK_SNAPSHOT.
        /// </summary>
        public InputButton HwPrintScreen => _im[InputButtonID.HwKeyPrintScreen];

        /// <summary>
        /// Gets the input button referencing the hardware Tab key, known to Windows as VK_TAB.
        /// </summary>
        public InputButton HwTab => _im[InputButtonID.HwKeyTab];

        /// <summary>
        /// Gets the input button referencing the hardware Up Arrow key, known to Windows as VK_UP.
        /// </summary>
        public InputButton HwUpArrow => _im[InputButtonID.HwKeyUpArrow];

        /// <summary>
        /// Gets the input button referencing the hardware Left Windows/Command key, known to Windows as VK_LWIN.
        /// </summary>
        public InputButton HwLeftCommand => _im[InputButtonID.HwKeyLeftCommand];

        /// <summary>
        /// Gets the input button referencing the hardware Right Windows/Command key, known to Windows as VK_RWIN.
        /// </summary>
        public InputButton HwRightCommand => _im[InputButtonID.HwKeyRightCommand];

        /// <summary>
        /// Gets the input button referencing the hardware Apps key, known to Windows as VK_APPS.
        /// </summary>
        public InputButton HwApps => _im[InputButtonID.HwKeyApps];

        // Virtual keys
        /// <summary>
        /// Gets the input button referencing the virtual D0 key, known to Windows as VK_0.
        /// </summary>
        public InputButton ViD0 => _im[InputButtonID.ViKeyD0];

        /// <summary>
        /// Gets the input button referencing the virtual D1 key, known to Windows as VK_1.
        /// </summary>
        public InputButton ViD1 => _im[InputButtonID.ViKeyD1];

        /// <summary>
        /// Gets the input button referencing the virtual D2 key, known to Windows as VK_2.
        /// </summary>
        public InputButton ViD2 => _im[InputButtonID.ViKeyD2];

        /// <summary>
        /// Gets the input button referencing the virtual D3 key, known to Windows as VK_3.
        /// </summary>
        public InputButton ViD3 => _im[InputButtonID.ViKeyD3];

        /// <summary>
        /// Gets the input button referencing the virtual D4 key, known to Windows as VK_4.
        /// </summary>
        public InputButton ViD4 => _im[InputButtonID.ViKeyD4];

        /// <summary>
        /// Gets the input button referencing the virtual D5 key, known to Windows as VK_5.
        /// </summary>
        public InputButton ViD5 => _im[InputButtonID.ViKeyD5];

        /// <summary>
        /// Gets the input button referencing the virtual D6 key, known to Windows as VK_6.
        /// </summary>
        public InputButton ViD6 => _im[InputButtonID.ViKeyD6];

        /// <summary>
        /// Gets the input button referencing the virtual D7 key, known to Windows as VK_7.
        /// </summary>
        public InputButton ViD7 => _im[InputButtonID.ViKeyD7];

        /// <summary>
        /// Gets the input button referencing the virtual D8 key, known to Windows as VK_8.
        /// </summary>
        public InputButton ViD8 => _im[InputButtonID.ViKeyD8];

        /// <summary>
        /// Gets the input button referencing the virtual D9 key, known to Windows as VK_9.
        /// </summary>
        public InputButton ViD9 => _im[InputButtonID.ViKeyD9];

        /// <summary>
        /// Gets the input button referencing the virtual A key, known to Windows as VK_A.
        /// </summary>
        public InputButton ViA => _im[InputButtonID.ViKeyA];

        /// <summary>
        /// Gets the input button referencing the virtual B key, known to Windows as VK_B.
        /// </summary>
        public InputButton ViB => _im[InputButtonID.ViKeyB];

        /// <summary>
        /// Gets the input button referencing the virtual C key, known to Windows as VK_C.
        /// </summary>
        public InputButton ViC => _im[InputButtonID.ViKeyC];

        /// <summary>
        /// Gets the input button referencing the virtual D key, known to Windows as VK_D.
        /// </summary>
        public InputButton ViD => _im[InputButtonID.ViKeyD];

        /// <summary>
        /// Gets the input button referencing the virtual E key, known to Windows as VK_E.
        /// </summary>
        public InputButton ViE => _im[InputButtonID.ViKeyE];

        /// <summary>
        /// Gets the input button referencing the virtual F key, known to Windows as VK_F.
        /// </summary>
        public InputButton ViF => _im[InputButtonID.ViKeyF];

        /// <summary>
        /// Gets the input button referencing the virtual G key, known to Windows as VK_G.
        /// </summary>
        public InputButton ViG => _im[InputButtonID.ViKeyG];

        /// <summary>
        /// Gets the input button referencing the virtual H key, known to Windows as VK_H.
        /// </summary>
        public InputButton ViH => _im[InputButtonID.ViKeyH];

        /// <summary>
        /// Gets the input button referencing the virtual I key, known to Windows as VK_I.
        /// </summary>
        public InputButton ViI => _im[InputButtonID.ViKeyI];

        /// <summary>
        /// Gets the input button referencing the virtual J key, known to Windows as VK_J.
        /// </summary>
        public InputButton ViJ => _im[InputButtonID.ViKeyJ];

        /// <summary>
        /// Gets the input button referencing the virtual K key, known to Windows as VK_K.
        /// </summary>
        public InputButton ViK => _im[InputButtonID.ViKeyK];

        /// <summary>
        /// Gets the input button referencing the virtual L key, known to Windows as VK_L.
        /// </summary>
        public InputButton ViL => _im[InputButtonID.ViKeyL];

        /// <summary>
        /// Gets the input button referencing the virtual M key, known to Windows as VK_M.
        /// </summary>
        public InputButton ViM => _im[InputButtonID.ViKeyM];

        /// <summary>
        /// Gets the input button referencing the virtual N key, known to Windows as VK_N.
        /// </summary>
        public InputButton ViN => _im[InputButtonID.ViKeyN];

        /// <summary>
        /// Gets the input button referencing the virtual O key, known to Windows as VK_O.
        /// </summary>
        public InputButton ViO => _im[InputButtonID.ViKeyO];

        /// <summary>
        /// Gets the input button referencing the virtual P key, known to Windows as VK_P.
        /// </summary>
        public InputButton ViP => _im[InputButtonID.ViKeyP];

        /// <summary>
        /// Gets the input button referencing the virtual Q key, known to Windows as VK_Q.
        /// </summary>
        public InputButton ViQ => _im[InputButtonID.ViKeyQ];

        /// <summary>
        /// Gets the input button referencing the virtual R key, known to Windows as VK_R.
        /// </summary>
        public InputButton ViR => _im[InputButtonID.ViKeyR];

        /// <summary>
        /// Gets the input button referencing the virtual S key, known to Windows as VK_S.
        /// </summary>
        public InputButton ViS => _im[InputButtonID.ViKeyS];

        /// <summary>
        /// Gets the input button referencing the virtual T key, known to Windows as VK_T.
        /// </summary>
        public InputButton ViT => _im[InputButtonID.ViKeyT];

        /// <summary>
        /// Gets the input button referencing the virtual U key, known to Windows as VK_U.
        /// </summary>
        public InputButton ViU => _im[InputButtonID.ViKeyU];

        /// <summary>
        /// Gets the input button referencing the virtual V key, known to Windows as VK_V.
        /// </summary>
        public InputButton ViV => _im[InputButtonID.ViKeyV];

        /// <summary>
        /// Gets the input button referencing the virtual W key, known to Windows as VK_W.
        /// </summary>
        public InputButton ViW => _im[InputButtonID.ViKeyW];

        /// <summary>
        /// Gets the input button referencing the virtual X key, known to Windows as VK_X.
        /// </summary>
        public InputButton ViX => _im[InputButtonID.ViKeyX];

        /// <summary>
        /// Gets the input button referencing the virtual Y key, known to Windows as VK_Y.
        /// </summary>
        public InputButton ViY => _im[InputButtonID.ViKeyY];

        /// <summary>
        /// Gets the input button referencing the virtual Z key, known to Windows as VK_Z.
        /// </summary>
        public InputButton ViZ => _im[InputButtonID.ViKeyZ];

        /// <summary>
        /// Gets the input button referencing the virtual Quote key, known to Windows as VK_OEM_7.
        /// </summary>
        public InputButton ViQuote => _im[InputButtonID.ViKeyQuote];

        /// <summary>
        /// Gets the input button referencing the virtual Backspace key, known to Windows as VK_BACK.
        /// </summary>
        public InputButton ViBackspace => _im[InputButtonID.ViKeyBackspace];

        /// <summary>
        /// Gets the input button referencing the virtual Backslash/Pipe key, known to Windows as VK_OEM_5.
        /// </summary>
        public InputButton ViBackslashPipe => _im[InputButtonID.ViKeyBackslashPipe];

        /// <summary>
        /// Gets the input button referencing the virtual Caps Lock key, known to Windows as VK_CAPITAL.
        /// </summary>
        public InputButton ViCapsLock => _im[InputButtonID.ViKeyCapsLock];

        /// <summary>
        /// Gets the input button referencing the virtual Colon/Semicolon key, known to Windows as VK_OEM_1.
        /// </summary>
        public InputButton ViColon => _im[InputButtonID.ViKeyColon];

        /// <summary>
        /// Gets the input button referencing the virtual Comma/Lesser key, known to Windows as VK_OEM_COMMA.
        /// </summary>
        public InputButton ViCommaLesser => _im[InputButtonID.ViKeyCommaLesser];

        /// <summary>
        /// Gets the input button referencing the virtual Delete key, known to Windows as VK_DELETE.
        /// </summary>
        public InputButton ViDelete => _im[InputButtonID.ViKeyDelete];

        /// <summary>
        /// Gets the input button referencing the virtual Down Arrow key, known to Windows as VK_DOWN.
        /// </summary>
        public InputButton ViDownArrow => _im[InputButtonID.ViKeyDownArrow];

        /// <summary>
        /// Gets the input button referencing the virtual End key, known to Windows as VK_END.
        /// </summary>
        public InputButton ViEnd => _im[InputButtonID.ViKeyEnd];

        /// <summary>
        /// Gets the input button referencing the virtual Plus/Equals key, known to Windows as VK_OEM_PLUS.
        /// </summary>
        public InputButton ViPlusEquals => _im[InputButtonID.ViKeyPlusEquals];

        /// <summary>
        /// Gets the input button referencing the virtual Escape key, known to Windows as VK_ESCAPE.
        /// </summary>
        public InputButton ViEscape => _im[InputButtonID.ViKeyEscape];

        /// <summary>
        /// Gets the input button referencing the virtual F1 key, known to Windows as VK_F1.
        /// </summary>
        public InputButton ViF1 => _im[InputButtonID.ViKeyF1];

        /// <summary>
        /// Gets the input button referencing the virtual F2 key, known to Windows as VK_F2.
        /// </summary>
        public InputButton ViF2 => _im[InputButtonID.ViKeyF2];

        /// <summary>
        /// Gets the input button referencing the virtual F3 key, known to Windows as VK_F3.
        /// </summary>
        public InputButton ViF3 => _im[InputButtonID.ViKeyF3];

        /// <summary>
        /// Gets the input button referencing the virtual F4 key, known to Windows as VK_F4.
        /// </summary>
        public InputButton ViF4 => _im[InputButtonID.ViKeyF4];

        /// <summary>
        /// Gets the input button referencing the virtual F5 key, known to Windows as VK_F5.
        /// </summary>
        public InputButton ViF5 => _im[InputButtonID.ViKeyF5];

        /// <summary>
        /// Gets the input button referencing the virtual F6 key, known to Windows as VK_F6.
        /// </summary>
        public InputButton ViF6 => _im[InputButtonID.ViKeyF6];

        /// <summary>
        /// Gets the input button referencing the virtual F7 key, known to Windows as VK_F7.
        /// </summary>
        public InputButton ViF7 => _im[InputButtonID.ViKeyF7];

        /// <summary>
        /// Gets the input button referencing the virtual F8 key, known to Windows as VK_F8.
        /// </summary>
        public InputButton ViF8 => _im[InputButtonID.ViKeyF8];

        /// <summary>
        /// Gets the input button referencing the virtual F9 key, known to Windows as VK_F9.
        /// </summary>
        public InputButton ViF9 => _im[InputButtonID.ViKeyF9];

        /// <summary>
        /// Gets the input button referencing the virtual F10 key, known to Windows as VK_F10.
        /// </summary>
        public InputButton ViF10 => _im[InputButtonID.ViKeyF10];

        /// <summary>
        /// Gets the input button referencing the virtual F11 key, known to Windows as VK_F11.
        /// </summary>
        public InputButton ViF11 => _im[InputButtonID.ViKeyF11];

        /// <summary>
        /// Gets the input button referencing the virtual F12 key, known to Windows as VK_F12.
        /// </summary>
        public InputButton ViF12 => _im[InputButtonID.ViKeyF12];

        /// <summary>
        /// Gets the input button referencing the virtual F13 key, known to Windows as VK_F13.
        /// </summary>
        public InputButton ViF13 => _im[InputButtonID.ViKeyF13];

        /// <summary>
        /// Gets the input button referencing the virtual F14 key, known to Windows as VK_F14.
        /// </summary>
        public InputButton ViF14 => _im[InputButtonID.ViKeyF14];

        /// <summary>
        /// Gets the input button referencing the virtual F15 key, known to Windows as VK_F15.
        /// </summary>
        public InputButton ViF15 => _im[InputButtonID.ViKeyF15];

        /// <summary>
        /// Gets the input button referencing the virtual Tilde/Backtick key, known to Windows as VK_OEM_3.
        /// </summary>
        public InputButton ViTildeBacktick => _im[InputButtonID.ViKeyTildeBacktick];

        /// <summary>
        /// Gets the input button referencing the virtual Home key, known to Windows as VK_HOME.
        /// </summary>
        public InputButton ViHome => _im[InputButtonID.ViKeyHome];

        /// <summary>
        /// Gets the input button referencing the virtual Insert key, known to Windows as VK_INSERT.
        /// </summary>
        public InputButton ViInsert => _im[InputButtonID.ViKeyInsert];

        /// <summary>
        /// Gets the input button referencing the virtual Left Bracket key, known to Windows as VK_OEM_4.
        /// </summary>
        public InputButton ViLeftBracket => _im[InputButtonID.ViKeyLeftBracket];

        /// <summary>
        /// Gets the input button referencing the virtual Control key.
        /// </summary>
        public InputButton ViControl => _im[InputButtonID.ViKeyControl];

        /// <summary>
        /// Gets the input button referencing the virtual Left Arrow key, known to Windows as VK_LEFT.
        /// </summary>
        public InputButton ViLeftArrow => _im[InputButtonID.ViKeyLeftArrow];

        /// <summary>
        /// Gets the input button referencing the virtual Alt key.
        /// </summary>
        public InputButton ViAlt => _im[InputButtonID.ViKeyAlt];

        /// <summary>
        /// Gets the input button referencing the virtual Shift key.
        /// </summary>
        public InputButton ViShift => _im[InputButtonID.ViKeyShift];

        /// <summary>
        /// Gets the input button referencing the virtual Minus/Underscore key, known to Windows as VK_OEM_MINUS.
        /// </summary>
        public InputButton ViMinusUnderscore => _im[InputButtonID.ViKeyMinusUnderscore];

        /// <summary>
        /// Gets the input button referencing the virtual NumLock key, known to Windows as VK_NUMLOCK.
        /// </summary>
        public InputButton ViNumLock => _im[InputButtonID.ViKeyNumLock];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 0 key, known to Windows as VK_NUMPAD0.
        /// </summary>
        public InputButton ViNumPad0 => _im[InputButtonID.ViKeyNumPad0];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 1 key, known to Windows as VK_NUMPAD1.
        /// </summary>
        public InputButton ViNumPad1 => _im[InputButtonID.ViKeyNumPad1];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 2 key, known to Windows as VK_NUMPAD2.
        /// </summary>
        public InputButton ViNumPad2 => _im[InputButtonID.ViKeyNumPad2];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 3 key, known to Windows as VK_NUMPAD3.
        /// </summary>
        public InputButton ViNumPad3 => _im[InputButtonID.ViKeyNumPad3];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 4 key, known to Windows as VK_NUMPAD4.
        /// </summary>
        public InputButton ViNumPad4 => _im[InputButtonID.ViKeyNumPad4];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 5 key, known to Windows as VK_NUMPAD5.
        /// </summary>
        public InputButton ViNumPad5 => _im[InputButtonID.ViKeyNumPad5];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 6 key, known to Windows as VK_NUMPAD6.
        /// </summary>
        public InputButton ViNumPad6 => _im[InputButtonID.ViKeyNumPad6];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 7 key, known to Windows as VK_NUMPAD7.
        /// </summary>
        public InputButton ViNumPad7 => _im[InputButtonID.ViKeyNumPad7];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 8 key, known to Windows as VK_NUMPAD8.
        /// </summary>
        public InputButton ViNumPad8 => _im[InputButtonID.ViKeyNumPad8];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad 9 key, known to Windows as VK_NUMPAD9.
        /// </summary>
        public InputButton ViNumPad9 => _im[InputButtonID.ViKeyNumPad9];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad Minus key, known to Windows as VK_SUBTRACT.
        /// </summary>
        public InputButton ViNumPadMinus => _im[InputButtonID.ViKeyNumPadMinus];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad Period/Delete key, known to Windows as VK_DECIMAL.
        /// </summary>
        public InputButton ViNumPadPeriod => _im[InputButtonID.ViKeyNumPadPeriod];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad Plus key, known to Windows as VK_ADD.
        /// </summary>
        public InputButton ViNumPadPlus => _im[InputButtonID.ViKeyNumPadPlus];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad Slash key, known to Windows as VK_DIVIDE.
        /// </summary>
        public InputButton ViNumPadSlash => _im[InputButtonID.ViKeyNumPadSlash];

        /// <summary>
        /// Gets the input button referencing the virtual NumPad Star key, known to Windows as VK_MULTIPLY.
        /// </summary>
        public InputButton ViNumPadStar => _im[InputButtonID.ViKeyNumPadStar];

        /// <summary>
        /// Gets the input button referencing the virtual Page Down key, known to Windows as VK_NEXT.
        /// </summary>
        public InputButton ViPageDown => _im[InputButtonID.ViKeyPageDown];

        /// <summary>
        /// Gets the input button referencing the virtual Page Up key, known to Windows as VK_PRIOR.
        /// </summary>
        public InputButton ViPageUp => _im[InputButtonID.ViKeyPageUp];

        /// <summary>
        /// Gets the input button referencing the virtual Pause key, known to Windows as VK_PAUSE.
        /// </summary>
        public InputButton ViPause => _im[InputButtonID.ViKeyPause];

        /// <summary>
        /// Gets the input button referencing the virtual Period/Greater key, known to Windows as VK_OEM_PERIOD.
        /// </summary>
        public InputButton ViPeriodGreater => _im[InputButtonID.ViKeyPeriodGreater];

        /// <summary>
        /// Gets the input button referencing the virtual Right Bracket key, known to Windows as VK_OEM_6.
        /// </summary>
        public InputButton ViRightBracket => _im[InputButtonID.ViKeyRightBracket];

        /// <summary>
        /// Gets the input button referencing the virtual Enter key, known to Windows as VK_RETURN.
        /// </summary>
        public InputButton ViEnter => _im[InputButtonID.ViKeyEnter];

        /// <summary>
        /// Gets the input button referencing the virtual Right Arrow key, known to Windows as VK_RIGHT.
        /// </summary>
        public InputButton ViRightArrow => _im[InputButtonID.ViKeyRightArrow];

        /// <summary>
        /// Gets the input button referencing the virtual Scroll Lock key, known to Windows as VK_SCROLL.
        /// </summary>
        public InputButton ViScrollLock => _im[InputButtonID.ViKeyScrollLock];

        /// <summary>
        /// Gets the input button referencing the virtual Slash/Question key, known to Windows as VK_OEM_2.
        /// </summary>
        public InputButton ViSlashQuestion => _im[InputButtonID.ViKeySlashQuestion];

        /// <summary>
        /// Gets the input button referencing the virtual Space key, known to Windows as VK_SPACE.
        /// </summary>
        public InputButton ViSpace => _im[InputButtonID.ViKeySpace];

        /// <summary>
        /// Gets the input button referencing the virtual Print Screen key, known to Windows as VK_SNAPSHOT.
        /// </summary>
        public InputButton ViPrintScreen => _im[InputButtonID.ViKeyPrintScreen];

        /// <summary>
        /// Gets the input button referencing the virtual Tab key, known to Windows as VK_TAB.
        /// </summary>
        public InputButton ViTab => _im[InputButtonID.ViKeyTab];

        /// <summary>
        /// Gets the input button referencing the virtual Up Arrow key, known to Windows as VK_UP.
        /// </summary>
        public InputButton ViUpArrow => _im[InputButtonID.ViKeyUpArrow];

        /// <summary>
        /// Gets the input button referencing the virtual Command key.
        /// </summary>
        public InputButton ViCommand => _im[InputButtonID.ViKeyCommand];

        /// <summary>
        /// Gets the input button referencing the virtual Apps key, known to Windows as VK_APPS.
        /// </summary>
        public InputButton ViApps => _im[InputButtonID.ViKeyApps];

        /// <summary>
        /// Gets the <see cref="InputButton"/> referencing the specified key.
        /// </summary>
        /// <param name="key">The key referenced by the <see cref="InputButton"/> to get.</param>
        /// <returns>The <see cref="InputButton"/> referencing the specified key.</returns>
        public InputButton this[Key key] => _im[key.ToInputButtonID()];

        /// <summary>
        /// Gets the <see cref="InputButton"/> referencing the specified hardware key.
        /// </summary>
        /// <param name="hwKey">The hardware key referenced by the <see cref="InputButton"/> to get.</param>
        /// <returns>The <see cref="InputButton"/> referencing the specified hardware key.</returns>
        public InputButton this[HwKey hwKey] => _im[hwKey.ToInputButtonID()];

        /// <summary>
        /// Gets the <see cref="InputButton"/> referencing the specified virtual key.
        /// </summary>
        /// <param name="viKey">The virtual key referenced by the <see cref="InputButton"/> to get.</param>
        /// <returns>The <see cref="InputButton"/> referencing the specified virtual key.</returns>
        public InputButton this[ViKey viKey] => _im[viKey.ToInputButtonID()];

        /// <summary>
        /// Gets an enumerable of <see cref="KeyValuePair{TKey, TValue}"/> that iterates over every <see cref="Key"/> value and its corresponding <see cref="InputButton"/>.
        /// </summary>
        public IEnumerable<KeyValuePair<Key, InputButton>> AllKeys {
            get {
                foreach (Key key in Enum.GetValues(typeof(Key)))
                    yield return new KeyValuePair<Key, InputButton>(key, this[key]);
            }
        }

        /// <summary>
        /// Gets an enumerable of <see cref="KeyValuePair{TKey, TValue}"/> that iterates over every <see cref="HwKey"/> value and its corresponding <see cref="InputButton"/>.
        /// </summary>
        public IEnumerable<KeyValuePair<HwKey, InputButton>> AllHwKeys {
            get {
                foreach (HwKey key in Enum.GetValues(typeof(HwKey)))
                    yield return new KeyValuePair<HwKey, InputButton>(key, this[key]);
            }
        }

        /// <summary>
        /// Gets an enumerable of <see cref="KeyValuePair{TKey, TValue}"/> that iterates over every <see cref="ViKey"/> value and its corresponding <see cref="InputButton"/>.
        /// </summary>
        public IEnumerable<KeyValuePair<ViKey, InputButton>> AllViKeys {
            get {
                foreach (ViKey key in Enum.GetValues(typeof(ViKey)))
                    yield return new KeyValuePair<ViKey, InputButton>(key, this[key]);
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Protected constructor for derived classes.
        /// </summary>
        /// <param name="im">The <see cref="InputManager"/> that is managing this instance.</param>
        protected Keyboard(InputManager im) {
            _im = im;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(Key key, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys1.Value;
            keys[0] = key;
            return HotkeyDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(HwKey key, bool exclusiveModifiers = true) => HotkeyDown(key.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(ViKey key, bool exclusiveModifiers = true) => HotkeyDown(key.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(Key key1, Key key2, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys2.Value;
            keys[0] = key1;
            keys[1] = key2;
            return HotkeyDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(HwKey key1, HwKey key2, bool exclusiveModifiers = true) => HotkeyDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(ViKey key1, ViKey key2, bool exclusiveModifiers = true) => HotkeyDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(Key key1, Key key2, Key key3, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys3.Value;
            keys[0] = key1;
            keys[1] = key2;
            keys[2] = key3;
            return HotkeyDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true) => HotkeyDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true) => HotkeyDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration is currently held down.
        /// </summary>
        /// <param name="hotkeys">The configuration of keys in the hotkey.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration is down; otherwise, false.</returns>
        public bool HotkeyDown(Key[] hotkeys, bool exclusiveModifiers = true) {
            if (hotkeys == null) throw new ArgumentNullException("hotkeys");

            // If exclusive modifiers is on then a stack to ensure that all modifier
            // keys that are down are exactly the same as those which should be down.
            if (exclusiveModifiers) {
                using (var currentlyDownModifiers = TempHashSet<Key>.Alloc()) {
                    // Add all modifiers that are pushed to the set
                    for (int i = 0; i < HotkeyExclusiveModifiers.Count; ++i) {
                        var modifier = HotkeyExclusiveModifiers[i];
                        if (this[modifier].IsDown)
                            currentlyDownModifiers.Add(modifier);
                    }

                    // Pre-compute the actual platform-specific key
                    var actualPlatformHotkey = GetPlatformCmdCtrlKey().ToKey();

                    for (int i = 0; i < hotkeys.Length; ++i) {
                        var hotkey = hotkeys[i];
                        if (this[hotkey].IsDown) {
                            // If the current hotkey component is in the stack then it can be removed since the check to see
                            // if it was down has been performed. Also, if the hotkey in the platform-specific hotkey, then
                            // the actual platform-specific hotkey must be removed from the stack, since the IsDown check
                            // will only be performed on ViKey.PlatformCmdCtrl.
                            currentlyDownModifiers.Remove(hotkey);
                            if (hotkey == Key.ViPlatformCmdCtrl)
                                currentlyDownModifiers.Remove(actualPlatformHotkey);

                            // If the modifier key that's supposed to be down is ViKey.PlatformCmd/CtrlWin, also check to see if it's the corresponding
                            // actual platform-specific key on Mac and Windows (e.g. Windows cares about ViKey.ViCommand, even though users can't
                            // actually press that key, making ViKey.ViPlatformCmdCtrl and platform-specific key equivalent).
                            else if (hotkey == actualPlatformHotkey) {
                                currentlyDownModifiers.Remove(actualPlatformHotkey);
                            }
                        } else {
                            return false;
                        }
                    }

                    return currentlyDownModifiers.Count == 0;
                }
            }

            // Otherwise just do a hotkey IsDown check
            else {
                for (int i = 0; i < hotkeys.Length; ++i) {
                    var key = hotkeys[i];
                    if (!this[key].IsDown)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(Key key, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys1.Value;
            keys[0] = key;
            return HotkeyWasDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(HwKey key, bool exclusiveModifiers = true) => HotkeyWasDown(key.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(ViKey key, bool exclusiveModifiers = true) => HotkeyWasDown(key.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(Key key1, Key key2, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys2.Value;
            keys[0] = key1;
            keys[1] = key2;
            return HotkeyWasDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(HwKey key1, HwKey key2, bool exclusiveModifiers = true) => HotkeyWasDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(ViKey key1, ViKey key2, bool exclusiveModifiers = true) => HotkeyWasDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(Key key1, Key key2, Key key3, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys3.Value;
            keys[0] = key1;
            keys[1] = key2;
            keys[2] = key3;
            return HotkeyWasDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true) => HotkeyWasDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true) => HotkeyWasDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was held down for the previous frame.
        /// </summary>
        /// <param name="hotkeys">The configuration of keys in the hotkey.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was down for the previous frame; otherwise, false.</returns>
        public bool HotkeyWasDown(Key[] hotkeys, bool exclusiveModifiers = true) {
            if (hotkeys == null) throw new ArgumentNullException("hotkeys");

            // Similar to HotkeyDown(), but use WasDown instead
            if (exclusiveModifiers) {
                using (var wasDownModifiers = TempHashSet<Key>.Alloc()) {
                    // Add all modifiers that were pushed to the set
                    for (int i = 0; i < HotkeyExclusiveModifiers.Count; ++i) {
                        var modifier = HotkeyExclusiveModifiers[i];
                        if (this[modifier].WasDown)
                            wasDownModifiers.Add(modifier);
                    }

                    // Pre-compute the actual platform-specific key
                    var actualPlatformHotkey = GetPlatformCmdCtrlKey().ToKey();

                    for (int i = 0; i < hotkeys.Length; ++i) {
                        var hotkey = hotkeys[i];
                        if (this[hotkey].WasDown) {
                            // If the current hotkey component is in the stack then it can be removed since the check to see
                            // if it was down has been performed. Also, if the hotkey in the platform-specific hotkey, then
                            // the actual platform-specific hotkey must be removed from the stack, since the WasDown check
                            // will only be performed on ViKey.PlatformCmdCtrl.
                            wasDownModifiers.Remove(hotkey);
                            if (hotkey == Key.ViPlatformCmdCtrl)
                                wasDownModifiers.Remove(actualPlatformHotkey);

                            // If the modifier key that's supposed to be down is ViKey.PlatformCmd/CtrlWin, also check to see if it's the corresponding
                            // actual platform-specific key on Mac and Windows (e.g. Windows cares about ViKey.ViCommand, even though users can't
                            // actually press that key, making ViKey.ViPlatformCmdCtrl and platform-specific key equivalent).
                            else if (hotkey == actualPlatformHotkey) {
                                wasDownModifiers.Remove(actualPlatformHotkey);
                            }
                        } else {
                            return false;
                        }
                    }

                    return wasDownModifiers.Count == 0;
                }
            }

            // Otherwise just do a hotkey WasDown check
            else {
                for (int i = 0; i < hotkeys.Length; ++i) {
                    var key = hotkeys[i];
                    if (!this[key].WasDown)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(Key key, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys1.Value;
            keys[0] = key;
            return HotkeyPressed(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(HwKey key, bool exclusiveModifiers = true) => HotkeyPressed(key.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(ViKey key, bool exclusiveModifiers = true) => HotkeyPressed(key.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(Key key1, Key key2, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys2.Value;
            keys[0] = key1;
            keys[1] = key2;
            return HotkeyPressed(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(HwKey key1, HwKey key2, bool exclusiveModifiers = true) => HotkeyPressed(key1.ToKey(), key2.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(ViKey key1, ViKey key2, bool exclusiveModifiers = true) => HotkeyPressed(key1.ToKey(), key2.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(Key key1, Key key2, Key key3, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys3.Value;
            keys[0] = key1;
            keys[1] = key2;
            keys[2] = key3;
            return HotkeyPressed(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true) => HotkeyPressed(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true) => HotkeyPressed(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now pressed.
        /// </summary>
        /// <param name="hotkeys">The configuration of keys in the hotkey.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now pressed; otherwise, false.</returns>
        public bool HotkeyPressed(Key[] hotkeys, bool exclusiveModifiers = true) {
            return HotkeyDown(hotkeys, exclusiveModifiers) && !HotkeyWasDown(hotkeys, false);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(Key key, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys1.Value;
            keys[0] = key;
            return HotkeyReleased(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(HwKey key, bool exclusiveModifiers = true) => HotkeyReleased(key.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key">The last key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(ViKey key, bool exclusiveModifiers = true) => HotkeyReleased(key.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(Key key1, Key key2, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys2.Value;
            keys[0] = key1;
            keys[1] = key2;
            return HotkeyReleased(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(HwKey key1, HwKey key2, bool exclusiveModifiers = true) => HotkeyReleased(key1.ToKey(), key2.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(ViKey key1, ViKey key2, bool exclusiveModifiers = true) => HotkeyReleased(key1.ToKey(), key2.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(Key key1, Key key2, Key key3, bool exclusiveModifiers = true) {
            Key[] keys = _tempKeys3.Value;
            keys[0] = key1;
            keys[1] = key2;
            keys[2] = key3;
            return HotkeyReleased(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true) => HotkeyReleased(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="key1">The first key in the hotkey configuration.</param>
        /// <param name="key2">The second key in the hotkey configuration.</param>
        /// <param name="key3">The third key in the hotkey configuration.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true) => HotkeyReleased(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);

        /// <summary>
        /// Gets whether the specified hotkey configuration was just now released.
        /// </summary>
        /// <param name="hotkeys">The hotkey configuration in question.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user pressed Shift+Alt+Z).</param>
        /// <returns>True if the specified hotkey configuration was just now released; otherwise, false.</returns>
        public bool HotkeyReleased(Key[] hotkeys, bool exclusiveModifiers = true) {
            return !HotkeyDown(hotkeys, exclusiveModifiers) && HotkeyWasDown(hotkeys, exclusiveModifiers);
        }

        /// <summary>
        /// Creates an <see cref="InputButton"/> that represents a particular hotkey configuration. <see cref="InputButton.IsDown"/> calls <see cref="HotkeyDown(Key[], bool)"/> with
        /// exclusive modifiers.
        /// </summary>
        /// <param name="hotkeys">The keys in the hotkey.</param>
        /// <returns>An <see cref="InputButton"/> representing the hotkey configuration.</returns>
        public InputButton CreateHotkey(params Key[] hotkeys) {
            return CreateHotkey(hotkeys, true);
        }

        /// <summary>
        /// Creates an <see cref="InputButton"/> that represents a particular hotkey configuration.
        /// </summary>
        /// <param name="hotkeys">The keys in the hotkey.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>An <see cref="InputButton"/> representing the hotkey configuration.</returns>
        public InputButton CreateHotkey(Key[] hotkeys, bool exclusiveModifiers = true) {
            if (hotkeys == null) throw new ArgumentNullException("hotkeys");

            return new HotkeyInputButton(this, hotkeys, exclusiveModifiers);
        }

        /// <summary>
        /// Creates an <see cref="InputButton"/> that represents a particular hotkey configuration. <see cref="InputButton.IsDown"/> calls <see cref="HotkeyDown(Key[], bool)"/> with
        /// exclusive modifiers.
        /// </summary>
        /// <param name="hotkeys">The keys in the hotkey.</param>
        /// <returns>An <see cref="InputButton"/> representing the hotkey configuration.</returns>
        public InputButton CreateHotkey(params HwKey[] hotkeys) {
            return CreateHotkey(hotkeys, true);
        }

        /// <summary>
        /// Creates an <see cref="InputButton"/> that represents a particular hotkey configuration.
        /// </summary>
        /// <param name="hotkeys">The keys in the hotkey.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>An <see cref="InputButton"/> representing the hotkey configuration.</returns>
        public InputButton CreateHotkey(HwKey[] hotkeys, bool exclusiveModifiers = true) {
            if (hotkeys == null) throw new ArgumentNullException("hotkeys");

            var cvt = new Key[hotkeys.Length];
            for (int i = 0; i < hotkeys.Length; ++i)
                cvt[i] = hotkeys[i].ToKey();
            return new HotkeyInputButton(this, cvt, exclusiveModifiers);
        }

        /// <summary>
        /// Creates an <see cref="InputButton"/> that represents a particular hotkey configuration. <see cref="InputButton.IsDown"/> calls <see cref="HotkeyDown(Key[], bool)"/> with
        /// exclusive modifiers.
        /// </summary>
        /// <param name="hotkeys">The keys in the hotkey.</param>
        /// <returns>An <see cref="InputButton"/> representing the hotkey configuration.</returns>
        public InputButton CreateHotkey(params ViKey[] hotkeys) {
            return CreateHotkey(hotkeys, true);
        }

        /// <summary>
        /// Creates an <see cref="InputButton"/> that represents a particular hotkey configuration.
        /// </summary>
        /// <param name="hotkeys">The keys in the hotkey.</param>
        /// <param name="exclusiveModifiers">True to ensure that modifier keys are exclusive (e.g. attempting
        /// Shift+Z will evaluate to false if the user presses Shift+Alt+Z).</param>
        /// <returns>An <see cref="InputButton"/> representing the hotkey configuration.</returns>
        public InputButton CreateHotkey(ViKey[] hotkeys, bool exclusiveModifiers = true) {
            if (hotkeys == null) throw new ArgumentNullException("hotkeys");

            var cvt = new Key[hotkeys.Length];
            for (int i = 0; i < hotkeys.Length; ++i)
                cvt[i] = hotkeys[i].ToKey();
            return new HotkeyInputButton(this, cvt, exclusiveModifiers);
        }

        #endregion Methods

        class HotkeyInputButton : InputButton {
            readonly Keyboard _kb;
            readonly Key[] _keys;
            readonly bool _exclusiveModifiers;

            public override bool IsDown => _kb.HotkeyDown(_keys, _exclusiveModifiers);

            public override bool WasDown => _kb.HotkeyWasDown(_keys, _exclusiveModifiers);

            public override bool WasPressed => _kb.HotkeyPressed(_keys, _exclusiveModifiers);

            public override bool WasReleased => _kb.HotkeyReleased(_keys, _exclusiveModifiers);

            public HotkeyInputButton(Keyboard kb, Key[] keys, bool exclusiveModifiers) {
                _kb = kb;
                _keys = (Key[])keys.Clone();
                _exclusiveModifiers = exclusiveModifiers;
            }

            protected override InputManager GetInputManager() {
                return _kb._im;
            }
        }

    }
}
