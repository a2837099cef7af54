/*
 * Shows an enum value as a drop list on an IQuickGui and writes back what the user picks. The
 * generic overloads box the value and pass it to the non-generic core. The core checks the type,
 * gets the names and int64 values cached for that enum type, and takes a single-select path or,
 * for enums marked with FlagsAttribute, a multi-select path. The single path maps the value to a
 * list index and back. The flags path turns the value into a set of checked indices, lets the user
 * toggle them, then applies the added and removed entries as bit changes to the old value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Pooling;

namespace Halfling.Gui.Quick
{
    public static partial class EnumWidgetExtensions
    {
        #region Primary API
        /// <summary>
        /// The typed lookup is wrapped so the core can call it with boxed values. The value is
        /// boxed for the ref object parameter and unboxed back to TEnum after the call.
        /// </summary>
        public static void EnumDropList<TEnum>(this IQuickGui gui,
            ref TEnum selectedEnumValue,
            Func<TEnum, string> nameLookupFunc,
            params IQuickWidgetModifier<DropList>[] modifiers) where TEnum : struct, IConvertible
        {
            // Stays null when no lookup is given, so the core falls back to the names from
            // Enum.GetNames.
            Func<object, string> objNameLookupFunc = null;
            if (nameLookupFunc != null)
            {
                objNameLookupFunc = (val) => nameLookupFunc.Invoke((TEnum)val);
            }
            object wrappedEnumValue = selectedEnumValue;
            EnumDropList(gui, typeof(TEnum), ref wrappedEnumValue, objNameLookupFunc, modifiers);
            selectedEnumValue = (TEnum)wrappedEnumValue;
        }

        public static void EnumDropList<TEnum>(this IQuickGui gui, ref TEnum selectedEnumValue,
            params IQuickWidgetModifier<DropList>[] modifiers) where TEnum : struct, IConvertible
        {
            object wrappedEnumValue = selectedEnumValue;
            EnumDropList(gui, typeof(TEnum), ref wrappedEnumValue, modifiers);
            selectedEnumValue = (TEnum)wrappedEnumValue;
        }

        /// <summary>
        /// Returns the result instead of using ref; it forwards to the ref overload and returns the
        /// local copy, which may have changed.
        /// </summary>
        public static TEnum EnumDropList<TEnum>(this IQuickGui gui,
            TEnum selectedEnumValue,
            Func<TEnum, string> nameLookupFunc,
            params IQuickWidgetModifier<DropList>[] modifiers) where TEnum : struct, IConvertible
        {
            EnumDropList(gui, ref selectedEnumValue, nameLookupFunc, modifiers);
            return selectedEnumValue;
        }

        public static TEnum EnumDropList<TEnum>(this IQuickGui gui, TEnum selectedEnumValue,
            params IQuickWidgetModifier<DropList>[] modifiers) where TEnum : struct, IConvertible
        {
            EnumDropList(gui, ref selectedEnumValue, modifiers);
            return selectedEnumValue;
        }
        #endregion
        #region Non-Generic API

        /// <summary>
        /// Throws for a null type, a null value or a non-enum type before anything is drawn. The
        /// pooled names list is released when the using block ends.
        /// </summary>
        public static void EnumDropList(this IQuickGui gui,
            Type enumType, ref object selectedEnumValue,
            Func<object, string> nameLookupFunc,
            params IQuickWidgetModifier<DropList>[] modifiers)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException(nameof(enumType));
            }
            if (selectedEnumValue == null)
            {
                throw new ArgumentNullException(nameof(selectedEnumValue));
            }
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("The specified type is not an enum type.", nameof(enumType));
            }
            var ei = GetEnumInfo(enumType);
            using (var names = TempList<string>.Alloc())
            {
                if (nameLookupFunc != null)
                {
                    // Each int64 value is converted back to a boxed enum of enumType before the
                    // lookup, so the names stay aligned index for index with ei.Values.
                    foreach (var v in ei.Values)
                    {
                        names.Add(nameLookupFunc.Invoke(Enum.ToObject(enumType, v)));
                    }
                }
                else
                {
                    names.AddRange(ei.Names);
                }

                // Working in int64 lets one path serve every underlying enum type.
                var curValue = Convert.ToInt64(selectedEnumValue);

                long newValue;

                if (ei.IsFlagsEnum)
                {
                    // The flags list gets one caption for the whole combined value: the lookup
                    // result, or ToString such as "Read, Write".
                    newValue = FlagsEnumDropList(gui, ei, curValue, names,
                        nameLookupFunc != null ? nameLookupFunc.Invoke(selectedEnumValue) : selectedEnumValue.ToString(),
                        modifiers);
                }
                else
                {
                    newValue = SingleEnumDropList(gui, ei, curValue, names, modifiers);
                }

                // Converts the int64 back to a boxed value of enumType so the caller's cast to
                // TEnum succeeds.
                selectedEnumValue = Enum.ToObject(enumType, newValue);
            }
        }

        public static void EnumDropList(this IQuickGui gui,
            Type enumType, ref object selectedEnumValue,
            params IQuickWidgetModifier<DropList>[] modifiers)
        {
            // A null lookup means the display names come from Enum.GetNames.
            EnumDropList(gui, enumType, ref selectedEnumValue, null, modifiers);
        }

        public static object EnumDropList(this IQuickGui gui,
            Type enumType, object selectedEnumValue,
            Func<object, string> nameLookupFunc,
            params IQuickWidgetModifier<DropList>[] modifiers)
        {
            EnumDropList(gui, enumType, ref selectedEnumValue, nameLookupFunc, modifiers);
            return selectedEnumValue;
        }

        public static object EnumDropList(this IQuickGui gui,
            Type enumType, object selectedEnumValue,
            params IQuickWidgetModifier<DropList>[] modifiers)
        {
            EnumDropList(gui, enumType, ref selectedEnumValue, null, modifiers);
            return selectedEnumValue;
        }

        #endregion
        #region Helper Methods And Caching

        private static long SingleEnumDropList(IQuickGui gui, EnumInfo ei, long curValue,
            List<string> names,
            IQuickWidgetModifier<DropList>[] modifiers)
        {
            // Array.IndexOf returns the first match, so for aliased values the first entry in
            // ei.Values is highlighted. A value not declared in the enum gives -1, and if the list
            // still reports a negative index, that value is kept.
            var selectedIndex = Array.IndexOf(ei.Values, curValue);

            gui.DropList(names, ref selectedIndex, modifiers);

            if (selectedIndex < 0)
            {
                // They didn't select anything; Keep the currently-selected value.
                return curValue;
            }
            else
            {
                return ei.Values[selectedIndex];
            }
        }

        private static long FlagsEnumDropList(IQuickGui gui, EnumInfo ei, long curValue,
            List<string> names, string curValueText,
            IQuickWidgetModifier<DropList>[] modifiers)
        {
            using (var selectedIndices = TempHashSet<int>.Alloc())
            using (var selectedIndicesCopy = TempHashSet<int>.Alloc())
            {
                // Construct set of selected indices, and a copy of selected indices for comparison after the drop list is closed
                AddSelectionsToSet(ei, curValue, selectedIndices);
                // The snapshot holds the selection from before the list is shown, so changes the
                // list makes to selectedIndices can be found afterwards.
                foreach (var i in selectedIndices)
                {
                    selectedIndicesCopy.Add(i);
                }
                
                gui.MultiDropList(curValueText, ToggleButton.Style.Check, names, selectedIndices, modifiers);

                // Starting from curValue keeps any bits that match no listed entry.
                var newValue = curValue;

                // Find added flags
                foreach (var i in GetAddedIndices(selectedIndicesCopy, selectedIndices))
                {
                    // Example with None=0, Read=1, Write=2, Exec=4 and curValue=3: checking Exec
                    // gives 3|4=7. Unchecking Write then gives 7&~2=5.
                    var flagValue = ei.Values[i];
                    if (flagValue == 0)
                    {
                        // If it is zero, just make the value zero too.
                        // A zero value is flag-specific, and is typically a valid value based on the flags, so don't 
                        // skip it like other typical ORd flags.
                        newValue = 0;
                    }
                    else
                    {
                        newValue |= flagValue;
                    }
                }


                // Find removed flags
                foreach (var i in GetRemovedIndices(selectedIndicesCopy, selectedIndices))
                {
                    var flagValue = ei.Values[i];
                    // Every bit of the entry is cleared, so unchecking a composite such as
                    // ReadWrite=3 from 7 gives 4, even if Read and Write remain checked.
                    newValue &= ~flagValue;
                }

                return newValue;
            }
        }

        /// <summary>
        /// A zero-valued entry counts as selected only when curValue is zero. A composite entry is
        /// selected only when all of its bits are present, so ReadWrite=3 is checked for 3 or 7 but
        /// not for 1.
        /// </summary>
        private static void AddSelectionsToSet(EnumInfo ei, long curValue, HashSet<int> selectedIndices)
        {
            for (int i = 0; i < ei.Values.Length; i++)
            {
                var flagValue = ei.Values[i];
                if (flagValue == 0)
                {
                    // The value has no bits set, so only select it if the value is also zero.
                    if (curValue == 0)
                    {
                        selectedIndices.Add(i);
                    }
                }
                else if ((curValue & flagValue) == flagValue)
                {
                    selectedIndices.Add(i);
                }
            }
        }

        /// <summary>
        /// Lazily yields indices that are in the new set but not in the old one. It walks only the
        /// new set, so the cost follows the new selection size.
        /// </summary>
        private static IEnumerable<int> GetAddedIndices(HashSet<int> oldSelectedIndices, HashSet<int> newSelectedIndices)
        {
            foreach (var newSelectedIndex in newSelectedIndices)
            {
                if (!oldSelectedIndices.Contains(newSelectedIndex))
                {
                    yield return newSelectedIndex;
                }
            }
        }

        private static IEnumerable<int> GetRemovedIndices(HashSet<int> oldSelectedIndices, HashSet<int> newSelectedIndices)
        {
            // Swapping the arguments yields the indices that were in the old set and are missing
            // from the new one.
            return GetAddedIndices(newSelectedIndices, oldSelectedIndices); // Yes, this is right.
        }

        /// <summary>
        /// Per-type metadata shared by all calls and threads. Entries are built on first use,
        /// guarded by the lock in GetEnumInfo, and are never removed.
        /// </summary>
        private readonly static Dictionary<Type, EnumInfo> _enumInfos = new Dictionary<Type, EnumInfo>();
        private partial class EnumInfo
        {
            /// <summary>
            /// Enum.GetNames and Enum.GetValues return their entries in the same order, sorted by
            /// underlying value, so Names[i] describes Values[i]. The dropdown indices depend on
            /// this.
            /// </summary>
            public EnumInfo(Type enumType)
            {
                IsFlagsEnum = Attribute.IsDefined(enumType, typeof(FlagsAttribute));

                Names = Enum.GetNames(enumType);
                
                var vals = Enum.GetValues(enumType);
                Values = new long[vals.Length];
                for (int i=0; i<Values.Length; i++)
                {
                    // Widening to int64 gives all underlying types one value space for the index
                    // lookups and bit operations.
                    Values[i] = Convert.ToInt64(vals.GetValue(i));
                }
            }
        }

        private static EnumInfo GetEnumInfo(Type enumType)
        {
            // Lookup and insert happen under one lock, so two threads cannot both try to Add the
            // same type; Dictionary.Add throws on a duplicate key.
            lock (_enumInfos)
            {
                if (!_enumInfos.TryGetValue(enumType, out var ei))
                {
                    _enumInfos.Add(enumType, ei = new EnumInfo(enumType));
                }
                return ei;
            }
        }

        #endregion
    }
}
