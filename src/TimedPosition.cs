/*
 * Pairs an integer position with the time it was recorded.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal struct TimedPosition
{
	public DateTime Timestamp;
	public int Position;
	public TimedPosition(DateTime date, int pos)
	{
		this.Timestamp=date;
		this.Position=pos;
	}
}
