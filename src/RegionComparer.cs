using System;
using System.Collections;

namespace EvneRen.Controls
{
	/// <summary>
	/// Orders chart areas, legends and annotations by ZOrder, lowest first. The chart control draws
	/// the sorted list from the end, so the element sorted first is drawn last and lies on top.
	/// </summary>
	internal class RegionComparer : IComparer
	{
		/// <summary>
		/// Compares the ZOrder of two chart elements.
		/// </summary>
		public int Compare(object x, object y)
		{
			return ((ChartElement)x).ZOrder.CompareTo(((ChartElement)y).ZOrder);
		}
	}
}
