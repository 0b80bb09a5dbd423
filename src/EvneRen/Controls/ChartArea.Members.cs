using System;

namespace EvneRen.Controls
{
	/// <summary>
	/// XML names used by <see cref="ChartArea"/> serialization, and the per-axis undo hook.
	/// </summary>
	public abstract partial class ChartArea
	{
		/// <summary>
		/// Element name of a serialized chart area; <see cref="ChartControl"/> reads areas from
		/// elements with this name.
		/// </summary>
		internal const string strSerializableName = "ChartArea";

		/// <summary>
		/// Element name holding the serialized series of an area.
		/// </summary>
		internal const string strSeries = "Series";

		/// <summary>
		/// Attribute name of the dock style.
		/// </summary>
		internal const string strDockStyle = "DockStyle";

		/// <summary>
		/// Attribute name of the minimum X axis size.
		/// </summary>
		internal const string strMinXAxisSize = "MinXAxisSize";

		/// <summary>
		/// Attribute name of the minimum Y axis size.
		/// </summary>
		internal const string strMinYAxisSize = "MinYAxisSize";

		/// <summary>
		/// Undoes the last zoom or pan of the given axis. An area that keeps no per-axis history
		/// undoes its last zoom or pan as a whole.
		/// </summary>
		internal virtual void UndoZoomPan(AxisType axisType)
		{
			UndoZoomPan();
		}
	}
}
