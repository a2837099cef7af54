/*
 * Draws a drop-down for picking an enum value in the quick GUI and writes the choice back, either
 * through a ref argument or as a return value. The generic overloads box the value and forward to
 * the Type-based overload. That overload checks its arguments, gets the cached names and values,
 * and builds the display list. It then takes a single-select path, or a multi-select path for
 * enums marked with FlagsAttribute. Enum metadata is built once per type and kept in a static
 * dictionary that is read and filled under a lock.
 */
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Pooling;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Gui.Quick
{
    /// <summary>
    /// Extension methods for a <see cref="IQuickGui"/> of an enum field widget that requires helper logic.
    /// This comprises things that would normally require class scoped data (state) in between calls, namely choosing from an <see cref="Enum"/>.
    /// </summary>
    public static partial class EnumWidgetExtensions
    {
        #region EnumDropList Overloads

        public static void EnumDropList<TEnum>(this IQuickGui gui, ref TEnum selectedEnumValue, Func<TEnum, string> nameLookupFunc, params IQuickWidgetModifier<DropList>[] modifiers)
            where TEnum : struct, IConvertible
        {
            // Adapts the typed name lookup to the object-based overload. A null lookup stays null,
            // so the declared enum names are shown instead.
            var lookup = nameLookupFunc != null ? (Func<object, string>)(v => nameLookupFunc((TEnum)v)) : null;
            var val = (object)selectedEnumValue;
            EnumDropList(gui, typeof(TEnum), ref val, lookup, modifiers);
            selectedEnumValue = (TEnum)val;
        }

        public static void EnumDropList<TEnum>(this IQuickGui gui, ref TEnum selectedEnumValue, params IQuickWidgetModifier<DropList>[] modifiers)
            where TEnum : struct, IConvertible
        {
            var val = (object)selectedEnumValue;
            EnumDropList(gui, typeof(TEnum), ref val, modifiers);
            selectedEnumValue = (TEnum)val;
        }

        public static TEnum EnumDropList<TEnum>(this IQuickGui gui, TEnum selectedEnumValue, Func<TEnum, string> nameLookupFunc, params IQuickWidgetModifier<DropList>[] modifiers)
            where TEnum : struct, IConvertible
        {
            EnumDropList(gui, ref selectedEnumValue, nameLookupFunc, modifiers);
            return selectedEnumValue;
        }

        public static TEnum EnumDropList<TEnum>(this IQuickGui gui, TEnum selectedEnumValue, params IQuickWidgetModifier<DropList>[] modifiers)
            where TEnum : struct, IConvertible
        {
            EnumDropList(gui, ref selectedEnumValue, modifiers);
            return selectedEnumValue;
        }

        public static void EnumDropList(this IQuickGui gui, Type enumType, ref object selectedEnumValue, Func<object, string> nameLookupFunc, params IQuickWidgetModifier<DropList>[] modifiers)
        {
            if (enumType == null)
                throw new ArgumentNullException(nameof(enumType));
            if (selectedEnumValue == null)
                throw new ArgumentNullException(nameof(selectedEnumValue));
            if (!enumType.IsEnum)
                throw new ArgumentException("The specified type is not an enum type.", nameof(enumType));

            var ei = GetEnumInfo(enumType);
            // The names are added in the same order as ei.Values. This is what lets a drop-down
            // index map straight back to a numeric value.
            using (var names = TempList<string>.Alloc())
            {
                if (nameLookupFunc != null)
                {
                    foreach (var val in ei.Values)
                        names.Add(nameLookupFunc(Enum.ToObject(enumType, val)));
                }
                else
                {
                    names.AddRange(ei.Names);
                }

                // All enum values are handled as long so that one code path covers every
                // underlying integral type. Convert.ToInt64 throws OverflowException for a ulong
                // value above long.MaxValue.
                var curValue = Convert.ToInt64(selectedEnumValue);
                // For flags, the closed drop-down shows the whole current value as one label, such
                // as the combined text from ToString, rather than a single item.
                var newValue = ei.IsFlagsEnum 
                    ? FlagsEnumDropList(gui, ei, curValue, names, nameLookupFunc != null ? nameLookupFunc(selectedEnumValue) : selectedEnumValue.ToString(), modifiers) 
                    : SingleEnumDropList(gui, ei, curValue, names, modifiers);
                selectedEnumValue = Enum.ToObject(enumType, newValue);
            }
        }

        public static void EnumDropList(this IQuickGui gui, Type enumType, ref object selectedEnumValue, params IQuickWidgetModifier<DropList>[] modifiers)
        {
            EnumDropList(gui, enumType, ref selectedEnumValue, null, modifiers);
        }

        public static object EnumDropList(this IQuickGui gui, Type enumType, object selectedEnumValue, Func<object, string> nameLookupFunc, params IQuickWidgetModifier<DropList>[] modifiers)
        {
            EnumDropList(gui, enumType, ref selectedEnumValue, nameLookupFunc, modifiers);
            return selectedEnumValue;
        }

        public static object EnumDropList(this IQuickGui gui, Type enumType, object selectedEnumValue, params IQuickWidgetModifier<DropList>[] modifiers)
        {
            EnumDropList(gui, enumType, ref selectedEnumValue, null, modifiers);
            return selectedEnumValue;
        }

        #endregion

        #region DropList Helpers

        private static long SingleEnumDropList(IQuickGui gui, EnumInfo ei, long curValue, List<string> names, IQuickWidgetModifier<DropList>[] modifiers)
        {
            // IndexOf returns the first match, so aliased names that share a value always select
            // the first of them. A value with no declared name gives -1.
            var selectIndex = Array.IndexOf(ei.Values, curValue);
            gui.DropList(names, ref selectIndex, modifiers);
            // If nothing is selected, the index stays at -1 and the original value is kept, even
            // if it has no declared name. For example, value 7 in an enum declaring only 0 and 1
            // stays 7.
            return selectIndex >= 0 ? ei.Values[selectIndex] : curValue;
        }

        private static long FlagsEnumDropList(IQuickGui gui, EnumInfo ei, long curValue, List<string> names, string curValueText, IQuickWidgetModifier<DropList>[] modifiers)
        {
            using (var oldSelectedIndices = TempHashSet<int>.Alloc())
            using (var newSelectedIndices = TempHashSet<int>.Alloc())
            {
                AddSelectionsToSet(ei, curValue, oldSelectedIndices);

                foreach (var i in oldSelectedIndices)
                    newSelectedIndices.Add(i);

                // The selection change is read back from newSelectedIndices after this call, which
                // is why the old set is kept as a separate copy.
                gui.MultiDropList(curValueText, ToggleButton.Style.Check, names, newSelectedIndices, modifiers);


                // Only the changes are applied to the current value, so bits with no declared name
                // survive.
                var newValue = curValue;
                foreach (var index in GetAddedIndices(oldSelectedIndices, newSelectedIndices))
                {
                    var val = ei.Values[index];
                    // Checking a zero-valued member clears every bit collected so far. Unchecking
                    // one changes nothing, since value & ~0 leaves the value as it was.
                    if (val == 0)
                        newValue = 0;
                    else
                        newValue |= val;
                }

                foreach (var index in GetRemovedIndices(oldSelectedIndices, newSelectedIndices))
                {
                    var val = ei.Values[index];
                    // For example, with A=1, B=2 and a current value of 3, unchecking B gives 3 &
                    // ~2 = 1.
                    newValue &= ~val;
                }

                return newValue;
            }
        }

        /// <summary>
        /// Marks every member whose bits are all set in curValue, so a composite member such as
        /// All=3 is checked when both of its bits are present.
        /// </summary>
        private static void AddSelectionsToSet(EnumInfo ei, long curValue, HashSet<int> selectedIndices)
        {
            for (var valueIndex = 0; valueIndex < ei.Values.Length; valueIndex++)
            {
                var val = ei.Values[valueIndex];
                if (val == 0)
                {
                    // A zero member is checked only when the whole value is 0. A test with & would
                    // otherwise match zero for every value.
                    if (curValue == 0)
                        selectedIndices.Add(valueIndex);
                    continue;
                }

                if ((curValue & val) == val)
                    selectedIndices.Add(valueIndex);
            }
        }

        /// <summary>
        /// This is a lazy iterator. Its callers enumerate it fully inside the using blocks, before
        /// the pooled sets are disposed.
        /// </summary>
        private static IEnumerable<int> GetAddedIndices(HashSet<int> oldSelectedIndices, HashSet<int> newSelectedIndices)
        {
            foreach (var i in newSelectedIndices)
            {
                if (!oldSelectedIndices.Contains(i))
                    yield return i;
            }
        }

        private static IEnumerable<int> GetRemovedIndices(HashSet<int> oldSelectedIndices, HashSet<int> newSelectedIndices)
        {
            // Removed indices are the added ones with the two sets swapped.
            return GetAddedIndices(newSelectedIndices, oldSelectedIndices);
        }

        #endregion

        #region EnumInfo Helpers

        private partial class EnumInfo
        {
            public EnumInfo(Type enumType)
            {
                IsFlagsEnum = Attribute.IsDefined(enumType, typeof(FlagsAttribute));
                // Enum.GetNames and Enum.GetValues return their items in the same order, so
                // Names[i] labels Values[i].
                Names = Enum.GetNames(enumType);
                var srcValues = Enum.GetValues(enumType);
                Values = new long[srcValues.Length];
                for (int i = 0; i < Values.Length; i++)
                    Values[i] = Convert.ToInt64(srcValues.GetValue(i));
            }
        }

        /// <summary>
        /// Builds the metadata for a type the first time it is requested and returns the cached
        /// instance after that. The lock serializes both the check and the insert.
        /// </summary>
        private static EnumInfo GetEnumInfo(Type enumType)
        {
            lock (_enumInfos)
            {
                if (!_enumInfos.TryGetValue(enumType, out var info))
                    _enumInfos.Add(enumType, info = new EnumInfo(enumType));
                return info;
            }
        }

        private static readonly Dictionary<Type, EnumInfo> _enumInfos = new Dictionary<Type, EnumInfo>();

        #endregion
    }
}
