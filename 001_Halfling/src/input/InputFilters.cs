/*
 * Holds the engine's input filters and character filters. BaseInputFilter sends each query about a
 * current or previous button or axis state to one shared protected hook, which BlockingInputFilter
 * overrides to force listed inputs to released or zero. CharFilters maps one typed character to
 * itself when accepted and to '\0' otherwise, and CharFilterSerializer stores a CharFilter
 * delegate as the name of the CharFilters method it points to, then rebuilds it from that name.
 * DelegatedInputAxis is an axis whose current and previous values come from caller-supplied
 * delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.IO;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Input
{
    #region Base Input Filter

    /// <summary>
    /// Each public Filter method forwards to a protected hook that handles both the current and the
    /// previous value, so overriding one hook changes both. The hooks do nothing by default, so an
    /// unchanged subclass leaves every value as it is.
    /// </summary>
    public abstract class BaseInputFilter
    {
        public virtual void FilterIsDown(InputButtonID id, InputButton btn, ref bool isDown)
        {
            FilterIsDownOrWasDown(id, btn, ref isDown);
        }

        public virtual void FilterWasDown(InputButtonID id, InputButton btn, ref bool wasDown)
        {
            FilterIsDownOrWasDown(id, btn, ref wasDown);
        }

        public virtual void FilterValue(InputAxisID id, InputAxis axis, ref float value)
        {
            FilterValueOrPrevValue(id, axis, ref value);
        }

        public virtual void FilterPrevValue(InputAxisID id, InputAxis axis, ref float prevValue)
        {
            FilterValueOrPrevValue(id, axis, ref prevValue);
        }

        public virtual void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value)
        {
            FilterValueOrPrevValue(id, axis, ref value);
        }

        public virtual void FilterPrevValue(InputIntAxisID id, InputIntAxis axis, ref int prevValue)
        {
            FilterValueOrPrevValue(id, axis, ref prevValue);
        }

        protected virtual void FilterIsDownOrWasDown(InputButtonID id, InputButton btn, ref bool down)
        {
        }

        protected virtual void FilterValueOrPrevValue(InputAxisID id, InputAxis axis, ref float value)
        {
        }

        protected virtual void FilterValueOrPrevValue(InputIntAxisID id, InputIntAxis axis, ref int value)
        {
        }
    }

    #endregion

    #region Blocking Input Filter

    public partial class BlockingInputFilter : BaseInputFilter
    {
        protected override void FilterIsDownOrWasDown(InputButtonID id, InputButton btn, ref bool down)
        {
            // Because && binds tighter than ||, this reads as (down && id listed) || button
            // listed. Either way, a listed id or button always ends with down set to false, and an
            // unlisted one is left unchanged.
            if (down && InputButtonIDs.Contains(id) || InputButtons.Contains(btn)) down = false;
        }

        protected override void FilterValueOrPrevValue(InputAxisID id, InputAxis axis, ref float value)
        {
            // Same grouping as the button case. A value for a listed id or axis always ends at 0,
            // and any other value passes through.
            if (!value.Equals(0) && InputAxisIDs.Contains(id) || InputAxises.Contains(axis)) value = 0;
        }

        protected override void FilterValueOrPrevValue(InputIntAxisID id, InputIntAxis axis, ref int value)
        {
            if (!value.Equals(0) && InputIntAxisIDs.Contains(id) || InputIntAxises.Contains(axis)) value = 0;
        }

        /// <summary>
        /// All six sets start empty, so a new filter blocks nothing until callers add ids or inputs
        /// to them.
        /// </summary>
        public BlockingInputFilter()
        {
            InputButtonIDs = new HashSet<InputButtonID>();
            InputAxisIDs = new HashSet<InputAxisID>();
            InputIntAxisIDs = new HashSet<InputIntAxisID>();
            InputButtons = new HashSet<InputButton>();
            InputAxises = new HashSet<InputAxis>();
            InputIntAxises = new HashSet<InputIntAxis>();
        }
    }

    #endregion

    #region Char Filter

    public static class CharFilters
    {
        private static readonly char[] INVALID_FILE_CHARS;
        private static readonly IEnumerable<char> INVALID_PATH_CHARS;

        public static char All(char typedChar)
        {
            return typedChar;
        }

        /// <summary>
        /// Only '\n' is rejected, so '\r' and every other control character pass.
        /// </summary>
        public static char NonNewline(char typedChar)
        {
            if (typedChar != '\n') return typedChar;

            return '\0';
        }

        /// <summary>
        /// The check runs on one character at a time, so a leading digit is accepted just like any
        /// other digit.
        /// </summary>
        public static char Identifier(char typedChar)
        {
            if (char.IsLetterOrDigit(typedChar) || typedChar == '_') return typedChar;

            return '\0';
        }

        public static char NonWhiteSpace(char typedChar)
        {
            if (!char.IsWhiteSpace(typedChar)) return typedChar;

            return '\0';
        }

        public static char Alphabetical(char typedChar)
        {
            if (char.IsLetter(typedChar)) return typedChar;

            return '\0';
        }

        /// <summary>
        /// char.IsNumber accepts more than decimal digits, for example fraction and superscript
        /// characters, unlike UnsignedInteger, which uses char.IsDigit.
        /// </summary>
        public static char Numeric(char typedChar)
        {
            if (char.IsNumber(typedChar)) return typedChar;

            return '\0';
        }

        public static char AlphaNumeric(char typedChar)
        {
            if (char.IsLetterOrDigit(typedChar)) return typedChar;

            return '\0';
        }

        /// <summary>
        /// The filter sees each character on its own, so '-' and '.' pass at any position and any
        /// number of times. For example, "1-.2." is accepted one character at a time.
        /// </summary>
        public static char SignedDecimal(char typedChar)
        {
            if (char.IsDigit(typedChar) || typedChar == '-' || typedChar == '.') return typedChar;

            return '\0';
        }

        public static char UnsignedDecimal(char typedChar)
        {
            if (char.IsDigit(typedChar) || typedChar == '.') return typedChar;

            return '\0';
        }

        public static char SignedInteger(char typedChar)
        {
            if (char.IsDigit(typedChar) || typedChar == '-') return typedChar;

            return '\0';
        }

        public static char UnsignedInteger(char typedChar)
        {
            if (char.IsDigit(typedChar)) return typedChar;

            return '\0';
        }

        public static char FileName(char typedChar)
        {
            if (INVALID_FILE_CHARS.Contains(typedChar)) return '\0';

            return typedChar;
        }

        public static char FilePath(char typedChar)
        {
            if (INVALID_PATH_CHARS.Contains(typedChar)) return '\0';

            return typedChar;
        }

        static CharFilters()
        {
            INVALID_FILE_CHARS = Path.GetInvalidFileNameChars();
            // Adds '*' and '?' to the platform's invalid path characters. The result is a lazy
            // Concat sequence, so every FilePath call enumerates it again.
            INVALID_PATH_CHARS = Path.GetInvalidPathChars().Concat(new[] {'*', '?'});
        }
    }

    [DefaultSerializer]
    public class CharFilterSerializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(CharFilter);
        }

        public void Write(ObjectTextSerializer s, Halfling.ObjectText.IOTNode dest, object obj, Type type,
                          ProgressTracker progressTracker)
        {
            var filter = (CharFilter) obj;

            // Finds the public static CharFilters method the delegate points to and writes its
            // name. For example, a delegate to NonNewline is written as "NonNewline". A delegate
            // to any other method falls through to the exception.
            foreach (MethodInfo method in typeof(CharFilters).GetMethods(BindingFlags.Static | BindingFlags.Public))
                if (filter.Method == method)
                {
                    s.Write(dest, method.Name);
                    return;
                }

            throw new SerializeException(string.Format(
                    "Could not serialize CharFilter \"{0}\" because it is not a member of CharFilters.", filter));
        }

        public bool CanRead(Type type)
        {
            return type == typeof(CharFilter);
        }

        public object Read(ObjectTextSerializer s, Halfling.ObjectText.IOTNode source, Type type,
                           ProgressTracker progressTracker)
        {
            string name = s.Read<string>(source);

            // Looks the stored name up among the public static CharFilters methods, so only names
            // written by Write, or other CharFilters members, can be read back.
            MethodInfo method = typeof(CharFilters).GetMethod(name, BindingFlags.Static | BindingFlags.Public);
            if (method == null)
                throw new DeserializeException("Could not deserialize CharFilter named \"" + name +
                                               "\" because that is not a member of CharFilters.");

            return Delegate.CreateDelegate(typeof(CharFilter), method);
        }
    }

    #endregion

    #region Delegated Input Axis

    public partial class DelegatedInputAxis : InputAxis
    {
        /// <summary>
        /// Both properties call their delegates on every read and store nothing, so the values
        /// always reflect the delegates' current results.
        /// </summary>
        public override float Value => _value();

        public override float PrevValue => _prevValue();

        /// <summary>
        /// All three arguments must be non-null. The manager passed in here is the one
        /// GetInputManager returns.
        /// </summary>
        public DelegatedInputAxis(InputManager im, Func<float> value, Func<float> prevValue) : base()
        {
            if (im == null) throw new ArgumentNullException("im");
            if (value == null) throw new ArgumentNullException("value");
            if (prevValue == null) throw new ArgumentNullException("prevValue");

            _im = im;
            _value = value;
            _prevValue = prevValue;
        }

        protected override InputManager GetInputManager()
        {
            return _im;
        }
    }

    #endregion
}
