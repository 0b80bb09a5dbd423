/*
 * Keeps an ordered list of LineDataPoint items on top of CollectionBase and reports changes
 * through three events. Adds, index assignments and removals go through the base List wrapper,
 * which calls OnValidate and the OnInsert, OnRemove and OnClear hooks. As a result, null or
 * wrongly typed items are rejected, and subscribers hear of each insertion, removal and clear only
 * after it succeeds. Sort works on InnerList directly, so it reorders items without raising any
 * event.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using EvneRen.Controls;

namespace EvneRen.Collections {
    public class LineDataPointCollection : CollectionBase {
        public LineDataPointCollection() {
        }
        public LineDataPoint this[int index] {
            get {
                // Reading an index outside 0 to Count-1 yields null rather than throwing; the
                // setter has no such guard and still throws.
                try {
                    return ((LineDataPoint)(List[index]));
                } catch (ArgumentOutOfRangeException) {
                    return null;
                }
            }
            set {
                // Assignment goes through OnValidate, so null is rejected, but replacing an item
                // raises neither ItemInserted nor ItemRemoved.
                List[index] = value;
            }
        }
        public int Add(LineDataPoint item) {
            // Returns the position the item landed at, which is Count before the call, and
            // ItemInserted fires with that same index.
            int index = List.Add(item);
            return index;
        }
        public int IndexOf(LineDataPoint value) {
            return List.IndexOf(value);
        }
        public void Remove(LineDataPoint value) {
            // CollectionBase validates first, so null throws ArgumentException, and a point not in
            // the list also throws; when found, the first equal item is removed and ItemRemoved
            // fires.
            List.Remove(value);
        }
        public bool Contains(LineDataPoint value) {
            return List.Contains(value);
        }
        public void Sort(IComparer comparer) {
            // Bypasses the List wrapper, so no validation hook or event runs and listeners are not
            // told that positions changed.
            InnerList.Sort(comparer);
        }
        protected override void OnValidate(object value) {
            if ((value == null) || !(value is LineDataPoint)) {
                throw new ArgumentException("value must be of type LineData.", "value");
            }
        }
        public delegate void CollectionChangeHandler(int index, LineDataPoint value);
        public delegate void CollectionClearHandler();
        private CollectionChangeHandler CollectionChangeEvent;
        private CollectionChangeHandler CollectionInsertEvent;
        private CollectionClearHandler CollectionClearEvent;
        public event CollectionChangeHandler ItemRemoved {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // on one collection do not lose handlers.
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
        protected override void OnClearComplete() {
            base.OnClearComplete();
            // Clear raises only this event, not ItemRemoved for each item it drops.
            if (this.CollectionClearEvent != null) {
                this.CollectionClearEvent();
            }
        }
        protected override void OnRemoveComplete(int index, object value) {
            base.OnRemoveComplete(index, value);
            if (this.CollectionChangeEvent != null) {
                this.CollectionChangeEvent(index, value as LineDataPoint);
            }
        }
        protected override void OnInsertComplete(int index, object value) {
            base.OnInsertComplete(index, value);
            if (this.CollectionInsertEvent != null) {
                this.CollectionInsertEvent(index, value as LineDataPoint);
            }
        }
        protected override void OnInsert(int index, object value) {
            if (value == null || !(value is LineDataPoint)) {
                throw new ArgumentException("Value must be of type StockDataPoint");
            }
        }
    }
}
