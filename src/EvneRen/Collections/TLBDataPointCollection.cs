using System;
using System.Collections;
using System.Runtime;
using System.Runtime.CompilerServices;
using EvneRen.Controls;

namespace EvneRen.Collections
{
    /// <summary>
    /// Represents a collection of TLBDataPoints.
    /// </summary>
    /// <remarks>
    /// Inherits from <see cref="CollectionBase"/> 
    /// and implements <see cref="IEnumerable"/> and <see cref="IList"/>
    /// </remarks>
    public class TLBDataPointCollection : CollectionBase
    {
        #region members

        /// <summary>
        /// The callback delegate for removing item
        /// </summary>
        private CollectionChangeHandler itemRemoved;

        /// <summary>
        /// The callback delegate for inserting item
        /// </summary>
        private CollectionChangeHandler itemInserted;

        /// <summary>
        /// The callback delegate for clearing the collection
        /// </summary>
        private CollectionClearHandler CollectionCleared;
        #endregion

        #region constructors
        /// <summary>
        /// Creates a new instance of the TLBDataPointCollection object.
        /// </summary>
        public TLBDataPointCollection()
        {
        }

        #endregion

        #region methods

        /// <summary>
        /// Gets or sets the TLBDataPoint at the specified index in the collection.
        /// </summary>
        public TLBDataPoint this[int index]
        {
            // Reads that fall outside the list yield null instead of throwing. Callers must treat
            // null as "no point here", since nulls are never stored.
            get
            {
                try
                {
                    return (TLBDataPoint)List[index];
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
            // Setting goes through CollectionBase, so OnValidate rejects null and other types. The
            // inserted and removed callbacks are not raised for a replacement.
            set { List[index] = value; }
        }

        /// <summary>
        /// Adds an item to the collection
        /// </summary>
        /// <param name="item">The TLBDataPoint object to add.</param>
        /// <returns>The position at which the item was inserted.</returns>
        public int Add(TLBDataPoint item)
        {
            // Triggers OnValidate, OnInsert and then OnInsertComplete, so the inserted callback
            // fires before the index is returned.
            int i = List.Add(item);
            return i;
        }

        /// <summary>
        /// Returns the zero-based collection position of the specified item.
        /// </summary>
        /// <returns>
        /// The zero-based collection position of the specified item.
        /// </returns>
        /// <param name="value">TLBDataPoint object to search for.</param>
        public int IndexOf(TLBDataPoint value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Removes the specified TLBDataPoint object from the collection.
        /// </summary>
        /// <param name="value">The TLBDataPoint object to be removed from the collection.</param>
        public void Remove(TLBDataPoint value)
        {
            // CollectionBase throws ArgumentException when the item is not present, and the
            // removed callback then does not fire.
            List.Remove(value);
        }

        /// <summary>
        /// Determins whether item is in the collection or not
        /// </summary>
        /// <param name="value">item which is to be tested for.</param>
        public bool Contains(TLBDataPoint value)
        {
            return List.Contains(value);
        }



        /// <summary>
        /// Performs additional custom processes before validating a value.
        /// </summary>
        /// <param name="value">The object to validate.</param>
        protected override void OnValidate(Object value)
        {
            // Null is rejected here as well as by type, so every stored element is a non-null
            // TLBDataPoint.
            if (value == null || !(value is TLBDataPoint))
                throw new ArgumentException("Only TLBDataPoint objects can be added!", "value");
        }

        /// <summary>
        /// Performs additional custom processes after removing an item from the collection.
        /// </summary>
        /// <param name="index">The zero-based index at which value can be found.</param>
        /// <param name="value">The value of the element to remove from index.</param>
        protected override void OnRemoveComplete(int index, object value)
        {
            // The removed callback runs only after the item has left the list, so the index it
            // receives refers to the old position.
            base.OnRemoveComplete(index, value);
            if (itemRemoved != null)
            {
                itemRemoved(index, value as TLBDataPoint);
            }
        }

        /// <summary>
        /// Performs additional custom processes after inserting an item into the collection.
        /// </summary>
        /// <param name="index">The zero-based index at which to insert value.</param>
        /// <param name="value">The new value of the element at index.</param>
        protected override void OnInsertComplete(int index, object value)
        {
            // Subscribers see the item already stored at the given index.
            base.OnInsertComplete(index, value);
            if (itemInserted != null)
            {
                itemInserted(index, value as TLBDataPoint);
            }
        }


        /// <summary>
        /// Performs additional custom processes before inserting a new element into the collection.
        /// </summary>
        /// <param name="index">The zero-based index at which to insert value.</param>
        /// <param name="value">The new value of the element at index.</param>
        protected override void OnInsert(int index, Object value)
        {
            // This repeats the OnValidate check for insertions. Either check alone is enough to
            // keep the collection typed.
            if (value == null || !(value is TLBDataPoint))
                throw new ArgumentException("Only TLBDataPoint objects can be inserted");
        }

        /// <summary>
        /// Performs additional custom processes when clearing the contents of the collection.
        /// </summary>
        protected override void OnClearComplete()
        {
            // Clear reports nothing per item, so subscribers that track individual points must
            // reset everything on this callback.
            base.OnClearComplete();
            if (CollectionCleared != null)
            {
                CollectionCleared();
            }
        }


        #endregion

        #region events and delegates

        /// <summary>
        /// The delegation used by the <see cref="ItemRemoved"/> and 
        /// <see cref="ItemInserted"/> events.
        /// </summary>
        /// <param name="index">The position of the TLBDataPoint object.</param>
        /// <param name="value">The removed or added TLBDataPoint object.</param>
        public delegate void CollectionChangeHandler(int index, TLBDataPoint value);

    /// <summary>
    /// The delegation used by the <see cref="collectionCleared"/> event.
    /// </summary>
    public delegate void CollectionClearHandler();

    #endregion

    #region events
    /// <summary>
    /// Occurs after an object is removed.
    /// </summary>
    public event CollectionChangeHandler ItemRemoved
    {
        // Synchronized locks on the instance, so adding and removing handlers from different
        // threads cannot lose a subscription.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { this.itemRemoved += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { this.itemRemoved -= value; }
    }

        /// <summary>
        /// Occurs after an object is inserted.
        /// </summary>
        public event CollectionChangeHandler ItemInserted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.itemInserted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.itemInserted -= value; }
        }

        /// <summary>
        /// Occurs after the collection has been cleared.
        /// </summary>
        public event CollectionClearHandler collectionCleared
        {
            // The public event is the lower-case name, and it wraps the upper-case private
            // delegate field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { CollectionCleared += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { CollectionCleared -= value; }
        }

        #endregion
    }
}
