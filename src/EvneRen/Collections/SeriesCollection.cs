using System;
using System.Collections;
using System.Runtime.CompilerServices;
using EvneRen.Controls;

namespace EvneRen.Collections
{
  /// <summary>
  /// A collection of <see cref="Series"/> objects that belong to a chart area.
  /// </summary>
  public class SeriesCollection : System.Collections.CollectionBase
  {
    #region Handlers and Events
    /// <summary>
    /// A collection change handler
    /// </summary>
    public delegate void CollectionChangeHandler(int index, Series value);

    /// <summary>
    /// A collection clear handler
    /// </summary>
    public delegate void CollectionClearHandler();

    private ChartArea _Container;
    private CollectionChangeHandler _ItemRemoved;
    private CollectionChangeHandler _ItemInserted;
    private CollectionClearHandler _CollectionCleared;

    /// <summary>
    /// Fires when removing items
    /// </summary>
    public event CollectionChangeHandler ItemRemoved 
    {
      // The accessors lock on the instance, but raising the events below reads the fields without
      // that lock.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _ItemRemoved += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _ItemRemoved -= value;
      }
    }

    /// <summary>
    /// Fires when inserting items
    /// </summary>
    public event CollectionChangeHandler ItemInserted
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _ItemInserted += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _ItemInserted -= value;
      }
    }

    /// <summary>
    /// Fires when clearing the whole collection
    /// </summary>
    public event CollectionClearHandler collectionCleared
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        _CollectionCleared += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        _CollectionCleared -= value;
      }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of <see cref="SeriesCollection"></see> class.
    /// </summary>
    /// <param name="parent">The chart area that owns the collection.</param>
    public SeriesCollection(ChartArea parent)
    {
      // The owner is kept for the scale check in OnInsert; a null parent makes every insert of a
      // series fail with NullReferenceException there.
      _Container = parent;
    }

    /// <summary>
    /// Gets or sets series items.
    /// </summary>
    public Series this[int index] 
    {
      get
      {
        // An index outside 0..Count-1 makes the indexer return null instead of throwing, so
        // callers must check the result for null.
        try
        {
          return (Series) List[index];
        }
        catch(ArgumentOutOfRangeException)
        {
          // item with that index is missing
          return null;
        }
      }
      set
      {
        // Assigning here runs OnValidate but not OnInsert or OnRemove, so neither ItemInserted nor
        // ItemRemoved fires for a replacement.
        List[index] = value;
      }
    }

    /// <summary>
    /// Adds a new series to the collection.
    /// </summary>
    /// <param name="item">A <see cref="Series"/> object.</param>
    /// <returns>The index of the added item.</returns>
    public int Add(Series item)
    {
      int index = List.Add(item);
      return index;
    }

    /// <summary>
    /// Gets the index of the collection element 
    /// that contains a specified <see cref="Series"/> object.
    /// </summary>
    /// <param name="value">A <see cref="Series"/> object.</param>
    /// <returns>An integer index.</returns>
    public int IndexOf(Series value)
    {
      return List.IndexOf(value);
    }

    /// <summary>
    /// Removes a specified <see cref="Series"/> object from the collection.
    /// </summary>
    /// <param name="value">A <see cref="Series"/> object.</param>
    public void Remove(Series value)
    {
      // A series that is not in the list is ignored and raises no ItemRemoved.
      List.Remove(value);
    }

    /// <summary>
    /// Determines whether a specified <see cref="Series"/> object 
    /// is in the collection.
    /// </summary>
    /// <param name="value">A <see cref="Series"/> object.</param>
    /// <returns>True if the value is in the collection; otherwise false.</returns>
    public bool Contains(Series value)
    {
      return List.Contains(value);
    }

    /// <summary>
    /// Validates the value while operating with collection items.
    /// </summary>
    /// <param name="value">The value to validate.</param>
    protected override void OnValidate(Object value)
    {
      // A null or non-Series value is rejected before any add, insert, set or remove touches the
      // list.
      if (value == null || !(value is Series))
      {
        throw new ArgumentException("Неверное значение для коллекции поэлементов", "Элемент!");
      }
    }

    /// <summary>
    /// Called when removing an item.
    /// </summary>
    /// <param name="index">An item index.</param>
    /// <param name="value">An item.</param>
    protected override void OnRemoveComplete(int index, object value)
    {
      // The handler runs after the item has left the list, so the index it gets no longer refers
      // to the removed series.
      base.OnRemoveComplete(index, value);
      if(_ItemRemoved != null)
      {
        _ItemRemoved(index, value as Series);
      }
    }

    /// <summary>
    /// Called after an item has been inserted.
    /// </summary>
    /// <param name="index">Item index.</param>
    /// <param name="value">Item.</param>
    protected override void OnInsertComplete(int index, object value)
    {
      // Listeners are told only after the item is stored, so they can already read it at the given
      // index.
      base.OnInsertComplete(index, value);
      if(_ItemInserted != null)
      {
        _ItemInserted(index, value as Series);
      }
    }

    /// <summary>
    /// Called when inserting item.
    /// </summary>
    /// <param name="index">Item index.</param>
    /// <param name="value">Item.</param>
    protected override void OnInsert(int index, object value)
    {
      // CollectionBase calls OnInsert for Add and insert only, so this scale check gates new
      // items; the indexer setter goes through OnSet, which runs the same scale check for a
      // replaced series.
      if (value == null || !(value is Series) || !_Container.CanStoreSeries(value as Series))
      {
        throw new System.ArgumentException(
          "Неверное значение для коллекции поэлементов! Вы пытаетесь добавить серию данных со значениями, не совпадающими со значениями координатной шкалы.");
      }
    }

    /// <summary>
    /// Called when replacing an item.
    /// </summary>
    /// <param name="index">Item index.</param>
    /// <param name="oldValue">Item being replaced.</param>
    /// <param name="newValue">New item.</param>
    protected override void OnSet(int index, object oldValue, object newValue)
    {
      OnInsert(index, newValue);
    }

    /// <summary>
    /// Called after the collection has been cleared.
    /// </summary>
    protected override void OnClearComplete()
    {
      // Clear raises only this event; ItemRemoved is not raised for each series that was dropped.
      base.OnClearComplete();
      if(_CollectionCleared != null)
      {
        _CollectionCleared();
      }
    }
  }
}
