using System;
using System.ComponentModel;

namespace EvneRen.Controls
{
	/// <summary>
	/// A legend used as the title box of a chart area. It has every member of
	/// <see cref="Legend"/>; chart areas and designers tell it apart by its type.
	/// </summary>
	[ToolboxItem(false)]
	public class TitleBox : Legend
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TitleBox"/> class.
		/// </summary>
		public TitleBox()
		{
		}
	}
}
