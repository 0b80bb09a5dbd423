using System;
using System.Collections;

namespace EvneRen.Collections
{
	/// <summary>
	/// A strongly typed collection of <see cref="EvneRen.Controls.Marker"/> objects.
	/// </summary>
	public class MarkerCollection: CollectionBase
	{
        /// <summary>
        /// Represents a delegate for method that handle any changes 
        /// to the the strongly typed collection of markers.
        /// </summary>
        public delegate void CollectionChangeHandler(int index, EvneRen.Controls.Marker value);
        /// <summary>
        /// Raised after removal, so index is the slot the item used to occupy.
        /// </summary>
        CollectionChangeHandler handlerRemoved;
        CollectionChangeHandler handlerInserted;

        /// <summary>Creates new instance of the MarkerCollection class.</summary>
        public MarkerCollection()
		{
		}

		/// <summary>
		/// Gets or sets an object at the specified index.
		/// </summary>
		public EvneRen.Controls.Marker this[int index]
		{
			get
			{
				try
				{
					// An index out of range gives null instead of an exception. The setter still
					// throws for a bad index.
					return (EvneRen.Controls.Marker)List[index];
				}
				catch(System.ArgumentOutOfRangeException)
				{
					return null;
				}
			}
			set {List[index]=value;}
		}

		/// <summary>
		/// Add new marker to the collection.
		/// </summary>
		public int Add(EvneRen.Controls.Marker item)
		{
			int i=List.Add(item);
			return i;
		}
		/// <summary>
		/// Gets the index in the collection of the specified object.
		/// </summary>
		public int IndexOf(EvneRen.Controls.Marker value)
		{
			return List.IndexOf(value);
		}
		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		public void Remove(EvneRen.Controls.Marker value)
		{
			List.Remove(value);
		}
		/// <summary>
		/// Determines whether the collection contains a specific object.
		/// </summary>
		public bool Contains(EvneRen.Controls.Marker value)
		{
			return List.Contains(value);
		}

        /// <summary>
        /// Performs additional custom processes when 
        /// validating a value.
        /// </summary>
		protected override void OnValidate(Object value)
		{
			// Runs on insert and set, so null and non-Marker values never enter the list through
			// IList either.
			if(value==null || !(value is EvneRen.Controls.Marker))
			{
				throw new ArgumentException("Value must be Marker.","value");
			}
		}
        /// <summary>
        /// Performs additional custom processes after 
        /// removing a value from the collection.
        /// </summary>
		protected override void OnRemoveComplete(int index,object value)
		{
			// Handlers run after the list has changed, so they already see the new contents.
			base.OnRemoveComplete(index,value);
			if(this.handlerRemoved!=null)
			{
				this.handlerRemoved(index,value as EvneRen.Controls.Marker);
			}
		}
        /// <summary>
        /// Performs additional custom processes after 
        /// inserting a value in the collection.
        /// </summary>
		protected override void OnInsertComplete(int index,object value)
		{
			base.OnInsertComplete(index,value);
			if(this.handlerInserted!=null)
			{
				this.handlerInserted(index,value as EvneRen.Controls.Marker);
			}
		}
        /// <summary>
        /// Represents the event that occers after the collection 
        /// of markers was changed (item removed).
        /// </summary>
        public event CollectionChangeHandler ItemRemoved
		{
			add{this.handlerRemoved+=value;}
			remove{this.handlerRemoved-=value;}
		}
        /// <summary>
        /// Represents the event that occers after the collection 
        /// of markers was changed (item inserted).
        /// </summary>
        public event CollectionChangeHandler ItemInserted
		{
			add{this.handlerInserted+=value;}
			remove{this.handlerInserted-=value;}
		}
	}
}
