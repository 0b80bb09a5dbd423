/*
 * Holds StockDataPoint items in insertion order, with the same validation and change notifications
 * as the line-point collection. CollectionBase routes Add, Insert, Remove, RemoveAt, Clear and
 * index assignment through the overridden hooks. OnValidate and OnInsert reject null or other
 * types before anything is stored. The Complete hooks raise ItemInserted, ItemRemoved or
 * collectionCleared only after the list has changed.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using EvneRen.Controls;

namespace EvneRen.Collections {
    public class StockDataPointCollection : CollectionBase {
        public StockDataPointCollection() {
        }
        public StockDataPoint this[int index] {
            get {
                // An out-of-range index is caught and mapped to null, so callers reading past the
                // end get null instead of an exception.
                try {
                    return ((StockDataPoint)(List[index]));
                } catch (ArgumentOutOfRangeException) {
                    return null;
                }
            }
            set {
                List[index] = value;
            }
        }
        public int Add(StockDataPoint item) {
            // Validates, appends at the end and raises ItemInserted with the new index, for
            // example 3 when three points were already stored.
            int index = List.Add(item);
            return index;
        }
        public int IndexOf(StockDataPoint value) {
            return List.IndexOf(value);
        }
        public void Remove(StockDataPoint value) {
            // Removing null, or a point that is not in the list, throws ArgumentException from
            // CollectionBase.
            List.Remove(value);
        }
        public bool Contains(StockDataPoint value) {
            // Contains and IndexOf skip OnValidate, so passing null just returns false or -1.
            return List.Contains(value);
        }
        public void Sort(IComparer comparer) {
            // The comparer receives StockDataPoint objects; because InnerList is used, sorting
            // fires no event.
            InnerList.Sort(comparer);
        }
        protected override void OnValidate(object value) {
            if ((value == null) || !(value is StockDataPoint)) {
                throw new ArgumentException("value must be of type StockDataPoint.", "value");
            }
        }
        public delegate void CollectionChangeHandler(int index, StockDataPoint value);
        public delegate void CollectionClearHandler();
        private CollectionChangeHandler CollectionChangeEvent;
        private CollectionChangeHandler CollectionInsertEvent;
        private CollectionClearHandler CollectionClearEvent;
        public event CollectionChangeHandler ItemRemoved {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.CollectionChangeEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.CollectionChangeEvent -= value;
            }
        }
        public event CollectionChangeHandler ItemInserted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.CollectionInsertEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.CollectionInsertEvent -= value;
            }
        }
        public event CollectionClearHandler collectionCleared {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                CollectionClearEvent = ((CollectionClearHandler)System.Delegate.Combine(CollectionClearEvent, value));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                CollectionClearEvent = ((CollectionClearHandler)System.Delegate.Remove(CollectionClearEvent, value));
            }
        }
        protected override void OnRemoveComplete(int index, object value) {
            base.OnRemoveComplete(index, value);
            if (this.CollectionChangeEvent != null) {
                // The index is where the point sat before removal; the items after it have already
                // shifted down by one.
                this.CollectionChangeEvent(index, value as StockDataPoint);
            }
        }
        protected override void OnInsertComplete(int index, object value) {
            base.OnInsertComplete(index, value);
            if (this.CollectionInsertEvent != null) {
                this.CollectionInsertEvent(index, value as StockDataPoint);
            }
        }
        protected override void OnInsert(int index, object value) {
            if (value == null || !(value is StockDataPoint)) {
                throw new ArgumentException("Value must be of type StockDataPoint");
            }
        }
        protected override void OnClearComplete() {
            base.OnClearComplete();
            if (this.CollectionClearEvent != null) {
                this.CollectionClearEvent();
            }
        }
    }
}
