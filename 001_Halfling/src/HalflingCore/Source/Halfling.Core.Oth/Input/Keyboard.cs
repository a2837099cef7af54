/*
 * Exposes each keyboard key as an InputButton read from the InputManager, in an Hw family and a Vi
 * family, with indexers by Key, HwKey or ViKey, and tests key combinations ("hotkeys") on top of
 * those buttons. The one-, two- and three-key overloads write their keys into a per-thread scratch
 * array and forward to the Key[] method. The HwKey and ViKey overloads first convert to Key.
 * HotkeyDown and HotkeyWasDown hold the core logic, including the optional rule that no extra
 * listed modifier may be held. HotkeyPressed and HotkeyReleased combine those two, and
 * CreateHotkey packages a fixed combination as an InputButton that re-evaluates on every read.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Halfling.Pooling;

namespace Halfling.Input
{
    public abstract partial class Keyboard
    {
        /// <summary>
        /// Each Hw property looks its button up in _im by InputButtonID on every access, with
        /// nothing cached here. The Hw family has separate left and right entries for Control, Alt,
        /// Shift and Command.
        /// </summary>
        public InputButton HwD0 { get { return _im[InputButtonID.HwKeyD0]; } }
        public InputButton HwD1 { get { return _im[InputButtonID.HwKeyD1]; } }
        public InputButton HwD2 { get { return _im[InputButtonID.HwKeyD2]; } }
        public InputButton HwD3 { get { return _im[InputButtonID.HwKeyD3]; } }
        public InputButton HwD4 { get { return _im[InputButtonID.HwKeyD4]; } }
        public InputButton HwD5 { get { return _im[InputButtonID.HwKeyD5]; } }
        public InputButton HwD6 { get { return _im[InputButtonID.HwKeyD6]; } }
        public InputButton HwD7 { get { return _im[InputButtonID.HwKeyD7]; } }
        public InputButton HwD8 { get { return _im[InputButtonID.HwKeyD8]; } }
        public InputButton HwD9 { get { return _im[InputButtonID.HwKeyD9]; } }
        public InputButton HwA { get { return _im[InputButtonID.HwKeyA]; } }
        public InputButton HwB { get { return _im[InputButtonID.HwKeyB]; } }
        public InputButton HwC { get { return _im[InputButtonID.HwKeyC]; } }
        public InputButton HwD { get { return _im[InputButtonID.HwKeyD]; } }
        public InputButton HwE { get { return _im[InputButtonID.HwKeyE]; } }
        public InputButton HwF { get { return _im[InputButtonID.HwKeyF]; } }
        public InputButton HwG { get { return _im[InputButtonID.HwKeyG]; } }
        public InputButton HwH { get { return _im[InputButtonID.HwKeyH]; } }
        public InputButton HwI { get { return _im[InputButtonID.HwKeyI]; } }
        public InputButton HwJ { get { return _im[InputButtonID.HwKeyJ]; } }
        public InputButton HwK { get { return _im[InputButtonID.HwKeyK]; } }
        public InputButton HwL { get { return _im[InputButtonID.HwKeyL]; } }
        public InputButton HwM { get { return _im[InputButtonID.HwKeyM]; } }
        public InputButton HwN { get { return _im[InputButtonID.HwKeyN]; } }
        public InputButton HwO { get { return _im[InputButtonID.HwKeyO]; } }
        public InputButton HwP { get { return _im[InputButtonID.HwKeyP]; } }
        public InputButton HwQ { get { return _im[InputButtonID.HwKeyQ]; } }
        public InputButton HwR { get { return _im[InputButtonID.HwKeyR]; } }
        public InputButton HwS { get { return _im[InputButtonID.HwKeyS]; } }
        public InputButton HwT { get { return _im[InputButtonID.HwKeyT]; } }
        public InputButton HwU { get { return _im[InputButtonID.HwKeyU]; } }
        public InputButton HwV { get { return _im[InputButtonID.HwKeyV]; } }
        public InputButton HwW { get { return _im[InputButtonID.HwKeyW]; } }
        public InputButton HwX { get { return _im[InputButtonID.HwKeyX]; } }
        public InputButton HwY { get { return _im[InputButtonID.HwKeyY]; } }
        public InputButton HwZ { get { return _im[InputButtonID.HwKeyZ]; } }
        public InputButton HwQuote { get { return _im[InputButtonID.HwKeyQuote]; } }
        public InputButton HwBackspace { get { return _im[InputButtonID.HwKeyBackspace]; } }
        public InputButton HwBackslashPipe { get { return _im[InputButtonID.HwKeyBackslashPipe]; } }
        public InputButton HwCapsLock { get { return _im[InputButtonID.HwKeyCapsLock]; } }
        public InputButton HwColon { get { return _im[InputButtonID.HwKeyColon]; } }
        public InputButton HwCommaLesser { get { return _im[InputButtonID.HwKeyCommaLesser]; } }
        public InputButton HwDelete { get { return _im[InputButtonID.HwKeyDelete]; } }
        public InputButton HwDownArrow { get { return _im[InputButtonID.HwKeyDownArrow]; } }
        public InputButton HwEnd { get { return _im[InputButtonID.HwKeyEnd]; } }
        public InputButton HwPlusEquals { get { return _im[InputButtonID.HwKeyPlusEquals]; } }
        public InputButton HwEscape { get { return _im[InputButtonID.HwKeyEscape]; } }
        public InputButton HwF1 { get { return _im[InputButtonID.HwKeyF1]; } }
        public InputButton HwF2 { get { return _im[InputButtonID.HwKeyF2]; } }
        public InputButton HwF3 { get { return _im[InputButtonID.HwKeyF3]; } }
        public InputButton HwF4 { get { return _im[InputButtonID.HwKeyF4]; } }
        public InputButton HwF5 { get { return _im[InputButtonID.HwKeyF5]; } }
        public InputButton HwF6 { get { return _im[InputButtonID.HwKeyF6]; } }
        public InputButton HwF7 { get { return _im[InputButtonID.HwKeyF7]; } }
        public InputButton HwF8 { get { return _im[InputButtonID.HwKeyF8]; } }
        public InputButton HwF9 { get { return _im[InputButtonID.HwKeyF9]; } }
        public InputButton HwF10 { get { return _im[InputButtonID.HwKeyF10]; } }
        public InputButton HwF11 { get { return _im[InputButtonID.HwKeyF11]; } }
        public InputButton HwF12 { get { return _im[InputButtonID.HwKeyF12]; } }
        public InputButton HwF13 { get { return _im[InputButtonID.HwKeyF13]; } }
        public InputButton HwF14 { get { return _im[InputButtonID.HwKeyF14]; } }
        public InputButton HwF15 { get { return _im[InputButtonID.HwKeyF15]; } }
        public InputButton HwTildeBacktick { get { return _im[InputButtonID.HwKeyTildeBacktick]; } }
        public InputButton HwHome { get { return _im[InputButtonID.HwKeyHome]; } }
        public InputButton HwInsert { get { return _im[InputButtonID.HwKeyInsert]; } }
        public InputButton HwLeftBracket { get { return _im[InputButtonID.HwKeyLeftBracket]; } }
        public InputButton HwLeftControl { get { return _im[InputButtonID.HwKeyLeftControl]; } }
        public InputButton HwLeftArrow { get { return _im[InputButtonID.HwKeyLeftArrow]; } }
        public InputButton HwLeftAlt { get { return _im[InputButtonID.HwKeyLeftAlt]; } }
        public InputButton HwLeftShift { get { return _im[InputButtonID.HwKeyLeftShift]; } }
        public InputButton HwMinusUnderscore { get { return _im[InputButtonID.HwKeyMinusUnderscore]; } }
        public InputButton HwNumLock { get { return _im[InputButtonID.HwKeyNumLock]; } }
        public InputButton HwNumPad0 { get { return _im[InputButtonID.HwKeyNumPad0]; } }
        public InputButton HwNumPad1 { get { return _im[InputButtonID.HwKeyNumPad1]; } }
        public InputButton HwNumPad2 { get { return _im[InputButtonID.HwKeyNumPad2]; } }
        public InputButton HwNumPad3 { get { return _im[InputButtonID.HwKeyNumPad3]; } }
        public InputButton HwNumPad4 { get { return _im[InputButtonID.HwKeyNumPad4]; } }
        public InputButton HwNumPad5 { get { return _im[InputButtonID.HwKeyNumPad5]; } }
        public InputButton HwNumPad6 { get { return _im[InputButtonID.HwKeyNumPad6]; } }
        public InputButton HwNumPad7 { get { return _im[InputButtonID.HwKeyNumPad7]; } }
        public InputButton HwNumPad8 { get { return _im[InputButtonID.HwKeyNumPad8]; } }
        public InputButton HwNumPad9 { get { return _im[InputButtonID.HwKeyNumPad9]; } }
        public InputButton HwNumPadEnter { get { return _im[InputButtonID.HwKeyNumPadEnter]; } }
        public InputButton HwNumPadMinus { get { return _im[InputButtonID.HwKeyNumPadMinus]; } }
        public InputButton HwNumPadPeriod { get { return _im[InputButtonID.HwKeyNumPadPeriod]; } }
        public InputButton HwNumPadPlus { get { return _im[InputButtonID.HwKeyNumPadPlus]; } }
        public InputButton HwNumPadSlash { get { return _im[InputButtonID.HwKeyNumPadSlash]; } }
        public InputButton HwNumPadStar { get { return _im[InputButtonID.HwKeyNumPadStar]; } }
        public InputButton HwPageDown { get { return _im[InputButtonID.HwKeyPageDown]; } }
        public InputButton HwPageUp { get { return _im[InputButtonID.HwKeyPageUp]; } }
        public InputButton HwPause { get { return _im[InputButtonID.HwKeyPause]; } }
        public InputButton HwPeriodGreater { get { return _im[InputButtonID.HwKeyPeriodGreater]; } }
        public InputButton HwRightBracket { get { return _im[InputButtonID.HwKeyRightBracket]; } }
        public InputButton HwRightControl { get { return _im[InputButtonID.HwKeyRightControl]; } }
        public InputButton HwEnter { get { return _im[InputButtonID.HwKeyEnter]; } }
        public InputButton HwRightArrow { get { return _im[InputButtonID.HwKeyRightArrow]; } }
        public InputButton HwRightAlt { get { return _im[InputButtonID.HwKeyRightAlt]; } }
        public InputButton HwRightShift { get { return _im[InputButtonID.HwKeyRightShift]; } }
        public InputButton HwScrollLock { get { return _im[InputButtonID.HwKeyScrollLock]; } }
        public InputButton HwSlashQuestion { get { return _im[InputButtonID.HwKeySlashQuestion]; } }
        public InputButton HwSpace { get { return _im[InputButtonID.HwKeySpace]; } }
        public InputButton HwPrintScreen { get { return _im[InputButtonID.HwKeyPrintScreen]; } }
        public InputButton HwTab { get { return _im[InputButtonID.HwKeyTab]; } }
        public InputButton HwUpArrow { get { return _im[InputButtonID.HwKeyUpArrow]; } }
        public InputButton HwLeftCommand { get { return _im[InputButtonID.HwKeyLeftCommand]; } }
        public InputButton HwRightCommand { get { return _im[InputButtonID.HwKeyRightCommand]; } }
        public InputButton HwApps { get { return _im[InputButtonID.HwKeyApps]; } }


        /// <summary>
        /// The Vi family mirrors the Hw one, but it has a single ViControl, ViAlt, ViShift and
        /// ViCommand where Hw has left and right variants, and it has no counterpart to
        /// HwNumPadEnter.
        /// </summary>
        public InputButton ViD0 { get { return _im[InputButtonID.ViKeyD0]; } }
        public InputButton ViD1 { get { return _im[InputButtonID.ViKeyD1]; } }
        public InputButton ViD2 { get { return _im[InputButtonID.ViKeyD2]; } }
        public InputButton ViD3 { get { return _im[InputButtonID.ViKeyD3]; } }
        public InputButton ViD4 { get { return _im[InputButtonID.ViKeyD4]; } }
        public InputButton ViD5 { get { return _im[InputButtonID.ViKeyD5]; } }
        public InputButton ViD6 { get { return _im[InputButtonID.ViKeyD6]; } }
        public InputButton ViD7 { get { return _im[InputButtonID.ViKeyD7]; } }
        public InputButton ViD8 { get { return _im[InputButtonID.ViKeyD8]; } }
        public InputButton ViD9 { get { return _im[InputButtonID.ViKeyD9]; } }
        public InputButton ViA { get { return _im[InputButtonID.ViKeyA]; } }
        public InputButton ViB { get { return _im[InputButtonID.ViKeyB]; } }
        public InputButton ViC { get { return _im[InputButtonID.ViKeyC]; } }
        public InputButton ViD { get { return _im[InputButtonID.ViKeyD]; } }
        public InputButton ViE { get { return _im[InputButtonID.ViKeyE]; } }
        public InputButton ViF { get { return _im[InputButtonID.ViKeyF]; } }
        public InputButton ViG { get { return _im[InputButtonID.ViKeyG]; } }
        public InputButton ViH { get { return _im[InputButtonID.ViKeyH]; } }
        public InputButton ViI { get { return _im[InputButtonID.ViKeyI]; } }
        public InputButton ViJ { get { return _im[InputButtonID.ViKeyJ]; } }
        public InputButton ViK { get { return _im[InputButtonID.ViKeyK]; } }
        public InputButton ViL { get { return _im[InputButtonID.ViKeyL]; } }
        public InputButton ViM { get { return _im[InputButtonID.ViKeyM]; } }
        public InputButton ViN { get { return _im[InputButtonID.ViKeyN]; } }
        public InputButton ViO { get { return _im[InputButtonID.ViKeyO]; } }
        public InputButton ViP { get { return _im[InputButtonID.ViKeyP]; } }
        public InputButton ViQ { get { return _im[InputButtonID.ViKeyQ]; } }
        public InputButton ViR { get { return _im[InputButtonID.ViKeyR]; } }
        public InputButton ViS { get { return _im[InputButtonID.ViKeyS]; } }
        public InputButton ViT { get { return _im[InputButtonID.ViKeyT]; } }
        public InputButton ViU { get { return _im[InputButtonID.ViKeyU]; } }
        public InputButton ViV { get { return _im[InputButtonID.ViKeyV]; } }
        public InputButton ViW { get { return _im[InputButtonID.ViKeyW]; } }
        public InputButton ViX { get { return _im[InputButtonID.ViKeyX]; } }
        public InputButton ViY { get { return _im[InputButtonID.ViKeyY]; } }
        public InputButton ViZ { get { return _im[InputButtonID.ViKeyZ]; } }
        public InputButton ViQuote { get { return _im[InputButtonID.ViKeyQuote]; } }
        public InputButton ViBackspace { get { return _im[InputButtonID.ViKeyBackspace]; } }
        public InputButton ViBackslashPipe { get { return _im[InputButtonID.ViKeyBackslashPipe]; } }
        public InputButton ViCapsLock { get { return _im[InputButtonID.ViKeyCapsLock]; } }
        public InputButton ViColon { get { return _im[InputButtonID.ViKeyColon]; } }
        public InputButton ViCommaLesser { get { return _im[InputButtonID.ViKeyCommaLesser]; } }
        public InputButton ViDelete { get { return _im[InputButtonID.ViKeyDelete]; } }
        public InputButton ViDownArrow { get { return _im[InputButtonID.ViKeyDownArrow]; } }
        public InputButton ViEnd { get { return _im[InputButtonID.ViKeyEnd]; } }
        public InputButton ViPlusEquals { get { return _im[InputButtonID.ViKeyPlusEquals]; } }
        public InputButton ViEscape { get { return _im[InputButtonID.ViKeyEscape]; } }
        public InputButton ViF1 { get { return _im[InputButtonID.ViKeyF1]; } }
        public InputButton ViF2 { get { return _im[InputButtonID.ViKeyF2]; } }
        public InputButton ViF3 { get { return _im[InputButtonID.ViKeyF3]; } }
        public InputButton ViF4 { get { return _im[InputButtonID.ViKeyF4]; } }
        public InputButton ViF5 { get { return _im[InputButtonID.ViKeyF5]; } }
        public InputButton ViF6 { get { return _im[InputButtonID.ViKeyF6]; } }
        public InputButton ViF7 { get { return _im[InputButtonID.ViKeyF7]; } }
        public InputButton ViF8 { get { return _im[InputButtonID.ViKeyF8]; } }
        public InputButton ViF9 { get { return _im[InputButtonID.ViKeyF9]; } }
        public InputButton ViF10 { get { return _im[InputButtonID.ViKeyF10]; } }
        public InputButton ViF11 { get { return _im[InputButtonID.ViKeyF11]; } }
        public InputButton ViF12 { get { return _im[InputButtonID.ViKeyF12]; } }
        public InputButton ViF13 { get { return _im[InputButtonID.ViKeyF13]; } }
        public InputButton ViF14 { get { return _im[InputButtonID.ViKeyF14]; } }
        public InputButton ViF15 { get { return _im[InputButtonID.ViKeyF15]; } }
        public InputButton ViTildeBacktick { get { return _im[InputButtonID.ViKeyTildeBacktick]; } }
        public InputButton ViHome { get { return _im[InputButtonID.ViKeyHome]; } }
        public InputButton ViInsert { get { return _im[InputButtonID.ViKeyInsert]; } }
        public InputButton ViLeftBracket { get { return _im[InputButtonID.ViKeyLeftBracket]; } }
        public InputButton ViControl { get { return _im[InputButtonID.ViKeyControl]; } }
        public InputButton ViLeftArrow { get { return _im[InputButtonID.ViKeyLeftArrow]; } }
        public InputButton ViAlt { get { return _im[InputButtonID.ViKeyAlt]; } }
        public InputButton ViShift { get { return _im[InputButtonID.ViKeyShift]; } }
        public InputButton ViMinusUnderscore { get { return _im[InputButtonID.ViKeyMinusUnderscore]; } }
        public InputButton ViNumLock { get { return _im[InputButtonID.ViKeyNumLock]; } }
        public InputButton ViNumPad0 { get { return _im[InputButtonID.ViKeyNumPad0]; } }
        public InputButton ViNumPad1 { get { return _im[InputButtonID.ViKeyNumPad1]; } }
        public InputButton ViNumPad2 { get { return _im[InputButtonID.ViKeyNumPad2]; } }
        public InputButton ViNumPad3 { get { return _im[InputButtonID.ViKeyNumPad3]; } }
        public InputButton ViNumPad4 { get { return _im[InputButtonID.ViKeyNumPad4]; } }
        public InputButton ViNumPad5 { get { return _im[InputButtonID.ViKeyNumPad5]; } }
        public InputButton ViNumPad6 { get { return _im[InputButtonID.ViKeyNumPad6]; } }
        public InputButton ViNumPad7 { get { return _im[InputButtonID.ViKeyNumPad7]; } }
        public InputButton ViNumPad8 { get { return _im[InputButtonID.ViKeyNumPad8]; } }
        public InputButton ViNumPad9 { get { return _im[InputButtonID.ViKeyNumPad9]; } }
        public InputButton ViNumPadMinus { get { return _im[InputButtonID.ViKeyNumPadMinus]; } }
        public InputButton ViNumPadPeriod { get { return _im[InputButtonID.ViKeyNumPadPeriod]; } }
        public InputButton ViNumPadPlus { get { return _im[InputButtonID.ViKeyNumPadPlus]; } }
        public InputButton ViNumPadSlash { get { return _im[InputButtonID.ViKeyNumPadSlash]; } }
        public InputButton ViNumPadStar { get { return _im[InputButtonID.ViKeyNumPadStar]; } }
        public InputButton ViPageDown { get { return _im[InputButtonID.ViKeyPageDown]; } }
        public InputButton ViPageUp { get { return _im[InputButtonID.ViKeyPageUp]; } }
        public InputButton ViPause { get { return _im[InputButtonID.ViKeyPause]; } }
        public InputButton ViPeriodGreater { get { return _im[InputButtonID.ViKeyPeriodGreater]; } }
        public InputButton ViRightBracket { get { return _im[InputButtonID.ViKeyRightBracket]; } }
        public InputButton ViEnter { get { return _im[InputButtonID.ViKeyEnter]; } }
        public InputButton ViRightArrow { get { return _im[InputButtonID.ViKeyRightArrow]; } }
        public InputButton ViScrollLock { get { return _im[InputButtonID.ViKeyScrollLock]; } }
        public InputButton ViSlashQuestion { get { return _im[InputButtonID.ViKeySlashQuestion]; } }
        public InputButton ViSpace { get { return _im[InputButtonID.ViKeySpace]; } }
        public InputButton ViPrintScreen { get { return _im[InputButtonID.ViKeyPrintScreen]; } }
        public InputButton ViTab { get { return _im[InputButtonID.ViKeyTab]; } }
        public InputButton ViUpArrow { get { return _im[InputButtonID.ViKeyUpArrow]; } }
        public InputButton ViCommand { get { return _im[InputButtonID.ViKeyCommand]; } }
        public InputButton ViApps { get { return _im[InputButtonID.ViKeyApps]; } }




        /// <summary>
        /// Each indexer converts its key type with ToInputButtonID and then reads _im. The hotkey
        /// methods use the Key indexer, so Key values from either family, and modifier entries such
        /// as Key.ViShift, resolve through this line.
        /// </summary>
        public InputButton this[Key key] { get { return _im[key.ToInputButtonID()]; } }
        public InputButton this[HwKey hwKey] { get { return _im[hwKey.ToInputButtonID()]; } }
        public InputButton this[ViKey viKey] { get { return _im[viKey.ToInputButtonID()]; } }




        /// <summary>
        /// Lazily yields one pair per value returned by Enum.GetValues for Key. Each button is
        /// looked up only when its pair is produced, so an enumeration reflects _im at the moment
        /// it is walked.
        /// </summary>
        public IEnumerable<KeyValuePair<Key, InputButton>> AllKeys
        {
            get
            {
                foreach (var key in (Key[])Enum.GetValues(typeof(Key)))
                {
                    yield return new KeyValuePair<Key, InputButton>(key, this[key]);
                }
            }
        }

        /// <summary>
        /// Same lazy walk as AllKeys, over every HwKey value, looking each one up through the HwKey
        /// indexer.
        /// </summary>
        public IEnumerable<KeyValuePair<HwKey, InputButton>> AllHwKeys
        {
            get
            {
                foreach (var hwKey in (HwKey[])Enum.GetValues(typeof(HwKey)))
                {
                    yield return new KeyValuePair<HwKey, InputButton>(hwKey, this[hwKey]);
                }
            }
        }

        /// <summary>
        /// Same lazy walk as AllKeys, over every ViKey value, looking each one up through the ViKey
        /// indexer.
        /// </summary>
        public IEnumerable<KeyValuePair<ViKey, InputButton>> AllViKeys
        {
            get
            {
                foreach (var viKey in (ViKey[])Enum.GetValues(typeof(ViKey)))
                {
                    yield return new KeyValuePair<ViKey, InputButton>(viKey, this[viKey]);
                }
            }
        }


        /// <summary>
        /// The scratch arrays sized 1, 2 and 3 let the fixed-arity overloads avoid allocating a new
        /// array per call. ThreadLocal gives each thread its own arrays, so concurrent callers
        /// cannot overwrite each other's keys between filling an array and reading it. By default
        /// the exclusive-modifier list holds ViShift, ViControl, ViAlt and ViCommand.
        /// </summary>
        protected Keyboard(InputManager im)
        {
            _tempKeys1 = new ThreadLocal<Key[]>(() => new Key[1]);
            _tempKeys2 = new ThreadLocal<Key[]>(() => new Key[2]);
            _tempKeys3 = new ThreadLocal<Key[]>(() => new Key[3]);
            HotkeyExclusiveModifiers = new List<Key>() { Key.ViShift, Key.ViControl, Key.ViAlt, Key.ViCommand };
            _im = im;
        }


        /// <summary>
        /// Reuses this thread's one-element array, which the next call on the same thread
        /// overwrites. That is safe because HotkeyDown(Key[]) only reads the array and keeps no
        /// reference to it.
        /// </summary>
        public bool HotkeyDown(Key key, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys1.Value;
            keys[0] = key;

            return HotkeyDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts the HwKey with ToKey and goes through the one-key Key path, so it shares the
        /// same scratch array.
        /// </summary>
        public bool HotkeyDown(HwKey key, bool exclusiveModifiers = true)
        {
            return HotkeyDown(key.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts the ViKey with ToKey and goes through the one-key Key path.
        /// </summary>
        public bool HotkeyDown(ViKey key, bool exclusiveModifiers = true)
        {
            return HotkeyDown(key.ToKey(), exclusiveModifiers);
        }


        /// <summary>
        /// Fills this thread's two-element array in argument order. Order only matters for which
        /// unheld key causes the early false in the core check.
        /// </summary>
        public bool HotkeyDown(Key key1, Key key2, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys2.Value;
            keys[0] = key1;
            keys[1] = key2;

            return HotkeyDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts both HwKeys to Key and uses the two-key Key overload.
        /// </summary>
        public bool HotkeyDown(HwKey key1, HwKey key2, bool exclusiveModifiers = true)
        {
            return HotkeyDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts both ViKeys to Key and uses the two-key Key overload.
        /// </summary>
        public bool HotkeyDown(ViKey key1, ViKey key2, bool exclusiveModifiers = true)
        {
            return HotkeyDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
        }




        /// <summary>
        /// Fills this thread's three-element array. Like the others, it is overwritten by the next
        /// three-key call on this thread.
        /// </summary>
        public bool HotkeyDown(Key key1, Key key2, Key key3, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys3.Value;
            keys[0] = key1;
            keys[1] = key2;
            keys[2] = key3;

            return HotkeyDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts all three HwKeys to Key and uses the three-key Key overload.
        /// </summary>
        public bool HotkeyDown(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true)
        {
            return HotkeyDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts all three ViKeys to Key and uses the three-key Key overload.
        /// </summary>
        public bool HotkeyDown(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true)
        {
            return HotkeyDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
        }



        /// <summary>
        /// Returns true when every key in hotkeys reports IsDown. When exclusiveModifiers is true,
        /// it additionally requires that every held key from HotkeyExclusiveModifiers is itself
        /// part of the combination. An empty array yields true in the non-exclusive branch, and in
        /// the exclusive branch only when no listed modifier is held. Duplicate keys in the array
        /// are harmless.
        /// </summary>
        public bool HotkeyDown(Key[] hotkeys, bool exclusiveModifiers = true)
        {
            if (hotkeys == null)
            {
                throw new ArgumentNullException("hotkeys");
            }

            // Exclusive mode first collects the held modifiers into a set, then crosses each one
            // off as the combination accounts for it. Any modifier left over means an extra one
            // was held. For example, with {ViControl, ViS} and ViShift, ViControl and ViS all
            // down, the set starts as {ViShift, ViControl}, only ViControl is removed, and the
            // result is false.
            if (exclusiveModifiers)
            {
                // The pooled set is disposed when the using block ends, including on the early
                // return false inside the loop.
                using (var tempKeys = TempHashSet<Key>.Alloc())
                {
                    for (int i = 0; i < HotkeyExclusiveModifiers.Count; i++)
                    {
                        var hotkeyExclusiveModifier = HotkeyExclusiveModifiers[i];
                        if (this[hotkeyExclusiveModifier].IsDown)
                        {
                            tempKeys.Add(hotkeyExclusiveModifier);
                        }
                    }

                    // Computed once per call, before the loop. It is the Key that the platform's
                    // GetPlatformCmdCtrlKey result converts to, and it is used to match
                    // combinations written with Key.ViPlatformCmdCtrl.
                    var cmdCtrlKey = GetPlatformCmdCtrlKey().ToKey();

                    // Any key that is not down ends the check at once with false, before the
                    // leftover-modifier test. Only the exact Key values listed are removed from
                    // the set, so naming an Hw modifier key does not clear a held ViShift,
                    // ViControl, ViAlt or ViCommand.
                    for (int i = 0; i < hotkeys.Length; i++)
                    {
                        var key = hotkeys[i];
                        if (this[key].IsDown)
                        {
                            // Removing a key that is not in the set does nothing, so ordinary keys
                            // such as ViS pass through this line without effect.
                            tempKeys.Remove(key);

                            // A combination written with ViPlatformCmdCtrl must also clear the
                            // concrete platform key from the set. If that key converts to
                            // Key.ViControl, then with {ViPlatformCmdCtrl, ViS} held and ViControl
                            // down, the set {ViControl} empties and the result is true. Without
                            // this removal, ViControl would remain and the combination would be
                            // rejected.
                            if (key == Key.ViPlatformCmdCtrl)
                            {
                                tempKeys.Remove(cmdCtrlKey);
                            }
                            else if (key == cmdCtrlKey)
                            {
                                tempKeys.Remove(cmdCtrlKey);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // True only if every held listed modifier was crossed off by a key in the
                    // combination.
                    return tempKeys.Count == 0;
                }
            }
            else
            {
                // The non-exclusive check ignores other held keys entirely. For example,
                // {ViControl, ViS} is true even while ViShift is also down.
                for (int i = 0; i < hotkeys.Length; i++)
                {
                    var key = hotkeys[i];
                    if (!this[key].IsDown)
                    {
                        return false;
                    }
                }

                return true;
            }
        }



        /// <summary>
        /// The one-key WasDown form shares this thread's one-element array with HotkeyDown and the
        /// other one-key overloads. Each call refills it before use.
        /// </summary>
        public bool HotkeyWasDown(Key key, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys1.Value;
            keys[0] = key;

            return HotkeyWasDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts the HwKey with ToKey and uses the one-key Key WasDown path.
        /// </summary>
        public bool HotkeyWasDown(HwKey key, bool exclusiveModifiers = true)
        {
            return HotkeyWasDown(key.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts the ViKey with ToKey and uses the one-key Key WasDown path.
        /// </summary>
        public bool HotkeyWasDown(ViKey key, bool exclusiveModifiers = true)
        {
            return HotkeyWasDown(key.ToKey(), exclusiveModifiers);
        }





        /// <summary>
        /// Fills this thread's two-element array for the WasDown check.
        /// </summary>
        public bool HotkeyWasDown(Key key1, Key key2, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys2.Value;
            keys[0] = key1;
            keys[1] = key2;

            return HotkeyWasDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts both HwKeys and uses the two-key Key WasDown overload.
        /// </summary>
        public bool HotkeyWasDown(HwKey key1, HwKey key2, bool exclusiveModifiers = true)
        {
            return HotkeyWasDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts both ViKeys and uses the two-key Key WasDown overload.
        /// </summary>
        public bool HotkeyWasDown(ViKey key1, ViKey key2, bool exclusiveModifiers = true)
        {
            return HotkeyWasDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
        }






        /// <summary>
        /// Fills this thread's three-element array for the WasDown check.
        /// </summary>
        public bool HotkeyWasDown(Key key1, Key key2, Key key3, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys3.Value;
            keys[0] = key1;
            keys[1] = key2;
            keys[2] = key3;

            return HotkeyWasDown(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts all three HwKeys and uses the three-key Key WasDown overload.
        /// </summary>
        public bool HotkeyWasDown(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true)
        {
            return HotkeyWasDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts all three ViKeys and uses the three-key Key WasDown overload.
        /// </summary>
        public bool HotkeyWasDown(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true)
        {
            return HotkeyWasDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
        }






        /// <summary>
        /// Same algorithm as HotkeyDown(Key[]), but every test reads WasDown instead of IsDown,
        /// including the collection of held modifiers. This keeps the modifier rule consistent with
        /// the state being examined, and it throws on a null array in the same way.
        /// </summary>
        public bool HotkeyWasDown(Key[] hotkeys, bool exclusiveModifiers = true)
        {
            if (hotkeys == null)
            {
                throw new ArgumentNullException("hotkeys");
            }

            if (exclusiveModifiers)
            {
                using (var tempKeys = TempHashSet<Key>.Alloc())
                {
                    for (int i = 0; i < HotkeyExclusiveModifiers.Count; i++)
                    {
                        var hotkeyExclusiveModifier = HotkeyExclusiveModifiers[i];
                        if (this[hotkeyExclusiveModifier].WasDown)
                        {
                            tempKeys.Add(hotkeyExclusiveModifier);
                        }
                    }

                    // Resolved on each call, as in HotkeyDown, so both methods map
                    // ViPlatformCmdCtrl to the same concrete key.
                    var cmdCtrlKey = GetPlatformCmdCtrlKey().ToKey();

                    for (int i = 0; i < hotkeys.Length; i++)
                    {
                        var key = hotkeys[i];
                        if (this[key].WasDown)
                        {
                            tempKeys.Remove(key);

                            // Same ViPlatformCmdCtrl handling as in HotkeyDown: the platform's
                            // concrete key is cleared from the leftover set.
                            if (key == Key.ViPlatformCmdCtrl)
                            {
                                tempKeys.Remove(cmdCtrlKey);
                            }
                            else if (key == cmdCtrlKey)
                            {
                                tempKeys.Remove(cmdCtrlKey);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                    return tempKeys.Count == 0;
                }
            }
            else
            {
                // Without exclusivity, the result depends only on whether every listed key reports
                // WasDown.
                for (int i = 0; i < hotkeys.Length; i++)
                {
                    var key = hotkeys[i];
                    if (!this[key].WasDown)
                    {
                        return false;
                    }
                }

                return true;
            }
        }



        /// <summary>
        /// The one-key Pressed form fills the shared one-element array. HotkeyPressed(Key[]) passes
        /// that same array to both HotkeyDown and HotkeyWasDown, which is safe because neither
        /// writes to it.
        /// </summary>
        public bool HotkeyPressed(Key key, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys1.Value;
            keys[0] = key;

            return HotkeyPressed(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts the HwKey with ToKey and uses the one-key Key Pressed path.
        /// </summary>
        public bool HotkeyPressed(HwKey key, bool exclusiveModifiers = true)
        {
            return HotkeyPressed(key.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts the ViKey with ToKey and uses the one-key Key Pressed path.
        /// </summary>
        public bool HotkeyPressed(ViKey key, bool exclusiveModifiers = true)
        {
            return HotkeyPressed(key.ToKey(), exclusiveModifiers);
        }





        /// <summary>
        /// Fills this thread's two-element array for the Pressed test.
        /// </summary>
        public bool HotkeyPressed(Key key1, Key key2, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys2.Value;
            keys[0] = key1;
            keys[1] = key2;

            return HotkeyPressed(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts both HwKeys and uses the two-key Key Pressed overload.
        /// </summary>
        public bool HotkeyPressed(HwKey key1, HwKey key2, bool exclusiveModifiers = true)
        {
            return HotkeyPressed(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts both ViKeys and uses the two-key Key Pressed overload.
        /// </summary>
        public bool HotkeyPressed(ViKey key1, ViKey key2, bool exclusiveModifiers = true)
        {
            return HotkeyPressed(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
        }





        /// <summary>
        /// Fills this thread's three-element array for the Pressed test.
        /// </summary>
        public bool HotkeyPressed(Key key1, Key key2, Key key3, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys3.Value;
            keys[0] = key1;
            keys[1] = key2;
            keys[2] = key3;

            return HotkeyPressed(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts all three HwKeys and uses the three-key Key Pressed overload.
        /// </summary>
        public bool HotkeyPressed(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true)
        {
            return HotkeyPressed(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts all three ViKeys and uses the three-key Key Pressed overload.
        /// </summary>
        public bool HotkeyPressed(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true)
        {
            return HotkeyPressed(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
        }




        /// <summary>
        /// True when the combination is down now, with exclusivity as requested, and its keys were
        /// not all WasDown. The previous-state half always ignores modifiers. So if Shift, Control
        /// and S were held and Shift is then released, {ViControl, ViS} now passes HotkeyDown, but
        /// both keys WasDown, so this is not a new press. If only Control WasDown, it is.
        /// </summary>
        public bool HotkeyPressed(Key[] hotkeys, bool exclusiveModifiers = true)
        {
            return HotkeyDown(hotkeys, exclusiveModifiers) && !HotkeyWasDown(hotkeys, exclusiveModifiers: false);
        }



        /// <summary>
        /// The one-key Released form fills the shared one-element array. Both halves of
        /// HotkeyReleased(Key[]) only read it.
        /// </summary>
        public bool HotkeyReleased(Key key, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys1.Value;
            keys[0] = key;

            return HotkeyReleased(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts the HwKey with ToKey and uses the one-key Key Released path.
        /// </summary>
        public bool HotkeyReleased(HwKey key, bool exclusiveModifiers = true)
        {
            return HotkeyReleased(key.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts the ViKey with ToKey and uses the one-key Key Released path.
        /// </summary>
        public bool HotkeyReleased(ViKey key, bool exclusiveModifiers = true)
        {
            return HotkeyReleased(key.ToKey(), exclusiveModifiers);
        }




        /// <summary>
        /// Fills this thread's two-element array for the Released test.
        /// </summary>
        public bool HotkeyReleased(Key key1, Key key2, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys2.Value;
            keys[0] = key1;
            keys[1] = key2;

            return HotkeyReleased(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts both HwKeys and uses the two-key Key Released overload.
        /// </summary>
        public bool HotkeyReleased(HwKey key1, HwKey key2, bool exclusiveModifiers = true)
        {
            return HotkeyReleased(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts both ViKeys and uses the two-key Key Released overload.
        /// </summary>
        public bool HotkeyReleased(ViKey key1, ViKey key2, bool exclusiveModifiers = true)
        {
            return HotkeyReleased(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
        }



        /// <summary>
        /// Fills this thread's three-element array for the Released test.
        /// </summary>
        public bool HotkeyReleased(Key key1, Key key2, Key key3, bool exclusiveModifiers = true)
        {
            var keys = _tempKeys3.Value;
            keys[0] = key1;
            keys[1] = key2;
            keys[2] = key3;

            return HotkeyReleased(keys, exclusiveModifiers);
        }

        /// <summary>
        /// Converts all three HwKeys and uses the three-key Key Released overload.
        /// </summary>
        public bool HotkeyReleased(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true)
        {
            return HotkeyReleased(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
        }

        /// <summary>
        /// Converts all three ViKeys and uses the three-key Key Released overload.
        /// </summary>
        public bool HotkeyReleased(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true)
        {
            return HotkeyReleased(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
        }


        /// <summary>
        /// True when the combination is not down now and was down before, with the same exclusivity
        /// applied to both halves. With exclusivity on, adding a modifier also counts. If
        /// {ViControl, ViS} was held and ViShift is then pressed, HotkeyDown becomes false while
        /// HotkeyWasDown stays true, so this reports a release although both keys are still held.
        /// </summary>
        public bool HotkeyReleased(Key[] hotkeys, bool exclusiveModifiers = true)
        {
            return (!HotkeyDown(hotkeys, exclusiveModifiers) && HotkeyWasDown(hotkeys, exclusiveModifiers));
        }





        /// <summary>
        /// The params form always uses exclusive modifiers. It forwards through a named argument to
        /// the Key[]-and-bool overload, which performs the null check.
        /// </summary>
        public InputButton CreateHotkey(params Key[] hotkeys)
        {
            return CreateHotkey(hotkeys, exclusiveModifiers: true);
        }

        /// <summary>
        /// The array is checked for null here. HotkeyInputButton copies it, so the caller may reuse
        /// or change the array afterwards without affecting the hotkey.
        /// </summary>
        public InputButton CreateHotkey(Key[] hotkeys, bool exclusiveModifiers = true)
        {
            if (hotkeys == null)
            {
                throw new ArgumentNullException("hotkeys");
            }

            return new HotkeyInputButton(this, hotkeys, exclusiveModifiers);
        }



        /// <summary>
        /// Params form for HwKey combinations, always with exclusive modifiers.
        /// </summary>
        public InputButton CreateHotkey(params HwKey[] hotkeys)
        {
            return CreateHotkey(hotkeys, exclusiveModifiers: true);
        }

        /// <summary>
        /// Converts each HwKey to Key in a new array of the same length. An empty input gives an
        /// empty combination, which the core checks treat as described at HotkeyDown(Key[]).
        /// </summary>
        public InputButton CreateHotkey(HwKey[] hotkeys, bool exclusiveModifiers = true)
        {
            if (hotkeys == null)
            {
                throw new ArgumentNullException("hotkeys");
            }

            var hotkeysKeys = new Key[hotkeys.Length];
            for (int i = 0; i < hotkeys.Length; i++)
            {
                hotkeysKeys[i] = hotkeys[i].ToKey();
            }
            
            return new HotkeyInputButton(this, hotkeysKeys, exclusiveModifiers);
        }



        /// <summary>
        /// Params form for ViKey combinations, always with exclusive modifiers.
        /// </summary>
        public InputButton CreateHotkey(params ViKey[] hotkeys)
        {
            return CreateHotkey(hotkeys, exclusiveModifiers: true);
        }

        /// <summary>
        /// Converts each ViKey to Key in a new array before building the hotkey button, with the
        /// same null check as the other CreateHotkey forms.
        /// </summary>
        public InputButton CreateHotkey(ViKey[] hotkeys, bool exclusiveModifiers = true)
        {
            if (hotkeys == null)
            {
                throw new ArgumentNullException("hotkeys");
            }

            var hotkeysKeys = new Key[hotkeys.Length];
            for (int i = 0; i < hotkeys.Length; i++)
            {
                hotkeysKeys[i] = hotkeys[i].ToKey();
            }
            
            return new HotkeyInputButton(this, hotkeysKeys, exclusiveModifiers);
        }



        /// <summary>
        /// The field is readonly but the list itself is mutable. Both core checks read it on every
        /// call, so any change to its contents within this class affects all later hotkey tests and
        /// every existing HotkeyInputButton.
        /// </summary>
        readonly List<Key> HotkeyExclusiveModifiers;

        /// <summary>
        /// An InputButton whose four states are computed by calling back into the owning Keyboard
        /// on every read, with nothing stored between reads. WasPressed and WasReleased go through
        /// HotkeyPressed and HotkeyReleased, so they inherit the asymmetric modifier handling
        /// described there.
        /// </summary>
        class HotkeyInputButton : InputButton
        {
            public override bool IsDown => _kb.HotkeyDown(_keys, _exclusiveModifiers);
            public override bool WasDown => _kb.HotkeyWasDown(_keys, _exclusiveModifiers);

            public override bool WasPressed => _kb.HotkeyPressed(_keys, _exclusiveModifiers);
            public override bool WasReleased => _kb.HotkeyReleased(_keys, _exclusiveModifiers);

            public HotkeyInputButton(Keyboard kb, Key[] keys, bool exclusiveModifiers)
            {
                _kb = kb;
                // Cloning detaches the button from the caller's array, so later writes to that
                // array cannot change which keys this hotkey tests.
                _keys = (Key[])keys.Clone();
                _exclusiveModifiers = exclusiveModifiers;
            }

            /// <summary>
            /// Returns the owning keyboard's InputManager, so this button is tied to the same
            /// manager as the keys it combines.
            /// </summary>
            protected override InputManager GetInputManager()
            {
                return _kb._im;
            }

            readonly Keyboard _kb;
            readonly Key[] _keys;
            readonly bool _exclusiveModifiers;
        }



        /// <summary>
        /// One array per arity and per thread. Each one is overwritten by the next call of that
        /// arity on the same thread and is only valid until the forwarded call returns.
        /// </summary>
        readonly ThreadLocal<Key[]> _tempKeys1;
        readonly ThreadLocal<Key[]> _tempKeys2;
        readonly ThreadLocal<Key[]> _tempKeys3;
    }
}
