using System;
using System.Collections;
using System.ComponentModel;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// A collection that reports every change. Subclasses work on InnerList; each add, insert,
	/// replace or remove made through it calls OnChanging before the change (where a subclass can
	/// check or refuse it) and OnChanged after it, which raises CollectionChanged. Once made
	/// read-only, every change throws.
	/// </summary>
	[Serializable]
	internal abstract class WithEventsCollection : ICollection
	{
		private readonly ObservedList _list;
		private bool _isReadOnly;
		[NonSerialized]
		private ChangeHandler _collectionChanged;

		/// <summary>
		/// Creates an empty collection.
		/// </summary>
		protected WithEventsCollection()
		{
			_list = new ObservedList(this);
		}

		/// <summary>
		/// The list that holds the items; changes made through it are reported.
		/// </summary>
		protected IList InnerList
		{
			get { return _list; }
		}

		/// <summary>
		/// Raised after an item was added, replaced or removed.
		/// </summary>
		public event ChangeHandler CollectionChanged
		{
			add
			{
				lock(this)
				{
					_collectionChanged += value;
				}
			}
			remove
			{
				lock(this)
				{
					_collectionChanged -= value;
				}
			}
		}

		/// <summary>
		/// The number of items.
		/// </summary>
		public int Count
		{
			get { return _list.Count; }
		}

		/// <summary>
		/// Makes the collection read-only.
		/// </summary>
		public void MakeReadOnly()
		{
			_isReadOnly = true;
		}

		/// <summary>
		/// Removes every item, reporting each removal.
		/// </summary>
		public void Clear()
		{
			_list.Clear();
		}

		/// <summary>
		/// Called before a change; throws when the collection is read-only.
		/// </summary>
		protected virtual void OnChanging(ItemChangedEventArgs e)
		{
			if(_isReadOnly)
				throw new SecureLicenseException(Strings.CannotModifyReadOnlyObject);
		}

		/// <summary>
		/// Called after a change; raises CollectionChanged.
		/// </summary>
		protected virtual void OnChanged(ItemChangedEventArgs e)
		{
			ChangeHandler handler = _collectionChanged;
			if(handler != null) handler(this, e);
		}

#region ICollection
		/// <summary>
		/// Enumerates the items.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		void ICollection.CopyTo(Array array, int index)
		{
			_list.CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}
#endregion

		#region ObservedList
		/// <summary>
		/// The list behind InnerList: an ArrayList whose changes go through the owner's OnChanging
		/// and OnChanged.
		/// </summary>
		[Serializable]
		private sealed class ObservedList : IList
		{
			private readonly WithEventsCollection _owner;
			private readonly ArrayList _items = new ArrayList();

			public ObservedList(WithEventsCollection owner)
			{
				_owner = owner;
			}

			public object this[int index]
			{
				get { return _items[index]; }
				set
				{
					object old = _items[index];
					if(old == value) return;
					_owner.OnChanging(new ItemChangedEventArgs(CollectionChangeAction.Add, value));
					_items[index] = value;
					_owner.OnChanged(new ItemChangedEventArgs(CollectionChangeAction.Remove, old));
					_owner.OnChanged(new ItemChangedEventArgs(CollectionChangeAction.Add, value));
				}
			}

			public int Add(object value)
			{
				_owner.OnChanging(new ItemChangedEventArgs(CollectionChangeAction.Add, value));
				int index = _items.Add(value);
				_owner.OnChanged(new ItemChangedEventArgs(CollectionChangeAction.Add, value));
				return index;
			}

			public void Insert(int index, object value)
			{
				_owner.OnChanging(new ItemChangedEventArgs(CollectionChangeAction.Add, value));
				_items.Insert(index, value);
				_owner.OnChanged(new ItemChangedEventArgs(CollectionChangeAction.Add, value));
			}

			public void Remove(object value)
			{
				int index = _items.IndexOf(value);
				if(index >= 0) RemoveAt(index);
			}

			public void RemoveAt(int index)
			{
				object value = _items[index];
				_owner.OnChanging(new ItemChangedEventArgs(CollectionChangeAction.Remove, value));
				_items.RemoveAt(index);
				_owner.OnChanged(new ItemChangedEventArgs(CollectionChangeAction.Remove, value));
			}

			public void Clear()
			{
				for(int index = _items.Count - 1; index >= 0; index--)
					RemoveAt(index);
			}

			public bool Contains(object value)
			{
				return _items.Contains(value);
			}

			public int IndexOf(object value)
			{
				return _items.IndexOf(value);
			}

			public bool IsFixedSize
			{
				get { return false; }
			}

			public bool IsReadOnly
			{
				get { return _owner._isReadOnly; }
			}

			public int Count
			{
				get { return _items.Count; }
			}

			public bool IsSynchronized
			{
				get { return false; }
			}

			public object SyncRoot
			{
				get { return _items.SyncRoot; }
			}

			public void CopyTo(Array array, int index)
			{
				_items.CopyTo(array, index);
			}

			public IEnumerator GetEnumerator()
			{
				return _items.GetEnumerator();
			}
		}
		#endregion
	}
}
