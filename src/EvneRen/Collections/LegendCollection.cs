using System;
using System.Collections;
using System.Runtime.CompilerServices;
using EvneRen.Controls;

namespace EvneRen.Collections
{
	/// <summary>
	/// A collection of <see cref="Legend"/> objects that belong to a chart control.
	/// </summary>
	public class LegendCollection : System.Collections.CollectionBase
	{
		#region Handlers and Events
		/// <summary>
		/// A collection change handler
		/// </summary>
		public delegate void CollectionChangeHandler(int index, Legend value);

		private EvneRen.Controls.ChartControl _Container;
		private CollectionChangeHandler _ItemRemoved;
		private CollectionChangeHandler _ItemInserted;

		/// <summary>
		/// Fires when removing items
		/// </summary>
		public event CollectionChangeHandler ItemRemoved
		{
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

		#endregion

		/// <summary>
		/// Initializes a new instance of <see cref="LegendCollection"/> class.
		/// </summary>
		/// <param name="parent">The chart control that owns the collection.</param>
		public LegendCollection(EvneRen.Controls.ChartControl parent)
		{
			_Container = parent;
		}

		/// <summary>
		/// Gets items; an index outside the collection gives null.
		/// </summary>
		public Legend this[int index]
		{
			get
			{
				if (index < 0 || index >= List.Count)
					return null;
				return (Legend)List[index];
			}
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The item to add.</param>
		/// <returns>The index of the added item.</returns>
		public int Add(Legend item)
		{
			return List.Add(item);
		}

		/// <summary>
		/// Removes the specified item; one not in the collection is ignored.
		/// </summary>
		public void Remove(Legend value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// Rejects null and items of another type.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if (value == null || !(value is Legend))
			{
				throw new ArgumentException("The value must be a Legend.", "value");
			}
		}

		/// <summary>
		/// Raises <see cref="ItemRemoved"/> after an item has been removed.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);
			if (_ItemRemoved != null)
			{
				_ItemRemoved(index, value as Legend);
			}
		}

		/// <summary>
		/// Attaches the inserted item to the owner and raises <see cref="ItemInserted"/>.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			// Nothing else attaches the item to the owner, so the collection does it before
			// listeners run.
			((Legend)value).Parent = _Container;
			if (_ItemInserted != null)
			{
				_ItemInserted(index, value as Legend);
			}
		}
	}
}
