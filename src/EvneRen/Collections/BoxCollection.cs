using System;
using System.Collections;

using EvneRen.Controls;

namespace EvneRen.Collections
{
	/// <summary>
	/// A strongly typed collection of <see cref="EvneRen.Controls.PfBox"/> objects.
	/// </summary>
	public class BoxCollection: CollectionBase
	{
        /// <summary>
        /// Represents a delegate for method that handle any changes 
        /// to the the strongly typed collection of boxes.
        /// </summary>
        public delegate void CollectionChangeHandler(int index, EvneRen.Controls.PfBox value);
        /// <summary>
        /// Raised after removal, so index is the slot the box used to occupy.
        /// </summary>
        CollectionChangeHandler handlerRemoved;
        CollectionChangeHandler handlerInserted;

        /// <summary>Creates new instance of the BoxCollection class.</summary>
        public BoxCollection()
		{
		}

		/// <summary>
		/// Gets or sets an object at the specified index.
		/// </summary>
		public EvneRen.Controls.PfBox this[int index]
		{
			get
			{
				try
				{
					// An index out of range gives null instead of an exception. The setter still
					// throws for a bad index.
					return (EvneRen.Controls.PfBox)List[index];
				}
				catch(System.ArgumentOutOfRangeException)
				{
					return null;
				}
			}
			set {List[index]=value;}
		}

		/// <summary>
		/// Add a new box to the collection.
		/// </summary>
		public int Add(EvneRen.Controls.PfBox item)
		{
			int i=List.Add(item);
			return i;
		}
		/// <summary>
		/// Add new range of boxes.
		/// </summary>
		public void AddRange(EvneRen.Controls.PfBox[] items)
		{
			// Boxes are added one at a time, so ItemInserted fires for each one. A null element
			// throws partway through, leaving the earlier boxes already added.
			foreach(EvneRen.Controls.PfBox b in items)
			{
				this.Add(b);
			}
		}
		/// <summary>
		/// Gets the index in the collection of the specified object.
		/// </summary>
		public int IndexOf(EvneRen.Controls.PfBox value)
		{
			return List.IndexOf(value);
		}
		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		public void Remove(EvneRen.Controls.PfBox value)
		{
			List.Remove(value);
		}
		/// <summary>
		/// Determines whether the collection contains a specific object.
		/// </summary>
		public bool Contains(EvneRen.Controls.PfBox value)
		{
			return List.Contains(value);
		}

        /// <summary>
        /// Performs additional custom processes when 
        /// validating a value.
        /// </summary>
        protected override void OnValidate(Object value)
		{
			// Runs on insert and set, so null and non-PfBox values never enter the list through
			// IList either.
			if(value == null || !(value is EvneRen.Controls.PfBox))
			{
				throw new ArgumentException("Value must be PfBox.", "value");
			}
		}
        /// <summary>
        /// Performs additional custom processes after 
        /// inserting a value in the collection.
        /// </summary>
        protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			EvneRen.Controls.PfBox _textObject=value as EvneRen.Controls.PfBox;
			if(this.handlerInserted!=null)
			{
				this.handlerInserted(index,_textObject);
			}
			
		}
        /// <summary>
        /// Performs additional custom processes after 
        /// removing a value from the collection.
        /// </summary>
        protected override void OnRemoveComplete(int index,object value)
		{
			base.OnRemoveComplete(index,value);
			if(this.handlerRemoved!=null)
			{
				this.handlerRemoved(index,value as EvneRen.Controls.PfBox);
			}
		}
        /// <summary>
        /// Represents the event that occers after the collection 
        /// of boxes was changed (item removed).
        /// </summary>
        public event CollectionChangeHandler ItemRemoved
		{
			add{this.handlerRemoved+=value;}
			remove{this.handlerRemoved-=value;}
		}
        /// <summary>
        /// Represents the event that occers after the collection 
        /// of boxes was changed (item inserted).
        /// </summary>
        public event CollectionChangeHandler ItemInserted
		{
			add{this.handlerInserted+=value;}
			remove{this.handlerInserted-=value;}
		}
	}
}
