using System;
using System.Collections;
using EvneRen.Controls;

namespace EvneRen.Collections
{
	/// <summary>
	/// A collection of <see cref="LegendEntry"/> objects shown by a legend.
	/// </summary>
	public class LegendEntryCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Initializes a new, empty instance of <see cref="LegendEntryCollection"/> class.
		/// </summary>
		public LegendEntryCollection()
		{
		}

		/// <summary>
		/// Gets entries; an index outside the collection gives null.
		/// </summary>
		public LegendEntry this[int index]
		{
			get
			{
				if (index < 0 || index >= List.Count)
					return null;
				return (LegendEntry)List[index];
			}
		}

		/// <summary>
		/// Adds an entry to the collection.
		/// </summary>
		/// <param name="item">The entry to add.</param>
		/// <returns>The index of the added entry.</returns>
		public int Add(LegendEntry item)
		{
			return List.Add(item);
		}

		/// <summary>
		/// Rejects null and values that are not legend entries.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if (value == null || !(value is LegendEntry))
			{
				throw new ArgumentException("The value must be a LegendEntry.", "value");
			}
		}
	}
}
