using System;

namespace Halfling
{
    public class ValueChangedEventArgs<TValue> : EventArgs
    {
        /// <summary>
        /// Gets the old value.
        /// </summary>
        public TValue OldValue { get; private set; }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        public TValue NewValue { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueChangedEventArgs{TValue}" /> class.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public ValueChangedEventArgs(TValue oldValue, TValue newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }

    public class CollectionItemEventArgs<TItem> : EventArgs
    {
        /// <summary>
        /// Gets the item.
        /// </summary>
        public TItem Item { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionItemEventArgs{TItem}" /> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public CollectionItemEventArgs(TItem item)
        {
            this.Item = item;
        }
    }

    public class IndexedCollectionItemEventArgs<TItem> : CollectionItemEventArgs<TItem>
    {
        /// <summary>
        /// Gets the index.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexedCollectionItemEventArgs{TItem}" /> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="index">The index.</param>
        public IndexedCollectionItemEventArgs(TItem item, int index)
            : base(item)
        {
            this.Index = index;
        }
    }
}
