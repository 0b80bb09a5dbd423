using System;
using System.Collections;

/// <summary>
/// The elements of a chart control kept in z-order: the element with the lowest ZOrder comes
/// first, is hit first by the layout and is drawn on top.
/// </summary>
internal class ElementCollection
{
	private ArrayList mElements;

	/// <summary>
	/// Creates an empty collection.
	/// </summary>
	public ElementCollection()
	{
		mElements = new ArrayList();
	}

	/// <summary>
	/// Gets the number of elements.
	/// </summary>
	public int Count
	{
		get
		{
			return mElements.Count;
		}
	}

	/// <summary>
	/// Gets the element at the given position, or null outside the collection.
	/// </summary>
	public ChartElement this[int index]
	{
		get
		{
			return GetElement(index);
		}
	}

	/// <summary>
	/// Gets the element at the given position, or null outside the collection.
	/// </summary>
	public ChartElement GetElement(int index)
	{
		if (index < 0 || index >= mElements.Count)
			return null;
		return (ChartElement)mElements[index];
	}

	/// <summary>
	/// Adds an element in its z-order place, after the elements with the same or a lower ZOrder.
	/// An element already in the collection is not added twice.
	/// </summary>
	public void AddElement(ChartElement element)
	{
		if (element == null || mElements.Contains(element))
			return;

		int index = 0;
		while (index < mElements.Count && ((ChartElement)mElements[index]).ZOrder <= element.ZOrder)
			index++;
		mElements.Insert(index, element);
	}

	/// <summary>
	/// Removes an element; one not in the collection is ignored.
	/// </summary>
	public void RemoveElement(ChartElement element)
	{
		mElements.Remove(element);
	}

	/// <summary>
	/// Tells whether the element is in the collection.
	/// </summary>
	public bool Contains(ChartElement element)
	{
		return mElements.Contains(element);
	}

	/// <summary>
	/// Puts the elements back in z-order after ZOrder values changed. Elements with equal
	/// ZOrder keep their relative order.
	/// </summary>
	internal void SortByZOrder()
	{
		for (int i = 1; i < mElements.Count; i++)
		{
			ChartElement element = (ChartElement)mElements[i];
			int j = i - 1;
			while (j >= 0 && ((ChartElement)mElements[j]).ZOrder > element.ZOrder)
			{
				mElements[j + 1] = mElements[j];
				j--;
			}
			mElements[j + 1] = element;
		}
	}
}
