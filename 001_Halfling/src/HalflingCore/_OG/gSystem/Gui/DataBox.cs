/*
 * A list box of data buttons that lets callers read the selected values and look up buttons by
 * value instead of handling the buttons directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Gui
{
    public class DataBox<TData> : ListBox<DataButton<TData>>
    {

        /// <summary>
        /// Lazily yields each selected button's data in SelectedChildren order. It is re-evaluated
        /// on each enumeration, so it reflects the selection at that moment.
        /// </summary>
        public IEnumerable<TData> SelectedData
        {
            get
            {
                foreach (var child in SelectedChildren)
                {
                    yield return child.Data;
                }
            }
        }


        public DataBox()
            : this(Box.BoxSettings.Default)
        {

        }
        public DataBox(Box.BoxSettings settings)
            :base(settings)
        {

        }

        /// <summary>
        /// Yields every child whose Data equals the given value, so repeated values give several
        /// results and no match gives an empty sequence.
        /// </summary>
        public IEnumerable<DataButton<TData>> GetChildren(TData data)
        {
            foreach (var child in this)
            {
                if (child.Data.Equals(data))
                {
                    yield return child;
                }
            }
        }
    }
}
