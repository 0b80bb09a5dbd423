/*
 * Gives TextNode-typed indexing, adding, inserting, removing and searching over the base
 * collection's InnerList.
 */
using System;
using System.Collections;

internal sealed class TextNodeCollection : DeployLX.Licensing.v3.WithEventsCollection
{
	public TextNodeCollection()
	{
	}

	public TextNode this[int index]
	{
		get
		{
			// An element that is not a TextNode comes back as null rather than throwing.
			return this.InnerList[index] as TextNode;
		}

		set
		{
			this.InnerList[index] = value;
		}
	}

	public int Add(TextNode item)
	{
		// Returns the index at which the item was placed.
		return this.InnerList.Add(item);
	}

	public void AddRange(TextNode[] items)
	{
		// A null argument is ignored, but null entries inside it are added as they are.
		if (items == null)
			return;
		foreach (TextNode item in items)
			this.Add(item);
	}

	public void AddRange(TextNodeCollection items)
	{
		if (items == null)
			return;
		foreach (TextNode item in (System.Collections.IEnumerable) items)
			this.Add(item);
	}

	public void Insert(int index, TextNode item)
	{
		this.InnerList.Insert(index, item);
	}

	public void Remove(TextNode item)
	{
		this.InnerList.Remove(item);
	}

	public void CopyTo(TextNode[] array, int index)
	{
		this.InnerList.CopyTo(array, index);
	}

	public int IndexOf(TextNode item)
	{
		// Returns -1 when the item is absent.
		return this.InnerList.IndexOf(item);
	}

	public bool Contains(TextNode item)
	{
		return this.InnerList.Contains(item);
	}
}
