using System;

namespace Halfling.Events
{
  #region Value event args

  /// <summary>
  /// Provides data for generic value changed events.
  /// </summary>
  /// <typeparam name="TValue">The type of the value being modified.</typeparam>
  public partial class ValueChangedEventArgs<TValue> : EventArgs
  {
    public ValueChangedEventArgs(TValue oldValue, TValue newValue)
    {
      OldValue = oldValue;
      NewValue = newValue;
    }
  }

  #endregion

  #region Generic single event args
  
  /// <summary>
  /// Event args for a single item of a given generic type.
  /// </summary>
  /// <typeparam name="TItem">The type of the modified item.</typeparam>
  public partial class CollectionItemEventArgs<TItem> : EventArgs
  {
    public CollectionItemEventArgs(TItem item)
    {
      Item = item;
    }
  }

  /// <summary>
  /// Event args for a collection of the given item type.
  /// </summary>
  /// <typeparam name="TItem">The type of the collection item.</typeparam>
  public partial class IndexedCollectionItemEventArgs<TItem> : CollectionItemEventArgs<TItem>
  {
    public IndexedCollectionItemEventArgs(TItem item, int index) : base(item)
    {
      Index = index;
    }
  }

  #endregion
}
