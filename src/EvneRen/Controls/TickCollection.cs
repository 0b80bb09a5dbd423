using System;
using System.Collections;

namespace EvneRen.Controls
{
	/// <summary>
	/// The ticks of one axis. Each tick added is attached to the axis and handed to the registered
	/// TickRequestHandler, which gives it its settings.
	/// </summary>
	internal class TickCollection : CollectionBase
	{
		/// <summary>
		/// Represents a method that prepares a tick just added at the given index.
		/// </summary>
		public delegate void TickRequestHandler(int index, TickMarker tick);

		private Axis axis;
		private TickRequestHandler itemsHandler;

		/// <summary>
		/// Creates an empty collection for the ticks of the given axis.
		/// </summary>
		public TickCollection(Axis axis)
		{
			this.axis = axis;
		}

		/// <summary>
		/// Gets the tick at the index, or null when the index is out of range.
		/// </summary>
		public TickMarker this[int index]
		{
			get
			{
				if (index < 0 || index >= List.Count)
				{
					return null;
				}
				return (TickMarker)List[index];
			}
		}

		/// <summary>
		/// Registers a handler called for every tick added.
		/// </summary>
		public void AddItemsHandler(TickRequestHandler handler)
		{
			this.itemsHandler += handler;
		}

		/// <summary>
		/// Adds the tick, attaches it to the axis of the collection and calls the registered
		/// handlers for it.
		/// </summary>
		public int Add(TickMarker tick)
		{
			tick.ParentAxis = this.axis;
			int index = List.Add(tick);
			if (this.itemsHandler != null)
			{
				this.itemsHandler(index, tick);
			}
			return index;
		}
	}
}
