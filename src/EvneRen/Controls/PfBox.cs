/*
 * Holds the state of one box: a character value, column index, vertical position, trend and
 * timestamp, plus an internal enabled flag. Each public property is plain storage with no
 * validation, and the flag is reachable only through the internal GetEnabled/SetEnabled pair.
 */
using System;
using System.Windows.Forms;

namespace EvneRen.Controls
{
	public class PfBox
	{
		private char box_value;

		private int xcolumn;

		private double ybox;

		private PfTrend trend;

		private bool data_set;

		private DateTime x_datetime;

		public char BoxValue
		{
			get
			{
				return box_value;
			}
			set
			{
				box_value = value;
			}
		}

		public int XColumn
		{
			get
			{
				return xcolumn;
			}
			set
			{
				xcolumn = value;
			}
		}

		public double YBox
		{
			get
			{
				return ybox;
			}
			set
			{
				ybox = value;
			}
		}

		public PfTrend Trend
		{
			get
			{
				return trend;
			}
			set
			{
				trend = value;
			}
		}

		public DateTime XDateTime
		{
			get
			{
				return x_datetime;
			}
			set
			{
				x_datetime = value;
			}
		}

		public PfBox()
		{
			// The value defaults to 'X' and the trend to None; the enabled flag is not set here,
			// so it stays false until SetEnabled is called.
			BoxValue = 'X';
			xcolumn = 0;
			ybox = 0.0;
			trend = PfTrend.None;
			x_datetime = default(DateTime);
		}

		internal bool GetEnabled()
		{
			return data_set;
		}

		internal void SetEnabled(bool value)
		{
			data_set = value;
		}
	}
}
